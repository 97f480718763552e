using MilaRexZSDKClient.Model.Client;
using MilaRexZSDKClient.Model.Client.CTLS;
using MilaRexZSDKLibrary.Model.Server;

namespace GardaTia
{
    /// <summary>
    /// CTLS related methods. ZMQ transport
    /// </summary>
    public class MilaRex_ctls_zmq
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
        public MilaRex_ctls_zmq(string ident)
        {
            this._ident = ident;
        }

        /// <summary>
        /// Returns the communication manager object associated with the current _ident var
        /// </summary>
        public MilaRexComm comm
        {
            // Every read looks the manager up again through Profile.getComm with _ident, so a
            // value assigned through the setter does not survive the next read.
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
