/*
 * Abstract base that carries a numeric status code and message text.
 */
namespace EFT.PinPad
{
  internal abstract class DeviceResult
  {
    public int Status { get; set; }

    public string Message { get; set; }

    protected DeviceResult()
    {
    }
  }
}
