/*
 * Serial port handshake, parity and stop-bit settings; each enum starts at None = 0.
 */
namespace GardaTia.SerialPorts.Abstractions
{
    public enum Handshake
    {
        None = 0,
        XOnXOff = 1,
        RequestToSend = 2,
        RequestToSendXOnXOff = 3,
    }

    public enum Parity
    {
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4,
    }

    public enum StopBits
    {
        None = 0,
        One = 1,
        Two = 2,
        /// <summary>
        /// OnePointFive is 3 and comes after Two, not between One and Two.
        /// </summary>
        OnePointFive = 3,
    }
}
