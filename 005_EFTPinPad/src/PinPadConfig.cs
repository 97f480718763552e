/*
 * Holder for device details filled by MagTek.GetDeviceConfig, where Status 1 marks a successful
 * read.
 */
namespace EFT.PinPad
{
  internal class PinPadConfig
  {
    public string FWVersion { get; set; }

    public string OpenResult { get; set; }

    public string DeviceModel { get; set; }

    public string ProductId { get; set; }

    public string SerialNumber { get; set; }

    public string Message { get; set; }

    public int Status { get; set; }
  }
}
