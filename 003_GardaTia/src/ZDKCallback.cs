/*
 * Declares the delegate signatures that handlers must match to receive button, long-press, keypad,
 * swipe, timeout and server-availability notifications.
 */
using GardaTia;

namespace GardaTia
{
    public delegate void buttonCallback(ZALNORIA_DEVICE_Types sender, ushort screenID, ushort itemID, string screenName, string buttonName, bool isLongPress, string ident);
    public delegate void longPressCallback(ZALNORIA_DEVICE_Types sender, ushort screenID, byte location, string ident);
    public delegate void tenKeyCallback(ZALNORIA_DEVICE_Types sender, ushort screenID, string screenName, string data, string ident);
    /// <summary>
    /// Swipe and timeout handlers identify their source by an IP address string rather than a
    /// device sender.
    /// </summary>
    public delegate void SwipeCallback(string ipAddress, ZALNORIATransactionData transactionData);
    public delegate void TimeoutCallback(string ipAddress);
    public delegate void ZSDKServerAvailability(bool available);
}
