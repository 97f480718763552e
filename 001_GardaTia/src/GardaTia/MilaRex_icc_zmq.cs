using MilaRexZSDKClient.Model.Client;
using MilaRexZSDKClient.Model.Client.ICC;

namespace GardaTia
{
    /// <summary>
    /// Contact smartcard related methods. ZMQ transport
    /// </summary>
    public class MilaRex_icc_zmq
    {
        private MilaRexComm _comm;
        private string _ident;

        /// <summary>
        /// Class instantiation
        /// </summary>
        /// <param name="ident">Identifier of the device connection to use</param>
        public MilaRex_icc_zmq(string ident)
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
    }
}
