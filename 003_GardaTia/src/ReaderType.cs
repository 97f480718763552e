
/*
 * Lists reader kinds as named constants; UNKNOWN is first, so it is the default zero value.
 */
namespace GardaTia
{
    public enum ReaderType
    {
        UNKNOWN,
        UM_OR_PRO,
        UM,
        UM_PRO,
        UM_II,
        SHUTTLE,
        UNIPAY,
        UNIPAYII
    }
}
