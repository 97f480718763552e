namespace FWUtility
{
    /// <summary>
    /// Value type of FW_Utility's per-ident config map, which the form declares and never fills.
    /// </summary>
    public class Config
    {
    }
}
