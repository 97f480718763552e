/*
 * Declares TerminalInfo in the GardaTia namespace as a class with no members.
 */
namespace GardaTia
{
    public class TerminalInfo
    {
    }
}
