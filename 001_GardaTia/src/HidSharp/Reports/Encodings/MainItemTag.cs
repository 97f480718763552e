/*
 * Lists the HID main item tags; each is 8 plus an offset, so Input is 8 and EndCollection is 12.
 */
namespace HidSharp.Reports.Encodings
{
    public enum MainItemTag : byte
    {
        Input         = (1 << 3) + 0,
        Output        = (1 << 3) + 1,
        Collection    = (1 << 3) + 2,
        Feature       = (1 << 3) + 3,
        EndCollection = (1 << 3) + 4
    }
}
