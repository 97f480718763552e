/*
 * Declares the device and web operations behind remote key loading. These cover sending commands
 * through the comm property, building key request and verification command strings, fetching key
 * data from a server, and running the PKI, RevB, symmetric and legacy flows. Results come back
 * through ref parameters, and a RETURN_CODE or bool says whether the call worked.
 */
using GardaTia;

namespace RKIWeb
{
    public interface IWebAPI
    {
        MilaRexComm comm { get; set; }

        /// <summary>
        /// Only command, response and wrapNGA are required; timeout defaults to 3000 and every flag
        /// defaults to false, so callers set only the behaviours they need.
        /// </summary>
        RETURN_CODE commprocessCommand(byte[] command, ref byte[] response, bool wrapNGA, int timeout = 3000, bool possibleResponse = false, bool noResponse = false, bool secondResponse = false, bool responseOnly = false, bool bypassLogging = false, bool secondAttempt = false, bool bypassReboot = false, int rebootTime = 0, bool bypassPauseHID = false);
        RETURN_CODE Create_KeyRequestCommandString(string deviceProtocol, string rkmsNonce, ref string strCommand);
        RETURN_CODE Create_KeyVerificationCommandString(string deviceProtocol, string rmksNonce, ref string strCommand);
        RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse);
        RETURN_CODE EndSecureTask(ref string strResponse);
        bool GetCustomKeys(bool IsTest, bool isMFG, string username, ref string responseText, string ident);
        bool isTestCert(byte[] certCSK);
        bool ProcessRKIPKI(DEVICE_PROTOCOL_Types prottype, string serialnum, byte[] certCSK, ref string rkmsBB, ref string strOutputLog, string ident, bool isTest, string keyName);
        /// <summary>
        /// Differs from ProcessRKIPKI by also taking certCEK; the _URL form also returns webURL by
        /// ref.
        /// </summary>
        bool ProcessRKIPKI2(DEVICE_PROTOCOL_Types prottype, string serialnum, byte[] certCSK, byte[] certCEK, ref string rkmsBB, ref string strOutputLog, string ident, bool isTest, string keyName);
        bool ProcessRKIPKI2_URL(DEVICE_PROTOCOL_Types prottype, string serialnum, byte[] certCSK, byte[] certCEK, ref string rkmsBB, ref string strOutputLog, ref string webURL, string ident, bool isTest, string keyName);
        bool ProcessRKIRevB(bool isTest, bool isQA, string serialnum, string KSID, ref string strOutputLog, string ident, string keyName);
        bool ProcessRKISYM(bool isTest, string serialnum, string KSID, ref string strOutputLog, string ident, string keyName);
        bool ProcessRKI_Legacy(bool isTest, string serialnum, ref string strOutputLog, string ident, string keyName);
        bool GetRKIDataFromServer(bool IsProduction, bool isMFG, bool isQA, string postData, ref string responseText, ref string strweb, string ident);
    }
}
