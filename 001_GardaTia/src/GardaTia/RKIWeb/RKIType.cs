/*
 * Numbers RevA, RevB and PKIRKI as 0, 1 and 2.
 */
namespace GardaTia.RKIWeb
{
    public enum RKIType
    {
        RevA = 0,
        RevB = 1,
        PKIRKI = 2,
    }
}
