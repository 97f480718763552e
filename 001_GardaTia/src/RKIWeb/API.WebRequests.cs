/*
 * Builds key-service web addresses from test and manufacturing flags, POSTs JSON text to them, and
 * returns the service reply through a ref string with a bool for success. Every sender lets
 * IDT_Device.getURLOverride(ident) replace the whole built address when it returns more than four
 * characters. SubmitPostData, GetCustomKeys and SendToWebPKIRKI do the actual POST, each
 * normalising the reply the same way and turning a WebException into message or error-body text.
 * ProcessRKIPKI, ProcessRKIPKI2_URL and ProcessRKISYM turn certificates into upper-case hex,
 * dispatch to a protocol-specific ProcessRKI method and map its RETURN_CODE to a bool.
 * commprocessCommand forwards a device command to comm.processCommand and may trim the reply
 * bytes.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using GardaTia;
using System.Linq;

namespace RKIWeb
{
    public partial class API : IWebAPI
    {
        /// <summary>
        /// Posts a body made of the fixed DeviceSN prefix with username appended directly after it,
        /// with nothing added at the end, so the caller's username text supplies the rest of the
        /// JSON. Returns true for any reply other than a normalised "FAIL"; a WebException yields
        /// false with its text in responseText, while other exception types propagate to the
        /// caller.
        /// </summary>
        public bool GetCustomKeys(bool IsTest, bool isMFG, string username, ref string responseText, string ident)
        {
            string data = "{\"DeviceSN\": \"872660200122012\"" + username;

            try
            {
                // useProd is set to true here, so this first branch decides the path: ItsKey when
                // isMFG is true, otherwise KeyRenewal. IsTest only affects the else branch.
                bool useProd = true; // change PROD Environment
                string URLPath = "NoCheck";
                string URLWebService = "rki.keyservice.example/api";
                string URLSuffix = "/v2";
                if (useProd == true)
                {
                    URLWebService = "rki.keyservice.example/api";
                    URLPath = "KeyRenewal";
                    if (isMFG == true)
                    {
                        URLPath = "ItsKey";
                    }
                }
                else
                {
                    if (isMFG == true && IsTest == true)
                    {
                        URLPath = "ItsKey";
                    }
                    // The single & evaluates both comparisons, which gives the same result as &&
                    // here because neither side has side effects.
                    if (IsTest == false & isMFG == false)
                    {
                        URLWebService = "rki.keyservice.example/api";
                        URLPath = "KeyRenewal";
                    }
                    if (IsTest == false & isMFG == true)
                    {
                        URLWebService = "rki.keyservice.example/api";
                        URLPath = "ItsKey";
                    }
                }
                string[] strgeturl = new string[5];
                strgeturl[0] = "https://";
                strgeturl[1] = URLWebService;
                strgeturl[2] = "/";
                strgeturl[3] = URLPath;
                strgeturl[4] = URLSuffix;

                string webaddr = string.Join("", strgeturl);

                // A non-null override longer than four characters replaces the entire address,
                // scheme included. A value of four characters or fewer is ignored and the built
                // address is kept. The getter is called again for each use rather than once.
                if (IDT_Device.getURLOverride(ident) != null)
                {
                    bool url_ret = IDT_Device.getURLOverride(ident).Length > 4;
                    if (url_ret == true)
                    {
                        webaddr = IDT_Device.getURLOverride(ident);
                    }
                }

                HttpWebRequest httpWebRequestUsername = (HttpWebRequest)WebRequest.Create(webaddr);
                httpWebRequestUsername.ContentType = "application/json";
                httpWebRequestUsername.Method = "POST";
                // ContentLength must equal the bytes actually written. The StreamWriter below uses
                // its default UTF-8 encoding without a byte-order mark, so it writes exactly this
                // many bytes; writing with a different encoding would make the two lengths
                // disagree.
                byte[] byteArray = Encoding.UTF8.GetBytes(data);
                httpWebRequestUsername.ContentLength = byteArray.Length;
                // The request stream has to be disposed, which closes it, before GetResponse is
                // called. Otherwise the body is not complete when the response is requested.
                using (StreamWriter streamWriter = new StreamWriter(httpWebRequestUsername.GetRequestStream()))
                {
                    streamWriter.Write(data);
                    streamWriter.Flush();
                }

                using (StreamReader streamReader = new StreamReader(((HttpWebResponse) httpWebRequestUsername.GetResponse()).GetResponseStream()))
                {
                     // The reply is upper-cased and every "XML" is removed before the check. For
                     // example, "xmlfail" becomes "XMLFAIL" and then "FAIL", which counts as a
                     // failure. A success reply is also handed back upper-cased.
                     responseText = streamReader.ReadToEnd().ToUpper().Replace("XML", "");
                     // Only an exact match counts as a failure. A reply such as " FAIL" with
                     // surrounding spaces, or "FAILED", returns true.
                     if (responseText.ToUpper().Equals("FAIL") == true)
                     {
                        responseText = "Transmit Data Failed";
                        return false;
                     }
                    return true;
                }
            }
            catch (WebException ex)
            {
             
                // The exception message is the default text. For ProtocolError, where the server
                // answered with an error status, the raw error body replaces it; this body is not
                // upper-cased.
                responseText = ex.Message.ToString();
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using (StreamReader streamReader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        responseText = streamReader.ReadToEnd();
                    }
                }
             
            }
            // Reached only after a caught WebException.
            return false;
        }
        /// <summary>
        /// Same path selection as GetCustomKeys, except that webaddr already carries the scheme and
        /// the POST goes through SubmitPostData. With IsTest and isMFG both false, the fixed RKI/v2
        /// address is used instead of the KeyRenewal path.
        /// </summary>
        private bool SendToWebAPI(bool IsTest, bool isMFG, string postData, ref string responseText, string ident)
        {
            bool useProd = true; // change PROD Environment

            string URLPath = "NoCheck";
            string prodRKI = @"https://rki.keyservice.example/api/RKI/v2";
            string webaddr = @"https://rki.keyservice.example/api";
            string URLSuffix = "/v2";

            if (useProd)
            {
                webaddr = @"https://rki.keyservice.example/api";
                URLPath = "KeyRenewal";
                if (isMFG == true)
                {
                    URLPath = "ItsKey";
                }
            }
            else
            {               
                if (isMFG == true && IsTest == true)
                {
                    URLPath = "ItsKey";
                }
                if (IsTest == false & isMFG == false)
                {
                    webaddr = @"https://rki.keyservice.example/api";
                    URLPath = "KeyRenewal";
                }
                if (IsTest == false & isMFG == true)
                {
                    webaddr = @"https://rki.keyservice.example/api";
                    URLPath = "ItsKey";
                }
            }

            // For example, isMFG true gives webaddr + "/ItsKey/v2".
            string URLWebService = string.Concat(webaddr, "/", URLPath, URLSuffix);
            // This runs before the override check, so an override still wins over the fixed RKI
            // address.
            if (IsTest == false && isMFG == false && useProd == true)
            {
                URLWebService = prodRKI;
            }

            bool url_ret = false;
            if (IDT_Device.getURLOverride(ident) != null)
            {
                url_ret = IDT_Device.getURLOverride(ident).Length > 4;
                if (url_ret == true)
                {
                    URLWebService = IDT_Device.getURLOverride(ident);
                }
            }

            bool ret = false;

            try
            {
                // The bool and responseText both come from SubmitPostData, which catches
                // WebException itself.
                ret = SubmitPostData(URLWebService, postData, ref responseText);
            }
            catch (WebException ex)
            {

                responseText = ex.Message.ToString();
                return false;
            }
            return ret;
        }
        /// <summary>
        /// The URLWebService ref is overwritten at entry, so its input value is never read. Until
        /// the request object is created it holds the bare host path with no scheme. After that it
        /// holds the full address posted to, including any override.
        /// </summary>
        private bool SendToWebPKIRKI(bool IsTest, bool isMFG, string postData, ref string responseText, ref string URLWebService, string ident)
        {
            bool useProd = true; // change PROD Environment         
            string prodPKIRKI = @"https://rki.keyservice.example/api/RKI/v2";
            string URLPath = "NoCheck";
            URLWebService = "rki.keyservice.example/api";
            string URLSuffix = "/v2";
            if (useProd == true)
            {
                URLWebService = "rki.keyservice.example/api";
                URLPath = "KeyRenewal";
                if (isMFG == true)
                {
                    URLPath = "ItsKey";
                }
            }
            else
            {
                 if (IsTest == true & isMFG == true)
                 {
                    URLPath = "ItsKey";
                 }
       
                 if (IsTest == false & isMFG == false)
                 {
                    URLWebService = "rki.keyservice.example/api";
                    URLPath = "KeyRenewal";
                 }
                 if (IsTest == false & isMFG == true)
                 {
                    URLWebService = "rki.keyservice.example/api";
                    URLPath = "ItsKey";
                }
            }

            string url = string.Concat("https://", URLWebService, "/", URLPath, URLSuffix);

            // With no test flag and no manufacturing flag, this fixed RKI/v2 address replaces the
            // built one. An override checked afterwards can still replace it.
            if (IsTest == false && useProd == true && isMFG == false)
            {
                url = prodPKIRKI;
            }
            if (IDT_Device.getURLOverride(ident) != null)
            {
                bool url_ret = IDT_Device.getURLOverride(ident).Length > 4;
                if (url_ret == true )
                {
                    url = IDT_Device.getURLOverride(ident);
                }
            }

            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";
                // The caller sees the final address only once WebRequest.Create has succeeded.
                URLWebService = url;

                //convert the data which you want to send as byte
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                httpWebRequest.ContentLength = byteArray.Length;
                //Write the data to the request
                using (StreamWriter streamWriter1 = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter1.Write(postData);
                    streamWriter1.Flush();
                }

                //Get the response to be back in the string
                using (StreamReader streamReader = new StreamReader(((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream()))
                {
                    responseText = streamReader.ReadToEnd().ToUpper().Replace("XML", "");
                    if (responseText.ToUpper().Equals("FAIL") == true)
                    {
                        responseText = "Transmit Data Failed";
                        return false;
                    }
                    return true;
                }
            }
            catch (WebException ex)
            {

                responseText = ex.Message.ToString();
                string content = "";

                // For this specific message the posted address is prefixed to the text and the
                // method returns before any error body is read. This lets the caller see which URL
                // was involved.
                if (responseText == "Cannot determine content length for request stream.")
                {
                    responseText = url + ": " + ex.Message.ToString();
                    return false;
                }

                // Only a ProtocolError carries a server response whose body can be read.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using (StreamReader streamReader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        content = streamReader.ReadToEnd();
                    }
                }

                // An empty error body leaves the exception message in responseText.
                if (!string.IsNullOrEmpty(content))
                {
                    responseText = content;
                }
            }
            return false;
        }

        /// <summary>
        /// The shared POST routine used by SendToWebAPI and the RevA and RevB senders. It sends
        /// postData as application/json and applies the same upper-case, strip-"XML" and
        /// exact-"FAIL" rule as the other senders. On a WebException it returns false with the
        /// error body, or with the exception message when that body is empty.
        /// </summary>
        private bool SubmitPostData(string webAddr, string postData, ref string responseText)
        {
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(webAddr);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";
                //convert the data which you want to send as byte
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                httpWebRequest.ContentLength = byteArray.Length;
                //Write the data to the request
                using (StreamWriter streamWriter1 = new StreamWriter(httpWebRequest.GetRequestStream()))
                {

                    streamWriter1.Write(postData);
                    streamWriter1.Flush();
                }


                using (StreamReader streamReader = new StreamReader(((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream()))
                {
                    responseText = streamReader.ReadToEnd();
                    responseText = responseText.ToUpper().Replace("XML", "");
                    if (responseText.ToUpper().Equals("FAIL") == true)
                    {
                        responseText = "Transmit Data Failed";
                      
                        return false;
                    }

                    return true;
                }
            }
            catch (WebException ex)
            {

                responseText = ex.Message.ToString();
                // A message containing this type name returns false at once, with only the message
                // and without reading any response body.
                if (responseText.Contains("System.Net.HttpWebRequest"))
                {
                    return false;
                }

                string content = "";

                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    using (StreamReader streamReader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        content = streamReader.ReadToEnd();
                    }
                }
                if (!string.IsNullOrEmpty(content))
                {
                    responseText = content;
                }
            }
            return false;
        }
        /// <summary>
        /// isTest true posts to the NoCheck/v1 address, and false posts to RKILegacyRevA/v1. An
        /// override longer than four characters replaces either one.
        /// </summary>
        private bool SendToWebRKIRevA(bool isTest, string postData, ref string responseText, string ident)
        {
            string webaddr = @"https://rki.keyservice.example/api/NoCheck/v1";

            if (isTest == false)
            {
                webaddr = @"https://rki.keyservice.example/api/RKILegacyRevA/v1";
            }

            if (IDT_Device.getURLOverride(ident) != null)
            {
                bool url_ret = IDT_Device.getURLOverride(ident).Length > 4;
                if (url_ret == true)
                {
                    webaddr = IDT_Device.getURLOverride(ident);
                }
            }
           
            return SubmitPostData(webaddr, postData, ref responseText);
        }
        /// <summary>
        /// Uses the same address choice and override rule as SendToWebRKIRevA.
        /// </summary>
        private bool SendToWebRKIRevAQA(bool isTest, string postData, ref string responseText, string ident)
        {
            string webaddr = "https://rki.keyservice.example/api/NoCheck/v1";

            if (isTest == false)
            {
                webaddr = @"https://rki.keyservice.example/api/RKILegacyRevA/v1";
            }

            if (IDT_Device.getURLOverride(ident) != null)
            {
                bool url_ret = IDT_Device.getURLOverride(ident).Length > 4;
                if (url_ret == true)
                {
                    webaddr = IDT_Device.getURLOverride(ident);
                }
            }

            return SubmitPostData(webaddr, postData, ref responseText);

        }
        /// <summary>
        /// Like the RevA sender but using the RKILegacyRevB/v1 address. postIP reports the address
        /// actually posted to.
        /// </summary>
        private bool SendToWebRKIRevB(bool isTest, string postData, ref string postIP, ref string responseText, string ident)
        {
            string webaddr = @"https://rki.keyservice.example/api/NoCheck/v1";

            if (isTest == false)
            {
                webaddr = @"https://rki.keyservice.example/api/RKILegacyRevB/v1";
            }

            if (IDT_Device.getURLOverride(ident) != null)
            {
                bool url_ret = IDT_Device.getURLOverride(ident).Length > 4;
                if (url_ret == true)
                {
                    webaddr = IDT_Device.getURLOverride(ident);
                }
            }
            // This is assigned after the override, so postIP matches the address used for the
            // POST.
            postIP = webaddr;
            return SubmitPostData(webaddr, postData, ref responseText);
        }



        private bool SendToWebRKIRevBQA(bool isTest, string postData, ref string postIP, ref string responseText, string ident)
        {
            string webaddr = @"https://rki.keyservice.example/api/NoCheck/v1";
            if (isTest == false)
            {
                webaddr = @"https://rki.keyservice.example/api/RKILegacyITSRevBQA/v1";
            }
            // This is assigned before the override check, so postIP holds the built address even
            // when an override replaces webaddr.
            postIP = webaddr;

            if (IDT_Device.getURLOverride(ident) != null)
            {
                bool url_ret = IDT_Device.getURLOverride(ident).Length > 4;
                if (url_ret == true)
                {
                    webaddr = IDT_Device.getURLOverride(ident);
                }
            }
            return SubmitPostData(webaddr, postData, ref responseText);
        }

        /// <summary>
        /// NGA devices go to ProcessRKI_NGA with its first flag true; every other protocol goes to
        /// ProcessRKI_IDG. The manufacturing flag is false for both. On any code other than
        /// RETURN_CODE_DO_SUCCESS, rkmsBB is overwritten with a fixed pointer to the output log. On
        /// success it keeps whatever the processing method wrote.
        /// </summary>
        public bool ProcessRKIPKI(GardaTia.DEVICE_PROTOCOL_Types prottype, string serialnum, byte[] certCSK, ref string rkmsBB, ref string strOutputLog, string ident, bool isTest, string keyName)
        {
            bool blnRet = false;
            // The certificate bytes are passed on as an upper-cased hex string.
            string strcertCSK = GardaTia.Common.getHexStringFromBytes(certCSK).ToUpper();
		
			GardaTia.RETURN_CODE rc  = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;

		    if ( prottype == GardaTia.DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
			{
				rc = ProcessRKI_NGA(true, isTest, false, serialnum, strcertCSK, ref rkmsBB, ref strOutputLog, ident, keyName);
			}
			else
			{
				rc = ProcessRKI_IDG(isTest, false, serialnum, strcertCSK, ref rkmsBB, ref strOutputLog, ident, keyName);
			}
            
            if (rc == GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                blnRet = true;

            }
            else
            {
                rkmsBB = "The following certificate and result request was processed see output log";
            }
            return blnRet;
        }

        /// <summary>
        /// Calls ProcessRKIPKI2_URL with a local URL that is discarded, for callers that do not
        /// need the posted address.
        /// </summary>
        public bool ProcessRKIPKI2(GardaTia.DEVICE_PROTOCOL_Types prottype, string serialnum, byte[] certCSK, byte[] certCEK, ref string rkmsBB, ref string strOutputLog, string ident, bool isTest, string keyName)
        {
			string URL = string.Empty;
			return ProcessRKIPKI2_URL(prottype, serialnum, certCSK, certCEK, ref rkmsBB, ref strOutputLog, ref URL, ident, isTest, keyName);
		}

        /// <summary>
        /// certCEK must be non-null, because its Length is read. An empty array selects the
        /// single-certificate ProcessRKI_IDG path, and a non-empty one selects ProcessRKI_IDG2_URL,
        /// which also receives webURL. NGA devices ignore certCEK entirely.
        /// </summary>
        public bool ProcessRKIPKI2_URL(GardaTia.DEVICE_PROTOCOL_Types prottype, string serialnum, byte[] certCSK, byte[] certCEK, ref string rkmsBB, ref string strOutputLog, ref string webURL, string ident, bool isTest, string keyName)
		{
			bool blnRet = false;
			// Fixed to false, so these public entry points always send the non-manufacturing flag
			// on.
			bool IsMFG = false;
			string strcertCSK = GardaTia.Common.getHexStringFromBytes(certCSK).ToUpper();
			string strcertCEK = "";
			if( certCEK.Length > 0 )
			{
				strcertCEK = GardaTia.Common.getHexStringFromBytes(certCEK).ToUpper();
			}
		
			GardaTia.RETURN_CODE rc  = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
		
			if ( prottype == GardaTia.DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
			{
				rc = ProcessRKI_NGA(true, isTest, IsMFG, serialnum, strcertCSK, ref rkmsBB, ref strOutputLog, ident, keyName);
			}
			else
			{
				if( string.IsNullOrEmpty(strcertCEK) )
				{
					rc = ProcessRKI_IDG(isTest, IsMFG, serialnum, strcertCSK, ref rkmsBB, ref strOutputLog, ident, keyName);
				}
				else
				{
					rc = ProcessRKI_IDG2_URL(isTest, IsMFG, serialnum, strcertCSK, strcertCEK, ref rkmsBB, ref strOutputLog, ref webURL, ident, keyName);
				}
			}

			if (rc == GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				blnRet = true;
	
			}
			else
			{
				rkmsBB = "The following certificate and result request was processed see output log";
			}
			return blnRet;
		}

        /// <summary>
        /// Forwards to ProcessRKIRevB with the second flag false and returns its result unchanged.
        /// </summary>
        public bool ProcessRKISYM(bool isTest, string serialnum, string KSID, ref string strOutputLog,  string ident, string keyName)
        {
            bool blnRet = false;

            blnRet = ProcessRKIRevB(isTest, false, serialnum, KSID, ref strOutputLog, ident, keyName);

            return blnRet;
        }


		/// <summary>
		/// Passes every option through to comm.processCommand and always returns that call's code
		/// unchanged. Only the response array may be replaced. A null or empty response is returned
		/// as is.
		/// </summary>
		public GardaTia.RETURN_CODE commprocessCommand( byte[] command, ref byte[] response, bool wrapNGA, int timeout=3000, bool possibleResponse=false, bool noResponse=false, bool secondResponse=false, bool responseOnly=false, bool bypassLogging=false, bool secondAttempt=false, bool bypassReboot=false, int rebootTime=0, bool bypassPauseHID=false)
		{
			GardaTia.RETURN_CODE rc = comm.processCommand( command, ref response, wrapNGA, timeout, possibleResponse, noResponse, secondResponse, responseOnly, bypassLogging, secondAttempt, bypassReboot, rebootTime, bypassPauseHID );
            if (response != null)
            {
                if (response.Length != 0)
                {
                    // A reply that does not start with 0x02, or is not longer than 0x0C bytes, is
                    // returned exactly as the device sent it.
                    if (response[0] != 0x02 || response.Length <= 0x0C)
                    {
                        return rc;
                    }
                    // A framed reply, starting with 0x02 and longer than 12 bytes, whose byte at
                    // index 12 is 0x40 loses its first five bytes. For example, a 20-byte reply
                    // becomes the 15 bytes from the old index 5 onward. Because response is a ref,
                    // the caller receives the new, shorter array.
                    if (response[0x0C] == 0x40)
                    {
                        byte[] newResponse = new byte[response.Length - 0x05];
                        Array.Copy(response, 0x05, newResponse, 0x00, newResponse.Length);
                        response = new byte[newResponse.Length];
                        Array.Copy(newResponse, response, response.Length);
                        return rc;
                    }
                
                    // A framed reply without 0x40 at index 12 is returned untouched.
                    return rc;
                }
            }

            return rc;
		}

    }
}
