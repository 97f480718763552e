namespace GardaTia
{
    public enum CAPTURE_CARD_TYPE
    {
        CAPTURE_CARD_TYPE_UNKNOWN = 0,
        CAPTURE_CARD_TYPE_CONTACT = 0x01,	//card inserted and taken out
        CAPTURE_CARD_TYPE_CTLS_EMV = 0x02,	//card presented and taken away
        CAPTURE_CARD_TYPE_CTLS_MSD = 0x03,	//card presented and taken away
        CAPTURE_CARD_TYPE_MSR = 0x04,		//card swiped and taken out
    }
}
