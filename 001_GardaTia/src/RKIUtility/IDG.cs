/*
 * Hands out fixed device command strings. Each is stored as hex text in an instance field and
 * returned through a ref parameter.
 */
using System.Runtime.InteropServices; //for DLL declarations
using System.Text.RegularExpressions; //for Regex.Replace

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace RKIUtility
{
    //RKI
    public class IDG
    {

        //commands
        string _cmdDeviceReset = "5669564F7465636832 00 90 00 00 00 A2 78";
        /// <summary>
        /// The strings are returned exactly as stored, spaces included; the firmware command has no
        /// spaces at all.
        /// </summary>
        string _cmdSetRTC = "5669564F7465636832 00 90 01 00 06 01 02 07 E1 06 0E B3 A2";
        string _cmdGetFirmwareVersion = "5669564F74656368320090030000CEC0";

        /// <summary>
        /// Each getter only copies its stored string into _commandString and returns true; nothing
        /// is sent or checked here.
        /// </summary>
        public bool cmdDeviceReset(ref string _commandString)
        {
            _commandString = _cmdDeviceReset;

            return true;
        }

        public bool cmdSetRTC(ref string _commandString)
        {
            _commandString = _cmdSetRTC;

            return true;
        }
    

        #region cmdGetFirmware
        public bool cmdGetFWVersion(ref string _commandString)
        {
            _commandString = _cmdGetFirmwareVersion;
            return true;
        }
        #endregion

    }
}
