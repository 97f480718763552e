/*
 * Outcome of a PIN request: encrypted PIN block, key serial number, status and message.
 */
namespace EFT.PinPad
{
  public class PinPadResult
  {
    public string KeySerialNumber { get; set; }

    public string EncryptedPinBlock { get; set; }

    public string Message { get; set; }

    public int Status { get; set; }
  }
}
