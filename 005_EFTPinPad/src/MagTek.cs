/*
 * Drives a MagTek PIN pad through two SDKs: MTPPSCRA's IPAD for finding the device and capturing
 * the PIN, and IPADLib for reading device details. GetDevicePath must run first, because it
 * creates the mIPAD instance that OpenIPAD, IsDeviceReady and RequestPinMagtek all use.
 * RequestPinMagtek opens the device through OpenIPAD, requests the PIN synchronously, then ends
 * the session and closes the device. Failures are turned into a PinPadResult instead of being
 * thrown.
 */
using System;
using System.Reflection;
using System.Text;
using log4net;
using MagTek.MTPPSCRA;

namespace EFT.PinPad
{
  internal class MagTek
  {
    private readonly ILog log;
    /// <summary>
    /// Shared SDK handle. It stays null until GetDevicePath runs, and IsDeviceReady treats null as
    /// not ready.
    /// </summary>
    private IPAD mIPAD;

    public MagTek()
    {
      log = LogManager.GetLogger(GetType());
    }

    public string GetDevicePath()
    {
      var result = "";
      // Replaces any earlier handle; RequestPinMagtek and OpenIPAD later work on this instance.
      mIPAD = new IPAD();
      lock (this)
      {
        var sbResult = new StringBuilder("getDeviceList:\r\n");
        // The device list arrives as one comma-separated string.
        var strList = new IPAD().getDeviceList().Split(new[] {','});
        if (strList.Length > 0)
        {
          for (var i = 0; i < strList.Length; i++)
          {
            sbResult.Append(strList[i] + "\r\n");
            if (result.Equals(""))
            {
              if (strList[i].ToUpper().StartsWith("USB://"))
              {
                result = strList[i];
              }
            }
          }
        }
      }
      return result;
    }

    public PinPadConfig GetDeviceConfig()
    {
      // On failure this default config is returned, with Status 0 and null fields; a successful
      // read is marked with Status 1.
      var result = new PinPadConfig();
      IPADLib.IPAD secondDevice = null;
      try
      {
        var mgr = new IPADLib.DeviceManager();
        secondDevice = new IPADLib.IPAD();
        secondDevice.Connect(mgr.FindIPAD());
        result = new PinPadConfig
        {
          FWVersion = secondDevice.FWVersion,
          SerialNumber = secondDevice.Serial,
          DeviceModel = secondDevice.Product,
          ProductId = secondDevice.Pid,
          Status = 1,
          Message = ""
        };
      }
      catch (Exception)
      {
        log.Error($"An error occurred while getting Device Configuration Data : {DateTime.Now}\n");
      }
      finally
      {
        // Runs whether or not Connect succeeded; any exception from ending the session or closing
        // is logged and swallowed.
        try
        {
          secondDevice.EndSession();
          secondDevice.Close();
        }
        catch (Exception)
        {
          log.Error($"An error occurred while getting Device Configuration Data : {DateTime.Now}\n");
        }
      }
      return result;
    }

    public PinPadResult RequestPinMagtek(string pan, int timeout, string devicePath)
    {
      var pinResult = new PinPadResult();
      var sbResult = "";
      // Filled by requestPINSync through ref and copied into Status in both outcomes. It stays 0
      // if an exception comes before that call.
      var result = 0;
      try
      {
        sbResult += OpenIPAD(devicePath);

        PIN_DATA arrayOfByte = default(PIN_DATA);
        mIPAD.setPAN(pan);
        // Blocks until the pad answers; the encrypted PIN block and key serial number come back
        // through arrayOfByte.
        mIPAD.requestPINSync(timeout, 0, Convert.ToByte("4", 10), Convert.ToByte("4", 10), 1, 2, ref arrayOfByte, ref result);

        pinResult = new PinPadResult
        {
          EncryptedPinBlock = arrayOfByte.EPB,
          KeySerialNumber = arrayOfByte.KSN,
          Status = result,
          Message = "Success: " + sbResult
        };
        // Ends the session, clears the buffer and closes the device, so the next request reopens
        // it through OpenIPAD.
        mIPAD.endSession(0);
        mIPAD.clearBuffer();
        mIPAD.closeDevice();

      }
      catch (Exception ex)
      {
        log.Error($"An error occurred while getting Device Configuration Data : {DateTime.Now}\n");
        var strResult = sbResult + "Error: " + ex.StackTrace;
        try
        {
          // Only an open device is closed, so a failure inside openDevice skips this cleanup.
          if (IsDeviceReady())
          {
            mIPAD.endSession(0);
            mIPAD.closeDevice();
          }
        }
        catch (Exception)
        {
          log.Error($"An error occurred while closing the device : {DateTime.Now}\n");
        }
        pinResult = new PinPadResult
        {
          EncryptedPinBlock = "",
          KeySerialNumber = "",
          Status = result,
          Message = strResult
        };
      }
      return pinResult;
    }

    private string OpenIPAD(string devicePath)
    {
      var sbResult = new StringBuilder();
      // Opens only when the device is not already open; each open attaches
      // PinRequestCompletedEvent again.
      if (!IsDeviceReady())
      {
        var result = mIPAD.openDevice(devicePath);
        mIPAD.onPinRequestComplete += PinRequestCompletedEvent;
        if (result == 0)
        {
          if (IsDeviceReady())
          {
            sbResult.Append(MethodBase.GetCurrentMethod().Name + " : " + devicePath + " " + (result == 0 ? "Successfully" : "Failed") + "\r\n");
            sbResult.Append("Firmware:" + mIPAD.getIPADInfoData().FWVersion + "\r\n");
            sbResult.Append($"ProductId:{mIPAD.getIPADInfoData().PID:x2}\r\n");
            sbResult.Append("Model:" + mIPAD.getIPADInfoData().Model);
          }
          else
          {
            sbResult.Append(MethodBase.GetCurrentMethod().Name + " : " + devicePath + " Device is not ready\r\n");
          }
        }
        else
        {
          sbResult.Append(MethodBase.GetCurrentMethod().Name + " : " + devicePath + " " + (result == 0 ? "Successfully" : "Failed") + "\r\n");
        }
      }
      else
      {
        sbResult.Append(MethodBase.GetCurrentMethod().Name + " : " + devicePath + " Device Already Open\r\n");
      }
      return sbResult.ToString();
    }

    /// <summary>
    /// Completion handler that ends the session and clears the buffer, the same steps
    /// RequestPinMagtek runs after requestPINSync.
    /// </summary>
    private void PinRequestCompletedEvent(string ppin_data)
    {
      mIPAD.endSession(0);
      mIPAD.clearBuffer();
    }
    public bool IsDeviceReady()
    {
      if (mIPAD != null)
      {
        var deviceOpened = mIPAD.isDeviceOpened();
        if (deviceOpened)
        {
          return true;
        }
      }
      return false;
    }
  }
}
