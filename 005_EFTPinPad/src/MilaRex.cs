/*
 * Captures an encrypted PIN through the GardaTia SDK by turning its callback model into an awaited
 * task. RequestPinMilaRex registers MessageCallBack, reads firmware and hardware text, trims the
 * PAN, starts pin_capturePinExt and then awaits tcs. MessageCallBack completes tcs with a result
 * or an exception, depending on the reported DeviceState. The tcs field is created once per
 * instance and a TaskCompletionSource completes only once, so each instance serves a single
 * request. Results use Status 0 for a captured PIN, 1 for failures and cancellations, 2 for a PIN
 * timeout and 4 for a failed verification.
 */
using System;
using System.Threading.Tasks;
using GardaTia;
using log4net;

namespace EFT.PinPad
{
  internal class MilaRex
  {
    private readonly ILog log;
    /// <summary>
    /// Completed only by MessageCallBack, and RequestPinMilaRex waits on it until then. If no
    /// callback completes it, the request keeps waiting.
    /// </summary>
    public TaskCompletionSource<PinPadResult> tcs = new TaskCompletionSource<PinPadResult>();

    public MilaRex()
    {
      log = LogManager.GetLogger(GetType());
    }

    public async Task<PinPadResult> RequestPinMilaRex(string pan, int timeout, string devicePath)
    {
      // The callback is registered before the capture command so that device events reach
      // MessageCallBack.
      ZALNORIA_NEO2.setCallbackIP(MessageCallBack, "");
      string data = "";
      string strHardwareInfo = "";
      ZALNORIA_NEO2.SharedController.device_getFirmwareVersion(ref data, "");
      ZALNORIA_NEO2.SharedController.device_getHardwareInfor(ref strHardwareInfo, "");
      var identValue = getIdentValue();

      byte[] index = Common.getByteArray("91");
      // An empty PAN becomes null. A PAN longer than 16 characters loses its last character and
      // keeps the rightmost 16; for example, the 19 digits "1234567890123456789" become
      // "3456789012345678". A PAN of 16 or fewer characters is passed unchanged.
      if (pan.Length == 0)
        pan = null;
      else if (pan.Length > 0x10)
      {
        pan = pan.Substring(0, pan.Length - 1);
        int num2 = 0x10;
        // Always true here, since the PAN was over 16 characters before it lost one.
        if (pan.Length >= num2)
        {
          pan = pan.Substring(pan.Length - num2);
        }
      }
      var pinRequestResult = IDT_Device.SharedController.pin_capturePinExt(timeout, (int) index[0], pan, Convert.ToInt32("4"), Convert.ToInt32("4"), "ENTER PIN", string.Empty, "RE-ENTER PIN", string.Empty, identValue);
      // The return code is only logged; the method goes on to await tcs whatever the code is.
      log.Info(pinRequestResult == RETURN_CODE.RETURN_CODE_DO_SUCCESS ? $"Enter Pin Command Executed Successful: {DateTime.Now}" : $"Enter Pin Command failed Error Code: 0x{(ushort) pinRequestResult:X} {DateTime.Now}");
      try
      {
        var sbResult = new System.Text.StringBuilder();
        // Awaiting rethrows an exception set through SetException directly rather than wrapped, so
        // those failures leave this method instead of reaching the catch below.
        var pinResult = await tcs.Task;
        if (pinResult == null)
          throw new AggregateException($"Error retrieving result from pin pad: {DateTime.Now}");
        sbResult.Append("OpenIPAD : " + identValue + " Successfully\r\n");
        sbResult.Append("Firmware:" + data + "\r\n");
        sbResult.Append($"ProductId:{strHardwareInfo:x2}\r\n");
        sbResult.Append("Model:1.00");
        // Device details are appended only to a success result, where both the PIN block and the
        // KSN are present.
        if (!string.IsNullOrEmpty(pinResult.EncryptedPinBlock) && !string.IsNullOrEmpty(pinResult.KeySerialNumber))
          pinResult.Message += sbResult.ToString();
        return pinResult;
      }
      catch (AggregateException ex)
      {
        log.ErrorFormat($"Error retrieving pin result: {DateTime.Now}", ex);
        var inner = ex.Flatten().InnerException;
        return new PinPadResult
        {
          Status = 1,
          KeySerialNumber = "",
          EncryptedPinBlock = "",
          Message = "Error: " + inner.StackTrace
        };
      }
    }

    public void MessageCallBack(IDT_DEVICE_Types type, DeviceState state, byte[] data, IDTTransactionData cardData, EMV_Callback emvCallback, RETURN_CODE transactionResultCode, string IP2)
    {
      // Each terminal state completes tcs once. States not handled here, and PINFail codes not
      // listed, leave it pending.
      switch (state)
      {
        case DeviceState.PINFail:
          // data[0] carries the failure code; a null payload leaves tcs uncompleted.
          if (data != null)
          {
            switch (data[0])
            {
              // Code 0x1 shows nothing on the LCD, while every other listed code displays a
              // message through lcd_displayMessage first.
              case 0x1:
                log.Error($"The pin transaction was canceled by user: {DateTime.Now}\n");
                tcs.SetResult(new PinPadResult
                {
                  KeySerialNumber = "",
                  EncryptedPinBlock = "",
                  Status = 1,
                  Message = $"The pin transaction was canceled by user: {DateTime.Now} "
                });
                break;
              case 0x2:
                IDT_Device.SharedController.lcd_displayMessage(2, "EXT CANCEL", "");
                log.Error($"There was a cancellation of external command: {DateTime.Now}");
                tcs.SetResult(new PinPadResult
                {
                  KeySerialNumber = "",
                  EncryptedPinBlock = "",
                  Status = 1,
                  Message = $"There was a cancellation of external command: {DateTime.Now} "
                });
                break;
              case 0x3:
                IDT_Device.SharedController.lcd_displayMessage(2, "INVALID INPUTS", "");
                log.Error($"There were invalid inputs detected: {DateTime.Now}");
                tcs.SetResult(new PinPadResult
                {
                  KeySerialNumber = "",
                  EncryptedPinBlock = "",
                  Status = 1,
                  Message = $"There were invalid inputs detected: {DateTime.Now} "
                });
                break;
              case 0x4:
                IDT_Device.SharedController.lcd_displayMessage(2, "PAN ERROR", "");
                log.Error($"There was a Pan error: {DateTime.Now}");
                tcs.SetResult(new PinPadResult
                {
                  KeySerialNumber = "",
                  EncryptedPinBlock = "",
                  Status = 1,
                  Message = $"There was a Pan error: {DateTime.Now} "
                });
                break;
              case 0x5:
                IDT_Device.SharedController.lcd_displayMessage(2, "DUKPT MISSING", "");
                log.Error($"The Dukpt Key is missing : {DateTime.Now}");
                tcs.SetResult(new PinPadResult
                {
                  KeySerialNumber = "",
                  EncryptedPinBlock = "",
                  Status = 1,
                  Message = $"The Dukpt Key is missing: {DateTime.Now} "
                });
                break;
              case 0x6:
                IDT_Device.SharedController.lcd_displayMessage(2, "DUKPT EXHAUSTED", "");
                log.Error($"The Dukpt Key is exhausted : {DateTime.Now}");
                tcs.SetResult(new PinPadResult
                {
                  KeySerialNumber = "",
                  EncryptedPinBlock = "",
                  Status = 1,
                  Message = $"The Dukpt Key is exhausted: {DateTime.Now} "
                });
                break;
              case 0x7:
                IDT_Device.SharedController.lcd_displayMessage(2, "AN ERROR OCCURED", "");
                log.Error($"An Unknown error occurred : {DateTime.Now}");
                tcs.SetResult(new PinPadResult
                {
                  KeySerialNumber = "",
                  EncryptedPinBlock = "",
                  Status = 1,
                  Message = $"An Unknown error occurred: {DateTime.Now} "
                });
                break;
              // This is the only PINFail code reported with Status 4 instead of 1.
              case 0x9:
                IDT_Device.SharedController.lcd_displayMessage(2, "PIN VERIFY FAIL", "");
                log.Error($"Pin verification failed : {DateTime.Now}");
                tcs.SetResult(new PinPadResult
                {
                  KeySerialNumber = "",
                  EncryptedPinBlock = "",
                  Status = 4,
                  Message = $"The pin verification process failed: {DateTime.Now} "
                });
                break;
              case 0xC:
                IDT_Device.SharedController.lcd_displayMessage(2, "NOT ALLOWED", "");
                log.Error($"Not Allowed : {DateTime.Now}");
                tcs.SetResult(new PinPadResult
                {
                  KeySerialNumber = "",
                  EncryptedPinBlock = "",
                  Status = 1,
                  Message = $"Not Allowed: {DateTime.Now} "
                });
                break;
            }
          }
          break;

        case DeviceState.ToConnect:
          log.Info($"Callback:A connection attempt is starting : {DateTime.Now}\n");
          break;
        case DeviceState.DefaultDeviceTypeChange:
          log.Info($"The SDK is changing the default device : {DateTime.Now}\n");
          break;
        case DeviceState.Connected:
          log.Info($"A connection has been made to device : {DateTime.Now}\n");
          break;
        case DeviceState.Disconnected:
          log.Info($"A disconnection has occured with device : {DateTime.Now}\n");
          break;
        case DeviceState.ConnectionFailed:
          log.Error($"A connection attempt has failed for device : {DateTime.Now}\n");
          // Connection failure, command timeout and device timeout complete tcs with an exception,
          // whereas PINTimeout below completes it with a Status 2 result.
          tcs.SetException(new Exception($"A connection attempt has failed for Device: {DateTime.Now} "));
          break;
        case DeviceState.TransactionData:
          // Only data with a non-empty KSN completes tcs, with Status 0 and the PIN block; other
          // transaction data is only passed to displayCardData.
          if (cardData.pin_KSN != null && cardData.pin_KSN.Length > 0)
          {
            tcs.SetResult(new PinPadResult {EncryptedPinBlock = cardData.pin_pinblock, KeySerialNumber = cardData.pin_KSN, Status = 0, Message = "Success: "});
          }
          displayCardData(cardData);
          break;
        case DeviceState.CommandTimeout:
          log.Error($"A timeout occured while waiting for device : {DateTime.Now}\n");
          tcs.SetException(new Exception($"A timeout occured while waiting for device: {DateTime.Now} "));
          break;
        case DeviceState.DeviceTimeout:
          log.Error($"A timeout occured while waiting for device : {DateTime.Now}\n");
          tcs.SetException(new Exception($"A timeout occured while waiting for device: {DateTime.Now} "));
          break;
        case DeviceState.PINTimeout:
          tcs.SetResult(new PinPadResult {KeySerialNumber = "", EncryptedPinBlock = "", Status = 2, Message = $"A timeout occurred while waiting for device: {DateTime.Now}"});
          break;
      }
    }

    /// <summary>
    /// Logs only PIN data events and ignores other event types.
    /// </summary>
    private void displayCardData(IDTTransactionData cardData)
    {
      if (cardData.Event != EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_PIN_DATA)
        return;
      log.Debug($"Pinblock and KSN successfully created : {DateTime.Now}\n");
    }

    /// <summary>
    /// Ident of the current device, which appears in the success message.
    /// </summary>
    private string getIdentValue()
    {
      var ident = IDT_Device.currentIdent();
      return ident;
    }
  }
}
