using MilaRexZSDKClient.Model.Client.EMV;

namespace GardaTia
{
    /// <summary>
    /// EMV methods. ZMQ transport
    /// </summary>
    public class MilaRex_emv_zmq
    {
        /// <summary>
        /// _comm only caches the last lookup made by the getter.
        /// </summary>
        private MilaRexComm _comm;
        private string _ident;

        /// <summary>
        /// Class instantiation
        /// </summary>
        /// <param name="ident">Identifier of the device connection to use</param>
        public MilaRex_emv_zmq(string ident)
        {
            this._ident = ident;
        }

        /// <summary>
        /// Returns the communication manager object associated with the current _ident var
        /// </summary>
        public MilaRexComm comm
        {
            // Every read looks the manager up again through Profile.getComm with _ident, so a
            // value assigned through the setter does not last.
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
        /// Retrieves the EMV core version in ascii format
        /// </summary>
        /// <param name="response">Reference where the EMV core version will be stored</param>
        /// <returns></returns>
        public RETURN_CODE emv_getEMVKernelVersion(ref string response)
        {
            // The command is sent, then WaitForResponse blocks; a null info or a missing
            // CurrentResponse is reported as NO_RESPONSE_FROM_DEVICE.
            CommandGetKernelVersion info = this.comm.zmqDevice.SendCommand<CommandGetKernelVersion>(silentMode: true);
            MilaRex_zmq.WaitForResponse(info);
            if(info == null || info.CurrentResponse == null)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            else
            {
                // The device status plus 200 gives the RETURN_CODE; on failure that code is
                // returned and response is left unchanged.
                RETURN_CODE returnCode = (RETURN_CODE)info.CurrentResponse.Status + 200;
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return returnCode;
                response = info.CurrentResponse.Payload.ToString();
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }

        /// <summary>
        /// Retrieves the EMV core check value
        /// </summary>
        /// <param name="response">Reference where the core check value will be stored</param>
        /// <returns></returns>
        public RETURN_CODE emv_getEMVKernelCheckValue(ref string response)
        {
            // Same flow as the kernel version: wait, check for a response, map the status plus
            // 200, then read the payload as a string.
            var info = this.comm.zmqDevice.SendCommand<CommandGetKernelCheckValue>(silentMode: true);
            MilaRex_zmq.WaitForResponse(info);
            if (info == null || info.CurrentResponse == null)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            else
            {
                RETURN_CODE returnCode = (RETURN_CODE)info.CurrentResponse.Status + 200;
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return returnCode;
                response = info.CurrentResponse.Payload.ToString();
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }

        /// <summary>
        /// Retrieves the EMV core configuration check value
        /// </summary>
        /// <param name="response">Reference where the core check value will be stored</param>
        /// <returns></returns>
        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response)
        {
            // response is assigned only when the mapped status is success.
            var info = this.comm.zmqDevice.SendCommand<CommandGetConfigurationCheckValue>(silentMode: true);
            MilaRex_zmq.WaitForResponse(info);
            if (info == null || info.CurrentResponse == null)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            else
            {
                RETURN_CODE returnCode = (RETURN_CODE)info.CurrentResponse.Status + 200;
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return returnCode;
                response = info.CurrentResponse.Payload.ToString();
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }
    }
}
