namespace GardaTia
{
    public class DisplayMessages
    {
        public enum DISPLAY_MESSAGE_LANGUAGE { }
        public enum DISPLAY_MESSAGE_IDENTIFIER { }
    }
}
