using MilaRexZSDKClient.Model.Client;
using MilaRexZSDKClient.Model.Client.CommandHandlers;
using MilaRexZSDKClient.Model.Client.DeviceInfo;
using System;
using System.Collections.Generic;

namespace GardaTia
{
    /// <summary>
    /// Device info methods. ZMQ transport
    /// </summary>
    public class MilaRex_device_zmq
    {
        private MilaRexComm _comm;
        private string _ident;

        /// <summary>
        /// Class instantiation
        /// </summary>
        /// <param name="ident">Identifier of the device connection to use</param>
        public MilaRex_device_zmq(string ident)
        {
            this._ident = ident;
        }

        /// <summary>
        /// Returns the communication manager object associated with the current _ident var
        /// </summary>
        public MilaRexComm comm
        {
            // Every read looks the manager up again through Profile.getComm with _ident, so a
            // value assigned through the setter is replaced on the next read.
            get
            {
                this._comm = Profile.getComm(this._ident);
                return this._comm;
            }
            set
            {
                this._comm = value;
            }
        }

        /// <summary>
        /// Requests the device firmware version String
        /// </summary>
        /// <param name="version">Reference where the firmware version will be returned</param>
        /// <returns></returns>
        public RETURN_CODE device_getFirmwareVersion(ref string version)
        {
            // The command is sent, then WaitForResponse blocks before the response is checked; a
            // null info or a missing CurrentResponse is reported as NO_RESPONSE_FROM_DEVICE.
            CommandGetDeviceFirmwareVersion info = this.comm.zmqDevice.SendCommand<CommandGetDeviceFirmwareVersion>(silentMode: true);
            MilaRex_zmq.WaitForResponse(info);
            if (info == null || info.CurrentResponse == null)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            else
            {
                // The device status plus 200 gives the RETURN_CODE, for example status 0 gives
                // 200; anything other than the success code is returned as is and version is left
                // untouched.
                RETURN_CODE returnCode = (RETURN_CODE)info.CurrentResponse.Status + 200;
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return returnCode;
                version = info.CurrentResponse.Payload.ToString();
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }


        /// <summary>
        /// Requests the device bootloader version String
        /// </summary>
        /// <param name="version">Reference where the bootloader version will be returned</param>
        /// <returns></returns>
        public RETURN_CODE device_getBootloaderVersion(ref string version)
        {
            var info = this.comm.zmqDevice.SendCommand<CommandGetBootLoaderVersion>(silentMode: true);
            MilaRex_zmq.WaitForResponse(info);
            if (info == null || info.CurrentResponse == null)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            else
            {
                RETURN_CODE returnCode = (RETURN_CODE)info.CurrentResponse.Status + 200;
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return returnCode;
                version = info.CurrentResponse.Payload.ToString();
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }

        /// <summary>
        /// Retrieves the RT1050 module firmware version
        /// </summary>
        /// <param name="version">Reference where the RT1050 firmware version will be returned</param>
        /// <returns></returns>
        public RETURN_CODE device_getRT1050FirmwareVersion(ref string version)
        {
            var info = this.comm.zmqDevice.SendCommand<CommandGetDeviceRT1050FirmwareVersion>(silentMode: true);
            MilaRex_zmq.WaitForResponse(info);
            if (info == null || info.CurrentResponse == null)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            else
            {
                RETURN_CODE returnCode = (RETURN_CODE)info.CurrentResponse.Status + 200;
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return returnCode;
                version = info.CurrentResponse.Payload.ToString();
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }

        /// <summary>
        /// Retrieves the module firmware version (only supported by some devices)
        /// </summary>
        /// <param name="moduleVer">Reference where the module firmware version will be returned</param>
        /// <returns></returns>
        public RETURN_CODE device_getModuleVer(ref string moduleVer)
        {
            var info = this.comm.zmqDevice.SendCommand<CommandGetDeviceModuleVersions>(silentMode: true);
            MilaRex_zmq.WaitForResponse(info);
            if (info == null || info.CurrentResponse == null)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            else
            {
                RETURN_CODE returnCode = (RETURN_CODE)info.CurrentResponse.Status + 200;
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return returnCode;
                moduleVer = info.CurrentResponse.Payload.ToString();
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }

        /// <summary>
        /// Sends a command to the unit via serial controller. 
        /// </summary>
        /// <param name="command">Command Identifier</param>
        /// <param name="subCommand">SubCommand Identifier</param>
        /// <param name="data">Payload data of the message</param>
        /// <param name="response">Reference array where the request returning data will be stored</param>
        /// <param name="timeout">The timeout in milisec of this request</param>
        /// <param name="noResponse">Indicates if the command should expect a response or not</param>
        public RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse)
        {
            // An empty int array is sent when data is null or empty, so the command is never sent
            // with a null payload.
            int[] dataArr = new int[0];
            if (data != null)
                if (data.Length > 0)
                {
                    dataArr = new int[data.Length];
                    // Array.Copy widens each byte into an int element, since MiscSendDataCommand
                    // takes an int array.
                    Array.Copy(data, dataArr, data.Length);
                }
            // When noResponse is set, no response is waited for once the command is sent.
            var info = this.comm.zmqDevice.MiscSendDataCommand(command, subCommand, dataArr, timeout: timeout);
            if (noResponse)
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            MilaRex_zmq.WaitForResponse(info);
            if (info == null || info.CurrentResponse == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }
            else
            {
                RETURN_CODE returnCode = (RETURN_CODE)info.CurrentResponse.Status + 200;

                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return returnCode;
                // The payload is cast to the NEO response type; a payload of another type throws
                // InvalidCastException here.
                var res = (CommandMiscSendDataCommandNEO.MiscSendDataCommandNeoResponseData)info.CurrentResponse.Payload;
                returnCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                if (res != null)
                {
                    if (res.ResponseFrames != null)
                    {
                        // All frames are joined into one growing buffer.
                        var resp = new List<byte>();
                        int idx = 0;
                        foreach (var x in res.ResponseFrames)
                        {
                            foreach (var r in x.Data)
                            {
                                resp.Add((byte)r);
                                idx++;
                            }
                            // returnCode is set to success just above, so this branch only
                            // recomputes the same successful status, with SUCCESSWITH_MSG folded
                            // into success.
                            if (returnCode != 0)
                            {
                                returnCode = (RETURN_CODE)info.CurrentResponse.Status + 200;
                                if (returnCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                    returnCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                            }
                        }
                        // Only the filled part is copied out; with no frames, response becomes an
                        // empty array, and with a null payload or null frame list response is left
                        // unchanged.
                        response = new byte[idx];
                        resp.CopyTo(0, response, 0, idx);
                    }
                }
                return returnCode;
            }
        }

        /// <summary>
        /// Sends a command to the unit via serial controller. 
        /// </summary>
        /// <param name="command">Command Identifier</param>
        /// <param name="subCommand">SubCommand Identifier</param>
        /// <param name="data">Payload data of the message</param>
        /// <param name="response">Reference array where the request returning data will be stored</param>
        public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response)
        {
            // Uses a 5000 ms timeout and expects a response.
            return device_sendVivoCommandP2_ext(command, subCommand, data, ref response, 5000, false);
        }

        /// <summary>
        /// Retrieves the device hardware information
        /// </summary>
        /// <param name="ascii">Reference where the hardware information will be returned</param>
        /// <returns></returns>
        public RETURN_CODE device_getHardwareInfor(ref string ascii)
        {
            var info = this.comm.zmqDevice.SendCommand<CommandGetHardwareInformation>(silentMode: true);
            MilaRex_zmq.WaitForResponse(info);
            if (info == null || info.CurrentResponse == null)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            else
            {
                RETURN_CODE returnCode = (RETURN_CODE)info.CurrentResponse.Status + 200;
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return returnCode;
                ascii = info.CurrentResponse.Payload.ToString();
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }

        /// <summary>
        /// Retrieves the device current date and time (time when the command is received/handled by the device). Only supported on some devices.
        /// </summary>
        /// <param name="time">Reference where the device time will be stored as DateTime struct</param>
        /// <returns></returns>
        public RETURN_CODE device_getDeviceTime(ref DateTime time)
        {
            var info = this.comm.zmqDevice.SendCommand<CommandGetDeviceTime>(silentMode: true);
            MilaRex_zmq.WaitForResponse(info);
            if (info == null || info.CurrentResponse == null)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            else
            {
                RETURN_CODE returnCode = (RETURN_CODE)info.CurrentResponse.Status + 200;
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return returnCode;

                // The payload is cast to ServerResponseDataDateTime; a payload of another type
                // throws InvalidCastException.
                MilaRexZSDKLibrary.Model.Server.ServerResponseDataDateTime responseData = (MilaRexZSDKLibrary.Model.Server.ServerResponseDataDateTime)info.CurrentResponse.Payload;
                time = responseData.Time;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }

        /// <summary>
        /// Retrieves the device configured Self-check (S-check) time (only supported on some devices)
        /// </summary>
        /// <param name="hour">Reference where to store the Self-check time hours info</param>
        /// <param name="minutes">Reference where to store the Self-check time minutes info</param>
        /// <param name="ident">Optional device identifier, if we need to consider more than one device-connection on the same process</param>
        /// <returns></returns>
        public RETURN_CODE device_getSelfCheckTime(ref byte hour, ref byte minutes, string ident = "")
        {
            // When ident is given, the device comes from it; otherwise from this instance's _ident.
            var devComm = string.IsNullOrEmpty(ident) ? this.comm : Profile.getComm(ident);
            var info = devComm.zmqDevice.SendCommand<CommandGet24HRSelfCheckTime>(silentMode: true);
            MilaRex_zmq.WaitForResponse(info);
            if (info == null || info.CurrentResponse == null)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            else
            {
                RETURN_CODE returnCode = (RETURN_CODE)info.CurrentResponse.Status + 200;
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return returnCode;
                // The payload is cast to ServerResponseDataSelfCheckTime, and hours and minutes
                // are copied as bytes.
                MilaRexZSDKLibrary.Model.Server.ServerResponseDataSelfCheckTime responseData = (MilaRexZSDKLibrary.Model.Server.ServerResponseDataSelfCheckTime)info.CurrentResponse.Payload;
                hour = responseData.Hours;
                minutes = responseData.Minutes;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }
    }
}
