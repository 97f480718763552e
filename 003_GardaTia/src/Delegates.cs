/*
 * Declares callback signatures for device state updates, card notifications, prompt cancellation
 * and log lines. CallBack and CallBackIP share one parameter list but are separate delegate types,
 * so neither converts to the other.
 */
namespace GardaTia
{
    public delegate void CallBack(ZALNORIA_DEVICE_Types sender, DeviceState state, byte[] data, ZALNORIATransactionData card, EMV_Callback emvCallback, RETURN_CODE transactionResultCode, string IP);

    public delegate void CallBackIP(ZALNORIA_DEVICE_Types sender, DeviceState state, byte[] data, ZALNORIATransactionData card, EMV_Callback emvCallback, RETURN_CODE transactionResultCode, string IP);

    public delegate void CancelPromptCallback(string ipAddress);

    public delegate void CardNotificationCallback(byte status, string ident);

    public delegate void DeviceLogCallback(string log, string ip);
}
