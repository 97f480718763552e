using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace GardaTia
{
    public partial class MilaRex_parse
    {

        private static bool isWithin(byte[] data, int start, int count)
        {
            return data != null && start >= 0 && count >= 0 && start <= data.Length && count <= data.Length - start;
        }

        public void processReceivedData(IDT_DEVICE_Types sender, byte[] resData)
        {
            if (comm == null)
            {
                return;
            }

            Profile.DebugWriteLine(comm.ident, "Received Value Before: " + Common.getHexStringFromBytes(resData), 0);

            if (resData.Length == 1 && resData[0] == 0xDD)
            {
                IDT_Device.sendCallback(DeviceState.DataReceived, resData, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                IDT_Device.resetSDKStatus(comm.ident);
                if (resData != null)
                {
                    if (IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }
                }
                return;
            }

            lock (syncRoot)
            {
                if (resData != null && resData.Length == 4 && resData[2] == 0x5b && resData[3] == 0x2f)
                {
                    IDT_Device.sendCallback(DeviceState.DataReceived, resData, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                    IDT_Device.sendCallback(DeviceState.EnterKeyPressed, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                    IDT_Device.resetSDKStatus(comm.ident);
                    if (resData != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                    }
                    return;
                }

                if (comm.manual && sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300 && resData != null && resData.Length == 16 && resData[10] != 0)
                {
                    IDT_Device.sendCallback(DeviceState.SwipeCanceled, null, null, null, (RETURN_CODE)(resData[10] + 3328), comm.ident);
                    IDT_Device.resetSDKStatus(comm.ident);
                    if (resData != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                    }
                    return;
                }

                if (resData != null && resData.Length > 14 && resData.Length < 20)
                {
                    if (resData[10] != 0x60 && resData[10] != 0x62 && resData[10] != 0x02 && resData[10] != 0xF2 && resData[10] != 0xC7 && resData[10] != 0x83 && resData[10] != 0x61)
                        return;
                }

                if (comm.cameraEvent && resData != null && resData.Length > 14 && resData[10] == 0x61)
                {
                    if (resData[11] == 8)
                    {
                        comm.resetStatus();
                        IDT_Device.sendCallback(DeviceState.CameraEventTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                        return;
                    }

                    if (resData[11] == 0)
                    {
                        comm.resetStatus();
                        int dataLength = resData[12] * 256 + resData[13];
                        if (dataLength > 0 && isWithin(resData, 14, dataLength))
                        {
                            byte[] sigArray = new byte[dataLength];
                            Array.Copy(resData, 14, sigArray, 0, dataLength);
                            IDT_Device.sendCallback(DeviceState.CameraEventData, sigArray, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                        }
                        return;
                    }
                }

                if (resData != null && resData.Length == 1 && resData[0] == 0xff)
                {
                    return;
                }

                if (resData != null && resData.Length > 20 && resData[10] == 0x12 && resData[11] == 0x00)
                {
                    return;
                }

                if (Profile.XamarinAndroid || Profile.MauiAndroid)
                {
                    if (resData != null)
                    {
                        if (resData.Length >= 16)
                        {
                            if (resData[10] == 0x60)
                            {
                                if (!comm.emvEvent)
                                {
                                    return;
                                }

                            }
                        }
                    }
                }

                if (resData != null)
                {
                    if (resData.Length > 0)
                    {

                        if (resData[0] == 2 || resData[0] == 0x3C)
                        {
                            if (sender == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO || sender == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                            {
                                if (resData.Length == 13)
                                {
                                    IDT_Device.sendCallback(DeviceState.SwipeCanceled, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                                    IDT_Device.resetSDKStatus(comm.ident);
                                    return;
                                }
                                else
                                {
                                    IDTTransactionData swipeData = new IDTTransactionData(null);
                                    swipeData.Base64 = Convert.ToBase64String(resData, 0, resData.Length);
                                    if (resData[0] == 2 && resData.Length >= 3 && isWithin(resData, 3, resData[1] + resData[2] * 256))
                                    {
                                        byte[] msrData = new byte[resData[1] + resData[2] * 256];
                                        Array.Copy(resData, 3, msrData, 0, msrData.Length);
                                        Common.parserEnhancedEncryptionMSRFormat(swipeData, msrData, false, true);
                                    }
                                    swipeData.msr_rawData = new byte[resData.Length];
                                    Array.Copy(resData, swipeData.msr_rawData, resData.Length);
                                    swipeData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;

                                    IDT_Device.sendCallback(DeviceState.TransactionData, null, swipeData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                                    IDT_Device.resetSDKStatus(comm.ident);
                                    return;

                                }
                            }
                        }
                    }
                }

                if (resData != null)
                {
                    if (resData.Length == 17 && resData[10] == 0xF2 && resData[11] == 0x00)
                    {
                        if (resData[14] == 0x00     //sense
                        || resData[14] == 0x04    //swipe
                        || resData[14] == 0x06    //insert
                        || resData[14] == 0x02)  //tampered
                        {
                            IDTTransactionData notifData = new IDTTransactionData(null);
                            if (resData[14] == 0x00)
                            {
                                notifData.Notification = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Insert_Tap_Card;
                            }
                            else if (resData[14] == 0x04)
                            {
                                notifData.Notification = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Swipe_Card;
                            }
                            else if (resData[14] == 0x06 || resData[14] == 0x02)
                            {
                                notifData.Notification = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Insert_Card;
                            }

                            IDT_Device.sendCallback(DeviceState.Notification, null, notifData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                            return;
                        }
                    }
                }

                if (resData != null)
                {
                    if (resData.Length > 17 && resData[10] == 0x29 && resData[11] == 118)
                    {
                        return;
                    }
                }

                if (resData != null)
                {
                    if (resData.Length > 17 && resData[10] == 0x61 && resData[11] == 0xFF)
                    {
                        if (resData.Length > 16 && resData[16] == 0x04)
                        {
                            ushort requestID = (ushort)(resData[14] * 256 + resData[15]);
                            String key = "";
                            String defaultValue = "";

                            byte[] keyArray = null;
                            int pos = 16 + 2;
                            int s = pos;
                            for (int i = pos; i < resData.Length; i++)
                            {
                                if (resData[i] == 0x00)
                                {
                                    keyArray = new byte[i - s];
                                    if (keyArray.Length > 0)
                                    {
                                        Array.Copy(resData, s, keyArray, 0, keyArray.Length);
                                        key = System.Text.Encoding.ASCII.GetString(keyArray);
                                        break;
                                    }
                                }
                                pos++;
                            }

                            pos++;
                            s = pos;
                            for (int i = pos; i < resData.Length; i++)
                            {
                                if (resData[i] == 0x00)
                                {
                                    keyArray = new byte[i - s];
                                    if (keyArray.Length > 0)
                                    {
                                        Array.Copy(resData, s, keyArray, 0, keyArray.Length);
                                        break;
                                    }
                                }
                                pos++;
                            }

                            pos++;
                            s = pos;
                            for (int i = pos; i < resData.Length; i++)
                            {
                                if (resData[i] == 0x00)
                                {
                                    keyArray = new byte[i - s];
                                    if (keyArray.Length > 0)
                                    {
                                        Array.Copy(resData, s, keyArray, 0, keyArray.Length);
                                        defaultValue = System.Text.Encoding.ASCII.GetString(keyArray);
                                        break;
                                    }
                                }
                                pos++;
                            }

                            if (comm.tenKeyDict != null)
                            {
                                if (comm.tenKeyDict.ContainsKey(key))
                                {
                                    tenKeyCallback tenKeyCallback = comm.tenKeyDict[key];
                                    IDT_Device.sendTenKeyCallback(requestID, key, defaultValue, comm.ident, tenKeyCallback);
                                }
                                else
                                {
                                    IDT_Device.sendCallback(DeviceState.TenKeyEvent, keyArray, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                                }
                            }
                            else
                            {
                                IDT_Device.sendCallback(DeviceState.TenKeyEvent, keyArray, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                            }
                        }
                        else if (resData[16] == 0x07)
                        {

                            ushort deviceID = (ushort)(resData[14] * 256 + resData[15]);
                            byte keyID = resData[18];

                            IDT_Device.sendlongPressCallback(deviceID, keyID, comm.ident);
                        }
                        else if (comm.buttonDict != null)
                        {
                            ushort requestID = (ushort)(resData[14] * 256 + resData[15]);
                            ushort clickCount = (ushort)(resData[16] * 256 + resData[17]);

                            String key = "";
                            String defaultValue = "";

                            byte[] keyArray = null;
                            int pos = 18;
                            int s = pos;
                            for (int i = pos; i < resData.Length; i++)
                            {
                                if (resData[i] == 0x00)
                                {
                                    keyArray = new byte[i - s];
                                    if (keyArray.Length > 0)
                                    {
                                        Array.Copy(resData, s, keyArray, 0, keyArray.Length);
                                        key = System.Text.Encoding.ASCII.GetString(keyArray);
                                        break;
                                    }
                                }
                                pos++;
                            }

                            pos++;
                            s = pos;
                            for (int i = pos; i < resData.Length; i++)
                            {
                                if (resData[i] == 0x00)
                                {
                                    keyArray = new byte[i - s];
                                    if (keyArray.Length > 0)
                                    {
                                        Array.Copy(resData, s, keyArray, 0, keyArray.Length);
                                        defaultValue = System.Text.Encoding.ASCII.GetString(keyArray);
                                        break;
                                    }
                                }
                                pos++;
                            }
                            pos++;

                            Boolean release = (resData[resData.Length - 3] == 1);

                            s = pos;
                            if (comm.buttonDict.ContainsKey(key + defaultValue))
                            {
                                buttonCallback buttonCallback = comm.buttonDict[key + defaultValue];

                                IDT_Device.sendButtonCallback(requestID, clickCount, key, defaultValue, release, comm.ident, buttonCallback);
                            }
                            else
                            {
                                IDT_Device.sendCallback(DeviceState.ButtonEvent, new byte[] { resData[14], resData[15], resData[16], resData[17] }, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                            }
                        }
                        else
                        {
                            IDT_Device.sendCallback(DeviceState.ButtonEvent, new byte[] { resData[14], resData[15], resData[16], resData[17] }, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                        }

                        IDT_Device.sendDataReceiveCallback(sender, resData, comm.ident);
                        return;
                    }
                }

                if (resData != null)
                {
                    if (resData.Length == 16 && resData[10] == 0x05 && resData[11] == 0x00)
                    {
                        //Device PowerOn Event
                        return;
                    }
                }

                if (resData != null)
                {
                    if (resData.Length > 16 && resData[10] == 0x29 && resData[11] == 0x00)
                    {
                        //Polled data reponse. Do Nothing
                        return;
                    }
                }

                if (resData != null)
                {
                    if (resData.Length == 9 && resData[3] == 0x15 && resData[4] == 0x50 && resData[5] == 0x31)
                    {
                        //Error Response. Do nothing.
                        return;
                    }
                }

                if (comm._lastTransCancelled)
                {
                    comm._lastTransCancelled = false;
                    if (resData != null && resData.Length == 16 && resData[10] == 0x62 && resData[11] == 0x0A)
                    {
                        //Cancel command response. Ignore
                        return;
                    }
                }

                comm._lastTransCancelled = false;
                if (resData != null)
                {
                    if (resData.Length == 16 && resData[10] == 0xC7)
                    {
                        comm.fwResponseCode = resData[11];
                        return;
                    }
                }

                if (_captureSwipe)
                {
                    if (resData.Length < 10)
                    {
                        int count = 0;
                        RETURN_CODE response = RETURN_CODE.RETURN_CODE_FAILED;

                        while (count < 30 && response != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            comm.bypassCheck = true;
                            response = IDT_Device.SharedController.msr_startMSRSwipe(60, comm.ident);
                            if (response != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            {
                                Common.pause(500);
                            }
                            count++;
                        }

                        if (response == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            _captureSwipe = true;
                            return;
                        }
                        else
                        {
                            _captureSwipe = false;
                            IDT_Device.resetSDKStatus(comm.ident);
                            return;
                        }
                    }

                    if (resData[0] == 0x56) //V
                    {
                        if (resData.Length < 15 || !isWithin(resData, 15, resData[13] + resData[12] * 256))
                        {
                            IDT_Device.resetSDKStatus(comm.ident);
                            return;
                        }
                        byte[] tlvArray = new byte[resData[13] + resData[12] * 256];
                        Array.Copy(resData, 15, tlvArray, 0, tlvArray.Length);
                        IDTTransactionData tlvData = new IDTTransactionData(null);
                        tlvData.Base64 = Convert.ToBase64String(resData, 0, resData.Length);
                        Profile.processTLVStream(tlvArray, ref tlvData, false);
                        if (tlvData != null)
                        {
                            if (tlvData.emv_unencryptedTags != null)
                            {
                                Dictionary<string, string> unencrypted = Common.processTLVUnencrypted(tlvData.emv_unencryptedTags, false);
                                if (unencrypted.ContainsKey("DFEE23"))
                                {
                                    resData = Common.getByteArray(unencrypted["DFEE23"]);
                                }
                            }
                        }
                    }

                    IDTTransactionData msrData = new IDTTransactionData(null);
                    msrData.Base64 = Convert.ToBase64String(resData, 0, resData.Length);

                    if (resData.Length < 3 || !isWithin(resData, 3, resData[1] + resData[2] * 256))
                    {
                        IDT_Device.resetSDKStatus(comm.ident);
                        return;
                    }
                    byte[] cmdArray = new byte[resData[1] + resData[2] * 256];
                    Array.Copy(resData, 3, cmdArray, 0, cmdArray.Length);
                    Common.parserEnhancedEncryptionMSRFormat(msrData, cmdArray, false);

                    _captureSwipe = false;
                    _swipeCaptured = true;
                    processFastEMV(ref msrData, false);

                    IDT_Device.resetSDKStatus(comm.ident);
                    return;
                }

                if (sender == IDT_DEVICE_Types.IDT_DEVICE_TDYNAMO && resData != null)
                {
                    if (resData.Length == 5)
                    {
                        if (resData[0] == 0x02 && resData[1] == 0x45 && (resData[2] & 0x40) == 0x40)
                        {
                            //ignore
                            return;
                        }
                    }
                    IDTTransactionData msrData = new IDTTransactionData(null);
                    msrData.msr_rawData = new byte[resData.Length];
                    Array.Copy(resData, msrData.msr_rawData, resData.Length);
                    msrData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;

                    IDT_Device.resetSDKStatus(comm.ident);
                    IDT_Device.sendCallback(DeviceState.TransactionData, null, msrData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                    return;
                }

                Profile.DebugWriteLine(comm.ident, "Received Value After: " + Common.getHexStringFromBytes(resData), 0);

                string ident = comm.ident;
                Boolean pinpadEvent = false;
                Boolean cardSwiped = false;
                Boolean emvEvent = false;
                Boolean getEvent = false;
                Boolean creditdebit = false;
                Boolean manual = false;

                if (comm != null)
                {
                    pinpadEvent = comm.pinpadEvent;
                    cardSwiped = comm.cardSwiped;
                    emvEvent = comm.emvEvent;
                    getEvent = comm.getEvent;
                    creditdebit = comm.creditdebitEvent;
                    manual = comm.manual;
                }

                if (getEvent)
                {
                    if (resData != null)
                    {
                        if (resData.Length > 17 && resData[10] == 0x83 && resData[11] == 0x00 && resData[15] == 0x03 && isWithin(resData, 17, resData[13] - 3))
                        {
                            byte[] cardTokens = new byte[resData[13] - 3];
                            Array.Copy(resData, 17, cardTokens, 0, cardTokens.Length);
                            IDT_Device.resetSDKStatus(comm.ident);
                            IDT_Device.sendCallback(DeviceState.CardAction, cardTokens, null, null, (RETURN_CODE)(3328 + resData[11]), comm.ident);
                            return;
                        }
                    }
                }

                if (emvEvent && resData != null && resData.Length == 16 && resData[10] == 0x02 && resData[0] == 0x56)
                {
                    IDT_Device.sendCallback(DeviceState.CommandTimeout, null, null, null, (RETURN_CODE)(3328 + resData[11]), comm.ident);
                    IDT_Device.resetSDKStatus(comm.ident);
                    return;
                }

                if (resData != null && resData.Length > 16 && resData[10] == 0x4C && resData[11] == 0x47)
                {
                    byte[] logs = new byte[(resData[12] * 256) + resData[13]];

                    if (logs.Length > 0 && isWithin(resData, 14, logs.Length))
                    {
                        Array.Copy(resData, 14, logs, 0, logs.Length);
                        String identifier = "";
                        if (comm != null)
                        {
                            identifier = comm.ident;
                        }

                        if (IDT_Device.deviceLogCallback != null)
                        {
                            String data = System.Text.Encoding.ASCII.GetString(logs);
                            IDT_Device.deviceLogCallback(data, identifier);
                            return;
                        }
                        else
                        {
                            IDT_Device.sendCallback(DeviceState.LogEvent, logs, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, identifier);
                            return;
                        }
                    }
                }

                if (resData != null)
                {
                    if (((pinpadEvent && cardSwiped) || ((sender == IDT_DEVICE_Types.IDT_DEVICE_AUDIO_MAC || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300) && resData.Length > 50)))
                    {
                        if (resData.Length > 6)
                        {
                            if (resData[0] == 0x02 || resData[1] == 0x02)
                            {
                                if (resData[1] == 0x02)
                                {
                                    byte[] newArray = new byte[resData.Length];
                                    Array.Copy(resData, newArray, newArray.Length);
                                    resData = new byte[newArray.Length - 1];
                                    Array.Copy(newArray, 1, resData, 0, resData.Length);
                                }

                                if (resData.Length == 9 && resData[3] == 0x15 && resData[4] == 0x19 && resData[5] == 0x00)
                                {
                                    IDT_Device.sendCallback(DeviceState.PINCancelled, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                                    IDT_Device.resetSDKStatus(comm.ident);
                                    return;
                                }

                                if (resData.Length == 9 && resData[3] == 0x15 && resData[4] == 0x81 && resData[5] == 0x00)
                                {
                                    IDT_Device.sendCallback(DeviceState.PINTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                                    IDT_Device.resetSDKStatus(comm.ident);
                                    return;
                                }

                                if (!isWithin(resData, 3, resData[1] + resData[2] * 256))
                                {
                                    IDT_Device.resetSDKStatus(comm.ident);
                                    return;
                                }
                                byte[] msrArray = new byte[resData[1] + resData[2] * 256];
                                Array.Copy(resData, 3, msrArray, 0, msrArray.Length);
                                IDTTransactionData pinpadData = new IDTTransactionData(null);
                                pinpadData.Base64 = Convert.ToBase64String(resData, 0, resData.Length);
                                Common.parserEnhancedEncryptionMSRFormat(pinpadData, msrArray, false);

                                pinpadData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                if ((sender == IDT_DEVICE_Types.IDT_DEVICE_AUDIO_MAC || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300) && cardSwiped)
                                {
                                    IDT_Device.resetSDKStatus(comm.ident);
                                    IDT_Device.SharedController.msr_captureMode(true, false, comm.ident);
                                }
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, pinpadData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                                IDT_Device.resetSDKStatus(comm.ident);
                                return;
                            }
                        }
                    }
                }

                if (pinpadEvent && resData != null && resData.Length == 9 && resData[3] == 0x15 && resData[4] == 0x81 && resData[5] == 0x00)
                {
                    IDT_Device.sendCallback(DeviceState.PINTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident);
                    IDT_Device.resetSDKStatus(comm.ident);
                    return;
                }

                if (!emvEvent && !pinpadEvent && !cardSwiped && !creditdebit && !manual && resData != null && resData.Length == 9)
                {
                    if (Common.getHexStringFromBytes(resData).ToUpper().Equals("0203001518000D2D03"))
                    {
                        //f7 enter
                        return;
                    }
                }

                DEVICE_PROTOCOL_Types protocol = IDT_Device._protocolType;
                if (resData[0] == 0x56)
                    protocol = DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG;
                IDT_DEVICE_Types type = IDT_Device._deviceType;
                DEVICE_INTERFACE_Types connectionType = IDT_Device._connectionType;

                if (comm.enablePassthrough)
                {
                    type = IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA;
                    sender = IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA;
                    protocol = DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA;
                }

                if (comm.enablePassthroughl80)
                {
                    type = IDT_DEVICE_Types.IDT_DEVICE_KIOSK2000;
                    sender = IDT_DEVICE_Types.IDT_DEVICE_KIOSK2000;
                    protocol = DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA;
                }


                int offset = 0;
                if (resData.Length > 9)
                {
                    if (resData[0] == 0x56 && resData[1] == 0x69 && resData[2] == 0x56 && resData[3] == 0x4F)
                    {
                        if (resData[8] == 0x33 || resData[8] == 0x34)
                        {
                            offset = 1;
                        }
                    }
                }

                if (resData.Length == 22 && resData[0] == 0x56 && resData[14] == 0xDF && resData[18] == 0x30 && resData[19] == 0x12 && resData[21] == 0x50)
                {
                    IDT_Device.sendCallback(DeviceState.TransactionIdle, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                    if (resData != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                    }
                    ;
                    IDT_Device.resetSDKStatus(ident);
                    return;
                }

                if (resData.Length == 16 && resData[0] == 0x56 && resData[10] == 0x83 && resData[11] == 0x0A && manual)
                {
                    IDT_Device.sendCallback(DeviceState.InputEvent, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                    if (resData != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                    }
                    ;
                    IDT_Device.resetSDKStatus(ident);
                    return;
                }
                else if (resData.Length > 12 && resData[0] == 0x56 && resData[1] == 0x69 && resData[2] == 0x56 && resData[3] == 0x4F && resData[10] == 0x02 && cardSwiped)
                {
                    IDT_Device.resetSDKStatus(ident);
                    if (resData[11] == 8)
                    {

                        IDT_Device.sendCallback(DeviceState.SwipeTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        ;
                        return;
                    }
                    else if (resData.Length > 20 && resData[19] == 0x30 && resData[20] == 0x12)
                    {
                        IDT_Device.sendCallback(DeviceState.TransactionIdle, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        ;
                        return;
                    }
                }
                else if (resData.Length > 12 && resData[0] == 0x56 && resData[1] == 0x69 && resData[2] == 0x56 && resData[3] == 0x4F && resData[10] == 0x62 && resData[11] != 0x00)
                {
                    IDT_Device.resetSDKStatus(ident);
                    if (resData[11] == 8)
                    {

                        IDT_Device.sendCallback(DeviceState.CommandTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        ;
                        IDT_Device.resetSDKStatus(ident);
                        return;
                    }
                    else if (resData[13] == 0x01)
                    {
                        IDT_Device.sendCallback(DeviceState.PINFail, new byte[] { resData[14] }, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                    }
                    else
                    {
                        IDT_Device.sendCallback(DeviceState.PINFail, new byte[] { 0x00 }, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                    }

                    if (resData != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                    }
                    ;
                    IDT_Device.resetSDKStatus(ident);
                    return;
                }

                if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA && resData.Length > 12)
                {
                    if ((resData[3] == 0x49 && resData[4] == 0x72) || ((resData[3] == 0x27 || resData[3] == 0x25) && resData[5] == 0xB0))
                    {
                        //Communication protocol = V3, EMV log download will be under 0x27 command
                        comm.parserEMVCallback(resData);
                        comm.emvEvent = true;
                        emvEvent = comm.emvEvent;
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        ;
                        return;
                    }
                }

                if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                {
                    if (resData.Length > 12)
                    {
                        if (resData[10] == 0x61 || resData[10] == 0xF2)
                        {
                            comm.parserEMVCallback(resData);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            ;
                            return;
                        }
                    }
                }


                //reset the fallback flag when transaction is about to complete
                comm.__fallbackEMV = false;


                if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                {
                    if (resData != null && resData.Length > (11 + offset) && resData[10] == 0x02)
                    {
                        if (resData[11 + offset] == 0x08)
                        {
                            IDT_Device.sendCallback(DeviceState.SwipeTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            ;
                            IDT_Device.resetSDKStatus(ident);
                            return;
                        }
                        else
                        {
                            if (comm != null)
                            {
                                comm.emvEvent = true;
                                emvEvent = comm.emvEvent;
                            }
                        }
                    }
                }

                if (sender == IDT_DEVICE_Types.IDT_DEVICE_AUDIO_MAC)
                {
                    if (resData != null && resData.Length > 0)
                    {
                        MilaRexComm auCom = null;
                        if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_MINISMARTII && comm.useSecureMag)
                        {
                            auCom = comm;
                        }

                        IDTTransactionData audioData = new IDTTransactionData(null);
                        audioData.Base64 = Convert.ToBase64String(resData, 0, resData.Length);
                        Boolean cs = cardSwiped;
                        Boolean isf = comm.isSMFallback;
                        if (auCom != null)
                        {
                            isf = isf || auCom.isSMFallback;
                        }

                        if (resData.Length > 3)
                        {
                            int len = resData[2] * 256 + resData[1];

                            if (resData.Length == 560) //nga
                            {
                                len = 560;
                                audioData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                audioData.msr_rawData = new byte[len];
                                Array.Copy(resData, audioData.msr_rawData, len);
                                parserPlaintextNGAMSRFormat(audioData, audioData.msr_rawData);
                                resData = new byte[audioData.msr_rawData.Length];
                                Array.Copy(audioData.msr_rawData, resData, resData.Length);
                            }
                            else
                            {


                                audioData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;

                                if (len == 0 || !isWithin(resData, 3, len))
                                {
                                    IDT_Device.resetSDKStatus(ident);
                                    return;
                                }
                                audioData.msr_rawData = new byte[len];
                                Array.Copy(resData, 3, audioData.msr_rawData, 0, len);

                                byte[] parseData = new byte[audioData.msr_rawData.Length];
                                Array.Copy(audioData.msr_rawData, parseData, parseData.Length);

                                if ((audioData.msr_rawData[0] & 0x80) == 0x80)
                                {
                                    Common.parserEnhancedEncryptionMSRFormat(audioData, parseData, true);
                                }
                            }

                            if (cs && emvEvent && audioData.iccPresent == 1)
                            {
                                comm.parserEMVCallback(Common.getByteArray("02150049720110000300000200454e0300810e1c02000000b21403"));
                                return;
                            }
                            else if (cs && emvEvent && audioData.iccPresent != 1)
                            {
                                comm.parserEMVCallback(Common.getByteArray("02150049720110000300000200454e030081231c02000000b21403"));
                                if (comm.isFastEMV)
                                {
                                    IDT_Device.resetSDKStatus(ident);
                                }

                                if (!comm.isSMFallback && audioData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_FAILED)
                                {
                                    audioData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_FALLBACK_TO_MSR;
                                }

                                if (processFastEMV(ref audioData))
                                {
                                    return;
                                }
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, audioData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                            }
                            else if (comm.isSMFallback)
                            {
                                IDT_Device.SharedController.emv_callbackResponseMSR(resData, comm.ident);
                                if (audioData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_FAILED)
                                {
                                    audioData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_SWIPE_NON_ICC;
                                }
                            }
                            else
                            {
                                if (comm.isFastEMV)
                                {
                                    IDT_Device.resetSDKStatus(ident);
                                }

                                if (processFastEMV(ref audioData))
                                {
                                    return;
                                }
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, audioData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                            }
                        }
                        else
                        {
                            if (comm.isFastEMV)
                            {
                                IDT_Device.resetSDKStatus(ident);
                            }

                            if (processFastEMV(ref audioData))
                            {
                                return;
                            }
                            IDT_Device.sendCallback(DeviceState.TransactionData, resData, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);

                            if (comm != null)
                            {
                                comm.resetSDKStatus();
                                cardSwiped = comm.cardSwiped;
                                comm.emvEvent = false;
                                emvEvent = comm.emvEvent;
                            }
                        }
                        comm.cardSwiped = false;
                        comm.pinpadEvent = false;
                        comm.ctlsEvent = false;
                        comm.emvEvent = false;
                        comm.firmwareUpdate = false;
                        comm.creditdebitEvent = false;
                        comm.rkiUpdate = false;
                        comm.isSMFallback = false;
                        IDT_Device.resetSDKStatus(ident);
                        Profile.DebugWriteLine(comm.ident, "Received MSR data", 0);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        ;

                        if (cs || isf)
                        {
                            Byte[] buffer = null;
                            comm.processCommand(Common.getByteArray("02531a0132037b"), ref buffer, false, 500, false, false, false, false, false, false, false);    // turn LED off 
                        }
                    }
                    return;
                }

                if (DateTime.Now < comm.lastCancel)
                {
                    Profile.DebugWriteLine(comm.ident, "Ignoring because of Last Cancel>>>>>>>>>>>>>>>>>>>>>>>>", 0);
                    if (resData != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                    }
                    ;
                    return;
                }

                if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK3000 && resData != null && resData.Length > 100 && resData[10] == 131 && comm.sigEvent)
                {

                    byte[] signatureArray = new byte[resData.Length - (16 + offset)];
                    Array.Copy(resData, 14 + offset, signatureArray, 0, signatureArray.Length);
                    IDT_Device.sendCallback(DeviceState.Signature, signatureArray, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                    comm.sigEvent = false;
                    comm.bypassCheck = true;
                    IDT_Device.SharedController.device_pingDevice(comm.ident);
                    if (resData != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                    }
                    ;
                    return;
                }
                else
                {
                    comm.sigEvent = false;
                }


                Boolean macAppended = false;
                if (resData.Length == 99 && resData[0] == 0xCC && resData[62] == 0xCC)
                {
                    if (resData != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                    }
                    return;
                }


                if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA && resData.Length > 12)
                {
                    if ((resData[3] == 0x49 && resData[4] == 0x72) || ((resData[3] == 0x27 || resData[3] == 0x25) && resData[5] == 0xB0))
                    {
                        //Communication protocol = V3, EMV log download will be under 0x27 command
                        comm.parserEMVCallback(resData);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        ;
                        return;
                    }
                }

                if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                {
                    if (resData.Length > 12)
                    {
                        if (resData[10] == 0x61 || resData[10] == 0xF2)
                        {
                            comm.parserEMVCallback(resData);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            ;
                            return;
                        }
                    }
                }

                RETURN_CODE responseCode = 0;
                IDTTransactionData transData = new IDTTransactionData(null);
                transData.Base64 = Convert.ToBase64String(resData, 0, resData.Length);

                if (resData != null && resData.Length > 20)
                {
                    if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000 || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000_6 || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000_12)
                    {
                        transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                        transData.msr_rawData = new byte[resData.Length];
                        Array.Copy(resData, transData.msr_rawData, resData.Length);

                        if (resData[resData.Length - 1] == 0x0d)
                        {
                            //plaintext
                            parserUniPayPlaintextMSRFormat(transData, resData);
                            if (transData.Event == EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_UNKNOWN)
                            {
                                transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                            }
                        }
                        else
                        {
                            parserUniPayEncryptionMSRFormat(transData, resData, true);
                        }
                        IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        return;
                    }
                }

                if (resData != null)
                {
                    if (sender == IDT_DEVICE_Types.IDT_DEVICE_TDYNAMO)
                    {
                        if (resData.Length == 5)
                        {
                            if (resData[1] == 0x45 && resData[2] == 0x48)
                            {
                                //toggle
                                return;
                            }
                        }
                        transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                        transData.msr_rawData = new byte[resData.Length];
                        Array.Copy(resData, transData.msr_rawData, resData.Length);

                        if (resData[resData.Length - 2] == 0x0d && resData[0] == 0x02 && resData[resData.Length - 1] == 0x03)
                        {
                            byte[] newResData = new byte[resData.Length - 2];
                            Array.Copy(resData, 1, newResData, 0, newResData.Length);
                            parserUniPayPlaintextMSRFormat(transData, newResData);
                            if (transData.Event == EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_UNKNOWN)
                            {
                                transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                            }
                        }
                        else
                        {
                            parserUniPayEncryptionMSRFormat(transData, resData);
                        }

                        IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        return;
                    }
                }

                if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                {

                    if (resData.Length > (20 + offset))
                    {
                        if ((sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300) &&
                            resData[10] == 0x83 &&
                            resData[11 + offset] == 0x00 &&
                            resData[14 + offset] == 0xDF &&
                            resData[15 + offset] == 0xEF &&
                            resData[16 + offset] == 0x23)
                        {
                            int pos = 17 + offset;
                            if (resData[pos++] == 0x81)
                            {
                                pos++;
                            }

                            pos += 3;

                            int length = resData[pos++];
                            if (length > 0)
                            {
                                transData.captured_InitialVector = new byte[length];
                                Array.Copy(resData, pos, transData.captured_InitialVector, 0, length);
                                pos += length;
                            }

                            length = resData[pos++];
                            if (length > 0)
                            {
                                transData.captured_KSN = new byte[length];
                                Array.Copy(resData, pos, transData.captured_KSN, 0, length);
                                pos += length;
                            }

                            length = resData[pos++];

                            if (length > 0)
                            {
                                transData.captured_PAN = new byte[length];
                                Array.Copy(resData, pos, transData.captured_PAN, 0, length);
                                pos += length;
                            }

                            length = resData[pos++];
                            if (length > 0)
                            {
                                byte[] dd = new byte[length];
                                Array.Copy(resData, pos, dd, 0, length);
                                transData.captured_firstPANDigits = Encoding.UTF8.GetString(dd);
                                pos += length;
                            }

                            length = resData[pos++];
                            if (length > 0)
                            {
                                byte[] d = new byte[length];
                                Array.Copy(resData, pos, d, 0, length);
                                transData.captured_lastPANDigits = Encoding.UTF8.GetString(d);
                                pos += length;
                            }

                            length = resData[pos++];
                            if (length > 0)
                            {
                                transData.captured_Expiry = new byte[length];
                                Array.Copy(resData, pos, transData.captured_Expiry, 0, length);
                                pos += length;
                            }

                            length = resData[pos++];
                            if (length > 0)
                            {
                                transData.captured_CSC = new byte[length];
                                Array.Copy(resData, pos, transData.captured_CSC, 0, length);
                                pos += length;
                            }

                            byte tagdata = resData[pos++];

                            transData.captured_SHA256 = ((tagdata & 0x01) == 0x01);
                            if ((tagdata & 0x20) == 0x20)
                            {
                                transData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;
                                if ((tagdata & 0x02) == 0x02)
                                {
                                    transData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES;
                                }
                                int macLength = resData[pos++];
                                macLength += (resData[pos++] * 256);
                                if (macLength > 0)
                                {
                                    transData.captured_MACValue = new byte[macLength];
                                    Array.Copy(resData, pos, transData.captured_MACValue, 0, macLength);
                                    pos += macLength;

                                    transData.captured_MACKSN = new byte[10];
                                    Array.Copy(resData, pos, transData.captured_MACKSN, 0, 10);
                                }
                            }

                            transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                            IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                            if (transData != null)
                            {
                                if (transData.msr_encTrack1 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                    }
                                }
                                if (transData.msr_encTrack2 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                    }
                                }
                                if (transData.msr_encTrack3 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                    }
                                }
                                if (transData.emv_encryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                    }
                                }
                                if (transData.emv_maskedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                    }
                                }
                                if (transData.emv_unencryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                    }
                                }
                                if (transData.msr_track1 != null)
                                {
                                    transData.msr_track1 = "";
                                }
                                if (transData.msr_track2 != null)
                                {
                                    transData.msr_track2 = "";
                                }
                                if (transData.msr_track3 != null)
                                {
                                    transData.msr_track3 = "";
                                }
                            }

                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                {
                                    IDT_Device.cancelSP("");
                                }
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (Profile.KioskIIIComm != null)
                                {
                                    IDT_Device.cancelKIII();
                                }
                            }
                            IDT_Device.resetSDKStatus(ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            ;
                            return;
                        }

                        if (resData[0] == 1)
                        {
                            if (resData[2] > 0 && resData[2] < 0x0c)
                            {
                                transData.isCTLS = 1;
                            }
                            if (resData[2] == 0x0c)
                            {
                                transData.isCTLS = 2;
                            }

                            transData.msr_rawData = new byte[resData.Length];
                            Array.Copy(resData, transData.msr_rawData, resData.Length);
                            transData.ctlsApplication = (CTLS_APPLICATION)resData[2];
                            resData[0] = 0x20;
                            resData[1] = 0x20;
                            resData[2] = 0x3f;

                            string[] msrData = Encoding.UTF8.GetString(resData).Split('?');
                            foreach (string data in msrData)
                            {
                                if (data.StartsWith("%"))
                                {
                                    transData.msr_track1 = data;
                                    transData.msr_track1Length = data.Length;
                                }
                                if (data.StartsWith(";"))
                                {
                                    transData.msr_track2 = data;
                                    transData.msr_track2Length = data.Length;
                                }
                            }

                            transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                            IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                            if (transData != null)
                            {
                                if (transData.msr_encTrack1 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                    }
                                }
                                if (transData.msr_encTrack2 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                    }
                                }
                                if (transData.msr_encTrack3 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                    }
                                }
                                if (transData.emv_encryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                    }
                                }
                                if (transData.emv_maskedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                    }
                                }
                                if (transData.emv_unencryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                    }
                                }
                                if (transData.msr_track1 != null)
                                {
                                    transData.msr_track1 = "";
                                }
                                if (transData.msr_track2 != null)
                                {
                                    transData.msr_track2 = "";
                                }
                                if (transData.msr_track3 != null)
                                {
                                    transData.msr_track3 = "";
                                }
                            }

                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                {
                                    IDT_Device.cancelSP("");
                                }
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (Profile.KioskIIIComm != null)
                                {
                                    IDT_Device.cancelKIII();
                                }
                            }
                            IDT_Device.resetSDKStatus(ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            ;
                            return;
                        }
                        else if (resData[0] == 3)
                        {
                            transData.emv_resultCode = (EMV_RESULT_CODE)resData[1];
                            if (resData[2] > 0 && resData[2] < 0x0c)
                            {
                                transData.isCTLS = 1;
                            }
                            if (resData[2] == 0x0c)
                            {
                                transData.isCTLS = 2;
                            }
                            transData.ctlsApplication = (CTLS_APPLICATION)resData[2];

                            if (!isWithin(resData, 5, resData[3] * 256 + resData[4]))
                            {
                                IDT_Device.resetSDKStatus(ident);
                                return;
                            }
                            transData.msr_rawData = new byte[resData[3] * 256 + resData[4]];
                            Array.Copy(resData, 5, transData.msr_rawData, 0, transData.msr_rawData.Length);
                            transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;

                            int pos = 0;
                            char[] msrData = null;
                            int length = transData.msr_rawData[pos++];
                            if (length > 0)
                            {
                                transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                msrData = new char[length];
                                Array.Copy(transData.msr_rawData, pos, msrData, 0, length);
                                pos += length;
                                transData.msr_track1Length = length;
                                transData.msr_track1 = new string(msrData);
                            }

                            length = transData.msr_rawData[pos++];
                            if (length > 0)
                            {
                                transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                msrData = new char[length];
                                Array.Copy(transData.msr_rawData, pos, msrData, 0, length);
                                pos += length;
                                transData.msr_track2Length = length;
                                transData.msr_track2 = new string(msrData);
                            }


                            if (pos < transData.msr_rawData.Length)
                            {
                                byte[] uniPayArray = new byte[transData.msr_rawData.Length - pos];
                                Array.Copy(transData.msr_rawData, pos, uniPayArray, 0, uniPayArray.Length);
                                //ignore ksn

                                for (int i = 0; i < uniPayArray.Length - 4; i++)
                                {
                                    if (uniPayArray[i] == 0xDF && uniPayArray[i + 1] == 0x30 && uniPayArray[i + 2] == 0x01)
                                    {
                                        if (uniPayArray[i + 3] == 12)
                                        {
                                            if (resData[11] == 0x23)
                                            {
                                                transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE;
                                            }
                                            transData.isCTLS = 2;
                                        }
                                        else
                                        {
                                            if (resData[11] == 0x23)
                                            {
                                                transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE_CTLS;
                                            }
                                            transData.isCTLS = 1;
                                        }
                                        i = uniPayArray.Length;  //end for loop
                                    }
                                }

                                if (IDT_Device.allowEncrypt)
                                {
                                    for (int i = 0; i < uniPayArray.Length; i++)
                                    {
                                        uniPayArray[i] = (byte)(uniPayArray[i] ^ 0x55);
                                    }
                                }
                                Profile.processTLVStream(uniPayArray, ref transData, true);
                            }
                            if (!comm._bypassCompletion)
                            {
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, responseCode, ident);
                            }
                            else
                            {
                                IDTTransactionData transData2 = new IDTTransactionData(null);
                                transData2.Base64 = Convert.ToBase64String(resData, 0, resData.Length);
                                transData2.Event = transData.Event;
                                transData2.emv_resultCode = transData.emv_resultCode;
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, transData2, null, responseCode, ident);
                            }

                            if (transData != null)
                            {
                                if (transData.msr_encTrack1 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                    }
                                }
                                if (transData.msr_encTrack2 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                    }
                                }
                                if (transData.msr_encTrack3 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                    }
                                }
                                if (transData.emv_encryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                    }
                                }
                                if (transData.emv_maskedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                    }
                                }
                                if (transData.emv_unencryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                    }
                                }
                                if (transData.msr_track1 != null)
                                {
                                    transData.msr_track1 = "";
                                }
                                if (transData.msr_track2 != null)
                                {
                                    transData.msr_track2 = "";
                                }
                                if (transData.msr_track3 != null)
                                {
                                    transData.msr_track3 = "";
                                }
                            }
                            comm._bypassCompletion = false;
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                {
                                    IDT_Device.cancelSP("");
                                }
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (Profile.KioskIIIComm != null)
                                {
                                    IDT_Device.cancelKIII();
                                }
                            }
                            IDT_Device.resetSDKStatus(ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            ;
                            return;
                        }
                    }
                }
                if (processNotification(resData, ident))
                {
                    if (resData != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                    }
                    ;
                    Profile.DebugWriteLine(comm.ident, "retry notification", 0);
                    return;
                }

                Boolean forceReset = false;
                if (resData == null)
                {
                    if (resData != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                    }
                    ;
                    return;
                }
                if (resData.Length == 0)
                {
                    if (resData != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                    }
                    ;
                    return;
                }

                Profile.DebugWriteLine(comm.ident, "processReceivedData step1", 0);

                if (resData.Length == 7)
                {
                    if (Common.getHexStringFromBytes(resData).ToUpper().Equals("02010006060603"))
                    {
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        ;
                        return;
                    }
                }

                if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                {
                    if (resData != null)
                    {
                        if (resData.Length == 1)
                        {
                            if (resData[0] == 0x18)
                            //cancel spDriver
                            {
                                if (comm != null)
                                {
                                    comm.resetSDKStatus();
                                    cardSwiped = comm.cardSwiped;
                                    comm.emvEvent = false;
                                    emvEvent = comm.emvEvent;
                                }
                                IDT_Device.resetSDKStatus(ident);
                                Profile.DebugWriteLine(comm.ident, "Received error data", 0);
                                if (resData != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(resData, 0, resData.Length);
                                    }
                                }
                                ;
                                return;
                            }
                        }
                        else if (resData.Length > 3)
                        {
                            if (resData[0] == 0x06 && resData[1] == 0x02)
                            {
                                //This is GET TAGS RESPONSE
                                int length = resData[2] * 256 + resData[3];
                                if (resData.Length > length + 5)
                                {
                                    transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                    transData.msr_rawData = new byte[length];
                                    Array.Copy(resData, 4, transData.msr_rawData, 0, length);
                                    IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, responseCode, ident);
                                    if (transData != null)
                                    {
                                        if (transData.msr_encTrack1 != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                            }
                                        }
                                        if (transData.msr_encTrack2 != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                            }
                                        }
                                        if (transData.msr_encTrack3 != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                            }
                                        }
                                        if (transData.emv_encryptedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                            }
                                        }
                                        if (transData.emv_maskedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                            }
                                        }
                                        if (transData.emv_unencryptedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                            }
                                        }
                                        if (transData.msr_track1 != null)
                                        {
                                            transData.msr_track1 = "";
                                        }
                                        if (transData.msr_track2 != null)
                                        {
                                            transData.msr_track2 = "";
                                        }
                                        if (transData.msr_track3 != null)
                                        {
                                            transData.msr_track3 = "";
                                        }
                                    }

                                    if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                                    {
                                        if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                        {
                                            IDT_Device.cancelSP("");
                                        }
                                    }
                                    if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                                    {
                                        if (Profile.KioskIIIComm != null)
                                        {
                                            IDT_Device.cancelKIII();
                                        }
                                    }

                                    if (comm != null)
                                    {
                                        comm.resetSDKStatus();
                                        cardSwiped = comm.cardSwiped;
                                        comm.emvEvent = false;
                                        emvEvent = comm.emvEvent;
                                    }
                                    IDT_Device.resetSDKStatus(ident);
                                    Profile.DebugWriteLine(comm.ident, "Received MSR data", 0);
                                    if (resData != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(resData, 0, resData.Length);
                                        }
                                    }
                                    ;
                                    return;
                                }
                            }
                            else if (resData.Length > 3 && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                //This is GET TAGS RESPONSE
                                int length = resData[2] * 256 + resData[1];
                                if (resData.Length > length + 2)
                                {
                                    transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                    transData.msr_rawData = new byte[length];
                                    Array.Copy(resData, 3, transData.msr_rawData, 0, length);

                                    byte[] parseData = new byte[transData.msr_rawData.Length];
                                    Array.Copy(transData.msr_rawData, parseData, parseData.Length);

                                    if (IDT_Device.allowEncrypt)
                                    {
                                        for (int i = 0; i < parseData.Length; i++)
                                        {
                                            parseData[i] = (byte)(parseData[i] ^ 0x55);
                                        }
                                    }

                                    if ((transData.msr_rawData[0] & 0x80) == 0x80)
                                    {
                                        if (IDT_Device.allowEncrypt)
                                        {
                                            for (int i = 0; i < parseData.Length; i++)
                                            {
                                                parseData[i] = (byte)(parseData[i] ^ 0x55);
                                            }
                                        }

                                        Common.parserEnhancedEncryptionMSRFormat(transData, parseData, true);
                                    }
                                    else
                                    {
                                        parserPlaintextNGAMSRFormat(transData, transData.msr_rawData);
                                    }

                                    IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, responseCode, ident);
                                    if (transData != null)
                                    {
                                        if (transData.msr_encTrack1 != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                            }
                                        }
                                        if (transData.msr_encTrack2 != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                            }
                                        }
                                        if (transData.msr_encTrack3 != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                            }
                                        }
                                        if (transData.emv_encryptedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                            }
                                        }
                                        if (transData.emv_maskedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                            }
                                        }
                                        if (transData.emv_unencryptedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                            }
                                        }
                                        if (transData.msr_track1 != null)
                                        {
                                            transData.msr_track1 = "";
                                        }
                                        if (transData.msr_track2 != null)
                                        {
                                            transData.msr_track2 = "";
                                        }
                                        if (transData.msr_track3 != null)
                                        {
                                            transData.msr_track3 = "";
                                        }
                                    }

                                    if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                                    {
                                        if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                        {
                                            IDT_Device.cancelSP("");
                                        }
                                    }
                                    if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                                    {
                                        if (Profile.KioskIIIComm != null)
                                        {
                                            IDT_Device.cancelKIII();
                                        }
                                    }

                                    if (comm != null)
                                    {
                                        comm.resetSDKStatus();
                                        cardSwiped = comm.cardSwiped;
                                        comm.emvEvent = false;
                                        emvEvent = comm.emvEvent;
                                    }
                                    IDT_Device.resetSDKStatus(ident);
                                    Profile.DebugWriteLine(comm.ident, "Received MSR data", 0);
                                    if (resData != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(resData, 0, resData.Length);
                                        }
                                    }
                                    ;
                                    return;
                                }
                            }
                        }
                    }
                }

                if (emvEvent)
                {
                    //if protocol == 2 and not "0205" and not "0260", assume card removed
                    if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                    {
                        if (resData.Length > 10)
                        {
                            if (resData[10] != 0x60 && resData[10] != 0x61)
                            {
                                if (comm != null)
                                {
                                    comm.cardSwiped = true;
                                    cardSwiped = comm.cardSwiped;
                                    comm.emvEvent = false;
                                    emvEvent = comm.emvEvent;
                                }
                                forceReset = true;
                            }
                        }
                    }
                }

                if (sender == IDT_DEVICE_Types.IDT_DEVICE_AUDIO_MAC || sender == IDT_DEVICE_Types.IDT_DEVICE_ADYNAMO || sender == IDT_DEVICE_Types.IDT_DEVICE_TDYNAMO || sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA || sender == IDT_DEVICE_Types.IDT_DEVICE_DYNAMAX || sender == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO || sender == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO || sender == IDT_DEVICE_Types.IDT_DEVICE_MINISMARTII || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                {
                    if (comm != null)
                    {
                        if (ident != null && ident.Length == 0)
                        {
                            comm.resetSDKStatus();
                            cardSwiped = comm.cardSwiped;
                            comm.emvEvent = false;
                            emvEvent = comm.emvEvent;
                        }
                    }
                    forceReset = true;
                }

                if (creditdebit && protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && resData.Length > (14 + offset) && resData[10] == 0x83 && resData[11 + offset] == 0x00)
                {
                    IDT_Device.sendCallback(DeviceState.MenuItem, new byte[] { resData[14 + offset] }, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                    if (comm != null)
                    {
                        comm.creditdebitEvent = false;
                        creditdebit = comm.creditdebitEvent;
                    }
                    IDT_Device.resetSDKStatus(ident);
                    if (resData != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                    }
                    return;
                }

                if (pinpadEvent)
                {
                    if (resData.Length == 20 && resData[0] == 0x56 && resData[10] == 0x83 && resData[11] == 0x08)
                    {
                        IDT_Device.sendCallback(DeviceState.PINTimeout, null, transData, null, responseCode, ident);
                        if (comm != null)
                        {
                            comm.pinpadEvent = false;
                            pinpadEvent = comm.pinpadEvent;
                        }
                        IDT_Device.resetSDKStatus(ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        return;
                    }

                    transData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES;
                    if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && resData.Length == 35)
                    {
                        transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_PIN_DATA;
                        byte[] pinData = new byte[8];
                        Array.Copy(resData, 24, pinData, 0, 8);
                        transData.pin_pinblock = Common.getHexStringFromBytes(pinData);
                        byte[] ksnData = new byte[10];
                        Array.Copy(resData, 12, ksnData, 0, 10);
                        transData.pin_KSN = Common.getHexStringFromBytes(ksnData);
                        IDT_Device.resetSDKStatus(ident);
                        IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, responseCode, ident);
                        if (transData != null)
                        {
                            if (transData.msr_encTrack1 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                }
                            }
                            if (transData.msr_encTrack2 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                }
                            }
                            if (transData.msr_encTrack3 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                }
                            }
                            if (transData.emv_encryptedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                }
                            }
                            if (transData.emv_maskedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                }
                            }
                            if (transData.emv_unencryptedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                }
                            }
                            if (transData.msr_track1 != null)
                            {
                                transData.msr_track1 = "";
                            }
                            if (transData.msr_track2 != null)
                            {
                                transData.msr_track2 = "";
                            }
                            if (transData.msr_track3 != null)
                            {
                                transData.msr_track3 = "";
                            }
                        }
                        if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                        {
                            if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                            {
                                IDT_Device.cancelSP("");
                            }
                        }
                        if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                        {
                            if (Profile.KioskIIIComm != null)
                            {
                                IDT_Device.cancelKIII();
                            }
                        }
                        if (comm != null)
                        {
                            comm.pinpadEvent = false;
                            pinpadEvent = comm.pinpadEvent;
                        }
                        IDT_Device.resetSDKStatus(ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        return;
                    }

                    if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && resData.Length == 12)
                    {
                        transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_PIN_DATA;
                        IDT_Device.resetSDKStatus(ident);
                        if (resData[4] == 0x67 && resData[5] == 0x46)
                        {
                            IDT_Device.sendCallback(DeviceState.PINCancelled, null, transData, null, responseCode, ident);
                        }
                        else
                        {
                            IDT_Device.sendCallback(DeviceState.PINTimeout, null, transData, null, responseCode, ident);
                        }
                        if (comm != null)
                        {
                            comm.pinpadEvent = false;
                            pinpadEvent = comm.pinpadEvent;
                        }
                        IDT_Device.resetSDKStatus(ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        return;
                    }

                    if (Common.getHexStringFromBytes(resData).Equals("0204000657465047f303"))
                    {
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        return;
                    }

                    if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && resData.Length > 14)
                    {
                        if (resData[10] == 0x81 || resData[10] == 0x83)
                        {
                            if (resData[11 + offset] == 0x00)
                            {
                                transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_PIN_DATA;
                                int pinExtra = 0;
                                if (resData[13 + offset] == 0x30)
                                {
                                    transData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;
                                    pinExtra = 16;
                                }
                                transData.pin_pinblock = Common.byteToString(resData, 14 + offset, 16 + pinExtra);
                                transData.pin_KSN = Common.byteToString(resData, 14 + offset + 16 + pinExtra, 16);
                                IDT_Device.resetSDKStatus(ident);
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, responseCode, ident);
                                if (transData != null)
                                {
                                    if (transData.msr_encTrack1 != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                        }
                                    }
                                    if (transData.msr_encTrack2 != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                        }
                                    }
                                    if (transData.msr_encTrack3 != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                        }
                                    }
                                    if (transData.emv_encryptedTags != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                        }
                                    }
                                    if (transData.emv_maskedTags != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                        }
                                    }
                                    if (transData.emv_unencryptedTags != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                        }
                                    }
                                    if (transData.msr_track1 != null)
                                    {
                                        transData.msr_track1 = "";
                                    }
                                    if (transData.msr_track2 != null)
                                    {
                                        transData.msr_track2 = "";
                                    }
                                    if (transData.msr_track3 != null)
                                    {
                                        transData.msr_track3 = "";
                                    }
                                }
                                if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                                {
                                    if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                    {
                                        IDT_Device.cancelSP("");
                                    }
                                }
                                if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                                {
                                    if (Profile.KioskIIIComm != null)
                                    {
                                        IDT_Device.cancelKIII();
                                    }
                                }
                                if (comm != null)
                                {
                                    comm.pinpadEvent = false;
                                    pinpadEvent = comm.pinpadEvent;
                                }
                                IDT_Device.resetSDKStatus(ident);
                                if (resData != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(resData, 0, resData.Length);
                                    }
                                }
                                return;
                            }
                        }
                    }

                    if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && resData.Length > 14 && resData[10] == 0x62 && resData[11 + offset] == 0x00)
                    {
                        if (resData[13] == 0x02)
                        {
                            IDT_Device.sendCallback(DeviceState.PINpadKeypress, new byte[] { resData[15] }, null, null, responseCode, ident);
                            if (comm != null)
                            {
                                comm.pinpadEvent = false;
                                pinpadEvent = comm.pinpadEvent;
                            }
                            IDT_Device.resetSDKStatus(ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            return;
                        }

                        if (resData[13] == 0x11 || resData[13] == 0x10)
                        {
                            transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_PIN_DATA;
                            int keyLength = 16;
                            for (int k = 0; k < 16; k++)
                            {
                                if (resData[15 + k] == 0x46)
                                {
                                    keyLength = k;
                                    k = 16;
                                }
                            }
                            if (resData[14 + offset] == 0x00 && (resData[15 + offset] == 0x00 || resData[15 + offset] == 0x01))
                            {
                                Profile.DebugWriteLine(comm.ident, "Key Entry", 0);
                                int entryLength = resData[13 + offset] + resData[12 + offset] * 256 - 2;
                                transData.pin_KeyEntry = Common.byteToString(resData, 16 + offset, entryLength);
                            }
                            else
                            {
                                transData.pin_KeyEntry = Common.byteToString(resData, 15 + offset, keyLength);
                            }
                            IDT_Device.resetSDKStatus(ident);
                            IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, responseCode, ident);
                            if (transData != null)
                            {
                                if (transData.msr_encTrack1 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                    }
                                }
                                if (transData.msr_encTrack2 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                    }
                                }
                                if (transData.msr_encTrack3 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                    }
                                }
                                if (transData.emv_encryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                    }
                                }
                                if (transData.emv_maskedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                    }
                                }
                                if (transData.emv_unencryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                    }
                                }
                                if (transData.msr_track1 != null)
                                {
                                    transData.msr_track1 = "";
                                }
                                if (transData.msr_track2 != null)
                                {
                                    transData.msr_track2 = "";
                                }
                                if (transData.msr_track3 != null)
                                {
                                    transData.msr_track3 = "";
                                }
                            }
                            if (comm != null)
                            {
                                comm.pinpadEvent = false;
                                pinpadEvent = comm.pinpadEvent;
                            }
                            IDT_Device.resetSDKStatus(ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            return;
                        }

                        transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_PIN_DATA;
                        int ksnExtra = 0;
                        int pinBlockExtra = 0;
                        transData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES;
                        if (resData[13 + offset] == 0x39)
                        {
                            transData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;
                            ksnExtra = 4;
                            pinBlockExtra = 16;
                        }
                        if (resData[14 + offset] == 0x00 && (resData[15 + offset] == 0x00 || resData[15 + offset] == 0x01))
                        {
                            Profile.DebugWriteLine(comm.ident, "Key Entry", 0);
                            int entryLength = resData[13 + offset] + resData[12 + offset] * 256 - 2;
                            transData.pin_KeyEntry = Common.byteToString(resData, 16 + offset, entryLength);
                        }
                        else
                        {
                            transData.pin_pinblock = Common.byteToString(resData, 15 + offset + 20 + ksnExtra, 16 + pinBlockExtra);
                            transData.pin_KSN = Common.byteToString(resData, 15 + offset, 20 + ksnExtra);
                        }
                        IDT_Device.resetSDKStatus(ident);
                        IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, responseCode, ident);
                        if (transData != null)
                        {
                            if (transData.msr_encTrack1 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                }
                            }
                            if (transData.msr_encTrack2 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                }
                            }
                            if (transData.msr_encTrack3 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                }
                            }
                            if (transData.emv_encryptedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                }
                            }
                            if (transData.emv_maskedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                }
                            }
                            if (transData.emv_unencryptedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                }
                            }
                            if (transData.msr_track1 != null)
                            {
                                transData.msr_track1 = "";
                            }
                            if (transData.msr_track2 != null)
                            {
                                transData.msr_track2 = "";
                            }
                            if (transData.msr_track3 != null)
                            {
                                transData.msr_track3 = "";
                            }
                        }
                        if (comm != null)
                        {
                            comm.pinpadEvent = false;
                            pinpadEvent = comm.pinpadEvent;
                        }
                        IDT_Device.resetSDKStatus(ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        return;
                    }

                    if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && resData.Length > 14 && resData[10] == 0x62 && resData[11 + offset] == 0x0A)
                    {
                        IDT_Device.resetSDKStatus(ident);
                        if (resData[13] == 0x01)
                        {
                            IDT_Device.sendCallback(DeviceState.PINFail, new byte[] { resData[14] }, null, null, RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT, ident);
                            if (comm != null)
                            {
                                comm.pinpadEvent = false;
                                pinpadEvent = comm.pinpadEvent;
                            }
                            IDT_Device.resetSDKStatus(ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            return;
                        }
                    }

                    if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && resData.Length > 14 && resData[10] == 0x62 && resData[11 + offset] == 0x08)
                    {
                        IDT_Device.resetSDKStatus(ident);
                        IDT_Device.sendCallback(DeviceState.PINTimeout, null, null, null, RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT, ident);
                        if (comm != null)
                        {
                            comm.pinpadEvent = false;
                            pinpadEvent = comm.pinpadEvent;
                        }
                        IDT_Device.resetSDKStatus(ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        return;
                    }

                    if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && resData.Length > 14 && resData[10] == 0x62 && resData[11 + offset] == 0x0C)
                    {
                        IDT_Device.resetSDKStatus(ident);
                        IDT_Device.sendCallback(DeviceState.PINFail, new byte[] { 0x0C }, null, null, RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT, ident);
                        if (comm != null)
                        {
                            comm.pinpadEvent = false;
                            pinpadEvent = comm.pinpadEvent;
                        }
                        IDT_Device.resetSDKStatus(ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        return;
                    }

                    if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && resData.Length > (11 + offset))
                    {
                        if (resData[10] == 0x81 || resData[10] == 0x83)
                        {
                            if (resData[11 + offset] == 0x0A)
                            {
                                IDT_Device.resetSDKStatus(ident);
                                IDT_Device.sendCallback(DeviceState.PINCancelled, null, transData, null, responseCode, ident);
                                if (comm != null)
                                {
                                    comm.pinpadEvent = false;
                                    pinpadEvent = comm.pinpadEvent;
                                }
                                IDT_Device.resetSDKStatus(ident);
                                if (resData != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(resData, 0, resData.Length);
                                    }
                                }
                                return;
                            }
                        }
                    }

                    if (resData[0] != 0x02 && resData[resData.Length - 1] != 0x03)
                    {
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        return;
                    }

                    if (resData.Length == 43 || resData.Length == 24 || resData.Length == 9 || resData.Length == 8)
                    {
                        transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_PIN_DATA;
                        if (resData.Length == 43)
                        {
                            transData.pin_KSN = Common.byteToString(resData, 4, 20);
                            transData.pin_pinblock = Common.byteToString(resData, 24, 16);
                        }
                        else if (resData.Length == 24)
                        {
                            string hexData = Common.getHexStringFromBytes(resData);
                            transData.pin_KeyEntry = hexData.Substring(10, resData[4]);
                        }
                        else
                        {
                            transData.pin_KeyEntry = Common.byteToString(resData, 4, resData.Length - 7);
                        }
                        IDT_Device.resetSDKStatus(ident);
                        IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, responseCode, ident);
                        if (transData != null)
                        {
                            if (transData.msr_encTrack1 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                }
                            }
                            if (transData.msr_encTrack2 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                }
                            }
                            if (transData.msr_encTrack3 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                }
                            }
                            if (transData.emv_encryptedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                }
                            }
                            if (transData.emv_maskedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                }
                            }
                            if (transData.emv_unencryptedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                }
                            }
                            if (transData.msr_track1 != null)
                            {
                                transData.msr_track1 = "";
                            }
                            if (transData.msr_track2 != null)
                            {
                                transData.msr_track2 = "";
                            }
                            if (transData.msr_track3 != null)
                            {
                                transData.msr_track3 = "";
                            }
                        }
                        if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                        {
                            if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                            {
                                IDT_Device.cancelSP("");
                            }
                        }
                        if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                        {
                            if (Profile.KioskIIIComm != null)
                            {
                                IDT_Device.cancelKIII();
                            }
                        }
                        if (comm != null)
                        {
                            comm.pinpadEvent = false;
                            pinpadEvent = comm.pinpadEvent;
                        }
                        IDT_Device.resetSDKStatus(ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        return;
                    }
                }

                Profile.DebugWriteLine(comm.ident, "processReceivedData step2", 0);
                if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000 && resData.Length > 10 && (resData[0] & 0x80) == 0x80)
                {
                    if (comm != null)
                    {
                        comm.cardSwiped = true;
                        cardSwiped = comm.cardSwiped;
                    }
                }

                //track speed sized manual card capture
                if ((sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_SPECTRUM)
                    && resData.Length > 10)
                {
                    if (resData[4] == 0x00 && (resData[5] == 0x11 || resData[5] == 0x07))
                    {
                        IDT_Device.resetSDKStatus(ident);

                        if (comm._ledStatus > 0) // if the previous status > 0; we need to toggle LED to solid green here;
                        {
                            comm.bypassCheck = true;
                            comm.bypassCheck = true;
                            IDT_Device.SharedController.device_controlLED_ICC(0, 0, comm.ident);
                            comm._ledStatus = 0;
                        }

                        forceReset = emvEvent;
                        if (comm != null)
                        {
                            comm.cardSwiped = true;
                            cardSwiped = comm.cardSwiped;
                            comm.emvEvent = false;
                            emvEvent = comm.emvEvent;
                        }
                        if (resData[5] == 0x11 || resData[5] == 0x07)
                        {
                            //assume card swiped
                            if (resData[6] != 0x06 && sender != IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_SPECTRUM)
                            {
                                transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_SWIPE_NON_ICC;
                                if (resData[5] == 0x11)
                                {
                                    transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_FALLBACK_TO_MSR;
                                }
                                transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;

                                IDTTransactionData _transData = null;
                                String captureFields = "9F399F029F039F359F1E9A9C9F339F15";
                                if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_SPECTRUM && comm.pid == IDT_DEVICE_PID.DEVICE_PID_KIOSK_ACCESS_SPECTRUM)
                                {
                                    captureFields = "DF4ADF4BDF4CDF34DF4F";
                                }

                                // bring back the transaction record (SRED workaround)
                                IDT_Device.resetSDKStatus(ident);
                                IDT_Device.SharedController.emv_retrieveTransactionResult(Common.getByteArray(captureFields), ref _transData, comm.ident);
                                if (_transData != null && _transData.emv_unencryptedTags != null)
                                {
                                    transData.emv_unencryptedTags = new byte[resData.Length - 9 + _transData.emv_unencryptedTags.Length];
                                    Array.Copy(resData, 6, transData.emv_unencryptedTags, 0, resData.Length - 9);
                                    Array.Copy(_transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags, resData.Length - 9, _transData.emv_unencryptedTags.Length);
                                    Array.Clear(_transData.emv_unencryptedTags, 0, _transData.emv_unencryptedTags.Length);
                                }
                                else
                                {
                                    transData.emv_unencryptedTags = new byte[resData.Length - 9];
                                    Array.Copy(resData, 6, transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                }

                                if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_SPECTRUM && comm.pid == IDT_DEVICE_PID.DEVICE_PID_KIOSK_ACCESS_SPECTRUM)
                                {
                                    checkTTK(ref transData);
                                }


                                if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA && comm.pid == IDT_DEVICE_PID.DEVICE_PID_KIOSK_ACCESS_REGATTA)
                                {
                                    checkTTK(ref transData);
                                }

                                IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                                if (transData != null)
                                {
                                    if (transData.msr_encTrack1 != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                        }
                                    }
                                    if (transData.msr_encTrack2 != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                        }
                                    }
                                    if (transData.msr_encTrack3 != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                        }
                                    }
                                    if (transData.emv_encryptedTags != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                        }
                                    }
                                    if (transData.emv_maskedTags != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                        }
                                    }
                                    if (transData.emv_unencryptedTags != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                        }
                                    }
                                    if (transData.msr_track1 != null)
                                    {
                                        transData.msr_track1 = "";
                                    }
                                    if (transData.msr_track2 != null)
                                    {
                                        transData.msr_track2 = "";
                                    }
                                    if (transData.msr_track3 != null)
                                    {
                                        transData.msr_track3 = "";
                                    }
                                }

                                if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                                {
                                    if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                    {
                                        IDT_Device.cancelSP("");
                                    }
                                }
                                if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                                {
                                    if (Profile.KioskIIIComm != null)
                                    {
                                        IDT_Device.cancelKIII();
                                    }
                                }
                                IDT_Device.resetSDKStatus(ident);
                                if (resData != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(resData, 0, resData.Length);
                                    }
                                }
                                ;
                                return;
                            }
                        }

                        int skip = 0;
                        transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_SWIPE_NON_ICC;
                        if (resData[5] == 0x11)
                        {
                            transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_FALLBACK_TO_MSR;
                            skip = 1;
                        }
                        byte[] fallbackData = new byte[resData.Length - 10 - skip];
                        if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_SPECTRUM || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                        {
                            skip = 2;
                            fallbackData = new byte[resData[7] + resData[8] * 256];
                        }
                        if (fallbackData.Length == 0 || !isWithin(resData, 7 + skip, fallbackData.Length))
                        {
                            IDT_Device.resetSDKStatus(ident);
                            return;
                        }
                        Array.Copy(resData, 7 + skip, fallbackData, 0, fallbackData.Length);
                        resData = new byte[fallbackData.Length];
                        transData.msr_rawData = new byte[fallbackData.Length];
                        Array.Copy(fallbackData, resData, resData.Length);
                        Array.Copy(fallbackData, transData.msr_rawData, transData.msr_rawData.Length);
                        if ((resData[0] & 0x80) == 0x80)
                        {
                            byte[] parseData = new byte[resData.Length];
                            Array.Copy(resData, parseData, parseData.Length);
                            if (IDT_Device.allowEncrypt)
                            {
                                for (int i = 0; i < parseData.Length; i++)
                                {
                                    parseData[i] = (byte)(parseData[i] ^ 0x55);
                                }
                            }
                            Common.parserEnhancedEncryptionMSRFormat(transData, resData, true);
                        }
                        else
                        {
                            parserPlaintextNGAMSRFormat(transData, resData);
                        }
                        transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;
                        Profile.DebugWriteLine(comm.ident, "Fallback Data", 0);
                        IDT_Device.resetSDKStatus(ident);
                        if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_SPECTRUM && comm.pid == IDT_DEVICE_PID.DEVICE_PID_KIOSK_ACCESS_SPECTRUM)
                        {
                            checkTTK(ref transData);
                        }
                        if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA && comm.pid == IDT_DEVICE_PID.DEVICE_PID_KIOSK_ACCESS_REGATTA)
                        {
                            checkTTK(ref transData);
                        }
                        if (processFastEMV(ref transData))
                        {
                            return;
                        }
                        IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        if (transData != null)
                        {
                            if (transData.msr_encTrack1 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                }
                            }
                            if (transData.msr_encTrack2 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                }
                            }
                            if (transData.msr_encTrack3 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                }
                            }
                            if (transData.emv_encryptedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                }
                            }
                            if (transData.emv_maskedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                }
                            }
                            if (transData.emv_unencryptedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                }
                            }
                            if (transData.msr_track1 != null)
                            {
                                transData.msr_track1 = "";
                            }
                            if (transData.msr_track2 != null)
                            {
                                transData.msr_track2 = "";
                            }
                            if (transData.msr_track3 != null)
                            {
                                transData.msr_track3 = "";
                            }
                        }
                        if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                        {
                            if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                            {
                                IDT_Device.cancelSP("");
                            }
                        }
                        if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                        {
                            if (Profile.KioskIIIComm != null)
                            {
                                IDT_Device.cancelKIII();
                            }
                        }
                        IDT_Device.resetSDKStatus(ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        return;
                    }
                }

                if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000 || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000_6 || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000_12 || sender == IDT_DEVICE_Types.IDT_DEVICE_ADYNAMO ||
                    sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA || sender == IDT_DEVICE_Types.IDT_DEVICE_TDYNAMO || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_MOB ||
                    sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_SPECTRUM || sender == IDT_DEVICE_Types.IDT_DEVICE_MINISMARTII || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA)
                {
                    if (resData.Length > 10)
                    {
                        if (resData[0] == 0x01 || resData[0] == 0x03)
                        {
                            if (resData[1] == 0x00 && comm != null)
                            {
                                comm.cardSwiped = true;
                                cardSwiped = comm.cardSwiped;
                            }
                        }
                    }
                }

                if (resData.Length == 20 && resData[11] == 0x08)
                {
                    Profile.DebugWriteLine(comm.ident, "processReceivedData step9", 0);
                    IDT_Device.resetSDKStatus(ident);
                    IDT_Device.sendCallback(DeviceState.CommandTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                    if (resData != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                    }
                    ;
                    return;
                }

                if ((resData.Length == 1 && resData[0] == 0x15) || (resData.Length == 9 && resData[3] == 0x15 && resData[5] == 0x03))
                {
                    if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA)
                    {
                        if (comm._ledStatus > 0)
                        {
                            IDT_Device.resetSDKStatus(comm.ident);
                            comm.bypassCheck = true;
                            IDT_Device.SharedController.device_controlLED_ICC(2, 500, comm.ident);
                            comm._ledStatus = 2;
                            //start thead to monitor card removal status;
                            comm.bypassCheck = true;
                            Task.Factory.StartNew(() => IDT_Device.SharedController.device_listenForCardRemoval(comm.ident));
                            IDT_Device.sendCallback(DeviceState.CommandTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                            comm.bypassCheck = true;
                            IDT_Device.SharedController.emv_cancelTransaction(comm.ident);
                        }
                    }

                    if (cardSwiped || manual)
                    {
                        IDT_Device.resetSDKStatus(ident);
                        IDT_Device.sendCallback(DeviceState.SwipeCanceled, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        comm.bypassCheck = true;
                        IDT_Device.SharedController.msr_cancelMSRSwipe(comm.ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        ;
                        return;
                    }
                    else if (emvEvent)
                    {
                        Profile.DebugWriteLine(comm.ident, "processReceivedData step3", 0);
                        IDT_Device.resetSDKStatus(ident);
                        IDT_Device.sendCallback(DeviceState.SwipeTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        comm.bypassCheck = true;
                        IDT_Device.SharedController.emv_cancelTransaction(comm.ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        ;
                        return;
                    }

                    Profile.DebugWriteLine(comm.ident, "processReceivedData step3", 0);
                    IDT_Device.resetSDKStatus(ident);
                    IDT_Device.sendCallback(DeviceState.SwipeTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                    if (resData != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                    }
                    ;
                    return;
                }

                if (resData.Length == 1 && resData[0] == 0x83)
                {
                    if (cardSwiped)
                    {
                        IDT_Device.resetSDKStatus(comm.ident);

                        if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA)
                        {
                            if (comm._ledStatus > 0)
                            {
                                comm.bypassCheck = true;
                                comm.bypassCheck = true;
                                IDT_Device.SharedController.device_controlLED_ICC(2, 500, comm.ident);
                                comm._ledStatus = 2;
                                //start thead to monitor card removal status;
                                comm.bypassCheck = true;
                                Task.Factory.StartNew(() => IDT_Device.SharedController.device_listenForCardRemoval(comm.ident));
                            }

                        }

                        comm.bypassCheck = true;
                        IDT_Device.SharedController.msr_cancelMSRSwipe(comm.ident);
                        IDT_Device.sendCallback(DeviceState.SwipeCanceled, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        ;
                        return;
                    }
                }

                Profile.DebugWriteLine(comm.ident, "processReceivedData step4", 0);
                if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000 || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000_6 || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000_12 || sender == IDT_DEVICE_Types.IDT_DEVICE_MINISMARTII || sender == IDT_DEVICE_Types.IDT_DEVICE_TDYNAMO || sender == IDT_DEVICE_Types.IDT_DEVICE_ADYNAMO || sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                {
                    if (resData.Length > (14 + offset) && resData[10] == 0x03 && resData[11 + offset] == 0x00)
                    {
                        //IPP350 response to "Get PED Tag" request;
                        int dataSize = resData[12 + offset] * 256 + resData[13 + offset];
                        if (!isWithin(resData, 14 + offset, dataSize))
                        {
                            IDT_Device.resetSDKStatus(ident);
                            return;
                        }
                        byte[] returnTags = new byte[dataSize];
                        Array.Copy(resData, 14 + offset, returnTags, 0, dataSize);

                        IDT_Device.resetSDKStatus(ident);
                        Dictionary<string, Dictionary<string, string>>[] kskidKid = Common.processTLVByFFE4(returnTags, comm.ident);
                        if (kskidKid.Count() > 0)
                        {
                            foreach (Dictionary<string, Dictionary<string, string>> kid in kskidKid)
                            {
                                Dictionary<string, string> unencrypted = null;
                                if (kid.TryGetValue("unencrypted", out unencrypted))
                                {
                                    IDT_Device.sendCallback(DeviceState.DeviceMessage, Common.encodeTags(unencrypted), null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                                }
                            }
                        }

                        if (comm != null)
                        {
                            comm.resetSDKStatus();
                            cardSwiped = comm.cardSwiped;
                            comm.emvEvent = false;
                            emvEvent = comm.emvEvent;
                        }
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        ;
                        return;
                    }
                }

                if (emvEvent || forceReset || manual)
                {

                    Profile.DebugWriteLine(comm.ident, "processReceivedData step5", 0);
                    if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_MOB)
                    {
                        transData.isCTLS = 1;
                        if (resData.Length < 4 || !isWithin(resData, 4, resData[2] + resData[3] * 256 - 3))
                        {
                            IDT_Device.resetSDKStatus(ident);
                            return;
                        }
                        transData.ctlsApplication = (CTLS_APPLICATION)resData[1];

                        byte[] tlvArray = new byte[resData[2] + resData[3] * 256 - 3];
                        for (int i = 0; i < tlvArray.Length; i++)
                        {
                            tlvArray[i] = resData[4 + i];
                        }

                        if (IDT_Device.allowEncrypt)
                        {
                            for (int i = 0; i < tlvArray.Length; i++)
                            {
                                tlvArray[i] = (byte)(tlvArray[i] ^ 0x55);
                            }
                        }

                        Dictionary<string, string> unencryptedDict = Common.processTLVUnencrypted(tlvArray, true);

                        if (IDT_Device.allowEncrypt)
                        {
                            for (int i = 0; i < tlvArray.Length; i++)
                            {
                                tlvArray[i] = (byte)(tlvArray[i] ^ 0x55);
                            }
                        }
                        Profile.processTLVStream(tlvArray, ref transData, true);
                        if (tlvArray != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(tlvArray, 0, tlvArray.Length);
                            }
                        }
                        ;

                        String track1string = "";
                        if (unencryptedDict.TryGetValue("1F11", out track1string))
                        {
                            byte[] trackData = Common.getByteArray(track1string);
                            transData.msr_track1 = System.Text.Encoding.UTF8.GetString(trackData);
                            transData.msr_track1Length = transData.msr_track1.Length;
                        }

                        String track2string = "";
                        if (unencryptedDict.TryGetValue("1F12", out track2string))
                        {
                            byte[] trackData = Common.getByteArray(track2string);
                            transData.msr_track2 = System.Text.Encoding.UTF8.GetString(trackData);
                            transData.msr_track2Length = transData.msr_track2.Length;
                            String[] split = Common.Split(transData.msr_track2, '=');
                            if (split.Length > 1)
                            {
                                char serviceCode = split[1][4];
                                if (serviceCode == '2' || serviceCode == '6')
                                {
                                    transData.iccPresent = 1;
                                }

                                if (transData.iccPresent == 0)
                                {
                                    transData.iccPresent = 2;
                                }
                            }
                        }

                        if (comm != null)
                        {
                            comm.emvEvent = false;
                            emvEvent = comm.emvEvent;
                        }
                        transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;

                        Byte[] recvData = null;
                        comm.bypassCheck = true;
                        if (IDT_Device.SharedController.device_sendDataCommand("7E26", true, ref recvData, comm.ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            if (recvData != null)
                            {
                                if (recvData.Length == 2)
                                {
                                    if (recvData[1] == 0x81)
                                    {
                                        recvData[1] = 0x03;
                                    }
                                    if (recvData[1] == 0x82)
                                    {
                                        recvData[1] = 0x00;
                                    }
                                    if (recvData[1] == 0x84)
                                    {
                                        recvData[1] = 0x04;
                                    }
                                }

                                transData.emv_resultCode = (EMV_RESULT_CODE)recvData[1];
                            }
                        }
                        IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                        if (transData != null)
                        {
                            if (transData.msr_encTrack1 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                }
                            }
                            if (transData.msr_encTrack2 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                }
                            }
                            if (transData.msr_encTrack3 != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                }
                            }
                            if (transData.emv_encryptedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                }
                            }
                            if (transData.emv_maskedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                }
                            }
                            if (transData.emv_unencryptedTags != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                }
                            }
                            if (transData.msr_track1 != null)
                            {
                                transData.msr_track1 = "";
                            }
                            if (transData.msr_track2 != null)
                            {
                                transData.msr_track2 = "";
                            }
                            if (transData.msr_track3 != null)
                            {
                                transData.msr_track3 = "";
                            }
                        }

                        if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                        {
                            if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                            {
                                IDT_Device.cancelSP("");
                            }
                        }
                        if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                        {
                            if (Profile.KioskIIIComm != null)
                            {
                                IDT_Device.cancelKIII();
                            }
                        }

                        IDT_Device.resetSDKStatus(ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        ;
                        return;
                    }
                    else if (!IDT_Device.IsEligible(resData) && (protocol != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && sender != IDT_DEVICE_Types.IDT_DEVICE_VP3300 && sender != IDT_DEVICE_Types.IDT_DEVICE_VP3300 && sender != IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA))
                    {
                        IDT_Device.sendCallback(DeviceState.TransactionFailed, null, null, null, RETURN_CODE.RETURN_CODE_EMV_FAILED, ident);
                        if (comm != null)
                        {
                            comm.emvEvent = false;
                            emvEvent = comm.emvEvent;
                        }
                        IDT_Device.resetSDKStatus(ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        ;
                        return;
                    }

                    if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800)
                    {
                        Profile.DebugWriteLine(comm.ident, "processReceivedData VP8800", 0);
                        if (resData.Length > (13 + offset))
                        {
                            responseCode = (RETURN_CODE)(3328 + resData[11 + offset]);
                        }

                        if (resData[12 + offset] == 0x00 && resData[13 + offset] == 0x00 && resData[11 + offset] != 0x31 && resData[11 + offset] != 0x32) //non Military or Reversal
                        {
                            if (responseCode == RETURN_CODE.RETURN_CODE_EMV_OFFLINE_DECLINED)
                            {
                                if (comm._allowFallback || comm.isFastEMV)
                                {
                                    IDT_Device.resetSDKStatus(ident);

                                    comm.isSMFallback = true;

                                    comm._bypassCompletion = false;
                                    if (resData != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(resData, 0, resData.Length);
                                        }
                                    }

                                    comm.bypassCheck = true;
                                    IDT_Device.SharedController.device_startTransaction(comm.__amount, comm.__amtOther, comm.__exponent, comm.__type, comm.__timeout, comm.__tags, comm.__options, comm.__isFastEMV, 1, comm.ident);
                                    return;
                                }
                            }
                            if (responseCode == RETURN_CODE.RETURN_CODE_EMV_FALLBACK && comm._allowFallback)
                            {
                                IDT_Device.resetSDKStatus(ident);

                                comm._bypassCompletion = false;
                                if (resData != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(resData, 0, resData.Length);
                                    }
                                }

                                comm.bypassCheck = true;
                                IDT_Device.SharedController.device_startTransaction(comm.__amount, comm.__amtOther, comm.__exponent, comm.__type, comm.__timeout, comm.__tags, comm.__options, comm.__isFastEMV, 2, comm.ident);
                                return;
                            }

                            if (!comm._bypassCompletion)
                            {
                                IDT_Device.sendCallback(DeviceState.TransactionFailed, null, null, null, responseCode, ident);
                            }
                            IDT_Device.resetSDKStatus(ident);
                            comm._bypassCompletion = false;
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }

                            return;
                        }

                        if (resData[11 + offset] == 0x30 || resData[11 + offset] == 0x59) //Military or Pending
                        {
                            if (resData[11 + offset] == 0x59)
                            {
                                transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_ADVISE_REQUIRED;
                                if (comm._autoAuthenticate)
                                {
                                    if (resData != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(resData, 0, resData.Length);
                                        }
                                    }
                                    if (transData != null)
                                    {
                                        if (transData.emv_unencryptedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                            }
                                        }
                                        if (transData.emv_encryptedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                            }
                                        }
                                        if (transData.emv_maskedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                            }
                                        }
                                    }
                                    Task.Factory.StartNew(() => threadAuthenticate());
                                    return;
                                }
                            }
                            else
                            {
                                transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED;
                            }


                            int pos = 1;
                            if (!isWithin(resData, 14 + offset, resData[12 + offset] * 256 + resData[13 + offset]))
                            {
                                IDT_Device.resetSDKStatus(ident);
                                return;
                            }
                            transData.msr_rawData = new byte[resData[12 + offset] * 256 + resData[13 + offset]];
                            Array.Copy(resData, 14 + offset, transData.msr_rawData, 0, transData.msr_rawData.Length);
                            transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;

                            if (resData[14 + offset] == 0x08)
                            {
                                transData.emv_encipheredOnlinePIN = new byte[8];
                                Array.Copy(resData, 15 + offset, transData.emv_encipheredOnlinePIN, 0, 8);
                                pos += 8;
                            }
                            if (pos < transData.msr_rawData.Length)
                            {
                                byte[] uniPayArray = new byte[transData.msr_rawData.Length - pos];
                                Array.Copy(transData.msr_rawData, pos, uniPayArray, 0, uniPayArray.Length);

                                if (IDT_Device.allowEncrypt)
                                {
                                    for (int i = 0; i < uniPayArray.Length; i++)
                                    {
                                        uniPayArray[i] = (byte)(uniPayArray[i] ^ 0x55);
                                    }
                                }
                                Profile.processTLVStream(uniPayArray, ref transData, true);
                            }

                            if (transData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_ADVISE_REQUIRED)
                            {
                                if (comm._autoAuthenticate || comm.isFastEMV)
                                {
                                    if (resData != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(resData, 0, resData.Length);
                                        }
                                    }
                                    if (transData != null)
                                    {
                                        if (transData.emv_unencryptedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                            }
                                        }
                                        if (transData.emv_encryptedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                            }
                                        }
                                        if (transData.emv_maskedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                            }
                                        }
                                    }
                                    firstGenACTags = null;
                                    Profile.DebugWriteLine(comm.ident, "Auto Authenticate Executing", 0);

                                    Task.Factory.StartNew(() => threadAuthenticate());
                                    return;
                                }
                            }

                            if (transData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED)
                            {
                                if (comm.isFastEMV)
                                {
                                    if (resData != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(resData, 0, resData.Length);
                                        }
                                    }
                                    if (transData != null)
                                    {
                                        if (transData.emv_unencryptedTags != null && transData.emv_unencryptedTags.Length > 0)
                                        {
                                            firstGenACTags = new byte[transData.emv_unencryptedTags.Length];
                                            Array.Copy(transData.emv_unencryptedTags, firstGenACTags, firstGenACTags.Length);
                                        }

                                        if (transData.emv_unencryptedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                            }
                                        }
                                        if (transData.emv_encryptedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                            }
                                        }
                                        if (transData.emv_maskedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                            }
                                        }
                                    }

                                    Profile.DebugWriteLine(comm.ident, "Auto Complete Executing", 0);
                                    Task.Factory.StartNew(() => threadComplete());

                                    return;
                                }
                            }
                            if (comm.isFastEMV && transData != null)
                            {
                                IDT_Device.resetSDKStatus(ident);
                                if (processFastEMV(ref transData))
                                {
                                    return;
                                }
                            }

                            if (!comm._bypassCompletion)
                            {
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, responseCode, ident);
                            }
                            else
                            {
                                IDTTransactionData transData2 = new IDTTransactionData(null);
                                transData2.Base64 = Convert.ToBase64String(resData, 0, resData.Length);
                                transData2.Event = transData.Event;
                                transData2.emv_resultCode = transData.emv_resultCode;
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, transData2, null, responseCode, ident);
                            }
                            if (transData != null)
                            {
                                if (transData.msr_encTrack1 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                    }
                                }
                                if (transData.msr_encTrack2 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                    }
                                }
                                if (transData.msr_encTrack3 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                    }
                                }
                                if (transData.emv_encryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                    }
                                }
                                if (transData.emv_maskedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                    }
                                }
                                if (transData.emv_unencryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                    }
                                }
                                if (transData.msr_track1 != null)
                                {
                                    transData.msr_track1 = "";
                                }
                                if (transData.msr_track2 != null)
                                {
                                    transData.msr_track2 = "";
                                }
                                if (transData.msr_track3 != null)
                                {
                                    transData.msr_track3 = "";
                                }
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                {
                                    IDT_Device.cancelSP("");
                                }
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (Profile.KioskIIIComm != null)
                                {
                                    IDT_Device.cancelKIII();
                                }
                            }
                            comm._bypassCompletion = false;
                            IDT_Device.resetSDKStatus(ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            ;
                            return;
                        }

                        if (resData[11 + offset] == 0x31 || resData[11 + offset] == 0x32 ||
                            resData[11 + offset] == 0x34 || resData[11 + offset] == 0x35 ||
                            resData[11 + offset] == 0x36)
                        {
                            switch (resData[11 + offset])
                            {
                                case 0x31:
                                    transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED_OFFLINE;
                                    break;
                                case 0x32:
                                    transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED_OFFLINE;
                                    break;
                                case 0x33:
                                    transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_ADVISE_REQUIRED;
                                    transData.emv_hasAdvise = true;
                                    break;
                                case 0x34:
                                    transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_REVERSAL_REQUIRED;
                                    transData.emv_hasReversal = true;
                                    break;
                                case 0x35:
                                    transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_ADVISE_REVERSAL_REQUIRED;
                                    transData.emv_hasAdvise = true;
                                    transData.emv_hasReversal = true;
                                    break;
                                case 0x36:
                                    transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_NO_ADVISE_REVERSAL_REQUIRED;
                                    break;

                            }
                            if (!isWithin(resData, 14 + offset, resData[12 + offset] * 256 + resData[13 + offset]))
                            {
                                IDT_Device.resetSDKStatus(ident);
                                return;
                            }
                            transData.msr_rawData = new byte[resData[12 + offset] * 256 + resData[13 + offset]];
                            Array.Copy(resData, 14 + offset, transData.msr_rawData, 0, transData.msr_rawData.Length);
                            transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;

                            byte[] uniPayArray = new byte[transData.msr_rawData.Length];
                            Array.Copy(transData.msr_rawData, uniPayArray, uniPayArray.Length);

                            if (IDT_Device.allowEncrypt)
                            {
                                for (int i = 0; i < uniPayArray.Length; i++)
                                {
                                    uniPayArray[i] = (byte)(uniPayArray[i] ^ 0x55);
                                }
                            }
                            Profile.processTLVStream(uniPayArray, ref transData, true);

                            if (!comm._bypassCompletion)
                            {
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, responseCode, ident);
                            }
                            else
                            {
                                IDTTransactionData transData2 = new IDTTransactionData(null);
                                transData2.Base64 = Convert.ToBase64String(resData, 0, resData.Length);
                                transData2.Event = transData.Event;
                                transData2.emv_resultCode = transData.emv_resultCode;
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, transData2, null, responseCode, ident);
                            }
                            if (transData != null)
                            {
                                if (transData.msr_encTrack1 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                    }
                                }
                                if (transData.msr_encTrack2 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                    }
                                }
                                if (transData.msr_encTrack3 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                    }
                                }
                                if (transData.emv_encryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                    }
                                }
                                if (transData.emv_maskedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                    }
                                }
                                if (transData.emv_unencryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                    }
                                }
                                if (transData.msr_track1 != null)
                                {
                                    transData.msr_track1 = "";
                                }
                                if (transData.msr_track2 != null)
                                {
                                    transData.msr_track2 = "";
                                }
                                if (transData.msr_track3 != null)
                                {
                                    transData.msr_track3 = "";
                                }
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                {
                                    IDT_Device.cancelSP("");
                                }
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (Profile.KioskIIIComm != null)
                                {
                                    IDT_Device.cancelKIII();
                                }
                            }
                            comm._bypassCompletion = false;
                            IDT_Device.resetSDKStatus(ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            ;
                            return;
                        }

                        if (resData[11 + offset] == 0x00 || resData[11 + offset] == 0x23)
                        {
                            if (resData[14 + offset] < 0xc0 && (!Common.isSecureCommand))
                            {
                                transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE;
                                if (!isWithin(resData, 14 + offset, resData[12 + offset] * 256 + resData[13 + offset]))
                                {
                                    IDT_Device.resetSDKStatus(ident);
                                    return;
                                }
                                transData.msr_rawData = new byte[resData[12 + offset] * 256 + resData[13 + offset]];
                                Array.Copy(resData, 14 + offset, transData.msr_rawData, 0, transData.msr_rawData.Length);
                                transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;

                                int pos = 0;
                                char[] msrData = null;
                                int length = transData.msr_rawData[pos++];
                                Boolean msrFound = false;
                                if (length > 0)
                                {
                                    msrFound = true;
                                    transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                    msrData = new char[length];
                                    Array.Copy(transData.msr_rawData, pos, msrData, 0, length);
                                    pos += length;
                                    transData.msr_track1Length = length;
                                    transData.msr_track1 = new string(msrData);
                                }

                                length = transData.msr_rawData[pos++];
                                if (length > 0)
                                {
                                    msrFound = true;
                                    transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                    msrData = new char[length];
                                    Array.Copy(transData.msr_rawData, pos, msrData, 0, length);
                                    pos += length;
                                    transData.msr_track2Length = length;
                                    transData.msr_track2 = new string(msrData);
                                }

                                length = transData.msr_rawData[pos++];
                                if (length > 0)
                                {
                                    msrFound = true;
                                    transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                    msrData = new char[length];
                                    Array.Copy(transData.msr_rawData, pos, msrData, 0, length);
                                    pos += length;
                                    transData.msr_track3Length = length;
                                    transData.msr_track3 = new string(msrData);
                                }

                                if (pos < transData.msr_rawData.Length)
                                {
                                    byte[] uniPayArray = new byte[transData.msr_rawData.Length - pos];
                                    Array.Copy(transData.msr_rawData, pos, uniPayArray, 0, uniPayArray.Length);
                                    //ignore ksn

                                    for (int i = 0; i < uniPayArray.Length - 4; i++)
                                    {
                                        if (uniPayArray[i] == 0xDF && uniPayArray[i + 1] == 0x30 && uniPayArray[i + 2] == 0x01)
                                        {
                                            if (uniPayArray[i + 3] == 12)
                                            {
                                                if (resData[11 + offset] == 0x23)
                                                {
                                                    transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE;
                                                }
                                                transData.isCTLS = 2;
                                            }
                                            else
                                            {
                                                if (resData[11 + offset] == 0x23)
                                                {
                                                    transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE_CTLS;
                                                }
                                                transData.isCTLS = 1;
                                            }
                                            i = uniPayArray.Length;  //end for loop
                                        }
                                    }

                                    if (IDT_Device.allowEncrypt)
                                    {
                                        for (int i = 0; i < uniPayArray.Length; i++)
                                        {
                                            uniPayArray[i] = (byte)(uniPayArray[i] ^ 0x55);
                                        }
                                    }
                                    Profile.processTLVStream(uniPayArray, ref transData, true);
                                }
                                if (!msrFound)
                                {
                                    transData.msr_rawData = null;
                                }

                                if (processFastEMV(ref transData))
                                {
                                    return;
                                }
                                else
                                {
                                    if (!comm._bypassCompletion)
                                    {
                                        IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, responseCode, ident);
                                    }
                                    else
                                    {
                                        IDTTransactionData transData2 = new IDTTransactionData(null);
                                        transData2.Base64 = Convert.ToBase64String(resData, 0, resData.Length);
                                        transData2.Event = transData.Event;
                                        transData2.emv_resultCode = transData.emv_resultCode;
                                        IDT_Device.sendCallback(DeviceState.TransactionData, null, transData2, null, responseCode, ident);
                                    }
                                    if (transData != null)
                                    {
                                        if (transData.msr_encTrack1 != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                            }
                                        }
                                        if (transData.msr_encTrack2 != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                            }
                                        }
                                        if (transData.msr_encTrack3 != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                            }
                                        }
                                        if (transData.emv_encryptedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                            }
                                        }
                                        if (transData.emv_maskedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                            }
                                        }
                                        if (transData.emv_unencryptedTags != null)
                                        {
                                            if (IDT_Device.clearArrays)
                                            {
                                                Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                            }
                                        }
                                        if (transData.msr_track1 != null)
                                        {
                                            transData.msr_track1 = "";
                                        }
                                        if (transData.msr_track2 != null)
                                        {
                                            transData.msr_track2 = "";
                                        }
                                        if (transData.msr_track3 != null)
                                        {
                                            transData.msr_track3 = "";
                                        }
                                    }
                                }
                                if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                                {
                                    if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                    {
                                        IDT_Device.cancelSP("");
                                    }
                                }
                                if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                                {
                                    if (Profile.KioskIIIComm != null)
                                    {
                                        IDT_Device.cancelKIII();
                                    }
                                }
                                comm._bypassCompletion = false;
                                IDT_Device.resetSDKStatus(ident);
                                if (resData != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(resData, 0, resData.Length);
                                    }
                                }
                                ;
                                return;
                            }
                        }

                        if (resData[14 + offset] > 0xbf || ((resData[11 + offset] == 0x00 || resData[11 + offset] == 0x23) && Common.isSecureCommand))
                        {
                            //transaction complete or Secure Command
                            if (!isWithin(resData, 15 + offset, resData[12 + offset] * 256 + resData[13 + offset] - 1))
                            {
                                IDT_Device.resetSDKStatus(ident);
                                return;
                            }
                            transData.msr_rawData = new byte[resData[12 + offset] * 256 + resData[13 + offset] - 1];
                            Array.Copy(resData, 15 + offset, transData.msr_rawData, 0, transData.msr_rawData.Length);


                            byte[] parseData = new byte[transData.msr_rawData.Length];
                            Array.Copy(transData.msr_rawData, parseData, parseData.Length);

                            if (IDT_Device.allowEncrypt)
                            {
                                for (int i = 0; i < parseData.Length; i++)
                                {
                                    parseData[i] = (byte)(parseData[i] ^ 0x55);
                                }
                            }
                            Profile.processTLVStream(parseData, ref transData, true);
                            if (transData != null && transData.emv_unencryptedTags != null && transData.emv_unencryptedTags.Length > 0)
                            {
                                byte[] desTmpArray = new byte[transData.emv_unencryptedTags.Length];
                                Array.Copy(transData.emv_unencryptedTags, desTmpArray, transData.emv_unencryptedTags.Length);
                                if (IDT_Device.allowEncrypt)
                                {
                                    for (int i = 0; i < desTmpArray.Length; i++)
                                    {
                                        desTmpArray[i] = (byte)(desTmpArray[i] ^ 0x55);
                                    }
                                }
                                Dictionary<string, string> unencrypt = Common.processTLVUnencrypted(desTmpArray,
                                    true);
                                if (unencrypt != null)
                                {
                                    string enc = "";
                                    unencrypt.TryGetValue("DFEE23", out enc);
                                    if (enc != null)
                                    {
                                        if (enc.Length > 6)
                                        {
                                            byte[] secure = Common.getByteArray(enc);
                                            byte[] parts = new byte[secure.Length - 6];
                                            Array.Copy(secure, 3, parts, 0, parts.Length);
                                            Array.Clear(secure, 0, secure.Length);
                                            if (IDT_Device.allowEncrypt)
                                            {
                                                for (int i = 0; i < parts.Length; i++)
                                                {
                                                    parts[i] = (byte)(parts[i] ^ 0x55);
                                                }
                                            }
                                            Common.parserEnhancedEncryptionMSRFormat(transData, parts, true);
                                            if (comm.isFastEMV)
                                            {
                                                if (transData.iccPresent == 1)
                                                {
                                                    if (!comm.isSMFallback)
                                                    {
                                                        IDT_Device.resetSDKStatus(ident);

                                                        comm._bypassCompletion = false;
                                                        if (resData != null)
                                                        {
                                                            if (IDT_Device.clearArrays)
                                                            {
                                                                Array.Clear(resData, 0, resData.Length);
                                                            }
                                                        }

                                                        comm.bypassCheck = true;
                                                        IDT_Device.SharedController.device_startTransaction(comm.__amount, comm.__amtOther, comm.__exponent, comm.__type, comm.__timeout, comm.__tags, comm.__options, comm.__isFastEMV, 4, comm.ident);
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        comm.isSMFallback = false;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    Profile.DebugWriteLine(comm.ident, "DFEE26 2", 0);
                                    string encryptedType = "";
                                    unencrypt.TryGetValue("DFEE26", out encryptedType);

                                    byte attributeByte2 = 0;
                                    if (encryptedType != null && encryptedType.Length > 0)
                                    {
                                        byte[] eType = Common.getByteArray(encryptedType);
                                        attributeByte = eType[0];
                                        if (eType.Length > 1)
                                        {
                                            attributeByte2 = eType[1];
                                        }
                                    }
                                    else
                                    {
                                        attributeByte = resData[14 + offset];
                                    }

                                    IDTTransactionData.setTransactionAttributes(attributeByte, ref transData, attributeByte2);
                                }
                            }

                            transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                            if (comm.isFastEMV)
                            {
                                IDT_Device.resetSDKStatus(ident);
                            }

                            if (processFastEMV(ref transData))
                            {
                                return;
                            }
                            else
                            {
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, responseCode, ident);
                            }
                            if (transData != null)
                            {
                                if (transData.msr_encTrack1 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                    }
                                }
                                if (transData.msr_encTrack2 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                    }
                                }
                                if (transData.msr_encTrack3 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                    }
                                }
                                if (transData.emv_encryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                    }
                                }
                                if (transData.emv_maskedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                    }
                                }
                                if (transData.emv_unencryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                    }
                                }
                                if (transData.msr_track1 != null)
                                {
                                    transData.msr_track1 = "";
                                }
                                if (transData.msr_track2 != null)
                                {
                                    transData.msr_track2 = "";
                                }
                                if (transData.msr_track3 != null)
                                {
                                    transData.msr_track3 = "";
                                }
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                {
                                    IDT_Device.cancelSP("");
                                }
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (Profile.KioskIIIComm != null)
                                {
                                    IDT_Device.cancelKIII();
                                }
                            }

                            if (comm != null)
                            {
                                comm.resetSDKStatus();
                                cardSwiped = comm.cardSwiped;
                                comm.emvEvent = false;
                                emvEvent = comm.emvEvent;
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || type == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA)
                            {
                                if (resData != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(resData, 0, resData.Length);
                                    }
                                }
                                ;
                            }
                            return;
                        }
                        else
                        {
                            transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_CARD_REJECTED;
                            if (!isWithin(resData, 14 + offset, resData[12 + offset] * 256 + resData[13 + offset]))
                            {
                                IDT_Device.resetSDKStatus(ident);
                                return;
                            }
                            transData.msr_rawData = new byte[resData[12 + offset] * 256 + resData[13 + offset]];
                            Array.Copy(resData, 14 + offset, transData.msr_rawData, 0, transData.msr_rawData.Length);
                            transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;

                            int pos = 0;

                            transData.emv_transaction_Error_Code = (TRANS_ERROR_CODE)transData.msr_rawData[pos++];

                            if (transData.emv_transaction_Error_Code == TRANS_ERROR_CODE.TRANS_ERROR_CODE_CONTACT_EMV)
                            {
                                int value = (transData.msr_rawData[pos++] << 24);
                                value += (transData.msr_rawData[pos++] << 16);
                                value += (transData.msr_rawData[pos++] << 8);
                                value += (transData.msr_rawData[pos++]);

                                transData.emv_ESC = (EXTENDED_STATUS_CODES)value;
                                transData.emv_appErrorFn = (CEMV_APP_ERROR_FN)transData.msr_rawData[pos++];
                                transData.emv_appErrorState = (CEMV_APP_ERROR_STATE)transData.msr_rawData[pos++];
                                transData.isCTLS = 2;
                                transData.iccPresent = 1;
                            }
                            else
                            {
                                transData.SW1 = transData.msr_rawData[pos++];
                                transData.SW2 = transData.msr_rawData[pos++];
                                transData.emv_RF_State = (RF_STATE)transData.msr_rawData[pos++];
                                if (pos < transData.msr_rawData.Length)
                                {
                                    byte[] uniPayArray = new byte[transData.msr_rawData.Length - pos];
                                    Array.Copy(transData.msr_rawData, pos, uniPayArray, 0, uniPayArray.Length);

                                    for (int i = 0; i < uniPayArray.Length - 4; i++)
                                    {
                                        if (uniPayArray[i] == 0xDF && uniPayArray[i + 1] == 0x30 && uniPayArray[i + 2] == 0x01)
                                        {
                                            if (uniPayArray[i + 3] == 12)
                                            {
                                                if (resData[11] == 0x23)
                                                {
                                                    transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE;
                                                }
                                                transData.isCTLS = 2;
                                            }
                                            else
                                            {
                                                if (resData[11] == 0x23)
                                                {
                                                    transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE_CTLS;
                                                }
                                                transData.isCTLS = 1;
                                            }
                                            i = uniPayArray.Length;  //end for loop
                                        }
                                    }

                                    if (IDT_Device.allowEncrypt)
                                    {
                                        for (int i = 0; i < uniPayArray.Length; i++)
                                        {
                                            uniPayArray[i] = (byte)(uniPayArray[i] ^ 0x55);
                                        }
                                    }
                                    Profile.processTLVStream(uniPayArray, ref transData, true);
                                    Array.Clear(uniPayArray, 0, uniPayArray.Length);
                                }
                            }
                            if (comm.isFastEMV)
                            {
                                if (transData != null)
                                {
                                    IDT_Device.resetSDKStatus(ident);
                                    if (processFastEMV(ref transData))
                                    {
                                        return;
                                    }
                                }
                            }

                            if (!comm._bypassCompletion)
                            {
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, responseCode, ident);
                            }
                            else
                            {
                                IDTTransactionData transData2 = new IDTTransactionData(null);
                                transData2.Base64 = Convert.ToBase64String(resData, 0, resData.Length);
                                transData2.Event = transData.Event;
                                transData2.emv_resultCode = transData.emv_resultCode;
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, transData2, null, responseCode, ident);
                            }
                            if (transData != null)
                            {
                                if (transData.msr_encTrack1 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                    }
                                }
                                if (transData.msr_encTrack2 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                    }
                                }
                                if (transData.msr_encTrack3 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                    }
                                }
                                if (transData.emv_encryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                    }
                                }
                                if (transData.emv_maskedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                    }
                                }
                                if (transData.emv_unencryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                    }
                                }
                                if (transData.msr_track1 != null)
                                {
                                    transData.msr_track1 = "";
                                }
                                if (transData.msr_track2 != null)
                                {
                                    transData.msr_track2 = "";
                                }
                                if (transData.msr_track3 != null)
                                {
                                    transData.msr_track3 = "";
                                }
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                {
                                    IDT_Device.cancelSP("");
                                }
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (Profile.KioskIIIComm != null)
                                {
                                    IDT_Device.cancelKIII();
                                }
                            }
                            comm._bypassCompletion = false;
                            IDT_Device.resetSDKStatus(ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            ;
                            return;
                        }
                    }

                    if ((sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000 || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000_6 || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000_12 || sender == IDT_DEVICE_Types.IDT_DEVICE_ADYNAMO || sender == IDT_DEVICE_Types.IDT_DEVICE_TDYNAMO || sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_MOB || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_SPECTRUM) && resData.Length > 0)
                    {
                        Profile.DebugWriteLine(comm.ident, "processReceivedData step6", 0);
                        if (resData.Length == 16)
                        {
                            IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, (RETURN_CODE)resData[11], ident);
                            comm._bypassCompletion = false;
                            IDT_Device.resetSDKStatus(ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            ;
                            return;
                        }

                        attributeByte = 0;
                        if (resData.Length > 6)
                        {
                            responseCode = (RETURN_CODE)(resData[4] * 256 + resData[5]);
                            attributeByte = resData[6];
                        }

                        if (resData.Length > 3)
                        {
                            if (resData[3] == 0x15)
                            {
                                if (comm != null)
                                {
                                    comm.emvEvent = false;
                                    emvEvent = comm.emvEvent;
                                }
                                IDT_Device.sendCallback(DeviceState.TransactionFailed, null, null, null, responseCode, ident);
                                IDT_Device.resetSDKStatus(ident);

                                comm.bypassCheck = true;
                                IDT_Device.SharedController.emv_cancelTransaction(comm.ident);

                                if (resData != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(resData, 0, resData.Length);
                                    }
                                }
                                ;
                                return;
                            }
                        }

                        int off = 0;
                        if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || resData[0] == 0x56)
                        {
                            if (resData.Length == 22 && resData[14 + offset] == 0xDF && resData[15 + offset] == 0xEE && resData[16 + offset] == 0x25)
                            {
                                //New response is containing Error State & Return Code DF EE 25

                                int st = resData[18 + offset] * 256 + resData[19 + offset];

                                //EMV_RESULT_SUCCESS_CARD_REUSED_AFTER_TIMEOUT OR EMV_RESULT_SUCCESS_PROCESS_THROUGH_FLAG
                                if (st == 12306 || st == 12295)
                                {
                                    IDT_Device.sendCallback(DeviceState.TransactionIdle, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                                    comm._bypassCompletion = false;
                                    IDT_Device.resetSDKStatus(ident);
                                    if (resData != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(resData, 0, resData.Length);
                                        }
                                    }
                                    ;
                                    return;
                                }


                                transData.emv_hasReversal = (st & 0x200) == 0x200;
                                transData.emv_hasAdvise = (st & 0x100) == 0x100;
                                EMV_RESULT_CODE stc = (EMV_RESULT_CODE)(st & 0xFCFF);
                                transData.emv_resultCode = stc;

                                if (comm != null)
                                {
                                    comm.emvEvent = false;
                                    emvEvent = comm.emvEvent;
                                }
                                transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                                comm._bypassCompletion = false;
                                IDT_Device.resetSDKStatus(ident);
                                if (resData != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(resData, 0, resData.Length);
                                    }
                                }
                                ;
                                return;
                            }
                            off = 8 + offset;
                            responseCode = (RETURN_CODE)(resData[10] * 256 + resData[11 + offset]);
                            attributeByte = resData[14 + offset];
                        }

                        transData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;
                        if ((resData[6 + off] & 0x02) == 0x00)
                        {
                            transData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES;
                        }
                        if (resData.Length != 23)
                        {
                            IDTTransactionData.setTransactionAttributes(attributeByte, ref transData, 0);
                        }
                        else
                        {
                            transData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE;
                        }

                        if (comm != null)
                        {
                            comm.emvEvent = false;
                            emvEvent = comm.emvEvent;
                        }

                        int dataLen2 = resData.Length - 10;
                        if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || resData[0] == 0x56)
                        {
                            dataLen2 = resData[12 + offset] * 256 + resData[13 + offset] - 1;
                            if (dataLen2 < 0)
                            {
                                IDT_Device.resetSDKStatus(ident);
                                if (resData != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(resData, 0, resData.Length);
                                    }
                                }
                                ;
                                return;
                            }
                        }


                        Boolean ar6444 = false;

                        if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA)
                        {
                            Profile.DebugWriteLine(comm.ident, "processReceivedData step7", 0);
                            off = 5;
                            dataLen2 = resData[11] * 256 + resData[10];
                            int mbLocLen = resData[9] * 256 + resData[8] - dataLen2;

                            if (mbLocLen == 32)
                            {
                                ar6444 = true;
                            }
                        }

                        if (dataLen2 > 3000)
                        {
                            IDT_Device.resetSDKStatus(ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            ;
                            return;
                        }
                        byte[] dataArray = new byte[dataLen2];
                        try
                        {
                            Array.Copy(resData, 7 + off, dataArray, 0, dataArray.Length);
                        }
                        catch
                        {
                            IDT_Device.resetSDKStatus(ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            ;
                            return;
                        }

                        if (ar6444 && isWithin(resData, 7 + off + dataArray.Length + 20, 10))
                        {
                            transData.mac = new byte[16];
                            Array.Copy(resData, 7 + off + dataArray.Length + 2, transData.mac, 0, 16);
                            transData.macKSN = new byte[10];
                            Array.Copy(resData, 7 + off + dataArray.Length + 20, transData.macKSN, 0, 10);
                        }

                        if (IDT_Device.allowEncrypt)
                        {
                            for (int i = 0; i < dataArray.Length; i++)
                            {
                                dataArray[i] = (byte)(dataArray[i] ^ 0x55);
                            }
                        }

                        Profile.processTLVStream(dataArray, ref transData, true);
                        if (dataArray != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(dataArray, 0, dataArray.Length);
                            }
                        }
                        ;


                        EMV_RESULT_CODE emvResult = EMV_RESULT_CODE.EMV_RESULT_CODE_FAILED;
                        Boolean found = false;

                        if (transData != null && transData.emv_unencryptedTags != null && transData.emv_unencryptedTags.Length > 4)
                        {
                            byte[] desTmpArray = new byte[transData.emv_unencryptedTags.Length];
                            Array.Copy(transData.emv_unencryptedTags, desTmpArray, desTmpArray.Length);
                            if (IDT_Device.allowEncrypt)
                            {
                                for (int i = 0; i < desTmpArray.Length; i++)
                                {
                                    desTmpArray[i] = (byte)(desTmpArray[i] ^ 0x55);
                                }
                            }
                            Dictionary<string, string> unencrypt = Common.processTLVUnencrypted(desTmpArray, true);
                            if (desTmpArray != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(desTmpArray, 0, desTmpArray.Length);
                                }
                            }
                            ;

                            if (unencrypt != null)
                            {
                                string settings = "";
                                unencrypt.TryGetValue("DFEE25", out settings);
                                if (settings != null)
                                {
                                    if (settings.Length == 4)
                                    {
                                        //check to see initial response has TRANS_RESULT_WAIT_FOR_NEXT_ACTION; if so, return data back acccordingly

                                        if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA && comm.pid == IDT_DEVICE_PID.DEVICE_PID_KIOSK_ACCESS_REGATTA)
                                        {
                                            if (settings.Equals("0008"))
                                            {
                                                IDT_Device.sendCallback(DeviceState.CommandTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                                                IDT_Device.resetSDKStatus(ident);
                                                if (resData != null)
                                                {
                                                    if (IDT_Device.clearArrays)
                                                    {
                                                        Array.Clear(resData, 0, resData.Length);
                                                    }
                                                }
                                                ;
                                                return;
                                            }

                                            if (settings.Equals("3007") || settings.Equals("5025"))
                                            {
                                                IDT_Device.sendCallback(DeviceState.SwipeCanceled, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                                                IDT_Device.resetSDKStatus(ident);
                                                if (resData != null)
                                                {
                                                    if (IDT_Device.clearArrays)
                                                    {
                                                        Array.Clear(resData, 0, resData.Length);
                                                    }
                                                }
                                                ;
                                                return;
                                            }

                                        }
                                        int set = int.Parse(settings, System.Globalization.NumberStyles.HexNumber);

                                        transData.emv_hasReversal = (set & 512) == 512;
                                        transData.emv_hasAdvise = (set & 256) == 256;
                                        emvResult = (EMV_RESULT_CODE)(set & 0xFCFF);
                                        found = true;
                                    }
                                }

                                String encrypted = "";
                                unencrypt.TryGetValue("DFEE23", out encrypted);
                                if (encrypted != null)
                                {
                                    if (encrypted.Length > 12)
                                    {
                                        byte[] secure = Common.getByteArray(encrypted);
                                        if (secure[0] != 0x3c)
                                        {
                                            byte[] parts = new byte[secure.Length - 6];
                                            Array.Copy(secure, 3, parts, 0, parts.Length);
                                            Array.Clear(secure, 0, secure.Length);
                                            if (IDT_Device.allowEncrypt)
                                            {
                                                for (int i = 0; i < parts.Length; i++)
                                                {
                                                    parts[i] = (byte)(parts[i] ^ 0x55);
                                                }
                                            }
                                            Common.parserEnhancedEncryptionMSRFormat(transData, parts, true);
                                            if (comm.isFastEMV)
                                            {
                                                if (!comm.setEMV)
                                                {
                                                    if (transData.iccPresent == 1)
                                                    {
                                                        if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA)
                                                        {
                                                            IDT_Device.resetSDKStatus(comm.ident);
                                                            comm.messageOverride = (int)IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA;
                                                            comm.bypassCheck = true;
                                                            if (IDT_Device.SharedController.emv_startTransaction(comm.__amount, comm.__amtOther, comm.__exponent, comm.__type, comm.__timeout, comm.__tags, false, true, comm.ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                                            {
                                                                return;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                Profile.DebugWriteLine(comm.ident, "DFEE26 1", 0);
                                string encryptedType = "";
                                unencrypt.TryGetValue("DFEE26", out encryptedType);

                                byte attributeByte2 = 0;
                                Profile.DebugWriteLine(comm.ident, "### Marker 1", 0);
                                if (encryptedType != null)
                                {
                                    if (encryptedType.Length > 0)
                                    {
                                        Profile.DebugWriteLine(comm.ident, "### Marker 2", 0);
                                        byte[] eType = Common.getByteArray(encryptedType);
                                        attributeByte = eType[0];
                                        if (eType.Length > 1)
                                        {
                                            attributeByte2 = eType[1];
                                        }
                                    }
                                }
                            }
                            Profile.DebugWriteLine(comm.ident, "### Marker 3", 0);
                            unencrypt.Clear();
                            Profile.DebugWriteLine(comm.ident, "### Marker 4", 0);
                        }

                        if (!found)
                        {
                            Profile.DebugWriteLine(comm.ident, "### Marker 5", 0);
                            if (protocol != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                            {
                                emvResult = (EMV_RESULT_CODE)((resData[4] & 0xF0) * 256 + resData[5]);
                                if (resData[4] > 0)
                                {
                                    transData.emv_hasAdvise = (resData[4] & 0x01) == 0x01;
                                    transData.emv_hasReversal = (resData[5] & 0x02) == 0x02;
                                }
                            }
                            else
                            {
                                if (((resData[14 + offset] & 0x01) == 0x01) || ((resData[14 + offset] & 0x08) == 0x08))
                                {
                                    if (resData[11 + offset] == 0x0A)
                                    {
                                        emvResult = EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED_OFFLINE;
                                    }
                                    else
                                    {
                                        emvResult = EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED;
                                    }
                                }
                            }
                        }
                        Profile.DebugWriteLine(comm.ident, "### Marker 6", 0);
                        transData.emv_resultCode = emvResult;
                        if (transData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_FALLBACK_TO_MSR && transData.iccPresent == 1)
                        {
                            transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_FALLBACK_SITUATION;
                        }
                        if (comm != null)
                        {
                            comm.emvEvent = false;
                            emvEvent = comm.emvEvent;
                        }
                        transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;
                        Profile.DebugWriteLine(comm.ident, "### Marker 7", 0);

                        if (emvResult == EMV_RESULT_CODE.EMV_RESULT_CODE_MSR_SWIPE_CAPTURED)
                        {
                            MilaRexComm tTkComm = Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "");
                            if (tTkComm != null)
                            {
                                if (tTkComm.pid == IDT_DEVICE_PID.DEVICE_PID_KIOSK_ACCESS_REGATTA)
                                {
                                    String captureFields = "DF4ADF4BDF4CDF34";
                                    comm.bypassCheck = true;
                                    IDT_Device.SharedController.emv_retrieveTransactionResult(Common.getByteArray(captureFields), ref transData, comm.ident);
                                    transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;
                                    transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_MSR_SWIPE_CAPTURED;
                                    checkTTK(ref transData);
                                }
                            }

                            switch (emvResult)
                            {
                                case EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED:
                                    break;
                                case EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED:
                                    break;
                                default:
                                    if (comm.isFastEMV)
                                    {
                                        IDT_Device.resetSDKStatus(ident);
                                        if (processFastEMV(ref transData))
                                        {
                                            return;
                                        }
                                    }
                                    break;
                            }
                            IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                            if (transData != null)
                            {
                                if (transData.msr_encTrack1 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                    }
                                }
                                if (transData.msr_encTrack2 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                    }
                                }
                                if (transData.msr_encTrack3 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                    }
                                }
                                if (transData.emv_encryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                    }
                                }
                                if (transData.emv_maskedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                    }
                                }
                                if (transData.emv_unencryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                    }
                                }
                                if (transData.msr_track1 != null)
                                {
                                    transData.msr_track1 = "";
                                }
                                if (transData.msr_track2 != null)
                                {
                                    transData.msr_track2 = "";
                                }
                                if (transData.msr_track3 != null)
                                {
                                    transData.msr_track3 = "";
                                }
                            }

                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                {
                                    IDT_Device.cancelSP("");
                                }
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (Profile.KioskIIIComm != null)
                                {
                                    IDT_Device.cancelKIII();
                                }
                            }
                            IDT_Device.resetSDKStatus(ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            ;
                            return;
                        }

                        if (emvResult == EMV_RESULT_CODE.EMV_RESULT_CODE_ADVISE_REQUIRED)
                        {
                            if (comm._autoAuthenticate || comm.isFastEMV)
                            {
                                if (resData != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(resData, 0, resData.Length);
                                    }
                                }
                                if (transData != null)
                                {
                                    if (transData.emv_unencryptedTags != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                        }
                                    }
                                    if (transData.emv_encryptedTags != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                        }
                                    }
                                    if (transData.emv_maskedTags != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                        }
                                    }
                                }
                                firstGenACTags = null;
                                Profile.DebugWriteLine(comm.ident, "Auto Authenticate Executing", 0);

                                Task.Factory.StartNew(() => threadAuthenticate());
                                return;
                            }
                        }

                        if (emvResult == EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED && comm.isFastEMV)
                        {
                            Profile.DebugWriteLine(comm.ident, "### Marker 8", 0);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            if (transData != null)
                            {
                                if (transData.emv_unencryptedTags != null && transData.emv_unencryptedTags.Length > 0)
                                {
                                    firstGenACTags = new byte[transData.emv_unencryptedTags.Length];
                                    Array.Copy(transData.emv_unencryptedTags, firstGenACTags, firstGenACTags.Length);
                                }

                                if (transData.emv_unencryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                    }
                                }
                                if (transData.emv_encryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                    }
                                }
                                if (transData.emv_maskedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                    }
                                }
                            }

                            Task.Factory.StartNew(() => threadComplete());
                            Profile.DebugWriteLine(comm.ident, "Auto Complete Executing", 0);
                            return;
                        }

                        if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA && comm._ledStatus > 0)
                        {
                            Profile.DebugWriteLine(comm.ident, "### Marker 9", 0);
                            if (emvResult != EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED && emvResult != EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED)
                            {
                                Profile.DebugWriteLine(comm.ident, "### Marker 10", 0);
                                comm.bypassCheck = true;
                                comm.bypassCheck = true;
                                IDT_Device.SharedController.device_controlLED_ICC(2, 500, comm.ident);
                                comm._ledStatus = 2;
                                //start thead to monitor card removal status;
                                comm.bypassCheck = true;
                                Task.Factory.StartNew((Action)(() => IDT_Device.SharedController.device_listenForCardRemoval(comm.ident)));
                            }
                        }

                        if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_SPECTRUM && comm.pid == IDT_DEVICE_PID.DEVICE_PID_KIOSK_ACCESS_SPECTRUM)
                        {
                            Profile.DebugWriteLine(comm.ident, "### Marker 11", 0);
                            checkTTK(ref transData);
                            Profile.DebugWriteLine(comm.ident, "### Marker 12", 0);
                        }

                        if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA && comm.pid == IDT_DEVICE_PID.DEVICE_PID_KIOSK_ACCESS_REGATTA)
                        {
                            checkTTK(ref transData);
                        }

                        switch (emvResult)
                        {
                            case EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED:
                                break;
                            case EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED:
                                break;
                            default:
                                if (comm.isFastEMV)
                                {
                                    Profile.DebugWriteLine(comm.ident, "### Marker 13", 0);
                                    IDT_Device.resetSDKStatus(ident);
                                    if (processFastEMV(ref transData))
                                    {
                                        return;
                                    }
                                    Profile.DebugWriteLine(comm.ident, "### Marker 14", 0);
                                }
                                break;
                        }

                        if (!comm._bypassCompletion)
                        {
                            Profile.DebugWriteLine(comm.ident, "### Marker 15", 0);
                            comm._bypassCompletion = false;
                            Boolean cameraEvent = comm.cameraEvent;

                            IDT_Device.resetSDKStatus(ident);
                            RETURN_CODE res = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && resData[11 + offset] == 0x0A)
                            {
                                res = (RETURN_CODE)resData[11 + offset];
                            }

                            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && resData[11 + offset] == 0x08)
                            {
                                if (cameraEvent)
                                {
                                    IDT_Device.sendCallback(DeviceState.CameraEventTimeout, null, transData, null, RETURN_CODE.RETURN_CODE_CANCELED, ident);
                                }
                                else
                                {
                                    IDT_Device.sendCallback(DeviceState.SwipeTimeout, null, transData, null, RETURN_CODE.RETURN_CODE_CANCELED, ident);
                                }
                            }
                            else if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                            {

                                if (resData[10 + offset] == 0x02 || resData[10 + offset] == 0x60 || resData[10 + offset] == 0x83)
                                {
                                    IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, res, ident);
                                }
                            }
                            else
                            {
                                IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, res, ident);
                            }

                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            ;

                            return;
                        }
                        else
                        {
                            Profile.DebugWriteLine(comm.ident, "### Marker 16", 0);
                            IDTTransactionData transData2 = new IDTTransactionData(null);
                            transData2.Base64 = Convert.ToBase64String(resData, 0, resData.Length);
                            transData2.Event = transData.Event;
                            transData2.emv_resultCode = transData.emv_resultCode;
                            RETURN_CODE res = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && resData[11 + offset] == 0x0A)
                            {
                                res = (RETURN_CODE)resData[11 + offset];
                            }
                            IDT_Device.sendCallback(DeviceState.TransactionData, null, transData2, null, res, ident);
                            Profile.DebugWriteLine(comm.ident, "### Marker 17", 0);
                            if (transData != null)
                            {
                                if (transData.msr_encTrack1 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                                    }
                                }
                                if (transData.msr_encTrack2 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                                    }
                                }
                                if (transData.msr_encTrack3 != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                                    }
                                }
                                if (transData.emv_encryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                                    }
                                }
                                if (transData.emv_maskedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                                    }
                                }
                                if (transData.emv_unencryptedTags != null)
                                {
                                    if (IDT_Device.clearArrays)
                                    {
                                        Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                                    }
                                }
                                if (transData.msr_track1 != null)
                                {
                                    transData.msr_track1 = "";
                                }
                                if (transData.msr_track2 != null)
                                {
                                    transData.msr_track2 = "";
                                }
                                if (transData.msr_track3 != null)
                                {
                                    transData.msr_track3 = "";
                                }
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                            {
                                if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                                {
                                    Profile.DebugWriteLine(comm.ident, "### Marker 18", 0);
                                    IDT_Device.cancelSP("");
                                }
                            }
                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && Profile.KioskIIIComm != null)
                            {
                                Profile.DebugWriteLine(comm.ident, "### Marker 19", 0);
                                IDT_Device.cancelKIII();
                            }
                            Profile.DebugWriteLine(comm.ident, "### Marker 20", 0);
                            comm._bypassCompletion = false;
                            IDT_Device.resetSDKStatus(ident);
                            if (resData != null)
                            {
                                if (IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                            }
                            Profile.DebugWriteLine(comm.ident, "### Marker 21", 0);
                            return;
                        }
                    }

                }
                else if (cardSwiped)
                {
                    if (0x15 == resData[0] && resData.Length > 2)
                    {
                        if (comm != null)
                        {
                            comm.resetSDKStatus();
                            cardSwiped = comm.cardSwiped;
                        }
                        IDT_Device.sendCallback(DeviceState.TransactionFailed, null, transData, null, (RETURN_CODE)(resData[1] * 256 + resData[2]), ident);
                        IDT_Device.resetSDKStatus(ident);
                        if (resData != null)
                        {
                            if (IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                        }
                        ;
                        return;
                    }
                    else
                    {
                        if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000)
                        {
                            transData.msr_rawData = resData;
                            transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                            byte[] parseData = new byte[resData.Length];
                            Array.Copy(resData, parseData, parseData.Length);
                            if (IDT_Device.allowEncrypt)
                            {
                                for (int i = 0; i < parseData.Length; i++)
                                {
                                    parseData[i] = (byte)(parseData[i] ^ 0x55);
                                }
                            }
                            Common.parserEnhancedEncryptionMSRFormat(transData, resData, true);
                        }
                        else if (sender == IDT_DEVICE_Types.IDT_DEVICE_ADYNAMO || sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA)
                        {
                            transData.msr_rawData = resData;
                            transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                            if (forceReset)
                            {
                                transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;
                            }
                            IDT_Device.resetSDKStatus(ident);

                            if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA)
                            {
                                if (comm._ledStatus > 0)
                                {
                                    comm.bypassCheck = true;
                                    comm.bypassCheck = true;
                                    IDT_Device.SharedController.device_controlLED_ICC(0, 0, comm.ident);
                                    comm._ledStatus = 0;
                                }
                            }

                            if (resData.Length == 9)
                            {
                                if (0x15 == resData[3])
                                {
                                    //Error
                                    if (comm != null)
                                    {
                                        comm.resetSDKStatus();
                                        cardSwiped = comm.cardSwiped;
                                    }
                                    IDT_Device.sendCallback(DeviceState.TransactionFailed, null, transData, null, (RETURN_CODE)(resData[4] * 256 + resData[5]), ident);
                                    IDT_Device.resetSDKStatus(ident);
                                    if (resData != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(resData, 0, resData.Length);
                                        }
                                    }
                                    ;
                                    return;
                                }
                            }
                            else if (resData.Length == 3)
                            {
                                if (0x15 == resData[0])
                                {
                                    //Error
                                    if (comm != null)
                                    {
                                        comm.resetSDKStatus();
                                        cardSwiped = comm.cardSwiped;
                                    }
                                    IDT_Device.sendCallback(DeviceState.TransactionFailed, null, transData, null, (RETURN_CODE)(resData[1] * 256 + resData[2]), ident);
                                    IDT_Device.resetSDKStatus(ident);
                                    if (resData != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(resData, 0, resData.Length);
                                        }
                                    }
                                    ;
                                    return;
                                }
                            }
                            else if (resData.Length == 10)
                            {
                                if (0x15 == resData[4])
                                {
                                    IDT_Device.sendCallback(DeviceState.TransactionFailed, null, null, null, (RETURN_CODE)(resData[5] * 256 + resData[6]), ident);
                                    IDT_Device.resetSDKStatus(ident);
                                    if (resData != null)
                                    {
                                        if (IDT_Device.clearArrays)
                                        {
                                            Array.Clear(resData, 0, resData.Length);
                                        }
                                    }
                                    ;
                                    return;
                                }
                            }
                            else if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA)
                            {
                                if (!macAppended)
                                {
                                    if (resData.Length > 10 && resData[3] != 6) //let PV8800 proceed
                                    {
                                        // SRED - V8 compatible
                                        byte[] parseData = new byte[resData.Length - 6];
                                        Array.Copy(resData, 3, parseData, 0, parseData.Length);
                                        if (IDT_Device.allowEncrypt)
                                        {
                                            for (int i = 0; i < parseData.Length; i++)
                                            {
                                                parseData[i] = (byte)(parseData[i] ^ 0x55);
                                            }
                                        }
                                        Common.parserEnhancedEncryptionMSRFormat(transData, parseData, true);
                                    }
                                    else
                                    {
                                        //SRED - V3 compatible
                                        transData.msr_rawData = new byte[resData.Length - 16];
                                        Array.Copy(resData, 13, transData.msr_rawData, 0, transData.msr_rawData.Length);
                                        byte[] parseData = new byte[resData.Length - 7];
                                        Array.Copy(resData, 4, parseData, 0, parseData.Length);
                                        if ((parseData[0] & 0x80) == 0x80)
                                        {
                                            if (IDT_Device.allowEncrypt)
                                            {
                                                for (int i = 0; i < parseData.Length; i++)
                                                {
                                                    parseData[i] = (byte)(parseData[i] ^ 0x55);
                                                }
                                            }
                                            Common.parserEnhancedEncryptionMSRFormat(transData, parseData, true);
                                        }
                                        else
                                        {
                                            parserPlaintextNGAMSRFormat(transData, parseData);
                                        }
                                    }
                                }
                                else
                                {
                                    if (resData.Length > 10 && comm.isMSREncryptionEnabled && comm.isCheckDataKeyExist)
                                    {
                                        byte[] parseData = new byte[resData.Length];
                                        Array.Copy(resData, 0, parseData, 0, parseData.Length);
                                        if (IDT_Device.allowEncrypt)
                                        {
                                            for (int i = 0; i < parseData.Length; i++)
                                            {
                                                parseData[i] = (byte)(parseData[i] ^ 0x55);
                                            }
                                        }
                                        Common.parserEnhancedEncryptionMSRFormat(transData, parseData, true);
                                    }
                                    else
                                    {
                                        //SRED - V3 compatible
                                        transData.msr_rawData = new byte[resData.Length - 9];
                                        Array.Copy(resData, 9, transData.msr_rawData, 0, transData.msr_rawData.Length);
                                        byte[] parseData = new byte[resData.Length];
                                        Array.Copy(resData, 0, parseData, 0, parseData.Length);
                                        if ((parseData[0] & 0x80) == 0x80)
                                        {
                                            if (IDT_Device.allowEncrypt)
                                            {
                                                for (int i = 0; i < parseData.Length; i++)
                                                {
                                                    parseData[i] = (byte)(parseData[i] ^ 0x55);
                                                }
                                            }
                                            Common.parserEnhancedEncryptionMSRFormat(transData, parseData, true);
                                        }
                                        else
                                        {
                                            parserPlaintextNGAMSRFormat(transData, parseData);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (resData[resData.Length - 1] == 0x0D && resData[0] != 0x00)
                                {
                                    byte[] tempData = (byte[])resData.Clone();
                                    resData = null;
                                    resData = new byte[tempData.Length + 1];
                                    System.Buffer.BlockCopy(tempData, 0, resData, 1, tempData.Length);
                                    resData[0] = 0x00;
                                }
                                if (resData[0] == 0x00)
                                {
                                    // unencrypted
                                    parserUniPayPlaintextMSRFormat(transData, resData, true);
                                }
                                else
                                {
                                    if ((resData[0] & 0x04) == 0x04)
                                    {
                                        //encrypted
                                        byte[] newResData = new byte[resData.Length - 1];
                                        for (int i = 0; i < newResData.Length; i++)
                                        {
                                            newResData[i] = resData[i + 1];
                                        }

                                        if (!IDT_Device.IsEligible(newResData))
                                        {
                                            transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_UNKNOWN;
                                        }
                                        else
                                        {
                                            parserUniPayEncryptionMSRFormat(transData, resData);
                                        }
                                    }
                                }
                            }
                        }

                        if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000 || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000_6 || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000_12 || sender == IDT_DEVICE_Types.IDT_DEVICE_ADYNAMO ||
                            sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA || sender == IDT_DEVICE_Types.IDT_DEVICE_TDYNAMO || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_MOB ||
                            sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_SPECTRUM || sender == IDT_DEVICE_Types.IDT_DEVICE_MINISMARTII || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA)
                        {
                            if (resData.Length > 10)
                            {
                                if (resData[0] == 0x01 || resData[0] == 0x03)
                                {
                                    if (resData[1] == 0x00)
                                    {
                                        if (resData[0] == 0x01 && resData[1] == 0x00 && resData[4] == 0xff && resData[5] == 0xee && resData[6] == 0x12)
                                        {
                                            transData.ctlsApplication = (CTLS_APPLICATION)resData[2];

                                            if ((resData[3] & 0x01) == 0x01)
                                            {
                                                transData.isCTLS = 1;
                                            }

                                            if (transData.isCTLS == 0)
                                            {
                                                transData.isCTLS = 2;
                                            }

                                            transData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES;
                                            if ((resData[3] & 0x02) == 0x02)
                                            {
                                                transData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;
                                            }

                                            byte[] tlvEMVData = Common.subBytes(resData, 4, resData.Length - 6);
                                            if (IDT_Device.allowEncrypt)
                                            {
                                                for (int i = 0; i < tlvEMVData.Length; i++)
                                                {
                                                    tlvEMVData[i] = (byte)(tlvEMVData[i] ^ 0x55);
                                                }
                                            }
                                            Profile.processTLVStream(tlvEMVData, ref transData, true);
                                            if (tlvEMVData != null)
                                            {
                                                if (IDT_Device.clearArrays)
                                                {
                                                    Array.Clear(tlvEMVData, 0, tlvEMVData.Length);
                                                }
                                            }
                                            ;
                                            IDTTransactionData.setTransactionAttributes(resData[3], ref transData, 0);
                                            transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                        }
                                        else
                                        {
                                            if (resData[0] == 0x01 && resData[1] == 0x00 && resData[3] > 0x1F) //non fast swipe
                                            {
                                                transData.ctlsApplication = (CTLS_APPLICATION)resData[2];
                                                if (transData.ctlsApplication != CTLS_APPLICATION.CTLS_APPLICATION_NONE)
                                                {
                                                    transData.isCTLS = 1;
                                                }
                                                if (transData.isCTLS == 0)
                                                {
                                                    transData.isCTLS = 2;
                                                }
                                                string[] msrData = Common.Split(Common.byteToString(resData, 3, resData.Length - 5), ';');
                                                if (msrData.Count() > 0)
                                                {
                                                    transData.msr_track1 = msrData[0];
                                                    transData.msr_track1Length = transData.msr_track1.Length;
                                                }
                                                if (msrData.Count() > 1)
                                                {
                                                    transData.msr_track2 = ";" + msrData[1];
                                                    transData.msr_track2Length = transData.msr_track2.Length;

                                                    if (transData.msr_track2Length > 0)
                                                    {
                                                        String[] split = Common.Split(transData.msr_track2, '=');
                                                        if (split.Length > 1)
                                                        {
                                                            char serviceCode = split[1][4];
                                                            if (serviceCode == '2' || serviceCode == '6')
                                                            {
                                                                transData.iccPresent = 1;
                                                            }

                                                            if (transData.iccPresent == 0)
                                                            {
                                                                transData.iccPresent = 2;
                                                            }
                                                        }
                                                    }
                                                }
                                                transData.msr_rawData = new byte[resData.Length];
                                                Array.Copy(resData, transData.msr_rawData, resData.Length);
                                                transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                            }
                                            else
                                            {
                                                //CTLS Dip or Contactless manual
                                                transData.ctlsApplication = (CTLS_APPLICATION)resData[2];
                                                if (transData.ctlsApplication != CTLS_APPLICATION.CTLS_APPLICATION_NONE)
                                                {
                                                    transData.isCTLS = 1;
                                                }
                                                if (transData.isCTLS == 0)
                                                {
                                                    transData.isCTLS = 2;
                                                }

                                                int msrLength = resData[3] * 256 + resData[4];
                                                int pos = 5;

                                                if (sender == IDT_DEVICE_Types.IDT_DEVICE_ADYNAMO || sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA)
                                                {
                                                    transData.isCTLS = 1;
                                                }

                                                transData.msr_rawData = Common.subBytes(resData, pos, msrLength);

                                                if (msrLength > 0)
                                                {
                                                    int value = resData[pos++];
                                                    transData.msr_track1Length = value;
                                                    if (value > 0)
                                                    {
                                                        transData.msr_track1 = Common.byteToString(resData, pos, value);
                                                        pos += value;
                                                    }

                                                    if (pos < msrLength + 5)
                                                    {
                                                        value = resData[pos++];
                                                        transData.msr_track2Length = value;
                                                        if (value > 0)
                                                        {
                                                            transData.msr_track2 = Common.byteToString(resData, pos, value);
                                                            String[] split = Common.Split(transData.msr_track2, '=');
                                                            if (split.Length > 1)
                                                            {
                                                                char serviceCode = split[1][4];
                                                                if (serviceCode == '2' || serviceCode == '6')
                                                                {
                                                                    transData.iccPresent = 1;
                                                                }

                                                                if (transData.iccPresent == 0)
                                                                {
                                                                    transData.iccPresent = 2;
                                                                }
                                                            }

                                                            pos += value;
                                                        }
                                                    }

                                                    if (pos < msrLength + 5)
                                                    {
                                                        if (resData[pos++] == 1)
                                                        {
                                                            pos++;
                                                            int size = resData[pos++];
                                                            if (size == 129)
                                                            {
                                                                size = resData[pos++];
                                                            }
                                                            if (size == 130)
                                                            {
                                                                int k = resData[pos++];
                                                                int l = resData[pos++];
                                                                size = k * 256 + l;
                                                            }
                                                            byte[] d = Common.subBytes(resData, pos, size);
                                                            if (IDT_Device.allowEncrypt)
                                                            {
                                                                for (int i = 0; i < d.Length; i++)
                                                                {
                                                                    d[i] = (byte)(d[i] ^ 0x55);
                                                                }
                                                            }
                                                            Dictionary<String, Dictionary<String, String>> mags = Common.processTLV(d, true);
                                                            if (d != null)
                                                            {
                                                                if (IDT_Device.clearArrays)
                                                                {
                                                                    Array.Clear(d, 0, d.Length);
                                                                }
                                                            }
                                                            ;
                                                            Dictionary<String, String> unencryptedDict = new Dictionary<string, string>();
                                                            mags.TryGetValue("unencrypted", out unencryptedDict);
                                                            transData.emv_clearingRecord = Common.encodeTags(unencryptedDict);
                                                            pos += size;
                                                        }
                                                    }

                                                    if (pos < msrLength + 5)
                                                    {
                                                        byte[] tlvEMVData = Common.subBytes(resData, pos, resData.Length - 2 - pos);
                                                        if (IDT_Device.allowEncrypt)
                                                        {
                                                            for (int i = 0; i < tlvEMVData.Length; i++)
                                                            {
                                                                tlvEMVData[i] = (byte)(tlvEMVData[i] ^ 0x55);
                                                            }
                                                        }
                                                        Profile.processTLVStream(tlvEMVData, ref transData, true);
                                                        if (tlvEMVData != null)
                                                        {
                                                            if (IDT_Device.clearArrays)
                                                            {
                                                                Array.Clear(tlvEMVData, 0, tlvEMVData.Length);
                                                            }
                                                        }
                                                        ;
                                                        Dictionary<string, string> finalUnencryptedDict = null;
                                                        if (transData != null)
                                                        {
                                                            if (transData.emv_unencryptedTags != null)
                                                            {
                                                                byte[] descC = new byte[transData.emv_unencryptedTags.Length];
                                                                Array.Copy(transData.emv_unencryptedTags, descC, descC.Length);
                                                                if (IDT_Device.allowEncrypt)
                                                                {
                                                                    for (int i = 0; i < descC.Length; i++)
                                                                    {
                                                                        descC[i] = (byte)(descC[i] ^ 0x55);
                                                                    }
                                                                }
                                                                finalUnencryptedDict = Common.processTLVUnencrypted(descC, true);
                                                            }
                                                        }

                                                        if (finalUnencryptedDict != null)
                                                        {
                                                            String finalUnencryptedHexData = "";
                                                            finalUnencryptedDict.TryGetValue("FFEE01", out finalUnencryptedHexData);
                                                            if (finalUnencryptedHexData != null)
                                                            {
                                                                byte[] unencryptedData = Common.getByteArray(finalUnencryptedHexData);
                                                                if (IDT_Device.allowEncrypt)
                                                                {
                                                                    for (int i = 0; i < unencryptedData.Length; i++)
                                                                    {
                                                                        unencryptedData[i] = (byte)(unencryptedData[i] ^ 0x55);
                                                                    }
                                                                }
                                                                Dictionary<string, string> unencryptedTags = Common.processTLVUnencrypted(unencryptedData, true);
                                                                if (unencryptedTags != null)
                                                                {
                                                                    unencryptedTags.TryGetValue("DF30", out finalUnencryptedHexData);
                                                                    if (finalUnencryptedHexData != null)
                                                                    {
                                                                        if (!finalUnencryptedHexData.Equals("00"))
                                                                        {
                                                                            transData.isCTLS = 2;
                                                                        }
                                                                    }
                                                                }

                                                            }
                                                        }
                                                        transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000 || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000_6 || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK4000_12 || sender == IDT_DEVICE_Types.IDT_DEVICE_TDYNAMO || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_SPECTRUM
                            || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_MOB || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII || sender == IDT_DEVICE_Types.IDT_DEVICE_ADYNAMO || sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA)
                        {
                            if (resData.Length > 10)
                            {
                                if (resData[0] == 0x56 && resData[1] == 0x69 && resData[2] == 0x56 && resData[3] == 0x4F)
                                {
                                    if (resData[10] == 0x02)
                                    {
                                        byte statusCode = resData[11];

                                        if (statusCode == 0x08)
                                        {
                                            IDT_Device.resetSDKStatus(ident);
                                            IDT_Device.sendCallback(DeviceState.CommandTimeout, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                                            if (resData != null)
                                            {
                                                if (IDT_Device.clearArrays)
                                                {
                                                    Array.Clear(resData, 0, resData.Length);
                                                }
                                            }
                                            ;
                                            return;
                                        }
                                        else if (resData.Length == 23 && resData[0] == 0x56 && resData[15] == 0xDF && resData[19] == 0x30 && resData[20] == 0x12)
                                        {
                                            IDT_Device.sendCallback(DeviceState.TransactionIdle, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
                                            if (resData != null)
                                            {
                                                if (IDT_Device.clearArrays)
                                                {
                                                    Array.Clear(resData, 0, resData.Length);
                                                }
                                            }
                                            ;
                                            IDT_Device.resetSDKStatus(ident);
                                            return;
                                        }
                                        else
                                        {
                                            responseCode = (RETURN_CODE)(statusCode + 3072);
                                            if (statusCode == 0x00)
                                            {
                                                responseCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                                            }
                                            if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && statusCode == 0x01)
                                            {
                                                transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_FAILED;
                                            }
                                            if (statusCode == 0x00)
                                            {
                                                transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_CARD_REJECTED;
                                            }
                                            if (statusCode == 0x30)
                                            {
                                                transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_FAILED;
                                            }
                                            if (statusCode == 0x23 || statusCode == 0x57)
                                            {
                                                transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE;
                                            }
                                            if (statusCode == 0x0A)
                                            {
                                                transData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_TIMEOUT;
                                            }
                                            int length = resData[12] * 256 + resData[13];
                                            int pos = 14;

                                            transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                            if (forceReset)
                                            {
                                                transData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;
                                            }
                                            if (sender == IDT_DEVICE_Types.IDT_DEVICE_ADYNAMO || sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA)
                                            {
                                                transData.isCTLS = 1;
                                            }

                                            transData.msr_rawData = Common.subBytes(resData, 14, resData.Length - 16);

                                            if (length > 0)
                                            {
                                                switch (statusCode)
                                                {
                                                    case 0x00:
                                                    case 0x23:
                                                    case 0x57:
                                                    case 0x0A:
                                                        if ((resData[15] == 0xFF && resData[16] == 0xEE && (resData[17] == 0x12 || resData[17] == 0x1F)) || (resData[15] == 0xDF && resData[16] == 0xEE) || ((resData[10] == 0x02) && Common.lastStatus == 0x40))
                                                        {
                                                            if ((resData[14] & 0x01) == 0x01)
                                                            {
                                                                transData.isCTLS = 1;
                                                            }

                                                            if (transData.isCTLS == 0)
                                                            {
                                                                transData.isCTLS = 2;
                                                            }

                                                            IDTTransactionData.setTransactionAttributes(resData[14], ref transData, 0);
                                                            int p = 15;
                                                            int size2 = 0;
                                                            Dictionary<string, string> unencryptedDict = null;
                                                            while (p < resData.Length - 3)
                                                            {
                                                                if (resData[p] == 0x01)
                                                                {
                                                                    Common.getNextTag(resData, p, ref unencryptedDict, ref size2);
                                                                    transData.emv_clearingRecord = Common.encodeTags(unencryptedDict);
                                                                    p += size2;
                                                                }
                                                                else
                                                                {
                                                                    if (resData[p] == 0x00)
                                                                    {
                                                                        p++;
                                                                    }
                                                                    byte[] uniPayArray2 = Common.subBytes(resData, p, resData.Length - 2 - p);
                                                                    if (IDT_Device.allowEncrypt)
                                                                    {
                                                                        for (int i = 0; i < uniPayArray2.Length; i++)
                                                                        {
                                                                            uniPayArray2[i] = (byte)(uniPayArray2[i] ^ 0x55);
                                                                        }
                                                                    }
                                                                    Profile.processTLVStream(uniPayArray2, ref transData, IDT_Device.allowEncrypt);
                                                                    if (uniPayArray2 != null)
                                                                    {
                                                                        if (IDT_Device.clearArrays)
                                                                        {
                                                                            Array.Clear(uniPayArray2, 0, uniPayArray2.Length);
                                                                        }
                                                                    }
                                                                    ;
                                                                    p = resData.Length;
                                                                }
                                                            }
                                                            break;
                                                        }
                                                        transData.ctlsApplication = (CTLS_APPLICATION)resData[10];
                                                        int size3 = resData[pos++];
                                                        transData.msr_track1Length = size3;
                                                        if (size3 > 0)
                                                        {
                                                            transData.msr_track1 = Common.byteToString(resData, pos, size3);
                                                            pos += size3;
                                                        }
                                                        if (pos < length + 14)
                                                        {
                                                            size3 = resData[pos++];
                                                            transData.msr_track2Length = size3;
                                                            if (size3 > 0)
                                                            {
                                                                transData.msr_track2 = Common.byteToString(resData, pos, size3);
                                                                String[] mmData = Common.Split(transData.msr_track2, '=');
                                                                if (mmData.Length > 1)
                                                                {
                                                                    char serviceCode = mmData[1][4];
                                                                    if (serviceCode == '2' || serviceCode == '6')
                                                                    {
                                                                        transData.iccPresent = 1;
                                                                    }

                                                                    if (transData.iccPresent == 0)
                                                                    {
                                                                        transData.iccPresent = 2;
                                                                    }
                                                                }
                                                                pos += size3;
                                                            }
                                                        }
                                                        if (pos < length + 14)
                                                        {
                                                            if (resData[pos++] == 1)
                                                            {
                                                                pos++;
                                                                int size4 = resData[pos++];
                                                                if (size4 == 129)
                                                                {
                                                                    size4 = resData[pos++];
                                                                }
                                                                if (size4 == 130)
                                                                {
                                                                    int k2 = resData[pos++];
                                                                    int l2 = resData[pos++];
                                                                    size4 = k2 * 256 + l2;
                                                                }
                                                                byte[] d2 = Common.subBytes(resData, pos, size4);
                                                                if (IDT_Device.allowEncrypt)
                                                                {
                                                                    for (int i = 0; i < d2.Length; i++)
                                                                    {
                                                                        d2[i] = (byte)(d2[i] ^ 0x55);
                                                                    }
                                                                }
                                                                Dictionary<String, Dictionary<string, string>> mags = Common.processTLV(d2, true);
                                                                if (d2 != null)
                                                                {
                                                                    if (IDT_Device.clearArrays)
                                                                    {
                                                                        Array.Clear(d2, 0, d2.Length);
                                                                    }
                                                                }
                                                                ;
                                                                Dictionary<string, string> unencryptedDict2 = new Dictionary<string, string>();
                                                                mags.TryGetValue("unencrypted", out unencryptedDict2);
                                                                transData.emv_clearingRecord = Common.encodeTags(unencryptedDict2);
                                                                pos += size4;
                                                            }
                                                        }
                                                        if (pos < length + 14)
                                                        {
                                                            byte[] uniPayArray3 = Common.subBytes(resData, pos, resData.Length - 2 - pos);
                                                            if (IDT_Device.allowEncrypt)
                                                            {
                                                                for (int i = 0; i < uniPayArray3.Length; i++)
                                                                {
                                                                    uniPayArray3[i] = (byte)(uniPayArray3[i] ^ 0x55);
                                                                }
                                                            }
                                                            Profile.processTLVStream(uniPayArray3, ref transData, true);
                                                            if (uniPayArray3 != null)
                                                            {
                                                                if (IDT_Device.clearArrays)
                                                                {
                                                                    Array.Clear(uniPayArray3, 0, uniPayArray3.Length);
                                                                }
                                                            }
                                                            ;
                                                            Dictionary<string, string> finalUnencryptedDict = null;
                                                            if (transData != null)
                                                            {
                                                                if (transData.emv_unencryptedTags != null)
                                                                {
                                                                    byte[] descC = new byte[transData.emv_unencryptedTags.Length];
                                                                    Array.Copy(transData.emv_unencryptedTags, descC, descC.Length);
                                                                    if (IDT_Device.allowEncrypt)
                                                                    {
                                                                        for (int i = 0; i < descC.Length; i++)
                                                                        {
                                                                            descC[i] = (byte)(descC[i] ^ 0x55);
                                                                        }
                                                                    }

                                                                    finalUnencryptedDict = Common.processTLVUnencrypted(descC, true);
                                                                }
                                                            }

                                                            if (finalUnencryptedDict != null)
                                                            {
                                                                String finalUnencryptedHexData = "";
                                                                finalUnencryptedDict.TryGetValue("FFEE01", out finalUnencryptedHexData);
                                                                if (finalUnencryptedHexData != null)
                                                                {
                                                                    byte[] unencryptedData = Common.getByteArray(finalUnencryptedHexData);
                                                                    if (IDT_Device.allowEncrypt)
                                                                    {
                                                                        for (int i = 0; i < unencryptedData.Length; i++)
                                                                        {
                                                                            unencryptedData[i] = (byte)(unencryptedData[i] ^ 0x55);
                                                                        }
                                                                    }
                                                                    Dictionary<string, string> unencryptedTags = Common.processTLVUnencrypted(unencryptedData, true);
                                                                    if (unencryptedTags != null)
                                                                    {
                                                                        unencryptedTags.TryGetValue("DF30", out finalUnencryptedHexData);
                                                                        if (finalUnencryptedHexData != null)
                                                                        {
                                                                            if (!finalUnencryptedHexData.Equals("00"))
                                                                            {
                                                                                transData.isCTLS = 2;
                                                                            }
                                                                        }
                                                                    }

                                                                }
                                                            }
                                                        }
                                                        break;

                                                    default:
                                                        statusCode = resData[11 + offset];
                                                        size3 = resData[12 + offset] * 256 + resData[13 + offset];
                                                        pos = 14 + offset;

                                                        responseCode = (RETURN_CODE)(statusCode + 3328);
                                                        if (statusCode == 0x00)
                                                        {
                                                            responseCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                                                        }
                                                        if (size3 > 3)
                                                        {
                                                            transData.msr_errorCode = resData[pos++];
                                                            transData.SW1 = resData[pos++];
                                                            transData.SW2 = resData[pos++];
                                                            transData.emv_rfStateCode = resData[pos++];
                                                        }
                                                        if (size3 > 4)
                                                        {
                                                            byte[] uniPayArray4 = Common.subBytes(resData, pos, size3 - 4);
                                                            if (IDT_Device.allowEncrypt)
                                                            {
                                                                for (int i = 0; i < uniPayArray4.Length; i++)
                                                                {
                                                                    uniPayArray4[i] = (byte)(uniPayArray4[i] ^ 0x55);
                                                                }
                                                            }
                                                            Profile.processTLVStream(uniPayArray4, ref transData, true);
                                                            if (uniPayArray4 != null)
                                                            {
                                                                if (IDT_Device.clearArrays)
                                                                {
                                                                    Array.Clear(uniPayArray4, 0, uniPayArray4.Length);
                                                                }
                                                            }
                                                            ;

                                                            Dictionary<string, string> finalUnencryptedDict = null;
                                                            if (transData != null)
                                                            {
                                                                if (transData.emv_unencryptedTags != null)
                                                                {

                                                                    byte[] descC = new byte[transData.emv_unencryptedTags.Length];
                                                                    Array.Copy(transData.emv_unencryptedTags, descC, descC.Length);
                                                                    if (IDT_Device.allowEncrypt)
                                                                    {
                                                                        for (int i = 0; i < descC.Length; i++)
                                                                        {
                                                                            descC[i] = (byte)(descC[i] ^ 0x55);
                                                                        }
                                                                    }
                                                                    finalUnencryptedDict = Common.processTLVUnencrypted(descC, true);
                                                                }

                                                                if (finalUnencryptedDict != null)
                                                                {
                                                                    String finalUnencryptedHexData = "";
                                                                    finalUnencryptedDict.TryGetValue("FFEE01", out finalUnencryptedHexData);
                                                                    if (finalUnencryptedHexData != null)
                                                                    {
                                                                        byte[] unencryptedData = Common.getByteArray(finalUnencryptedHexData);
                                                                        if (IDT_Device.allowEncrypt)
                                                                        {
                                                                            for (int i = 0; i < unencryptedData.Length; i++)
                                                                            {
                                                                                unencryptedData[i] = (byte)(unencryptedData[i] ^ 0x55);
                                                                            }
                                                                        }
                                                                        Dictionary<string, string> unencryptedTags = Common.processTLVUnencrypted(unencryptedData, true);
                                                                        if (unencryptedTags != null)
                                                                        {
                                                                            unencryptedTags.TryGetValue("DF30", out finalUnencryptedHexData);
                                                                            if (finalUnencryptedHexData != null)
                                                                            {
                                                                                if (!finalUnencryptedHexData.Equals("00"))
                                                                                {
                                                                                    transData.isCTLS = 2;
                                                                                }
                                                                            }
                                                                        }

                                                                    }
                                                                }
                                                            }
                                                        }
                                                        break;
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                IDT_Device.resetSDKStatus(ident);

                if (comm.pid == IDT_DEVICE_PID.DEVICE_PID_KIOSK_ACCESS_SPECTRUM)
                {
                    checkTTK(ref transData);
                }

                if (sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_ACCESS_REGATTA && comm.pid == IDT_DEVICE_PID.DEVICE_PID_KIOSK_ACCESS_REGATTA)
                {
                    checkTTK(ref transData);
                }

                if (transData != null)
                {
                    if (transData.emv_unencryptedTags != null)
                    {
                        if (transData.emv_unencryptedTags.Length > 0)
                        {
                            byte[] descC = new byte[transData.emv_unencryptedTags.Length];
                            Array.Copy(transData.emv_unencryptedTags, descC, descC.Length);
                            if (IDT_Device.allowEncrypt)
                            {
                                for (int i = 0; i < descC.Length; i++)
                                {
                                    descC[i] = (byte)(descC[i] ^ 0x55);
                                }
                            }
                            Dictionary<string, string> unencrypt = Common.processTLVUnencrypted(descC, true);
                            if (unencrypt != null)
                            {

                                string enc = "";
                                unencrypt.TryGetValue("DFEE23", out enc);
                                if (enc != null)
                                {
                                    if (enc.Length > 6)
                                    {
                                        byte[] secure = Common.getByteArray(enc);
                                        byte[] parts = new byte[secure.Length - 6];
                                        Array.Copy(secure, 3, parts, 0, parts.Length);
                                        Array.Clear(secure, 0, secure.Length);
                                        if (IDT_Device.allowEncrypt)
                                        {
                                            for (int i = 0; i < parts.Length; i++)
                                            {
                                                parts[i] = (byte)(parts[i] ^ 0x55);
                                            }
                                        }
                                        Common.parserEnhancedEncryptionMSRFormat(transData, parts, true);
                                    }
                                }

                                Profile.DebugWriteLine(comm.ident, "DFEE26 2", 0);
                                string encryptedType = "";
                                unencrypt.TryGetValue("DFEE26", out encryptedType);

                                byte attributeByte2 = 0;
                                if (encryptedType != null)
                                {
                                    if (encryptedType.Length > 0)
                                    {
                                        byte[] eType = Common.getByteArray(encryptedType);
                                        attributeByte = eType[0];
                                        if (eType.Length > 1)
                                        {
                                            attributeByte2 = eType[1];
                                        }
                                    }
                                }

                                IDTTransactionData.setTransactionAttributes(attributeByte, ref transData, attributeByte2);
                            }
                        }
                    }
                }

                IDT_Device.sendCallback(DeviceState.TransactionData, null, transData, null, responseCode, ident);
                if (transData != null)
                {
                    if (transData.msr_encTrack1 != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(transData.msr_encTrack1, 0, transData.msr_encTrack1.Length);
                        }
                    }
                    if (transData.msr_encTrack2 != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(transData.msr_encTrack2, 0, transData.msr_encTrack2.Length);
                        }
                    }
                    if (transData.msr_encTrack3 != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(transData.msr_encTrack3, 0, transData.msr_encTrack3.Length);
                        }
                    }
                    if (transData.emv_encryptedTags != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(transData.emv_encryptedTags, 0, transData.emv_encryptedTags.Length);
                        }
                    }
                    if (transData.emv_maskedTags != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(transData.emv_maskedTags, 0, transData.emv_maskedTags.Length);
                        }
                    }
                    if (transData.emv_unencryptedTags != null)
                    {
                        if (IDT_Device.clearArrays)
                        {
                            Array.Clear(transData.emv_unencryptedTags, 0, transData.emv_unencryptedTags.Length);
                        }
                    }
                    if (transData.msr_track1 != null)
                    {
                        transData.msr_track1 = "";
                    }
                    if (transData.msr_track2 != null)
                    {
                        transData.msr_track2 = "";
                    }
                    if (transData.msr_track3 != null)
                    {
                        transData.msr_track3 = "";
                    }
                }
                if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                {
                    if (sender == IDT_DEVICE_Types.IDT_DEVICE_VP8800 || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300)
                    {
                        IDT_Device.cancelSP("");
                    }
                }
                if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII && sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)
                {
                    if (Profile.KioskIIIComm != null)
                    {
                        IDT_Device.cancelKIII();
                    }
                }
                IDT_Device.resetSDKStatus(ident);


                if (comm != null)
                {
                    comm.resetSDKStatus();
                    cardSwiped = comm.cardSwiped;
                    comm.emvEvent = false;
                    emvEvent = comm.emvEvent;
                }
            }
        }
    }
}
