/*
 * Picks the device for one PIN request: a MagTek pad when GetDevicePath finds a USB path,
 * otherwise the MilaRex flow.
 */
using System.Threading.Tasks;

namespace EFT.PinPad
{
  public class PinPad
  {
    public async Task<PinPadResult> RequestPIN(string pan, int timeout)
    {
      PinPadResult returnValue = new PinPadResult();
      var magTek = new MagTek();
      var MagTekPath = magTek.GetDevicePath();
      if (!string.IsNullOrEmpty(MagTekPath))
      {
        returnValue = magTek.RequestPinMagtek(pan, timeout, MagTekPath);
      }
      else
      {
        var milaRex = new MilaRex();
        // Blocks on Result, since RequestPIN itself awaits nothing.
        returnValue = milaRex.RequestPinMilaRex(pan, timeout, "").Result;
      }
      return returnValue;
    }
  }
}
