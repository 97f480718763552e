/*
 * Runs remote key injection for payment devices by passing data back and forth between a connected
 * device and a web key host. Each flow sends a command to the device, posts the device's hex reply
 * to the host with a stage prefix and the serial number, checks the host's reply for the prefix
 * followed by Y, and forwards the rest of that reply to the device. The public ProcessRKI entry
 * points pick a flow from the protocol, the device type and the certificates supplied. The private
 * SendToWeb helpers resolve the host address, where a per-handle override wins, and most of them
 * use one shared POST routine. Every device command passes through commprocessCommand, and the
 * flows set framing flags on the shared comm connection ahead of the commands that depend on them;
 * progress and most failures are written into a caller-supplied log string.
 */
namespace GardaTia.RKIWeb
{
    using GardaTia;
    using Newtonsoft.Json;
    using NLog;
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    /// <summary>
    /// Implements the IWebAPI contract for one device handle, which is given at construction and
    /// used whenever comm is read. The methods also take an ident argument, and they use it for
    /// host-address and device-type lookups. The connection itself always comes from the
    /// constructor's handle.
    /// </summary>
    public class WebAPIGen4 : global::RKIWeb.IWebAPI
    {
        /// <summary>
        /// Holds the connection most recently resolved by the comm getter; the getter overwrites it
        /// on every read.
        /// </summary>
        private MilaRexComm _comm;
        /// <summary>
        /// Passed to Profile.getComm each time comm is read. It is set once in the constructor and
        /// never reassigned.
        /// </summary>
        private string _ident;    // Instance handle

        private const string CE_PaddingMethod = "2";
        private const string SA_SaltLength = "2";
        private const string FC_ServerSessionKey = "1";
        private const string RF_ReturnMethod = "0";
        private const string RG_HashAlgorithm = "1";
        private const string SuccessCode = "89";
        private const string strMessageDeviceRKIIdentified = "Device identified for RKI.";
        private const string strMessageHostCertReceived = "Host certificates were received.";
        private const string strMessageHostCertValidated = "Host certificates were validated.";
        private const string strMessageDeviceKeyRequest = "Key request from device was successful.";
        private const string strMessageDeviceKeyRequestErr = "Device failed on Key Request command.";
        private const string strMessageHostKeyRequest = "Received key from the host.";
        private const string strMessageHostKeyRequestErr = "Error receiving key from the host.";
        private const string strMessageDeviceLoadKey = "Device successfully loaded the key.";
        private const string strMessageDeviceLoadKeyErr = "Device failed to load the key.";
        private const string strMessageDeviceVerifyKey = "Device key verification command was successful.";
        private const string strMessageDeviceVerifyKeyErr = "Device failed on key verification command.";

        /// <summary>
        /// Only stores the handle. No device or network access happens until a flow or command
        /// method runs.
        /// </summary>
        public WebAPIGen4(string ident)
        {
            this._ident = ident;
        }

        /// <summary>Gets or sets CommMgr.</summary>
        /// <value>Reference to the underlying CommMgr object for this bridge.</value>
        public MilaRexComm comm
        {
            // The getter resolves the connection by handle again on every read instead of
            // returning the cached field, so a value stored through the setter is replaced on the
            // next read. When Profile has no connection for the handle, a new MilaRexComm marked
            // uninitialized is returned, so the getter never yields null.
            get
            {
                this._comm = Profile.getComm(this._ident);
         
                if (this._comm == null)
                {
                    this._comm = new MilaRexComm { uninitialized = true };
                }

                return this._comm;
            }
            set { this._comm = value; }
        }

        private bool SPECTRUMPRO
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO;
            }
        }

        private bool AUGUSTA
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA;
            }
        }

        private bool VP3300
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_VP3300;
            }
        }

        /// <summary>
        /// A NEO2 counts here only when neither passthrough mode is on. With L100 or L80
        /// passthrough enabled, the same hardware also makes L100 or L80 true, so it is handled as
        /// the reader it passes through to.
        /// </summary>
        private bool NEO2
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2 && !comm.l100PassthroughEnabled() && !comm.l80PassthroughEnabled();
            }
        }

        private bool VP8800
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_VP8800;
            }
        }

        private bool UNIPAYI_V
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIPAYI_V;
            }
        }

        /// <summary>
        /// True for any device the connection reports as a kiosk, as well as for the KIOSKIII type
        /// itself.
        /// </summary>
        private bool KIOSKIII
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return (comm.isKiosk() || (comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSKIII));
            }
        }

        private bool VENDIII
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_VENDIII;
            }
        }

        private bool VENDI
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_VENDI;
            }
        }

        private bool UNIPAY
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIPAY;
            }
        }

        /// <summary>
        /// True when device is MINISMARTII
        /// </summary>
        private bool MINISMARTII
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII;
            }
        }

        /// <summary>
        /// Also true for a NEO2 with L100 passthrough enabled, so the L100 handling in
        /// device_sendDataCommand_ext applies to that NEO2.
        /// </summary>
        private bool L100
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return ((comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_L100) || (comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l100PassthroughEnabled()));
            }
        }

        /// <summary>
        /// Also true for a NEO2 with L80 passthrough enabled, in the same way as L100.
        /// </summary>
        private bool L80
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }
                return ((comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_L80) || (comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l80PassthroughEnabled()));
            }
        }

        private bool K100
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_K100;
            }
        }

        private bool CM100
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_CM100;
            }
        }

        /// <summary>
        /// True when device is AUGUSTA_KB
        /// </summary>
        private bool AUGUSTA_KB
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB;
            }
        }

        /// <summary>
        /// True when device is SECUREMAG
        /// </summary>
        private bool SECUREMAG
        {
            // A BTMAG device also makes this true. BTMAG devices therefore take the SECUREMAG
            // branches in device_sendDataCommand_ext and the SECUREMAG retry checks in
            // ProcessRKIRevA's first device step.
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return (comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_SECUREMAG || comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_SECUREMAG || comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_BTMAG);
            }
        }

        /// <summary>
        /// True when device is Unimag Classic w/ SecureKey
        /// </summary>
        private bool SECUREKEY
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_SECUREKEY;
            }
        }

        /// <summary>
        /// True when device is SREDKEY2
        /// </summary>
        private bool SREDKEY2
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_SREDKEY2;
            }
        }

        private bool BTPAY
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_BTPAY;
            }
        }

        private bool BTMAG
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_BTMAG;
            }
        }

        private bool UNIMAG
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIMAG;
            }
        }

        private bool UNIMAG_PRO
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }

                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO;
            }
        }

        private bool TMS
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_TMS;
            }
        }

        private bool IMAG
        {
            get
            {
                if (this.comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_IMAG;
            }
        }

        /// <summary>
        /// Classifies a DER certificate as test or production by comparing the raw bytes of its
        /// Authority Key Identifier extension with two fixed identifiers. Only an exact match with
        /// the production identifier returns false. A test match, a missing extension or any other
        /// identifier returns true. Certificate bytes that cannot be parsed make the
        /// X509Certificate2 constructor throw, and that exception is not caught here.
        /// </summary>
        public bool isTestCert(byte[] certCSK)
        {
            X509Certificate2 condCert = new X509Certificate2(certCSK);
            String pubKey = condCert.GetPublicKeyString();

            // Both tables are compared byte for byte against the extension's RawData, so each must
            // hold the entire encoded extension value.
            byte[] prodCertID = { 0x30, 0x16, 0x80, 0x14, 0x01, 0xf4, 0xb3, 0xdf, 0x26, 0x56, 0x2f, 0x5f, 0x55, 0x0d,
                                    0x89, 0x38, 0x1d, 0x2f, 0x72, 0xc3, 0x14, 0x2d, 0x3c, 0x8b };
            byte[] testCertID = { 0x30, 0x16, 0x80, 0x14, 0x23, 0x24, 0xee, 0xe5, 0x18, 0x00, 0x05, 0xd7, 0x68, 0x56, 0x8e, 0xff,
                                    0xf2, 0xb5, 0xdc, 0x0e, 0x63, 0x6b, 0xce, 0xa6 };
            byte[] certAuthIdent = { };


            // The extension is found by its friendly name; if several matched, the last one would
            // win. With no match, certAuthIdent stays empty and equals neither table.
            foreach (X509Extension extension in condCert.Extensions)
            {
                if (extension.Oid.FriendlyName == "Authority Key Identifier")
                {
                    certAuthIdent = extension.RawData;
                }
            }



            // Starting at true means an unrecognised authority counts as test, so the comparison
            // with the test table below cannot change the result.
            bool isTest = true;
            if (prodCertID.SequenceEqual(certAuthIdent))
            {
                isTest = false;
            }
            else if (testCertID.SequenceEqual(certAuthIdent))
            {
                isTest = true;
            }


            return isTest;
        }

        /// <summary>
        /// Sends a hex command string to the device and turns the reply into a RETURN_CODE. Only
        /// for the device types listed below is the string converted to bytes and calcLRC passed on
        /// as commprocessCommand's NGA-wrap flag; for other types the flag stays true. With
        /// noResponse set, success is returned as soon as the command has been processed, whatever
        /// the transport reported. How the reply bytes are judged depends on comm.inRKI and on
        /// whether the device is a bridge-style reader.
        /// </summary>
        public RETURN_CODE device_sendDataCommand_ext(String cmd, bool calcLRC,
      ref byte[] response, int timeout, bool noResponse)
        {
            byte[] xresponse = new byte[1];
            byte[] cmd40 = new byte[1];
            bool temp = true;

            //****************************************
            // check for null or 0 length command
            //****************************************
            if (UNIPAY || MINISMARTII || AUGUSTA || SPECTRUMPRO ||
                KIOSKIII || CM100 || VENDI || VENDIII || L100 || L80 ||
                K100 || VP8800 || VP3300 || NEO2 || UNIPAYI_V || TMS)
            {
                // For these types, the caller's calcLRC becomes the wrap flag, and a null or empty
                // command fails before anything is sent.
                temp = calcLRC;
                if ((cmd == null) || (cmd.Length == 0))
                {
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }
                cmd40 = Common.getByteArray(cmd);
            }
            else if (AUGUSTA_KB || BTMAG || SECUREMAG || SECUREKEY || SREDKEY2 || UNIMAG || UNIMAG_PRO)
            {
                temp = calcLRC;
                if ((cmd == null) || (cmd.Length == 0))
                {
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }
                cmd40 = Common.getByteArray(cmd);
            }

            // If the conversion produced no bytes, the command is rejected with ERR_CMD_RESPONSE
            // instead of being sent.
            if (cmd40.Length < 1)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            RETURN_CODE retcode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // A zero or negative timeout is passed on as 0.
            if (timeout > 0)
            {
                retcode = commprocessCommand(cmd40, ref xresponse, temp, timeout, false, noResponse, false, false, false, false, false, 0, false);
            }
            else
            {
                retcode = commprocessCommand(cmd40, ref xresponse, temp, 0, false, noResponse, false, false, false, false, false, 0, false);
            }

            if (noResponse)
            {
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // On a failed exchange, any raw reply is copied into the caller's buffer and the
            // transport code is returned unchanged.
            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (xresponse != null)
                {
                    response = new byte[xresponse.Length];
                    Array.Copy(xresponse, response, xresponse.Length);
                }
                return retcode;
            }

            //****************************************
            // RKI
            //****************************************
            if (this.comm.inRKI)
            {
                //****************************************
                // Handle Bridge RKI differently
                //****************************************
                if ((SECUREMAG || SECUREKEY || SREDKEY2 || AUGUSTA_KB || UNIMAG || UNIMAG_PRO))
                {
                    // In RKI mode, bridge readers are judged only by the transport code, and their
                    // reply bytes are not inspected.
                    return retcode;
                }
                else if (xresponse.Length == 3 && xresponse[0] == (byte)COMM_STRUCTURE.DLE)
                {
                    // A three-byte reply led by DLE carries a status code in bytes 1 and 2, high
                    // byte first. For example, DLE 0x01 0x23 yields 0x0123.
                    return (RETURN_CODE)((xresponse[1] << 8) + xresponse[2]);
                }
                else if (xresponse.Length < 4 || xresponse[3] != (byte)COMM_STRUCTURE.ACK)
                {
                    // Reached when the reply is shorter than four bytes or its fourth byte is not
                    // ACK. A six-byte reply with DLE at index 3 carries its code in bytes 4 and 5.
                    // Other three- or six-byte shapes fall through to FAILED.
                    if (xresponse.Length == 3 || xresponse.Length == 6)
                    {
                        if (xresponse.Length == 6 && xresponse[3] == (byte)COMM_STRUCTURE.DLE)
                        {
                            return (RETURN_CODE)((xresponse[4] << 8) + xresponse[5]);
                        }
                    }
                    else if (xresponse.Length == 2 && xresponse[0] == (byte)COMM_STRUCTURE.DLE)
                    {
                        // A two-byte DLE reply holds only a low byte, which is added to 0xBB00; a
                        // second byte of 0x05 yields 0xBB05.
                        return (RETURN_CODE)(0x0000BB00 + xresponse[1]);
                    }
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }
                else
                {
                    // A reply with ACK in its fourth byte counts as success.
                    return retcode;
                }
            }
            else
            {
                if (SECUREMAG || SECUREKEY || SREDKEY2 || AUGUSTA_KB || UNIMAG || UNIMAG_PRO)
                {
                    // Outside RKI mode, bridge readers hand back the raw reply without any check
                    // of its bytes.
                    response = xresponse;
                    return retcode;
                }
                else if (xresponse.Length == 1 && xresponse[0] == 0x00)
                {
                    // A single zero byte is read as the device having disconnected.
                    return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
                }
                else if (xresponse[0] == (byte)COMM_STRUCTURE.NGA_PACKET_VERSION)
                {
                    // When the group byte at index 8 is BIOPASS or MSTRIPE, the status is read one
                    // byte later, at index 12 instead of 11.
                    int retrycnt = 0;
                    if (xresponse != null && xresponse.Length > 8)
                    {
                        if (xresponse[8] == (byte)NGAGroup.NGA_GROUP_BIOPASS || xresponse[8] == (byte)NGAGroup.NGA_GROUP_MSTRIPE)
                        {
                            retrycnt = 1;
                        }
                    }

                    // Only replies longer than 12 bytes have their status checked; a non-success
                    // status is mapped through getIDGError using byte 9 and the status byte.
                    // Shorter replies with this first byte pass as success. Replies that began
                    // with the version byte and were 15 bytes or longer have already lost their
                    // 14-byte header in commprocessCommand.
                    if (xresponse != null && xresponse.Length > 12 && xresponse[11 + retrycnt] != (byte)COMM_STRUCTURE.SUCCESSFUL_RESP_CODE)
                    {
                        return Common.getIDGError(xresponse[9], xresponse[11 + retrycnt], 0x00);
                    }

                    retcode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                else if ((xresponse[0] != (byte)COMM_STRUCTURE.ACK) && (xresponse[0] != (byte)COMM_STRUCTURE.STX))
                {
                    if (xresponse.Length == 3 || xresponse.Length == 6)
                    {
                        if (xresponse[0] == (byte)COMM_STRUCTURE.DLE)
                        {
                            // Any other reply not starting with ACK or STX is an error. A three-
                            // or six-byte reply led by DLE takes its code from bytes 1 and 2, so
                            // DLE 0x00 0x0A gives 0x000A.
                            return (RETURN_CODE)((xresponse[1] << 8) + xresponse[2]);
                        }
                    }
                    else if (xresponse.Length == 2 && xresponse[0] == (byte)COMM_STRUCTURE.DLE)
                    {
                        // Two-byte DLE reply: the low byte is added to 0xBB00, the same as in RKI
                        // mode.
                        return (RETURN_CODE)(0x0000BB00 + xresponse[1]);
                    }
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }

                // ACK- or STX-led replies, and NGA replies that passed their status check, are
                // handed back together with the success code.
                response = xresponse;
                return retcode;
            }
        }

        /// <summary>
        /// Posts a fixed prefix followed by the user name to the PKI RKI host and returns the
        /// host's reply in responseText. The reply is upper-cased and stripped of double quotes, so
        /// a JSON string comes back bare. A literal NULL reply is reported as failure with a fixed
        /// message. Only WebException is caught: its message is returned, or the server's response
        /// body when the failure is an HTTP protocol error.
        /// </summary>
        public bool GetCustomKeys(bool IsTest, bool isMFG, string username, ref string responseText, string ident)
        {
            try
            {
                string postData = "IDTECHCK" + username;
                string webAddr = Gen4UrlConfig.GetGen4Url(IsTest, RKIType.PKIRKI, ident);
                // A non-empty URL override registered for the handle replaces the configured host
                // address; an empty override is ignored.
                if ((ZALNORIA_Device.getURLOverride(ident) != null) && (ZALNORIA_Device.getURLOverride(ident)).Length > 0)
                {
                    webAddr = ZALNORIA_Device.getURLOverride(ident);
                }

                var httpWebRequest = (HttpWebRequest)WebRequest.Create(webAddr);
                httpWebRequest.ContentType = "application /json; charset=utf-8";
                httpWebRequest.Method = "POST";

                // ContentLength is the UTF-8 byte count. This matches what StreamWriter writes,
                // because its default encoding is UTF-8 without a byte-order mark; choosing a
                // different writer encoding would break the declared length.
                Byte[] bytedata = Encoding.UTF8.GetBytes(postData);
                httpWebRequest.ContentLength = bytedata.Length;

                using (StreamWriter stOut = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    stOut.Write(postData);
                    stOut.Flush();
                }
                using (StreamReader sr = new StreamReader(httpWebRequest.GetResponse().GetResponseStream()))
                {
                    // Upper-casing happens before the NULL test, so null, Null and NULL all count
                    // as an empty answer.
                    string responsetext = sr.ReadToEnd().ToUpper();
                    responseText = responsetext.Replace("\"", "");
                    if (responseText.ToUpper().Equals("NULL"))
                    {
                        responseText = "SERVER RESPONSE WAS NULL";
                        return false;
                    }
                    else
                    {
                        return true;
                    }

                }
            }
            catch (WebException ex)
            {
                responseText = ex.Message.ToString();
                // For HTTP error statuses, the server's response body replaces the exception
                // message in responseText.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        responseText = sr.ReadToEnd();

                    }
                }

            }

            return false;
        }

        /// <summary>
        /// Shared POST path for the PKI RKI stages: it resolves the host address, then lets
        /// SubmitPostData run the exchange and judge the reply. responseText ends up holding the
        /// upper-cased reply or an error text.
        /// </summary>
        private bool SendToWebAPI(bool IsTest, bool isMFG, string postData, ref string responseText, string ident)
        {
            string webAddr = Gen4UrlConfig.GetGen4Url(IsTest, RKIType.PKIRKI, ident);
            if ((ZALNORIA_Device.getURLOverride(ident) != null) && (ZALNORIA_Device.getURLOverride(ident)).Length > 0)
            {
                webAddr = ZALNORIA_Device.getURLOverride(ident);
            }

            bool xret = true;
            try
            {
                xret = SubmitPostData(webAddr, postData, ref responseText);
            }
            catch (WebException ex)
            {
                responseText = ex.Message.ToString();
                return false;
            }
            return xret;
        }

        /// <summary>
        /// Performs the same exchange as SubmitPostData, written out here so that the resolved
        /// address can be handed back through URLWebService. The address is set before the request
        /// is sent, so it is reported even when the request later fails.
        /// </summary>
        private bool SendToWebPKIRKI(bool IsTest, bool isMFG, string postData, ref string responseText, ref string URLWebService, string ident)
        {
            string webAddr = Gen4UrlConfig.GetGen4Url(IsTest, RKIType.PKIRKI, ident);
            if ((ZALNORIA_Device.getURLOverride(ident) != null) && (ZALNORIA_Device.getURLOverride(ident)).Length > 0)
            {
                webAddr = ZALNORIA_Device.getURLOverride(ident);
            }

            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(webAddr);
                httpWebRequest.ContentType = "application /json; charset=utf-8";
                httpWebRequest.Method = "POST";
                URLWebService = webAddr;

                Byte[] bytedata = Encoding.UTF8.GetBytes(postData);
                httpWebRequest.ContentLength = bytedata.Length;

                using (StreamWriter stOut = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    stOut.Write(postData);
                    stOut.Flush();
                }
                using (StreamReader sr = new StreamReader(httpWebRequest.GetResponse().GetResponseStream()))
                {
                    string responsetext = sr.ReadToEnd().ToUpper();
                    responseText = responsetext.Replace("\"", "");
                    if (responseText.ToUpper().Equals("NULL"))
                    {
                        responseText = "SERVER RESPONSE WAS NULL";
                        return false;
                    }
                    else
                    {
                        return true;
                    }

                }
            }
            catch (WebException ex)
            {
                responseText = ex.Message.ToString().ToString();
                string serviceResponseMessage = "";

                // A 500 response is recognised by its exact exception message and reported with
                // the address in front, without reading the body. Other messages fall through to
                // the body handling below.
                if (responseText == "The remote server returned an error: (500) Internal Server Error.")
                {
                    responseText = webAddr + ": " + ex.Message.ToString();
                    return false;
                }

                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        serviceResponseMessage = sr.ReadToEnd();
                    }
                }
                // An empty error body leaves the exception message in responseText instead of
                // blanking it.
                if (!String.IsNullOrEmpty(serviceResponseMessage))
                {
                    responseText = serviceResponseMessage;
                }
            }

            return false;
        }

        /// <summary>
        /// Sends postData as the request body and returns true for any reply other than NULL. On
        /// return, responseText holds either the upper-cased reply without quotes or an error text.
        /// The callers then check that text for the stage prefix followed by Y.
        /// </summary>
        private bool SubmitPostData(string webAddr, string postData, ref string responseText)
        {


            try
            {


                var httpWebRequest = (HttpWebRequest)WebRequest.Create(webAddr);
                httpWebRequest.ContentType = "application /json; charset=utf-8";
                httpWebRequest.Method = "POST";
                Byte[] bytedata = Encoding.UTF8.GetBytes(postData);
                httpWebRequest.ContentLength = bytedata.Length;

                using (StreamWriter stOut = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    stOut.Write(postData);
                    stOut.Flush();
                }

                using (StreamReader sr = new StreamReader(httpWebRequest.GetResponse().GetResponseStream()))
                {
                    string responsetext = sr.ReadToEnd().ToUpper();
                    responseText = responsetext.Replace("\"", "");
                    if (responseText.ToUpper().Equals("NULL"))
                    {
                        responseText = "SERVER RESPONSE WAS NULL";
                        return false;
                    }
                    else
                    {
                        return true;
                    }

                }
            }
            catch (WebException ex)
            {


                responseText = ex.Message.ToString().ToString();
                string serviceResponseMessage = "";
                // Messages containing this phrase return at once with the message alone, so the
                // body reading below runs only for protocol errors whose message lacks it.
                if (responseText.Contains("The remote server returned an error"))
                {
                    return false;
                }
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        serviceResponseMessage = sr.ReadToEnd();
                    }
                }
                if (!String.IsNullOrEmpty(serviceResponseMessage))
                {
                    responseText = serviceResponseMessage;
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves the RevA host address, with the per-handle override taking precedence, and
        /// posts through SubmitPostData.
        /// </summary>
        private bool SendToWebRKIRevA(bool isTest, string postData, ref string responseText, string ident)
        {
            string webAddr = Gen4UrlConfig.GetGen4Url(isTest, RKIType.RevA, ident);
            if ((ZALNORIA_Device.getURLOverride(ident) != null) && (ZALNORIA_Device.getURLOverride(ident)).Length > 0)
            {
                webAddr = ZALNORIA_Device.getURLOverride(ident);
            }
            return SubmitPostData(webAddr, postData, ref responseText);
        }


        /// <summary>
        /// Resolves the address exactly as SendToWebRKIRevA does, so QA runs reach the same
        /// address.
        /// </summary>
        private bool SendToWebRKIRevAQA(bool isTest, string postData, ref string responseText, string ident)
        {
            string webAddr = Gen4UrlConfig.GetGen4Url(isTest, RKIType.RevA, ident);
            if ((ZALNORIA_Device.getURLOverride(ident) != null) && (ZALNORIA_Device.getURLOverride(ident)).Length > 0)
            {
                webAddr = ZALNORIA_Device.getURLOverride(ident);
            }
            return SubmitPostData(webAddr, postData, ref responseText);
        }

        /// <summary>
        /// Works like the RevA sender but uses the RevB address, and reports the address used
        /// through postIP so the flow can log it.
        /// </summary>
        private bool SendToWebRKIRevB(bool isTest, string postData, ref string postIP, ref string responseText, string ident)
        {
            string webAddr = Gen4UrlConfig.GetGen4Url(isTest, RKIType.RevB, ident);
            if ((ZALNORIA_Device.getURLOverride(ident) != null) && (ZALNORIA_Device.getURLOverride(ident)).Length > 0)
            {
                webAddr = ZALNORIA_Device.getURLOverride(ident);
            }
            postIP = webAddr;
            return SubmitPostData(webAddr, postData, ref responseText);
        }

        /// <summary>
        /// Resolves the address exactly as SendToWebRKIRevB does.
        /// </summary>
        private bool SendToWebRKIRevBQA(bool isTest, string postData, ref string postIP, ref string responseText, string ident)
        {
            string webAddr = Gen4UrlConfig.GetGen4Url(isTest, RKIType.RevB, ident);
            if ((ZALNORIA_Device.getURLOverride(ident) != null) && (ZALNORIA_Device.getURLOverride(ident)).Length > 0)
            {
                webAddr = ZALNORIA_Device.getURLOverride(ident);
            }
            postIP = webAddr;
            return SubmitPostData(webAddr, postData, ref responseText);
        }

        /// <summary>
        /// Entry point for certificate-based injection with only the CSK certificate. The
        /// certificate is hex-encoded in upper case and handed to the NGA or IDG flow by protocol,
        /// with isMfg false in both calls. On failure, rkmsBB is overwritten with a fixed message.
        /// Callers therefore read the host's result letter, or M, on success, and that text on
        /// failure.
        /// </summary>
        public bool ProcessRKIPKI(DEVICE_PROTOCOL_Types prottype, string serialnum, byte[] certCSK, ref string rkmsBB, ref string strOutputLog, string ident, bool isTest, string keyName)
        {

            bool xret = false;
            string certcskstr = Common.getHexStringFromBytes(certCSK).ToUpper();
            RETURN_CODE retcode = RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            if (prottype == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                retcode = this.ProcessRKI_NGA(false, isTest, false, serialnum, certcskstr, ref rkmsBB, ref strOutputLog, ident, keyName);
            }
            else
            {
                retcode = this.ProcessRKI_IDG(isTest, false, serialnum, certcskstr, ref rkmsBB, ref strOutputLog, ident, keyName);
            }

            if (retcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                xret = true;
            }
            else
            {
                rkmsBB = "Failed to run RKI.";
            }

            return xret;
        }

        /// <summary>
        /// Wrapper that discards the host address reported by ProcessRKIPKI2_URL.
        /// </summary>
        public bool ProcessRKIPKI2(DEVICE_PROTOCOL_Types prottype, string serialnum, byte[] certCSK, byte[] certCEK, ref string rkmsBB, ref string strOutputLog, string ident, bool isTest, string keyName)
        {
            string webURL = string.Empty;
            return ProcessRKIPKI2_URL(prottype, serialnum, certCSK, certCEK, ref rkmsBB, ref strOutputLog, ref webURL, ident, isTest, keyName);
        }

        /// <summary>
        /// Chooses among three flows. NGA devices use only the CSK and ignore the CEK. IDG devices
        /// use the single-certificate flow when certCEK has at most one byte, and otherwise the
        /// CSK-plus-CEK flow, which also reports the host address in webURL. certCEK must not be
        /// null, because its length is read first.
        /// </summary>
        public bool ProcessRKIPKI2_URL(DEVICE_PROTOCOL_Types prottype, string serialnum, byte[] certCSK, byte[] certCEK, ref string rkmsBB, ref string strOutputLog, ref string webURL, string ident, bool isTest, string keyName)
        {

            bool xret = false;
            bool isMFG = false;
            string certcskstr = Common.getHexStringFromBytes(certCSK).ToUpper();
            string certceskstr = "";
            // A one-byte or empty CEK is treated as absent, which sends IDG devices to
            // ProcessRKI_IDG below.
            if (certCEK.Length > 1)
            {
                certceskstr = Common.getHexStringFromBytes(certCEK).ToUpper();
            }
            RETURN_CODE retcode = RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            if (prottype == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                retcode = this.ProcessRKI_NGA(false, isTest, isMFG, serialnum, certcskstr, ref rkmsBB, ref strOutputLog, ident, keyName);
            }
            else if (string.IsNullOrEmpty(certceskstr))
            {
                retcode = this.ProcessRKI_IDG(isTest, isMFG, serialnum, certcskstr, ref rkmsBB, ref strOutputLog, ident, keyName);
            }
            else
            {
                retcode = this.ProcessRKI_IDG2_URL(isTest, isMFG, serialnum, certcskstr, certceskstr, ref rkmsBB, ref strOutputLog, ref webURL, ident, keyName);
            }

            if (retcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                xret = true;
            }
            else
            {
                rkmsBB = "Failed to run RKI.";
            }

            return xret;
        }

        /// <summary>
        /// Symmetric-key injection goes straight to the RevB flow on the non-QA host. A non-empty
        /// KSID switches that flow's first host stage to the variant that carries it.
        /// </summary>
        public bool ProcessRKISYM(bool isTest, string serialnum, string KSID, ref string strOutputLog, string ident, string keyName)
        {
            return this.ProcessRKIRevB(isTest, false, serialnum, KSID, ref strOutputLog, ident, keyName);
        }

        /// <summary>
        /// The path for every device command in this class. After comm.processCommand fills the
        /// response, a reply that starts with the NGA packet version byte and is at least 15 bytes
        /// long loses its first 14 bytes, leaving only the payload; a 20-byte framed reply becomes
        /// 6 bytes. Shorter replies and replies with another first byte are left as they are. The
        /// transport code is returned unchanged in every case.
        /// </summary>
        public RETURN_CODE commprocessCommand(byte[] command, ref byte[] response, bool wrapNGA, int timeout = 3000, bool possibleResponse = false, bool noResponse = false, bool secondResponse = false, bool responseOnly = false, bool bypassLogging = false, bool secondAttempt = false, bool bypassReboot = false, int rebootTime = 0, bool bypassPauseHID = false)
        {

            RETURN_CODE retcode = comm.processCommand(command, ref response, wrapNGA, timeout, possibleResponse, noResponse, secondResponse, responseOnly, bypassLogging, secondAttempt, bypassReboot, rebootTime, bypassPauseHID);

            if (response != null && response.Length > 0)
            {
                if ((response[0] == (byte)COMM_STRUCTURE.NGA_PACKET_VERSION) && (response.Length >= 15))
                {
                    if (response[0] == (byte)COMM_STRUCTURE.NGA_PACKET_VERSION)
                    {
                        byte[] tempArr = new byte[response.Length - 14];
                        Array.Copy(response, 14, tempArr, 0, tempArr.Length);
                        response = new byte[tempArr.Length];
                        Array.Copy(tempArr, response, response.Length);
                        return retcode;
                    }
                    else
                    {
                        return retcode;
                    }
                }
                else
                {
                    return retcode;
                }
            }
            else
            {
                return retcode;
            }
        }

        /// <summary>
        /// Symmetric RevB injection in three device-host round trips. The device's first reply is
        /// posted to the host as stage 01, or 04 when a KSID is given. The host's answer goes to
        /// the device, whose reply is posted as stage 02. The host's key package is then loaded
        /// into the device, and the device's answer is posted as stage 03 for final confirmation.
        /// Each host reply must start with its stage prefix plus Y, and its first ten characters
        /// are removed before the rest goes to the device.
        /// </summary>
        public bool ProcessRKIRevB(bool isTest, bool isQA, string serialnum, string KSID, ref string strOutputLog, string ident, string keyName)
        {
            bool xret = false;
            string postIP = "";
            string strweb = "";
            string temp1 = "";
            strOutputLog = "";

            // Device type and protocol are looked up by the ident argument, while comm is resolved
            // from the constructor's handle.
            ZALNORIA_DEVICE_Types mtktype = ZALNORIA_Device.getDeviceType(ident);
            DEVICE_PROTOCOL_Types siprot = ZALNORIA_Device.getProtocolType(ident);
            bool ITPorNGA = false;
            bool isDUKPTV3 = false;
            bool xbridgermk = false;
            bool ksnRequired = false;
            int timeOut = (int)TIME_Out.TIMEOUT_10000MS;
            // For non-NGA devices other than NEO2 this picks a 5-second timeout. The timeout is
            // later reset to 20 seconds for every device before the first command is sent.
            if ((siprot != GardaTia.DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA) && (mtktype != ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2))
            {
                ITPorNGA = false;
                timeOut = (int)TIME_Out.TIMEOUT_5000MS;
            }
            // isDUKPTV3 (AUGUSTA, and AUGUSTA_KB when comm reports isQCKB) and ksnRequired
            // (MINISMARTII) select the alternative NGA-framed commands at each device step.
            // xbridgermk (SECUREMAG) turns on comm.rkiUpdateSM and ITP framing.
            switch (mtktype)
            {
                case ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA:
                    {
                        isDUKPTV3 = true;
                        ITPorNGA = false;
                        break;
                    }
                case ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA_BOLT:
                    {
                        ITPorNGA = false;
                        break;
                    }
                case ZALNORIA_DEVICE_Types.IDT_DEVICE_SECUREMAG:
                    {
                        xbridgermk = true;
                        ITPorNGA = true;
                        timeOut = (int)TIME_Out.TIMEOUT_10000MS;
                        break;
                    }
                case ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII:
                    {
                        ksnRequired = true;
                        ITPorNGA = false;
                        break;
                    }
                case ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB:
                    {
                        if (comm.isQCKB)
                        {
                            isDUKPTV3 = true;
                            ITPorNGA = false;
                        }
                        break;
                    }
            }

            byte[] xresponse = new byte[1];
            byte[] cmd40 = null;
            int lendata = 0;

            //****************************************
            // STEP 3 : Packet 1 and 3
            //****************************************            
            timeOut = (int)TIME_Out.TIMEOUT_20000MS;

            RETURN_CODE retcode = RETURN_CODE.RETURN_CODE_ERR_OTHER;
            // These flags tell the connection how to frame the next command, and ITP and NGA are
            // kept mutually exclusive here. DUKPT v3 and KSN devices force them back to NGA before
            // each of their commands.
            comm.calcNextITP = ITPorNGA;
            comm.calcNextNGA = !ITPorNGA;

            // rkiUpdate is cleared, and rkiUpdateSM is set only for SECUREMAG, before the first
            // device command.
            if (comm != null)
            {
                comm.rkiUpdate = false;
            }

            if (comm != null)
            {
                comm.rkiUpdateSM = false;
            }

            if (xbridgermk)
            {
                if (comm != null)
                {
                    comm.rkiUpdateSM = true;
                }
            }

            //****************************************
            // issue GRSI
            //****************************************


            Common.pause(1000);
            // Default hex command for the first step on non-IDG devices; DUKPT v3 and KSN devices
            // replace it below.
            string cmd = ("55524B4935");
            if (siprot == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                // IDG devices instead receive a P2 set command on the MILAREX table, with no
                // payload because cmd40 is still null, sent without NGA wrapping.
                cmd40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_MILAREX, (byte)ZALNORIA_P2_ParameterList.MILAREX_GROUP_REVERSE_SIGHT_INJECTION, cmd40, false);
                retcode = this.commprocessCommand(cmd40, ref xresponse, false, timeOut);

            }
            else
            {
                if (isDUKPTV3 || ksnRequired)
                {
                    comm.calcNextITP = false;
                    comm.calcNextNGA = true;
                    cmd = ("55524B4933");
                }
                cmd40 = Common.getByteArray(cmd);
                retcode = this.commprocessCommand(cmd40, ref xresponse, true, timeOut);
            }

            // On failure, the transport code is logged as hex digits with its description; the
            // device's reply is not logged.
            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strweb = Common.getHexStringFromBytes(xresponse).ToUpper();
                temp1 = "Error Code: 0x" + string.Format("{0:X}", (ushort)retcode) + ": " + errorCode.getErrorString(retcode) + "\r\n";
                strOutputLog = (strOutputLog + (temp1 + "\r\n"));
                return false;
            }

            // Length is counted in hex characters. A leading ACK byte ("06") is excluded, and 56
            // characters (28 bytes) is the minimum. A 29-byte reply led by ACK gives 58
            // characters, 56 after the adjustment, and passes.
            strweb = Common.getHexStringFromBytes(xresponse).ToUpper();
            lendata = strweb.Length;
            if (strweb.Substring(0, 2) == "06")
            {
                lendata = lendata - 2;
            }
            if (lendata < 56)
            {
                strOutputLog = (strOutputLog + ("\r\nIN:" + strweb + "\r\n"));
                strOutputLog = "SN should be 10 bytes, KSN should be 10 bytes and nonce should be 8 bytes";
                return false;
            }
            // Holds the stage prefix that the host must echo with Y. It becomes the stage 04
            // prefix when a KSID is given.
            string cmdBeginIdentify = "MILAREX01";
            string postData = "";
            temp1 = "";
            strweb = strweb.Replace("37333954303235383439", "36323554373030303134");
            // With a KSID, the post carries the serial, the device data and the KSID after a
            // semicolon, and keyName is ignored. Without one, keyName is appended after a
            // semicolon only when it is non-empty.
            if (!String.IsNullOrEmpty(KSID))
            {
                cmdBeginIdentify = "MILAREX04";
                postData = "MILAREX04" + serialnum + strweb + ";" + KSID;
            }
            else
            {
                postData = "MILAREX01" + serialnum + strweb;
                if (keyName != null && keyName.Length > 0)
                {
                    postData = postData + ";" + keyName;
                }
            }

            if (isQA)
            {
                xret = this.SendToWebRKIRevBQA(isTest, postData, ref postIP, ref temp1, ident);
            }
            else
            {
                xret = this.SendToWebRKIRevB(isTest, postData, ref postIP, ref temp1, ident);
            }

            // The host address is put at the front of the log before the reply is checked, so it
            // is recorded even when this stage fails.
            strOutputLog = ("IP:" + postIP + "\r\n" + strOutputLog + "\r\n");

            // A failed POST and an empty reply are both failures; the reply or error text is
            // logged with a UTC timestamp.
            if (!xret || String.IsNullOrEmpty(temp1))
            {
                strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + temp1) + "\r\n");
                return false;
            }

            // The reply must begin with the stage prefix followed by Y. Any other status letter or
            // text is logged verbatim and fails the flow.
            if (!temp1.StartsWith(cmdBeginIdentify + "Y"))
            {
                strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + temp1) + "\r\n");
                return false;
            }
            strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + "Device identified for RKI." + "\r\n"));


            //****************************************
            // STEP 8: Key Request Command
            //****************************************
            cmd = "55524B4936";

            // Removes the nine-character stage prefix and the status letter, leaving the hex
            // payload for the device. For a reply made of the prefix, Y and then 40 hex
            // characters, those 40 remain.
            temp1 = temp1.Substring(10, temp1.Length - 10);
            // IDG devices get the payload inside a P2 confirmation set command. Other devices get
            // the second-step command hex followed by the payload. DUKPT v3 and KSN devices switch
            // to another command and a 25-second timeout.
            if (siprot == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                cmd40 = Common.getByteArray(temp1);

                cmd40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_MILAREX, (byte)ZALNORIA_P2_ParameterList.MILAREX_GROUP_REVERSE_SIGHT_CONFIRMATION, cmd40, false);
                retcode = this.commprocessCommand(cmd40, ref xresponse, false, timeOut);



            }
            else
            {
                if (isDUKPTV3 || ksnRequired)
                {
                    comm.calcNextITP = false;
                    comm.calcNextNGA = true;

                    cmd = ("55524B4934");
                    timeOut = (int)TIME_Out.TIMEOUT_25000MS;
                }

                cmd40 = Common.getByteArray(cmd + temp1);
                retcode = this.commprocessCommand(cmd40, ref xresponse, true, timeOut);
            }

            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                temp1 = "Failed on key request command. Error: 0x" + string.Format("{0:X}", (ushort)retcode) + ": " + errorCode.getErrorString(retcode) + "\r\n";
                strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + temp1 + "\r\n"));
                return false;
            }

            // The same ACK-adjusted length check as before, now requiring 64 hex characters (32
            // bytes).
            strweb = Common.getHexStringFromBytes(xresponse).ToUpper();
            lendata = strweb.Length;
            if (strweb.Substring(0, 2) == "06")
            {
                lendata = lendata - 2;
            }
            if (lendata < 64)
            {
                strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + "\r\nIN:" + strweb + "\r\n"));
                strOutputLog = "Number of keys should be 2 bytes, nonce should be 8 bytes and MC should be 32 bytes";
                return false;
            }
            temp1 = "";
            cmdBeginIdentify = "MILAREX02";
            // Stage 02 carries the serial and the device's whole reply in hex, including any
            // leading ACK byte.
            postData = cmdBeginIdentify + serialnum + strweb;

            if (isQA)
            {
                xret = this.SendToWebRKIRevBQA(isTest, postData, ref postIP, ref temp1, ident);
            }
            else
            {
                xret = this.SendToWebRKIRevB(isTest, postData, ref postIP, ref temp1, ident);
            }

            //****************************************
            // confirmation command to the device
            //****************************************
            Common.pause(1000);

            if (!xret || String.IsNullOrEmpty(temp1))
            {
                strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + temp1) + "\r\n");
                return false;
            }

            // A reply that is not Y is logged only as a fixed message, and the host's text is
            // dropped.
            if (!temp1.StartsWith(cmdBeginIdentify + "Y"))
            {
                strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + "Error receiving keys." + "\r\n"));
                return false;
            }

            strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + "Received key from the host." + "\r\n"));
            // Third device step: the host's key package goes to the device. Non-IDG devices get a
            // 75-second timeout, while IDG devices keep the 20-second timeout, since 25 seconds is
            // set only on the non-IDG path.
            cmd = "55524B4937";

            temp1 = temp1.Substring(10, temp1.Length - 10);
            if (siprot == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                cmd40 = Common.getByteArray(temp1);
                cmd40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_MILAREX, (byte)ZALNORIA_P2_ParameterList.MILAREX_GROUP_REVERSE_SIGHT_FINAL, cmd40, false);
                retcode = this.commprocessCommand(cmd40, ref xresponse, false, timeOut);
            }
            else
            {

                if (isDUKPTV3 || ksnRequired)
                {
                    comm.calcNextITP = false;
                    comm.calcNextNGA = true;

                    cmd = ("55524B4935");
                }
                cmd40 = Common.getByteArray(cmd + temp1);
                retcode = this.commprocessCommand(cmd40, ref xresponse, true, 75000);
            }



            Common.pause(1000);
            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                temp1 = "Failed to set request command. Error: 0x" + string.Format("{0:X}", (ushort)retcode) + ": " + errorCode.getErrorString(retcode) + "\r\n";
                strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + temp1 + "\r\n"));
                return false;
            }

            // The device's answer after loading is posted unchanged as the stage 03 data, with no
            // length check here.
            strweb = Common.getHexStringFromBytes(xresponse).ToUpper();
            strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + "Device successfully loaded the key." + "\r\n"));

            //****************************************
            // STEP 11 : Device Key Verification
            //****************************************
            temp1 = "";
            cmdBeginIdentify = "MILAREX03";
            // Stage 03 carries the serial and the device's load reply in hex.
            postData = cmdBeginIdentify + serialnum + strweb;

            if (isQA)
            {
                xret = this.SendToWebRKIRevBQA(isTest, postData, ref postIP, ref temp1, ident);
            }
            else
            {
                xret = this.SendToWebRKIRevB(isTest, postData, ref postIP, ref temp1, ident);
            }

            if (!xret || String.IsNullOrEmpty(temp1))
            {
                strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + temp1) + "\r\n");
                return false;
            }

            // A rejection logs the reply from character 9 onward, which drops the prefix but keeps
            // the status letter.
            if (!temp1.StartsWith(cmdBeginIdentify + "Y"))
            {
                strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + temp1.Substring(9, temp1.Length - 9) + "\r\n"));
                return false;
            }
            strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + "All keys confirmed loaded and device is now locked." + "\r\n"));
            strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + "Successfully loaded keys. " + "\r\n\r\n"));

            // xret is true here, because every failing path above has already returned.
            return xret;

        }

        /// <summary>
        /// Legacy entry point. It runs RevA on the non-QA host, logs the start and the result
        /// through aLog, and turns any exception into false with its message appended to
        /// strOutputLog.
        /// </summary>
        public bool ProcessRKI_Legacy(bool isTest, string serialnum, ref string strOutputLog, string ident, string keyName)
        {
            bool xret = false;
            try
            {

                ZALNORIA_Device.aLog("entering ProcessRKIRevA  ");
                xret = ProcessRKIRevA(isTest, false, serialnum, ref strOutputLog, ident, keyName);
                if (xret)
                {
                    ZALNORIA_Device.aLog("finished ProcessRKIRevA  SUCCESS");
                }
                else
                {
                    ZALNORIA_Device.aLog("finished ProcessRKIRevA  FAILED");
                }
            }
            catch (Exception ex)
            {
                strOutputLog = strOutputLog + ex.Message.ToString();
                ZALNORIA_Device.aLog("EXCEPTION ProcessRKIRevA " + strOutputLog);
                return false;
            }

            return xret;
        }

        /// <summary>
        /// Symmetric RevA injection. The device gets an initialize command and its reply is posted
        /// as stage 01. The host's answer goes to the device as a key request, and that reply is
        /// posted as stage 02. The host's key package is loaded, and the device's answer is posted
        /// as stage 03. Three flags choose device-specific handling: xquacreek (AUGUSTA_BOLT) uses
        /// P2 commands on IDG, secureKey shortens the first timeout, and xbridgermk (SECUREMAG)
        /// adds retries and longer waits.
        /// </summary>
        private bool ProcessRKIRevA(bool isTest, bool isQA, string serialnum, ref string strOutputLog, string ident, string keyName)
        {
            // A null keyName becomes empty, so the stage 01 post always ends with a semicolon,
            // possibly followed by nothing.
            if (keyName == null)
            {
                keyName = "";
            }

            bool xret = false;
            try
            {
                ZALNORIA_DEVICE_Types mtktype = ZALNORIA_Device.getDeviceType(ident);
                DEVICE_PROTOCOL_Types siprot = ZALNORIA_Device.getProtocolType(ident);

                string strHex = "";
                strOutputLog = "\r\n";
                strOutputLog = (strOutputLog + "Please wait, RKI is in process...\r\n");

                string strweb = "";
                string postData = "";
                byte[] xresponse = new byte[1];
                byte[] cmd40 = new byte[0];
                bool wrapNGA = false;
                bool calcNxtITP = true;
                bool calcNxtNGA = false;
                bool xbridgermk = false;
                bool xquacreek = false;
                bool secureKey = false;
                int timeOut = 1000;

                // Defaults before the device switch. The NGA protocol means NGA wrapping and NGA
                // framing. Any other protocol on a device other than NEO2 means wrapping with both
                // framing flags off and a 5-second timeout. A non-NGA NEO2 keeps ITP framing
                // without wrapping.
                if (siprot == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                {
                    wrapNGA = true;
                    calcNxtNGA = true;
                }
                else if (mtktype != ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2)
                {
                    wrapNGA = true;
                    calcNxtNGA = false;
                    calcNxtITP = false;
                    timeOut = (int)TIME_Out.TIMEOUT_5000MS;
                }

                // The listed devices override the defaults. All except SECUREMAG end up with NGA
                // wrapping and NGA framing, while SECUREMAG keeps wrapping but uses ITP framing.
                switch (mtktype)
                {
                    case ZALNORIA_DEVICE_Types.IDT_DEVICE_SECUREMAG:
                        {
                            xbridgermk = true;
                            wrapNGA = true;
                            calcNxtNGA = false;
                            calcNxtITP = true;
                            timeOut = (int)TIME_Out.TIMEOUT_10000MS;
                            break;
                        }
                    case ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA:
                        {
                            wrapNGA = true;
                            calcNxtNGA = true;
                            calcNxtITP = false;
                            break;
                        }
                    case ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB:
                        {
                            wrapNGA = true;
                            calcNxtNGA = true;
                            calcNxtITP = false;
                            break;
                        }
                    case ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA_BOLT:
                        {
                            xquacreek = true;
                            wrapNGA = true;
                            calcNxtNGA = true;
                            calcNxtITP = false;
                            break;
                        }
                    case ZALNORIA_DEVICE_Types.IDT_DEVICE_SECUREKEY:
                        {
                            secureKey = true;
                            wrapNGA = true;
                            calcNxtNGA = true;
                            calcNxtITP = false;
                            break;
                        }
                    case ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII:
                        {
                            wrapNGA = true;
                            calcNxtNGA = true;
                            calcNxtITP = false;
                            break;
                        }
                    case ZALNORIA_DEVICE_Types.IDT_DEVICE_L100:
                    case ZALNORIA_DEVICE_Types.IDT_DEVICE_L80:
                        {
                            wrapNGA = true;
                            calcNxtNGA = true;
                            calcNxtITP = false;
                            break;
                        }
                }

                // The chosen framing is stored on the connection before the first command.
                comm.calcNextITP = calcNxtITP;
                comm.calcNextNGA = calcNxtNGA;

                if (comm != null)
                {
                    comm.rkiUpdate = false;
                }

                if (comm != null)
                {
                    comm.rkiUpdateSM = false;
                }

                if (xbridgermk)
                {
                    if (comm != null)
                    {
                        comm.rkiUpdateSM = true;
                    }
                }

                Common.pause(1000);

                //****************************************
                // STEP 2: GRSI issued to the device to set KSN and nonce
                //****************************************
                RETURN_CODE retcode;
                string cmd = ("55524B4930");
                xresponse = new byte[0];
                // The timeout chosen above is replaced here by 15 seconds for every device, then
                // narrowed in some branches below.
                timeOut = (int)TIME_Out.TIMEOUT_15000MS;

                ZALNORIA_Device.aLog("Initialize Device Phase ");

                //**** Send Command 
                if (xquacreek)
                {
                    // AUGUSTA_BOLT waits 10 seconds. On NGA it sends the plain hex command with
                    // the chosen wrap flag; on IDG it sends a P2 injection set command with no
                    // payload and no wrapping.
                    timeOut = (int)TIME_Out.TIMEOUT_10000MS;
                    if (siprot == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                    {
                        cmd40 = Common.getByteArray(cmd);
                        retcode = this.commprocessCommand(cmd40, ref xresponse, wrapNGA, timeOut, false);
                    }
                    else
                    {
                        cmd40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_MILAREX, (byte)ZALNORIA_P2_ParameterList.MILAREX_GROUP_REVERSE_SIGHT_INJECTION, null, false);
                        retcode = this.commprocessCommand(cmd40, ref xresponse, false, timeOut, false);
                    }
                }
                else if (secureKey)
                {
                    // SECUREKEY uses a 3-second timeout for the first command.
                    timeOut = (int)TIME_Out.TIMEOUT_3000MS;
                    cmd40 = Common.getByteArray(cmd);
                    retcode = this.commprocessCommand(cmd40, ref xresponse, wrapNGA, timeOut, false);
                }
                else
                {
                    cmd40 = Common.getByteArray(cmd);
                    // Other devices send the hex command with the chosen wrap flag; the SECUREMAG
                    // checks below allow up to three attempts in total.
                    retcode = this.commprocessCommand(cmd40, ref xresponse, wrapNGA, timeOut);

                    //SECUREMAG issue... Till we get the fixed device, do the following two retries:
                    if (SECUREMAG && retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        retcode = this.commprocessCommand(cmd40, ref xresponse, wrapNGA, timeOut);
                    }
                    if (SECUREMAG && retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        retcode = this.commprocessCommand(cmd40, ref xresponse, wrapNGA, timeOut);
                    }
                }

                // A reply led by DLE marks a device error. SECUREMAG retries the command up to
                // three more times with an empty buffer, stopping at the first success. Other
                // devices fail on a one-byte NAK, or decode the code of a six-byte reply from
                // bytes 2 and 3. Other lengths fall through to the transport-code check below.
                if (xresponse != null && xresponse.Length > 0 && xresponse[0] == (byte)COMM_STRUCTURE.DLE)
                {
                    if (xbridgermk)
                    {
                        int retries = 3;
                        for (int iounter = 0; iounter < retries; iounter++)
                        {
                            xresponse = new byte[0];
                            cmd40 = Common.getByteArray(cmd);
                            retcode = this.commprocessCommand(cmd40, ref xresponse, wrapNGA, timeOut, false);


                            if (retcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {

                        if (xresponse.Length == 1)
                        {
                            strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + "Initialize Device Fail. Error Code with NAK:" + "\r\n"));
                            return false;
                        }
                        else if (xresponse.Length == 6)
                        {
                            // Bytes 2 and 3 form the code, high byte first. The short is shown as
                            // unsigned, so bytes 0xF0 0x01 print as F001.
                            short nummb = (short)((short)(xresponse[2] * 0x100) + (short)xresponse[3]);
                            strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + "Initialize Device Fail. Error Code: 0x" + string.Format("{0:X}", (ushort)nummb) + ": " + errorCode.getErrorString((RETURN_CODE)nummb) + "\r\n");
                            return false;
                        }
                    }
                }
                //****************************************
                // if we get error, return it to user
                //****************************************
                if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    strOutputLog = strOutputLog + "Initialize Device Fail " +
                        "Error Code: 0x" + string.Format("{0:X}", (ushort)retcode) + ": " + errorCode.getErrorString(retcode) + "\r\n";

                    ZALNORIA_Device.aLog("Initialize Device Failed: " + strOutputLog);
                    return false;
                }

                ZALNORIA_Device.aLog("Initialize Device SUCCESS: ");
                //****************************************
                // STEP 3: Send to RKI Host: Device identification command.
                //****************************************
                strweb = Common.getHexStringFromBytes(xresponse).ToUpper();
                // At least 30 hex characters (15 bytes) of initialize data are required before
                // anything is posted.
                if (strweb.Length < 30)
                {
                    strOutputLog = strOutputLog + "Initialize Device Failed. Response lengh is too short.";
                    ZALNORIA_Device.aLog("Initialize Device Length < 30: " + strOutputLog);

                    return false;
                }

                postData = "";
                strHex = "";

                postData = ("MILAREX01" + serialnum + strweb + ";" + keyName);
                ZALNORIA_Device.aLog("CALL DRKI Web Service: " + postData);

                //3.5.3 Send  to host: Command, Device serial number, and nonce 
                if (isQA)
                {
                    xret = this.SendToWebRKIRevAQA(isTest, postData, ref strHex, ident);
                }
                else
                {
                    xret = this.SendToWebRKIRevA(isTest, postData, ref strHex, ident);
                }
                if (!xret)
                {
                    strOutputLog = (strOutputLog + strHex);
                    ZALNORIA_Device.aLog("CALL DRKI Web Service FAILED 1: " + strOutputLog);
                    return false;
                }
                // A host rejection logs the full reply plus a fixed message.
                if (!strHex.StartsWith("MILAREX01Y"))
                {
                    strOutputLog = (strOutputLog + strHex + "\r\n");
                    strOutputLog = (strOutputLog + "Error RKI identifying device.\r\n");
                    ZALNORIA_Device.aLog("CALL DRKI Web Service FAILED 2: " + strOutputLog);
                    return false;
                }
                ZALNORIA_Device.aLog("CALL DRKI Web Service SUCCESS: ");
                strOutputLog = (strOutputLog + "Initiated device for key injection.\r\n");

                //****************************************
                // STEP 4: key request command to the device
                //****************************************
                strweb = strHex.Substring(10, strHex.Length - 10).ToUpper();
                timeOut = (int)TIME_Out.TIMEOUT_10000MS;

                if (comm != null)
                {
                    comm.calcNextITP = calcNxtITP;
                }

                cmd = ("55524B4931");
                cmd40 = Common.getByteArray(strweb);

                if (comm != null)
                {
                    comm.calcNextITP = calcNxtITP;
                }

                if (comm != null)
                {
                    comm.rkiUpdate = false;
                }

                if (comm != null)
                {
                    comm.rkiUpdateSM = false;
                }

                ZALNORIA_Device.aLog("SEND KEY REQUEST TO DEVICE Start: ");
                // AUGUSTA_BOLT sends the payload inside a P2 confirmation command. SECUREMAG sends
                // the command plus payload, waiting 30 seconds, with up to three attempts. All
                // other devices go through device_sendDataCommand_ext with calcLRC true and a
                // 10-second timeout.
                if (xquacreek)
                {
                    cmd40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_MILAREX, (byte)ZALNORIA_P2_ParameterList.MILAREX_GROUP_REVERSE_SIGHT_CONFIRMATION, cmd40, false);
                    retcode = this.commprocessCommand(cmd40, ref xresponse, false, timeOut);
                }
                else if (mtktype == ZALNORIA_DEVICE_Types.IDT_DEVICE_SECUREMAG)
                {
                    cmd40 = Common.getByteArray(cmd + strweb);
                    retcode = this.commprocessCommand(cmd40, ref xresponse, true, 30000);

                    //SECUREMAG issue... Till we get the fixed device, do the following two retries:
                    if (SECUREMAG && retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        retcode = this.commprocessCommand(cmd40, ref xresponse, true, 30000);
                    }
                    if (SECUREMAG && retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        retcode = this.commprocessCommand(cmd40, ref xresponse, true, 30000);
                    }
                }
                else
                {
                    retcode = this.device_sendDataCommand_ext(cmd + strweb, true, ref xresponse, timeOut, false);
                }

                // The reply is converted to hex before it is checked, because that same string is
                // posted as stage 02.
                strweb = Common.getHexStringFromBytes(xresponse).ToUpper();
                if (xresponse != null && xresponse.Length > 0 && xresponse[0] == (byte)COMM_STRUCTURE.DLE)
                {
                    if (xresponse.Length == 1)
                    {
                        strOutputLog = (strOutputLog + "Failed on key request command. Error Code with NAK:" + "\r\n");
                        ZALNORIA_Device.aLog("SEND KEY REQUEST TO DEVICE Failed 1: " + strOutputLog);
                        return false;
                    }
                    else if (xresponse.Length == 6)
                    {
                        short nummb = (short)((short)(xresponse[2] * 0x100) + (short)xresponse[3]);
                        strOutputLog = (strOutputLog + "Failed on key request command. Error Code: 0x" +
                            string.Format("{0:X}", (ushort)nummb) + ": " + errorCode.getErrorString((RETURN_CODE)nummb) + "\r\n");
                        ZALNORIA_Device.aLog("SEND KEY REQUEST TO DEVICE Failed 6: " + strOutputLog);
                        return false;
                    }
                    else if (mtktype == ZALNORIA_DEVICE_Types.IDT_DEVICE_SECUREMAG && xresponse.Length == 46)
                    {
                        short nummb = (short)((short)(xresponse[2] * 0x100) + (short)xresponse[3]);
                        strOutputLog = (strOutputLog + "Failed on key request command. Error Code: 0x" +
                            string.Format("{0:X}", (ushort)nummb) + ": " + errorCode.getErrorString((RETURN_CODE)nummb) + "\r\n");
                        return false;
                    }

                }

                if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    strOutputLog = (strOutputLog + "Failed on key request command. Error Code: 0x" + string.Format("{0:X}", (ushort)retcode) + ": " + errorCode.getErrorString(retcode) + "\r\n");
                    ZALNORIA_Device.aLog("SEND KEY REQUEST TO DEVICE Failed General: " + strOutputLog);
                    // For SECUREMAG, a failed transport code is only logged, and the flow
                    // continues with whatever reply came back.
                    if (mtktype != ZALNORIA_DEVICE_Types.IDT_DEVICE_SECUREMAG)
                    {
                        return false;
                    }

                }
                ZALNORIA_Device.aLog("SEND KEY REQUEST TO DEVICE SUCCESS: ");
                strOutputLog = (strOutputLog + "Key request was successful.\r\n");

                //****************************************
                // STEP 5: Send to RKI host: Key request command including response from the device
                //****************************************
                strHex = "";
                postData = ("MILAREX02" + serialnum + strweb);
                ZALNORIA_Device.aLog(" CALL DRKK Web Service " + postData);

                if (isQA)
                {
                    xret = this.SendToWebRKIRevAQA(isTest, postData, ref strHex, ident);
                }
                else
                {
                    xret = this.SendToWebRKIRevA(isTest, postData, ref strHex, ident);
                }
                // On failure, both the posted data and the host's answer go into the log.
                if (!xret)
                {
                    strOutputLog = (strOutputLog + postData + "\r\n");
                    strOutputLog = (strOutputLog + strHex);
                    ZALNORIA_Device.aLog(" CALL DRKK Web Service FAILED 1" + strOutputLog);
                    return false;
                }
                if (!strHex.StartsWith("MILAREX02Y"))
                {
                    strOutputLog = (strOutputLog + "Error receiving keys.");
                    ZALNORIA_Device.aLog(" CALL DRKK Web Service FAILED 2" + strOutputLog);
                    return false;
                }
                strOutputLog = (strOutputLog + "Received keys from host server.\r\n");
                ZALNORIA_Device.aLog(" CALL DRKK Web Service Success" + strOutputLog);

                //****************************************
                // STEP 6: Send response from Host server to the device
                //****************************************
                strweb = strHex.Substring(10, strHex.Length - 10).ToUpper();
                timeOut = (int)TIME_Out.TIMEOUT_10000MS;

                //For SECUREMAG the ITP Command flag is set back to TRUE
                if (xbridgermk)
                {
                    // SECUREMAG switches the connection back to ITP framing before the key load.
                    wrapNGA = false;
                    calcNxtITP = true;
                    timeOut = (int)TIME_Out.TIMEOUT_30000MS;
                }
                if (comm != null)
                {
                    comm.calcNextITP = calcNxtITP;
                }
                if (comm != null)
                {
                    comm.calcNextITP = calcNxtITP;
                }

                if (comm != null)
                {
                    comm.rkiUpdate = false;
                }

                if (comm != null)
                {
                    comm.rkiUpdateSM = false;
                }


                cmd = ("55524B4932");
                cmd40 = Common.getByteArray(strweb);
                ZALNORIA_Device.aLog(" SET KEY TO DEVICE");
                // AUGUSTA_BOLT again uses the P2 confirmation parameter, now carrying the host's
                // key package, with a 10-second timeout.
                if (xquacreek)
                {
                    timeOut = (int)TIME_Out.TIMEOUT_10000MS;
                    cmd40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_MILAREX, (byte)ZALNORIA_P2_ParameterList.MILAREX_GROUP_REVERSE_SIGHT_CONFIRMATION, cmd40, false);
                    retcode = this.commprocessCommand(cmd40, ref xresponse, false, timeOut);
                }
                else if (mtktype == ZALNORIA_DEVICE_Types.IDT_DEVICE_SECUREMAG)
                {
                    cmd40 = Common.getByteArray(cmd + strweb);
                    Common.pause(500);      //Additional delay before the next command - this is needed for SECUREMAG
                    // Up to three attempts with a 40-second timeout each, stopping at the first
                    // success; the last attempt's code decides the outcome.
                    for (int atmpt = 1; atmpt < 4; atmpt++)
                    {
                        retcode = this.commprocessCommand(cmd40, ref xresponse, true, 40000);
                        if (retcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            break;
                    }
                }
                else
                {
                    // Other devices load the key through device_sendDataCommand_ext with a
                    // 10-second timeout.
                    retcode = this.device_sendDataCommand_ext(cmd + strweb, true, ref xresponse, timeOut, false);
                }
                // The device's answer to the key load, in hex, becomes the stage 03 payload.
                strweb = Common.getHexStringFromBytes(xresponse).ToUpper();
                if (xresponse != null && xresponse.Length > 0 && xresponse[0] == (byte)COMM_STRUCTURE.DLE)
                {
                    if (xresponse.Length == 1)
                    {
                        strOutputLog = (strOutputLog + "Failed to set key. Error Code with NAK:" + "\r\n");
                        ZALNORIA_Device.aLog(" SET KEY TO DEVICE Failed 1 : " + strOutputLog);
                        return false;
                    }
                    else if (xresponse.Length == 6)
                    {
                        short nummb = (short)((short)(xresponse[2] * 0x100) + (short)xresponse[3]);
                        strOutputLog = (strOutputLog + "Failed to set key. Error Code: 0x" + string.Format("{0:X}", (ushort)nummb) + ": " + errorCode.getErrorString((RETURN_CODE)nummb) + "\r\n");
                        ZALNORIA_Device.aLog(" SET KEY TO DEVICE Failed 2 : " + strOutputLog);
                        return false;
                    }
                }

                if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    strOutputLog = (strOutputLog + "Failed to set key. Error: 0x" + string.Format("{0:X}", (ushort)retcode) + ": " + errorCode.getErrorString(retcode) + "\r\n");
                    ZALNORIA_Device.aLog(" SET KEY TO DEVICE Failed 3 : " + strOutputLog);
                    return false;
                }
                else
                {
                    strOutputLog = (strOutputLog + "Set key was successful.\r\n");
                    ZALNORIA_Device.aLog(" SET KEY TO DEVICE SUCCESS : " + strOutputLog);
                }

                //****************************************
                // STEP 7: Send final verification to the RKI host
                //****************************************
                strHex = "";
                postData = ("MILAREX03" + serialnum + strweb);

                ZALNORIA_Device.aLog(" CALL DRKV Web Service : " + postData);
                // The final post has its own handler, so an exception here is logged under the
                // verification label and the flow ends with false.
                try
                {
                    if (isQA)
                    {
                        xret = this.SendToWebRKIRevAQA(isTest, postData, ref strHex, ident);
                    }
                    else
                    {
                        xret = this.SendToWebRKIRevA(isTest, postData, ref strHex, ident);
                    }

                }
                catch (Exception tex)
                {
                    ZALNORIA_Device.aLog(" CALL DRKV Web Service Exception: " + tex.Message);
                    strOutputLog = (strOutputLog + tex.Message + "\r\n");
                    return false;
                }

                // An empty host reply at this stage counts as failure even when the POST itself
                // succeeded.
                if (!xret || String.IsNullOrEmpty(strHex))
                {
                    strOutputLog = (strOutputLog + strHex + "\r\n");
                    ZALNORIA_Device.aLog(" CALL DRKV Web Service FAILED 1: " + strOutputLog);
                    return false;
                }
                if (!strHex.StartsWith("MILAREX03Y"))
                {
                    strOutputLog = (strOutputLog + strHex + "\r\n");
                    strOutputLog = (strOutputLog + "Host failed to verify device key.\r\n");
                    ZALNORIA_Device.aLog(" CALL DRKV Web Service FAILED 2: " + strOutputLog);
                    return false;
                }

                strOutputLog = (strOutputLog + "All keys confirmed loaded and device is now locked.\r\n");
                strOutputLog = (strOutputLog + "Successfully loaded keys. " + "\r\n\r\n");

                return true;
            }
            catch (Exception ex)
            {
                // Any exception not handled earlier ends the flow, with its message appended and
                // logged through aLog.
                strOutputLog = (strOutputLog + ex.Message.ToString());
                ZALNORIA_Device.aLog(" General Failure Exception: " + strOutputLog);
                return false;
            }

            return xret;
        }

        /// <summary>
        /// Certificate-based injection for IDG devices with a single certificate, using P2 commands
        /// on the NPSCLIENT table. The CSK certificate is posted as stage 01, and the host's reply
        /// holds a 32-character nonce followed by host certificate data, which the device must
        /// accept. The device's key request reply is posted as stage 02, the returned key package
        /// is loaded, and the device's verification reply is posted as stage 03. rkmsBB receives
        /// the host's result letter, or M, and a card-status end command follows.
        /// </summary>
        private RETURN_CODE ProcessRKI_IDG(bool isTest, bool isMfg, string serialnum, string stringCSK, ref string rkmsBB, ref string strOutputLog, string ident, string keyName)
        {
            if (keyName == null)
            {
                keyName = "";
            }

            RKIUtility.RKIUtil mytw = new RKIUtility.RKIUtil();
            RETURN_CODE retcode;

            string devProtocol = "IDG";
            string strData = "";
            string rmksNonce = "";
            byte[] cmdByte40 = new byte[0];
            byte[] xresponse = null;

            string postData = "";
            string webResponse = "";

            int numbbytes = 0;

            rkmsBB = "";

            //****************************************
            // send the TMK Data;
            //****************************************
            //3.1.2	Device identification Command
            postData = "MILAREX01" + serialnum + stringCSK;
            // keyName is never null here, so only emptiness decides whether ";" and the name are
            // appended.
            if (keyName != null && keyName.Length > 0)
            {
                postData = postData + ";" + keyName;
            }
            string deviceGroup = "";
            if (!this.SendToWebAPI(isTest, isMfg, postData, ref webResponse, ident))
            {
                strOutputLog = (strOutputLog + (webResponse + "\r\n"));
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            // The rejection text is logged from character 9 onward, keeping the status letter.
            if (!webResponse.StartsWith("MILAREX01Y"))
            {
                strOutputLog = (strOutputLog + (webResponse.Substring(9, webResponse.Length - 9) + "\r\n"));
                strOutputLog = (strOutputLog + "Failed to initiate RKI.\r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            // Ten characters: the nine-character stage prefix and the Y.
            numbbytes = 10;

            //3.1.2a	If the host server’s initial response to the device includes the optional device group string:
            int devGroupLength = 0;
            // In manufacturing mode, a two-digit decimal length and a device group string of that
            // length follow the status letter. For example, "05" followed by five characters moves
            // the read position from 10 to 17. Digits that do not parse make int.Parse throw.
            if (isMfg)
            {
                devGroupLength = int.Parse(webResponse.Substring(numbbytes, 2));
                deviceGroup = webResponse.Substring(numbbytes + 2, devGroupLength);
                numbbytes = numbbytes + devGroupLength + 2;
            }

            strOutputLog = (strOutputLog + "Host certificates were received.\r\n");

            //****************************************
            // send Host certificate & signature, nonce to the device
            //****************************************
            webResponse = webResponse.Substring(numbbytes, webResponse.Length - numbbytes);
            // The first 32 hex characters are kept as the nonce; the rest is sent to the device as
            // host certificate data.
            rmksNonce = webResponse.Substring(0, 32);
            strData = webResponse.Substring(32, webResponse.Length - 32);

            //Send command 
            cmdByte40 = Common.getByteArray(strData);

            // The host certificate command and the key request both wait up to 30 seconds.
            int timeOut = (int)TIME_Out.TIMEOUT_30000MS;

            cmdByte40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_NPSCLIENT, (byte)ZALNORIA_P2_ParameterList.NPSCLIENT_PARAM_ID_SET_HOST_CERT, cmdByte40, false);

            retcode = this.commprocessCommand(cmdByte40, ref xresponse, false, timeOut);
            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog + "Failed to validate Host certificates.  \r\n. PEDI command failed. Error : 0x" + string.Format("{0:X}", (ushort)retcode) + ": \r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            strOutputLog = (strOutputLog + "Host certificates were validated.\r\n");

            //***** Display Text from message

            if (isMfg)
            {
                strOutputLog = (strOutputLog + "Device Group: " + deviceGroup + "\r\n");
            }

            //****************************************
            // create key request command
            //****************************************
            strData = "";
            // For IDG, the key request payload is the nonce itself.
            retcode = this.Create_KeyRequestCommandString(devProtocol, rmksNonce, ref strData);
            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog + "Key request failed. Error Code: 0x" + string.Format("{0:X}", (ushort)retcode) + ": \r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            //Send command 
            cmdByte40 = Common.getByteArray(strData);
            cmdByte40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_NPSCLIENT, (byte)ZALNORIA_P2_ParameterList.NPSCLIENT_PARAM_ID_KEY_REQUEST, cmdByte40, false);
            retcode = this.commprocessCommand(cmdByte40, ref xresponse, false, timeOut);

            // Converted before the transport check, so strData holds the reply even when the
            // exchange failed, though that reply is not logged.
            strData = Common.getHexStringFromBytes(xresponse).ToUpper();
            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog + "Key request failed. Error Code: 0x" + string.Format("{0:X}", (ushort)retcode) + ": \r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }
            strOutputLog = (strOutputLog + "Key request from device was successful.\r\n");

            //****************************************
            // Send key request and nonce to RKI host. Device ID;
            //****************************************

            postData = ("MILAREX02" + serialnum + strData);

            if (!this.SendToWebAPI(isTest, isMfg, postData, ref webResponse, ident))
            {
                strOutputLog = (strOutputLog + webResponse);
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            if (!webResponse.StartsWith("MILAREX02Y"))
            {
                strOutputLog = (strOutputLog + (webResponse + "\r\n"));
                strOutputLog = (strOutputLog + "Host key request failed.\r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            strOutputLog = (strOutputLog + "Received key from the host.\r\n");

            //****************************************
            // set key in the device
            //****************************************

            timeOut = 3000;
            // Same split as in stage 01: prefix and Y are dropped, a new 32-character nonce is
            // kept for the verification string, and the rest is sent as the key package. Key load
            // and verification use a 3-second timeout.
            webResponse = webResponse.Substring(10, webResponse.Length - 10);
            rmksNonce = webResponse.Substring(0, 32);
            strData = webResponse.Substring(32, webResponse.Length - 32);

            //Send command 
            cmdByte40 = Common.getByteArray(strData);
            cmdByte40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_NPSCLIENT, (byte)ZALNORIA_P2_ParameterList.NPSCLIENT_PARAM_ID_SET_KEY, cmdByte40, false);

            retcode = this.commprocessCommand(cmdByte40, ref xresponse, false, timeOut);

            if (retcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog + "Device successfully loaded the key.\r\n");
                strData = Common.getHexStringFromBytes(xresponse).ToUpper();
            }
            else
            {
                strOutputLog = (strOutputLog + "Device failed to load keys. Error: 0x" + string.Format("{0:X}", (ushort)retcode) + ": \r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            //****************************************
            // create key verification command
            //****************************************
            strData = "";
            // Building the verification string must succeed for the flow to continue; strData is
            // later replaced by the device's verification reply.
            retcode = this.Create_KeyVerificationCommandString(devProtocol, rmksNonce, ref strData);
            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog + "Failed to create key verification command. Error 0x" + string.Format("{0:X}", (ushort)retcode) + ": \r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            byte[] cmd = null;  //This command can be empty
            cmdByte40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_NPSCLIENT, (byte)ZALNORIA_P2_ParameterList.NPSCLIENT_PARAM_ID_KEY_VERIFICATION, cmd, false);
            retcode = this.commprocessCommand(cmdByte40, ref xresponse, false, timeOut);

            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog + "Failed to send key verification. Error : 0x" + string.Format("{0:X}", (ushort)retcode) + ": \r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }
            else
            {
                strOutputLog = (strOutputLog + "Device key verification command was successful. \r\n");
                // The device's verification reply, in hex, becomes the stage 03 payload.
                strData = Common.getHexStringFromBytes(xresponse).ToUpper();
            }

            //****************************************
            // STEP 5: Send data to RKI host
            // keyVerification
            //****************************************
            postData = ("MILAREX03" + serialnum + strData);

            if (!this.SendToWebAPI(isTest, isMfg, postData, ref webResponse, ident))
            {
                strOutputLog = (strOutputLog + webResponse);
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            // An M status ends the flow successfully with rkmsBB set to M. The card-status end
            // command is still sent, and its result does not change the returned code.
            if (webResponse.StartsWith("MILAREX03M"))
            {
                strOutputLog = (strOutputLog + (webResponse + "\r\n"));

                rkmsBB = "M";

                retcode = EndSecureTask(ref webResponse);

                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else if (!webResponse.StartsWith("MILAREX03Y"))
            {
                strOutputLog = (strOutputLog + (webResponse + "\r\n"));
                strOutputLog = (strOutputLog + "Host failed to verify device key.\r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            // After the prefix and Y, the first character is returned in rkmsBB as the host's
            // result letter.
            webResponse = webResponse.Substring(10, webResponse.Length - 10);
            rkmsBB = webResponse.Substring(0, 1);

            // Of the IDG flows, only this one sets bypassCheck on the connection before ending the
            // secure task.
            if (comm != null)
            {
                comm.bypassCheck = true;
            }

            // The end-task result is assigned but does not affect the success returned below.
            retcode = EndSecureTask(ref webResponse);

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Sends a one-byte end-secure-task card-status payload as a P2 command on the MILAREX
        /// table, with a 3-second timeout. This happens only for the IDG and NGA protocols; for any
        /// other protocol nothing is sent and UNSUPPORTED_COMMAND is returned.
        /// </summary>
        public RETURN_CODE EndSecureTask(ref string strResponse)
        {
            byte[] xresponse = new byte[1];
            byte[] cmd40 = new byte[1] { (byte)CardStatusType.CARD_STATUS_END_SECURE_TASK };
            RETURN_CODE iret;

            DEVICE_PROTOCOL_Types xprottype = comm.getDeviceProtocol();
            iret = RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            if (xprottype == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG ||
                xprottype == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                cmd40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_MILAREX, (byte)ZALNORIA_P2_ParameterList.NPSCLIENT_PARAM_ID_CARD_STATUS, cmd40, false);
                iret = this.commprocessCommand(cmd40, ref xresponse, false, (int)TIME_Out.TIMEOUT_3000MS);
            }

            return iret;
        }

        /// <summary>
        /// Builds the device key request from the host nonce. IDG uses the nonce unchanged. NGA
        /// delegates to RKIUtil.cmdStringKeyRequest, and a failed build returns FAILED. Any other
        /// protocol string, compared case-sensitively, returns FAILED with strCommand left empty.
        /// </summary>
        public RETURN_CODE Create_KeyRequestCommandString(string deviceProtocol, string rkmsNonce, ref string strCommand)
        {
            //****************************************
            // Command 0x1E  : Key request in response to received Nonce
            //****************************************
            strCommand = "";

            //****************************************
            // Step 4.2 : Create key request command for IDG format3
            //****************************************
            if (deviceProtocol == "IDG")
            {
                //Direct
                strCommand = rkmsNonce;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else if (deviceProtocol == "NGA")
            {
                RKIUtility.RKIUtil mytw = new RKIUtility.RKIUtil();
                if (mytw.cmdStringKeyRequest(rkmsNonce, ref strCommand))
                {
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
            }

            return RETURN_CODE.RETURN_CODE_FAILED;
        }

        /// <summary>
        /// Follows the same IDG sequence as ProcessRKI_IDG, extended for a second certificate.
        /// Stage 01 carries the CSK and the CEK separated by a semicolon, plus ";" and keyName when
        /// a name is given. Stages 01 and 02 go through SendToWebPKIRKI, which reports the host
        /// address in webURL. Stage 03 goes through SendToWebAPI, which resolves the same address.
        /// Unlike ProcessRKI_IDG, this flow does not set bypassCheck.
        /// </summary>
        private RETURN_CODE ProcessRKI_IDG2_URL(bool isTest, bool isMfg, string serialnum, string stringCSK, string stringCEK, ref string rkmsBB, ref string strOutputLog, ref string webURL, string ident, string keyName)
        {
            if (keyName == null)
            {
                keyName = "";
            }

            RKIUtility.RKIUtil mytw = new RKIUtility.RKIUtil();
            RETURN_CODE retcode;

            string devProtocol = "IDG";
            string strData = "";
            string rmksNonce = "";
            byte[] cmdByte40 = new byte[0];
            byte[] xresponse = null;

            string postData = "";
            string webResponse = "";

            int numbbytes = 0;

            rkmsBB = "";

            //****************************************
            // send the TMK Data;
            //****************************************
            //3.1.2	Device identification Command
            if (string.IsNullOrEmpty(keyName))
            {
                postData = "MILAREX01" + serialnum + stringCSK + ";" + stringCEK;
            }
            else
            {
                postData = "MILAREX01" + serialnum + stringCSK + ";" + stringCEK + ";" + keyName;
            }

            string deviceGroup = "";
            if (!this.SendToWebPKIRKI(isTest, isMfg, postData, ref webResponse, ref webURL, ident))
            {
                strOutputLog = (strOutputLog + (webResponse + "\r\n"));
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            if (!webResponse.StartsWith("MILAREX01Y"))
            {
                strOutputLog = (strOutputLog + (webResponse.Substring(9, webResponse.Length - 9) + "\r\n"));
                strOutputLog = (strOutputLog + "Failed to initiate RKI.\r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            // Ten characters of prefix and Y come before the payload, which may start with the
            // manufacturing device group.
            numbbytes = 10;

            //3.1.2a	If the host server’s initial response to the device includes the optional device group string:
            int devGroupLength = 0;
            if (isMfg)
            {
                // Two decimal digits give the group length; the read position then moves past the
                // digits and the group.
                devGroupLength = int.Parse(webResponse.Substring(numbbytes, 2));
                deviceGroup = webResponse.Substring(numbbytes + 2, devGroupLength);
                numbbytes = numbbytes + devGroupLength + 2;
            }

            strOutputLog = (strOutputLog + "Host certificates were received.\r\n");

            //****************************************
            // send Host certificate & signature, nonce to the device
            //****************************************
            webResponse = webResponse.Substring(numbbytes, webResponse.Length - numbbytes);
            // The 32-character nonce comes first, and the host certificate data follows it.
            rmksNonce = webResponse.Substring(0, 32);
            strData = webResponse.Substring(32, webResponse.Length - 32);

            //Send command 
            cmdByte40 = Common.getByteArray(strData);

            int timeOut = (int)TIME_Out.TIMEOUT_30000MS;

            cmdByte40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_NPSCLIENT, (byte)ZALNORIA_P2_ParameterList.NPSCLIENT_PARAM_ID_SET_HOST_CERT, cmdByte40, false);

            retcode = this.commprocessCommand(cmdByte40, ref xresponse, false, timeOut);
            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog + "Failed to validate Host certificates.  \r\n. PEDI command failed. Error : 0x" + string.Format("{0:X}", (ushort)retcode) + ": \r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            strOutputLog = (strOutputLog + "Host certificates were validated.\r\n");

            //***** Display Text from message

            if (isMfg)
            {
                strOutputLog = (strOutputLog + "Device Group: " + deviceGroup + "\r\n");
            }

            //****************************************
            // create key request command
            //****************************************
            strData = "";
            retcode = this.Create_KeyRequestCommandString(devProtocol, rmksNonce, ref strData);
            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog + "Key request failed. Error Code: 0x" + string.Format("{0:X}", (ushort)retcode) + ": \r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            //Send command 
            cmdByte40 = Common.getByteArray(strData);
            cmdByte40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_NPSCLIENT, (byte)ZALNORIA_P2_ParameterList.NPSCLIENT_PARAM_ID_KEY_REQUEST, cmdByte40, false);
            retcode = this.commprocessCommand(cmdByte40, ref xresponse, false, timeOut);

            strData = Common.getHexStringFromBytes(xresponse).ToUpper();
            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog + "Key request failed. Error Code: 0x" + string.Format("{0:X}", (ushort)retcode) + ": \r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }
            strOutputLog = (strOutputLog + "Key request from device was successful.\r\n");

            //****************************************
            // Send key request and nonce to RKI host. Device ID;
            //****************************************

            postData = ("MILAREX02" + serialnum + strData);

            if (!this.SendToWebPKIRKI(isTest, isMfg, postData, ref webResponse, ref webURL, ident))
            {
                strOutputLog = (strOutputLog + webResponse);
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            if (!webResponse.StartsWith("MILAREX02Y"))
            {
                strOutputLog = (strOutputLog + (webResponse + "\r\n"));
                strOutputLog = (strOutputLog + "Host key request failed.\r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            strOutputLog = (strOutputLog + "Received key from the host.\r\n");

            //****************************************
            // set key in the device
            //****************************************

            timeOut = 3000;
            // Key package split: the new nonce is kept for the verification string, and the rest
            // is sent to the device.
            webResponse = webResponse.Substring(10, webResponse.Length - 10);
            rmksNonce = webResponse.Substring(0, 32);
            strData = webResponse.Substring(32, webResponse.Length - 32);

            //Send command 
            cmdByte40 = Common.getByteArray(strData);
            cmdByte40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_NPSCLIENT, (byte)ZALNORIA_P2_ParameterList.NPSCLIENT_PARAM_ID_SET_KEY, cmdByte40, false);

            retcode = this.commprocessCommand(cmdByte40, ref xresponse, false, timeOut);

            if (retcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog + "Device successfully loaded the key.\r\n");
                strData = Common.getHexStringFromBytes(xresponse).ToUpper();
            }
            else
            {
                strOutputLog = (strOutputLog + "Device failed to load keys. Error: 0x" + string.Format("{0:X}", (ushort)retcode) + ": \r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            //****************************************
            // create key verification command
            //****************************************
            strData = "";
            retcode = this.Create_KeyVerificationCommandString(devProtocol, rmksNonce, ref strData);
            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog + "Failed to create key verification command. Error 0x" + string.Format("{0:X}", (ushort)retcode) + ": \r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            byte[] cmd = null;
            cmdByte40 = Common.grsiP2Command((byte)ZALNORIA_P2_IDGSetTable.IDG_TABLE_NPSCLIENT, (byte)ZALNORIA_P2_ParameterList.NPSCLIENT_PARAM_ID_KEY_VERIFICATION, cmd, false);

            retcode = this.commprocessCommand(cmdByte40, ref xresponse, false, timeOut);

            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog + "Failed to send key verification. Error : 0x" + string.Format("{0:X}", (ushort)retcode) + ": \r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }
            else
            {
                strOutputLog = (strOutputLog + "Device key verification command was successful. \r\n");
                strData = Common.getHexStringFromBytes(xresponse).ToUpper();
            }

            //****************************************
            // STEP 5: Send data to RKI host
            // keyVerification
            //****************************************
            postData = ("MILAREX03" + serialnum + strData);

            if (!this.SendToWebAPI(isTest, isMfg, postData, ref webResponse, ident))
            {
                strOutputLog = (strOutputLog + webResponse);
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            // An M status sets rkmsBB to M and succeeds after ending the secure task. Any status
            // other than M or Y fails.
            if (webResponse.StartsWith("MILAREX03M"))
            {
                strOutputLog = (strOutputLog + (webResponse + "\r\n"));
                webResponse = webResponse.Substring(10, webResponse.Length - 10);
                rkmsBB = "M";

                retcode = EndSecureTask(ref webResponse);

                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else if (!webResponse.StartsWith("MILAREX03Y"))
            {
                strOutputLog = (strOutputLog + (webResponse + "\r\n"));
                strOutputLog = (strOutputLog + "Host failed to verify device key.\r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            webResponse = webResponse.Substring(10, webResponse.Length - 10);
            // The first character after the prefix and Y is the host's result letter.
            rkmsBB = webResponse.Substring(0, 1);

            retcode = EndSecureTask(ref webResponse);

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Builds the key verification string from the nonce through RKIUtil. IDG uses the
        /// IDG-specific builder, whose extra output is discarded, and NGA uses the generic builder.
        /// Any protocol other than these two exact strings returns UNSUPPORTED_COMMAND before a
        /// builder is created. A builder returning false gives FAILED.
        /// </summary>
        public RETURN_CODE Create_KeyVerificationCommandString(string deviceProtocol, string rmksNonce, ref string strCommand)
        {
            if ((deviceProtocol != "IDG") && (deviceProtocol != "NGA"))
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            string unknownResponse = "";

            RKIUtility.RKIUtil mytw = new RKIUtility.RKIUtil();
            if (deviceProtocol == "IDG")
            {
                if (mytw.cmdStringKeyVerificationIDG(rmksNonce, ref strCommand, ref unknownResponse))
                {
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
            }
            else
            {
                if (mytw.cmdStringKeyVerification(rmksNonce, ref strCommand))
                {
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
            }

            return RETURN_CODE.RETURN_CODE_FAILED;
        }

        /// <summary>
        /// Certificate-based injection for NGA devices using raw NGA-framed packets. The host's
        /// stage 1 answer carries a 32-character nonce and a packet that is sent to the device as
        /// is. RKIUtil builds the key request and verification packets from each nonce, with bridge
        /// and command codes chosen by device type. Device replies are posted to the host at stages
        /// 2 and 3, and the stage 3 status letter ends up in rkmsBB.
        /// </summary>
        private RETURN_CODE ProcessRKI_NGA(bool isQA, bool isTest, bool isMfg, string serialnum, string stringCSK, ref string rkmsBB, ref string strOutputLog, string ident, string keyName)
        {
            if (keyName == null)
            {
                keyName = "";
            }

            RKIUtility.RKIUtil mytw = new RKIUtility.RKIUtil();
            RETURN_CODE retcode;

            string ethernet_bridge = "0x76";
            string eth_key_req_bridge23 = "0x35";
            bool Timing = false;
            int timeOut = 1000;
            // Device type and connection type are read without the ident argument, unlike in the
            // other flows.
            ZALNORIA_DEVICE_Types mtktype = ZALNORIA_Device.getDeviceType();
            DEVICE_INTERFACE_Types mtkinterface = ZALNORIA_Device.getConnectionType();
            bool lpassthroughEnabled = false;
            if (comm != null)
            {
                lpassthroughEnabled = (comm.l80PassthroughEnabled() || comm.l100PassthroughEnabled());
            }
            // L100, L80 and a NEO2 in either passthrough mode switch to bridge code 0x75 and set
            // Timing, which lengthens the device timeouts below.
            switch (mtktype)
            {
                case ZALNORIA_DEVICE_Types.IDT_DEVICE_L100:
                    {
                        ethernet_bridge = "0x75";
                        Timing = true;
                        break;
                    }
                case ZALNORIA_DEVICE_Types.IDT_DEVICE_L80:
                    {
                        ethernet_bridge = "0x75";
                        Timing = true;
                        break;
                    }
                case ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2:
                    {
                        if (lpassthroughEnabled)
                        {
                            ethernet_bridge = "0x75";
                            Timing = true;
                        }
                        break;
                    }
            }

            string temp1 = "";
            string strweb = "";
            string strHex = "";
            string strData = "";
            string postData = "";
            byte[] senddata40 = new byte[0];
            byte[] xresponse = new byte[1];
            rkmsBB = "";
            strOutputLog = "";

            //----------------------------------
            // START
            //----------------------------------
            postData = ("IDTECHN1" + serialnum + stringCSK + keyName);

            // The post built above joins serial, CSK hex and keyName with no separator, so an
            // empty keyName simply adds nothing.
            bool xret = this.SendToWebAPI(isTest, isMfg, postData, ref strweb, ident);

            if (!xret || String.IsNullOrEmpty(strweb))
            {
                strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + strweb.ToString());
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            // These stage prefixes are eight characters, so the first nine characters include the
            // status letter, and Substring(9) leaves only the payload.
            if (strweb.Substring(0, 9) != "IDTECHN1Y")
            {
                strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + strweb.Substring(9, strweb.Length - 9) + "\r\n");
                strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + "Failed to initiate RKI.\r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + "Host certificates were received.\r\n");
            strweb = strweb.Substring(9, strweb.Length - 9);
            strHex = strweb.Substring(0, 32);
            strData = strweb.Substring(32, strweb.Length - 32);

            // Fewer than two characters of packet data after the nonce is a malformed host answer.
            if (strData.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }


            // Host certificate packet: 50 seconds, or 100 seconds with Timing.
            timeOut = (int)TIME_Out.TIMEOUT_50000MS;

            if (Timing)
            {
                timeOut = 100000;
            }
            senddata40 = Common.getByteArray(strData);

            comm.calcNextITP = false;
            comm.calcNextNGA = true;

            retcode = this.commprocessCommand(senddata40, ref xresponse, true, timeOut);

            // Even with a success code, the reply must begin with ACK and be at least two bytes
            // long. Otherwise a DLE-led reply of 3, 6 or 7 bytes gives its code from bytes 1 and
            // 2, and anything else becomes FAILED.
            if (retcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (xresponse[0] != (byte)COMM_STRUCTURE.ACK || xresponse.Length < 2)
                {
                    if ((xresponse.Length == 3 || xresponse.Length == 6 || xresponse.Length == 7) && xresponse[0] == (byte)COMM_STRUCTURE.DLE)
                    {
                        retcode = (RETURN_CODE)((xresponse[1] << 8) + xresponse[2]);
                    }
                    else
                    {
                        retcode = RETURN_CODE.RETURN_CODE_FAILED;
                    }
                }
            }

            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog +
                    DateTime.UtcNow.ToString() + ": Failed to validate Host certificates.  \r\n. PEDI command failed. Error : 0x" +
                    string.Format("{0:X}", (ushort)retcode) + ": \r\n");

                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            // Key request packet codes: SPECTRUM_PRO uses 0x76/0x35, the L100/L80 group uses
            // 0x75/0x37, and other devices keep the values set at the start of the method.
            if (mtktype == ZALNORIA_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
            {
                ethernet_bridge = "0x76";
                eth_key_req_bridge23 = "0x35";
            }
            else
            {
                switch (mtktype)
                {
                    case ZALNORIA_DEVICE_Types.IDT_DEVICE_L100:
                        {
                            ethernet_bridge = "0x75";
                            eth_key_req_bridge23 = "0x37";
                            break;
                        }
                    case ZALNORIA_DEVICE_Types.IDT_DEVICE_L80:
                        {
                            ethernet_bridge = "0x75";
                            eth_key_req_bridge23 = "0x37";
                            break;
                        }
                    case ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2:
                        {
                            if (lpassthroughEnabled)
                            {
                                ethernet_bridge = "0x75";
                                eth_key_req_bridge23 = "0x37";
                            }
                            break;
                        }
                }
            }
            strData = "";
            string[] cmdString = new string[]{
	           strHex
	         };

            // createCommandString wraps the nonce into a device packet using the two codes; a
            // false result ends the flow.
            xret = mytw.createCommandString(cmdString, ethernet_bridge, eth_key_req_bridge23, ref strData);
            if (!xret)
            {
                strOutputLog = (strOutputLog + "Device failed on Key Request command." + "Error Code: 0x" +
    string.Format("{0:X}", (ushort)retcode) + ": \r\n");

                return RETURN_CODE.RETURN_CODE_FAILED;
            }
            // Key request timeout: 10 seconds, or 50 with Timing.
            timeOut = (int)TIME_Out.TIMEOUT_10000MS;
            if (Timing)
            {
                timeOut = (int)TIME_Out.TIMEOUT_50000MS;
            }
            comm = Profile.getComm(mtktype, mtkinterface);
            comm.calcNextITP = false;
            comm.calcNextNGA = true;
            senddata40 = Common.getByteArray(strData);

            retcode = this.commprocessCommand(senddata40, ref xresponse, true, timeOut);

            strweb = Common.getHexStringFromBytes(xresponse);

            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": Key request failed Error Code: 0x" +
                    string.Format("{0:X}", (ushort)retcode) + "\r\n");
                // For a failed key request, a DLE-led reply of 3, 6 or 7 bytes refines the logged
                // code from bytes 1 and 2; the method still returns FAILED.
                if (xresponse[0] != (byte)COMM_STRUCTURE.ACK || xresponse.Length < 2)
                {
                    if (xresponse.Length == 3 || xresponse.Length == 6 || xresponse.Length == 7)
                    {
                        if (xresponse[0] == (byte)COMM_STRUCTURE.DLE)
                        {
                            retcode = (RETURN_CODE)((xresponse[1] << 8) + xresponse[2]);
                        }
                    }
                    strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": Key request failed Error Code: 0x" + string.Format("{0:X}", (ushort)retcode) + "\r\n");
                }

                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            //***********************
            // WEB SERVICE
            //***********************

            strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " +
                "Key request from device was successful.\r\n"));

            strweb = Common.getHexStringFromBytes(xresponse).ToUpper();

            postData = ("IDTECHN2" + serialnum + strweb);

            // Stage 2 posts the device's key request reply in upper-case hex.
            xret = this.SendToWebAPI(isTest, isMfg, postData, ref temp1, ident);
            if (!xret)
            {
                strOutputLog = (strOutputLog + (DateTime.UtcNow.ToString() + ": " + temp1));
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            if (temp1.Substring(0, 9) != "IDTECHN2Y")
            {
                strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + temp1 + "\r\n");
                strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + "Error receiving key from the host.\r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + "Received key from the host.\r\n");
            temp1 = temp1.Substring(9, temp1.Length - 9);
            // The 32-character nonce is kept for the verification packet, and the remainder is the
            // key package.
            strHex = temp1.Substring(0, 32);
            strData = temp1.Substring(32, temp1.Length - 32);

            bool iserr = false;
            xresponse = null;
            // Key load timeout: 15 seconds, or 300 with Timing.
            timeOut = (int)TIME_Out.TIMEOUT_15000MS;

            if (Timing)
            {
                timeOut = (int)TIME_Out.TIMEOUT_300000MS;
            }
            senddata40 = Common.getByteArray(strData);
            comm = Profile.getComm(mtktype, mtkinterface);

            //******* only first packet from host server may result in a device response, no need to poll the device
            if (strData.Substring(0, 2) == "02")
            {
                retcode = this.commprocessCommand(senddata40, ref xresponse, false, timeOut);
            }
            else
            {
                comm.calcNextITP = false;
                comm.calcNextNGA = true;

                retcode = this.commprocessCommand(senddata40, ref xresponse, true, timeOut);
            }

            if (retcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                int ii = 0;
                iserr = false;
                if (xresponse.Length != 0)
                {
                    //FIRST Packet could be 03 OR 02 OR whole 06 payload
                    if (xresponse[0].ToString() == ((byte)COMM_STRUCTURE.ACK).ToString())
                    {
                        ii = 3;
                        string sgg = xresponse[ii].ToString();
                        string strresp = ("0x" + int.Parse(sgg).ToString("x2"));
                        if ((strresp == "0x36") || (strresp == "0x38"))
                        {
                            iserr = true;
                        }
                        iserr = true;
                    }
                }
                if (!iserr)
                {
                    strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + "Device successfully loaded the key.\r\n");
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }
            }
            else
            {
                strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + "Device failed to load the key.Error: 0x" +
                    string.Format("{0:X}", (ushort)retcode) + ": \r\n");

                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + "Device successfully loaded the key.\r\n");
            strweb = "";

            // Verification packet codes: SPECTRUM_PRO uses 0x76/0x37, and the L100/L80 group uses
            // 0x75/0x39; other devices keep the codes from the key request step.
            if (mtktype == ZALNORIA_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
            {
                ethernet_bridge = "0x76";
                eth_key_req_bridge23 = "0x37";
            }
            else
            {
                switch (mtktype)
                {
                    case ZALNORIA_DEVICE_Types.IDT_DEVICE_L100:
                        {
                            ethernet_bridge = "0x75";
                            eth_key_req_bridge23 = "0x39";
                            timeOut = (int)TIME_Out.TIMEOUT_120000MS;
                            break;
                        }
                    case ZALNORIA_DEVICE_Types.IDT_DEVICE_L80:
                        {
                            ethernet_bridge = "0x75";
                            eth_key_req_bridge23 = "0x39";
                            timeOut = (int)TIME_Out.TIMEOUT_120000MS;
                            break;
                        }
                    case ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2:
                        {
                            if (lpassthroughEnabled)
                            {
                                ethernet_bridge = "0x75";
                                eth_key_req_bridge23 = "0x39";
                                timeOut = (int)TIME_Out.TIMEOUT_120000MS;
                            }
                            break;
                        }
                }
            }
            strData = "";
            string[] cmdString2 = new string[1];
            cmdString2[0] = strHex.ToString();
            xret = mytw.createCommandString(cmdString2, ethernet_bridge, eth_key_req_bridge23, ref strData);
            if (!xret)
            {
                strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + "Failed creating key verification command. Error 0x" +
                       string.Format("{0:X}", (ushort)retcode) + ": \r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            // Verification timeout: 15 seconds, or 50 with Timing.
            timeOut = (int)TIME_Out.TIMEOUT_15000MS;
            comm = Profile.getComm(mtktype, mtkinterface);
            comm.calcNextITP = false;
            comm.calcNextNGA = true;

            if (Timing)
            {
                timeOut = (int)TIME_Out.TIMEOUT_50000MS;
            }
            senddata40 = Common.getByteArray(strData);

            retcode = this.commprocessCommand(senddata40, ref xresponse, true, timeOut);

            if (retcode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + "Device failed on key verification command." +
                        "Error : 0x" + string.Format("{0:X}", (ushort)retcode) + ": \r\n");
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + "Device key verification command was successful.\r\n");

            strweb = Common.getHexStringFromBytes(xresponse).ToUpper();
            byte[] keyverify_data40 = null;
            byte[] nonce40 = null;
            byte[] macData40 = null;

            // parseKeyVerification must split the reply into nonce, MAC and verification data
            // before anything is posted. A reply it rejects ends the flow with ERR_CMD_RESPONSE.
            xret = mytw.parseKeyVerification(xresponse, ref nonce40, ref macData40, ref keyverify_data40);
            if (!xret)
            {
                temp1 = Common.getHexStringFromBytes(xresponse);
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            postData = ("IDTECHN3" + serialnum + strweb);

            xret = this.SendToWebAPI(isTest, isMfg, postData, ref temp1, ident);

            // The prefix is checked before xret, so a failed POST whose error text lacks the
            // success prefix is logged as a verification failure.
            if (temp1.Substring(0, 9) != "IDTECHN3Y")
            {
                strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + temp1 + "\r\n");
                strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + "Host failed to verify device key.\r\n");

                return RETURN_CODE.RETURN_CODE_FAILED;
            }
            else
            {
                if (!xret)
                {
                    strOutputLog = (strOutputLog + DateTime.UtcNow.ToString() + ": " + temp1);
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }
            }

            temp1 = temp1.Substring(9, temp1.Length - 9);
            // The status letter after the stage prefix becomes rkmsBB.
            rkmsBB = temp1.Substring(0, 1);

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Posts postData to the RKI data address, using the test address when IsProduction is
        /// false; a non-empty URL override still takes precedence. The result and the reply
        /// handling are those of SubmitPostData.
        /// </summary>
        public bool GetRKIDataFromServer(bool IsProduction, bool isMFG, bool isQA, string postData, ref string responseText, ref string strweb, string ident)
        {
            string webAddr = Gen4UrlConfig.GetGen4RkiDataUrl(!IsProduction, ident);
            if ((ZALNORIA_Device.getURLOverride(ident) != null) && (ZALNORIA_Device.getURLOverride(ident)).Length > 0)
            {
                webAddr = ZALNORIA_Device.getURLOverride(ident);
            }

            bool xret = true;
            try
            {
                xret = SubmitPostData(webAddr, postData, ref responseText);
            }
            catch (WebException ex)
            {
                // Appends the message to whatever responseText already held instead of replacing
                // it.
                responseText = responseText + ex.Message.ToString();
                return false;
            }
            return xret;
        }

    }
}
