using NLog;
using System;
using System.Linq;
using GardaTia;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates; 
using Newtonsoft.Json.Converters;
namespace RKIWeb
{
    public partial class API : IWebAPI
    {
        #region Class Attributes
        //Properties

        // Required for data encryption
        const string CE_PaddingMethod = "2";

        //Required for the data encryption
        const string SA_SaltLength = "2";

        // Required for key request, sent to the RKI server, indicates that the server should generate the session AES key
        const string FC_ServerSessionKey = "1";

        // Required for data encryption
        const string RF_ReturnMethod = "0";

        // required for data encryption
        const string RG_HashAlgorithm = "1";

        // Used to communicate to the device that the command was successful
        const string SuccessCode = "89";

        // Used to identify the device for RKI
        const string strMessageDeviceRKIIdentified = "Device identified for RKI.";

        // Message sent to the device to indicate that the host certificates were received
        const string strMessageHostCertReceived = "Host certificates were received.";

        // Message sent to the device to indicate the host certificates were successfully validated.
        const string strMessageHostCertValidated = "Host certificates were validated.";

        // Message sent to the device to indicate the Key Request Commands transmitted  Successfully to the host
        const string strMessageDeviceKeyRequest = "Key request from device was successful.";

        // Message sent to the device to indicate the Key request process failed.
        const string strMessageDeviceKeyRequestErr = "Device failed on Key Request command.";

        // Message sent to the device to indicate the device has received the key from the RKI host.
        const string strMessageHostKeyRequest = "Received key from the host.";

        // Message sent to the device to indicate the device has failed to receive the key from the RKI host.
        const string strMessageHostKeyRequestErr = "Error receiving key from the host.";

        // Message sent to the device to indicate the key has been loaded into the device.
        const string strMessageDeviceLoadKey = "Device successfully loaded the key.";

        // Message sent to the device to indicate the key has failed to load into the device.
        const string strMessageDeviceLoadKeyErr = "Device failed to load the key.";

        // Message sent to the device to indicate the device has completed the key verification process.
        const string strMessageDeviceVerifyKey = "Device key verification command was successful.";

        // Message sent to the device to indicate the device has failed on the key verification process.
        const string strMessageDeviceVerifyKeyErr = "Device failed on key verification command.";

        #endregion

        // constructor
        public API(string ident) { _ident = ident; }

        MilaRexComm _comm;
        string _ident;

        //// test properties
        public MilaRexComm comm { get { _comm = GardaTia.Profile.getComm(_ident); if (_comm == null) { _comm = new MilaRexComm(); _comm.uninitialized = true; } return _comm; } set { _comm = value; } }
        /// <summary>
        /// Each model check asks the device for its type again, so a single expression that tests
        /// several models queries it several times.
        /// </summary>
        bool SPECTRUMPRO { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO; } } }
        bool AUGUSTA { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA; } } }
        bool VP3300 { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP3300; } } }
        /// <summary>
        /// NEO2 counts only when the combined L80/DS6808/NEO2 type also has L100 or L80 passthrough
        /// turned on.
        /// </summary>
        bool NEO2 { get { if (comm == null) { return false; } else { if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && (comm.l100PassthroughEnabled("") || comm.l80PassthroughEnabled(""))) return true; else return false; } } }
        bool VP8800 { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP8800; } } }
        bool UNIPAYI_V { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYI_V; } } }
        /// <summary>
        /// Any device for which isKiosk() is true counts as KIOSKIII, whatever device type it
        /// reports.
        /// </summary>
        bool KIOSKIII { get { if (comm == null) { return false; } else { return comm.isKiosk() || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII; } } }
        bool VENDIII { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDIII; } } }
        bool VENDI { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDI; } } }
        bool UNIPAY { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY; } } }
        bool MINISMARTII { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_MINISMARTII; } } }
        /// <summary>
        /// The combined type also counts as L100 when L100 passthrough is on, so NEO2 and L100 can
        /// both be true at once.
        /// </summary>
        bool L100 { get { if (comm == null) { return false; } else { if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L100) return true; if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l100PassthroughEnabled("")) return true; return false; } } }
        /// <summary>
        /// The combined type also counts as L80 when L80 passthrough is on.
        /// </summary>
        bool L80 { get { if (comm == null) { return false; } else { if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L80) return true; if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l80PassthroughEnabled("")) return true; return false; } } }
        bool K100 { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_K100; } } }
        bool CM100 { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_CM100; } } }
        bool AUGUSTA_KB { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB; } } }
        /// <summary>
        /// The plain, inside and outside SecureMag types all count as SECUREMAG.
        /// </summary>
        bool SECUREMAG { get { if (comm == null) { return false; } else { if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG) return true; if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG) return true; if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG) return true; return false; } } }
        bool SECUREKEY { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREKEY; } } }
        bool SREDKEY2 { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SREDKEY2; } } }
        bool BTPAY { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTPAY; } } }
        bool BTMAG { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG; } } }
        bool UNIMAG { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG; } } } 
        bool UNIMAG_PRO { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO; } } } 
        bool TMS { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_TMS; } } } 
        bool IMAG { get { if (comm == null) { return false; } else { return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IMAG; } } } 

        /// <summary>
        /// Returns true when the certificate's Basic Constraints extension data exactly matches one
        /// of the known test-certificate byte patterns.
        /// </summary>
        public bool isTestCert(byte[] certCSK)
        {
            // The constructor throws if the bytes are not a readable certificate.
            X509Certificate2 cert2 = new X509Certificate2(certCSK);
            string publicKey = cert2.GetPublicKeyString();
            // test certificate key data (placeholder)
            byte[] test1056 = new byte[] { 0x00, 0x00, 0x00, 0x00 };
            // test certificate key data (placeholder)
            byte[] test1024 = new byte[] { 0x00, 0x00, 0x00, 0x00 };
            // If the certificate has no Basic Constraints extension, this stays empty and is
            // compared as an empty array.
            byte[] RKIexten = new byte[] {};

            bool found = false;
            foreach (X509Extension oid in cert2.Extensions)
            {
                // The match is made on the friendly name, and if the extension appears more than
                // once the last one found is used.
                if (oid.Oid.FriendlyName == "Basic Constraints")
                {
                    RKIexten = oid.RawData;
                }
            }

            if (test1056.SequenceEqual(RKIexten))
            {
                found = true;
            }
            else if (test1024.SequenceEqual(RKIexten))
            {
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Used to send a message to an RKI device
        /// </summary>
        /// <param name="cmd">command to send to the device</param>
        /// <param name="calcLRC">tells whether an LRC should be calculated</param>
        /// <param name="response">contains the response from the device</param>
        /// <param name="timeout">timeout on the data send command</param>
        /// <param name="noResponse">tells whether no response is expected</param>
        /// <returns>the result code of the command</returns>
        public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse)
        {
            bool fMessageHasLRC = false;
            byte[] RXData = { };
            byte[] cmdbuf = { };
            // Both model groups build the command the same way. Models that are not listed never
            // fill cmdbuf.
            if (UNIPAY || MINISMARTII || AUGUSTA || SPECTRUMPRO || KIOSKIII || CM100 || VENDI || VENDIII || L100 || L80 || K100 || VP8800 || VP3300 || NEO2 || UNIPAYI_V || TMS)
            {
                fMessageHasLRC = calcLRC;
                if (cmd == null || cmd.Length == 0) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                cmdbuf = Common.getByteArray(cmd);
            }
            else if (AUGUSTA_KB || BTMAG || SECUREMAG || SECUREKEY || SREDKEY2 || UNIMAG || UNIMAG_PRO)
            {
                fMessageHasLRC = calcLRC;
                if (cmd == null || cmd.Length == 0) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                cmdbuf = Common.getByteArray(cmd);
            }
            // A command with fewer than three bytes is rejected. This also catches models in
            // neither list above, because cmdbuf stays empty for them.
            if (cmdbuf.Length < 3) return RETURN_CODE.RETURN_CODE_COMMAND_FORMAT_ERROR;
            var result = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // A timeout of zero or less falls back to 200.
            if (timeout > 0)
                result = commprocessCommand(cmdbuf, ref RXData, fMessageHasLRC, timeout, false, noResponse, false, false, false, false, false, 0, false);
            else
                result = commprocessCommand(cmdbuf, ref RXData, fMessageHasLRC, 200, false, noResponse, false, false, false, false, false, 0, false);
            // When no reply is expected the command counts as successful, even if
            // commprocessCommand reported an error.
            if (noResponse) return RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            if (result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // On a transport failure, whatever bytes did arrive are copied out so the caller
                // can still inspect them.
                if (RXData != null)
                {
                    response = new byte[RXData.Length];
                    Array.Copy(RXData, response, RXData.Length);
                }
                return result;
            }
            else if (comm.inRKI)
            {
                // For these models the RKI reply is not decoded and the transport result is
                // returned as is; response is left unchanged.
                if (SECUREMAG || SECUREKEY || SREDKEY2 || AUGUSTA_KB || UNIMAG || UNIMAG_PRO) return result;
                // Only a two-byte reply whose first byte is 30 is read as a device error code
                // here; other replies fall through to the 0x45/0x62 checks below.
                if (RXData.Length == 2 && RXData[0] == 30)
                {
                    // The device's two reply bytes are combined as high byte RXData[1], low byte
                    // RXData[0]; for example 30, 0xB1 gives 0xB11E. The cast binds before the
                    // addition, so the low byte is added to an enum value.
                    RETURN_CODE rcode = (RETURN_CODE)(RXData[1] << 8) + RXData[0];
                    return rcode;  //B1/30 VP8800 ERROR_INVALID_PACKET
                }
                else if (RXData[0] == 0x45 || RXData[0] == 0x62 || ((RXData.Length == 2 || RXData.Length == 4) && RXData[1] == 0x00))
                {
                    if (RXData.Length == 4 && RXData[2] == (byte)0x45)
                    {
                        // A four-byte reply whose third byte is 0x45 is read from its second pair,
                        // high byte RXData[3] and low byte RXData[2], and the first pair is
                        // ignored.
                        RETURN_CODE rcode1 = (RETURN_CODE)(RXData[3] << 8) + RXData[2];  //B1/45 VP8800 ERROR_INITIALIZE_INVALID_COMMAND
                        return rcode1;
                    }
                    // A four-byte reply, or a two-byte reply starting with 0x62, maps its first
                    // two bytes to a code as RXData[1] * 256 + RXData[0].
                    if (RXData.Length == 4 || (RXData.Length == 2 && RXData[0] == (byte)0x62))  //added 0x62 for ImagHub response 
                    {
                        return (RETURN_CODE)(RXData[1] << 8) + RXData[0];
                    }
                    else if (RXData.Length == 3 && RXData[0] == (byte)0x00)
                    {
                        // The two bytes are added, not shifted, so for example 0x00, 0x01, 0x02
                        // gives 3.
                        return (RETURN_CODE)RXData[1] + RXData[2];
                    }
                    return (RETURN_CODE)RETURN_CODE.RETURN_CODE_FAILED;
                }
                return result;
            }
            else
            {
                // For these models the raw reply is handed back without being decoded.
                if (SECUREMAG || SECUREKEY || SREDKEY2 || AUGUSTA_KB || UNIMAG || UNIMAG_PRO)
                {
                    response = RXData;
                    return result;
                }
                else if (RXData.Length == 1 && RXData[0] == 0x00)
                {
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                else if (RXData[0] == 0x45 || RXData[0] == 0x62)
                {
                    // With one or two extra marker bytes, the status byte is read at index 2 or 3,
                    // so the reply needs that many bytes to be present.
                    int ipos = 0;
                    if (RXData.Length > 1)
                        if (RXData[1] == 0x45 || RXData[1] == 0x62)
                        {
                            ipos = 1;
                            if (RXData.Length > 2 && (RXData[2] == 0x45 || RXData[2] == 0x62))
                            {
                                ipos = 2;
                            }
                        }
                    // ipos skips up to two leading 0x45/0x62 marker bytes, so the status byte
                    // checked is the first byte after them.
                    if (RXData != null && RXData.Length > 1 + ipos && RXData[1 + ipos] != 0x00)
                    {
                        // A non-zero status byte after the markers is passed to Common.getIDGError
                        // together with the first marker byte.
                        return Common.getIDGError(RXData[0], RXData[1 + ipos], 0x01);
                    }
                    else
                        result = RETURN_CODE.RETURN_CODE_FAILED;
                }
                else
                {
                    if (RXData.Length == 2 || RXData.Length == 4)
                    {
                        if (RXData[0] == 0x45)
                        {
                            // Outside RKI mode, only replies of two or four bytes starting with
                            // 0x45 are turned into a code from their first two bytes.
                            return (RETURN_CODE)(RXData[1] << 8) + RXData[0];
                        }
                    }
                    if (RXData.Length == 3 && RXData[0] == 0x00)
                    {
                        return (RETURN_CODE)RXData[1] + RXData[2];
                    }
                    // Any reply that matches none of the known shapes is reported as a general
                    // failure, not a success.
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }
                // Only the 0x45/0x62 path with a zero status byte reaches here, and it returns the
                // general failure code together with the raw reply.
                response = RXData;
            }
            return result;
        }
    }
}
