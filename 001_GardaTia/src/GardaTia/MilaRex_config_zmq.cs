using MilaRexZSDKClient.Model.Client.DeviceInfo;

namespace GardaTia
{
    /// <summary>
    /// Remote server config related methods. ZMQ transport
    /// </summary>
    public class MilaRex_config_zmq
    {
        /// <summary>
        /// _comm is overwritten on every read of comm, so it only holds the last looked-up manager
        /// and is never read directly.
        /// </summary>
        private MilaRexComm _comm;
        private string _ident;

        /// <summary>
        /// Class instantiation
        /// </summary>
        /// <param name="ident">Identifier of the device connection to use</param>
        public MilaRex_config_zmq(string ident)
        {
            this._ident = ident;
        }

        /// <summary>
        /// Returns the communication manager object associated with the current _ident var
        /// </summary>
        public MilaRexComm comm
        {
            // Every read looks the manager up again through Profile.getComm with _ident, so a
            // value stored through the setter is replaced on the next read.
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
        /// Retrieves the device serial number
        /// </summary>
        /// <param name="sNumber">Reference where the serial number will be returned</param>
        /// <returns></returns>
        public RETURN_CODE config_getSerialNumber(ref string sNumber)
        {
            CommandGetDeviceSerialNumber info = this.comm.zmqDevice.SendCommand<CommandGetDeviceSerialNumber>(silentMode: true);
            MilaRex_zmq.WaitForResponse(info);
            if (info == null || info.CurrentResponse == null)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            else
            {
                // The device status is offset by 200 to land in the RETURN_CODE range, so a status
                // of 0 becomes 200 and any other status maps to its own code.
                RETURN_CODE returnCode = (RETURN_CODE)info.CurrentResponse.Status + 200;
                if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return returnCode;
                // sNumber is assigned only on success; on any failure the caller's value is left
                // unchanged.
                sNumber = info.CurrentResponse.Payload.ToString();
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }
    }
}
