/*
 * Authenticates a user against remote services in three ways and turns the reply into session
 * values. AuthenticateUser fills and invokes one of two shared WebServiceAuth instances, test or
 * production, which are built from SiteGlobal URIs when the class is first used. Login (SOAP, test
 * only) and PostLogin (HTTP POST through ProcessAuth) then handle the reply the same way. An
 * 'errorlist' reply is routed to ExtraErrorXML. Otherwise the text is decrypted with CryptorEngine
 * and checked again for 'errorlist'. Finally the 'dongleinfo/dongle' fields are read to check the
 * session key and fill the operator, supervisor and server key outputs.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using RKIUtility;

namespace PKIWeb
{
    public class AuthAPI
    {
        /// <summary>
        /// Shared by every caller in the process. It is built once from SiteGlobal.WebSvcURI_Auth
        /// when the class initializes, so later edits to that property don't reach it; only
        /// ChangeUrl replaces it.
        /// </summary>
        private static WebServiceAuth AuthAPISvc = new WebServiceAuth(SiteGlobal.WebSvcURI_Auth);
        /// <summary>
        /// Production counterpart built from WebSvcURI_Auth_P. ChangeUrl never replaces it, so its
        /// endpoint is fixed for the life of the process.
        /// </summary>
        private static WebServiceAuth AuthAPISvcProduction = new WebServiceAuth(SiteGlobal.WebSvcURI_Auth_P);

        /// <summary>
        /// Replaces only the test instance, so the next AuthenticateUser call with isTest true goes
        /// to the new endpoint while production calls are unaffected.
        /// </summary>
        public static void ChangeUrl(string webserviceEndpoint)
        {
            AuthAPISvc = new WebServiceAuth(webserviceEndpoint);
        }

        /// <summary>
        /// Returns the service's ResultString and reports errors through errString. Each branch
        /// runs the same fixed order on its instance: PreInvoke, set IsTest, add parameters,
        /// Invoke, then PosInvoke. Because the instances are static, concurrent calls share the
        /// same parameter state.
        /// </summary>
        public static String AuthenticateUser(WebParamAuth authParam, bool isTest, ref String errString)
        {
            String result;

            if (isTest)
            {
                AuthAPISvc.PreInvoke();
                AuthAPISvc.IsTest = isTest;

                // The test call sends placeholder values for password, device, product and model.
                // From authParam it passes only the token and the two security values.
                AuthAPISvc.AddParameter("UserToken", authParam.UserToken);
                AuthAPISvc.AddParameter("Password", "x");
                AuthAPISvc.AddParameter("DeviceSerialNumber", "x");
                AuthAPISvc.AddParameter("CertSerialNumber", "1");
                AuthAPISvc.AddParameter("ProductName", "x");
                AuthAPISvc.AddParameter("ModelNumber", "x");

                AuthAPISvc.AddParameter("AuthenticatedToken", "x");
                AuthAPISvc.AddParameter("AdminSecurity", "x");
                AuthAPISvc.AddParameter("SupervisorSecurity", authParam.SupervisorSecurity);
                AuthAPISvc.AddParameter("OperatorSecurity", authParam.OperatorSecurity);


                try
                {
                    AuthAPISvc.Invoke("AuthenticateUser", true);
                }
                catch (Exception e1)
                {
                    // A thrown message replaces whatever the caller passed in errString. The
                    // service's own ErrorString is appended after it below, so with a thrown
                    // message M and a service error E the caller gets M followed by E.
                    errString = e1.Message.ToString();
                }
                finally
                {
                    // Runs in finally so the post-call step happens even when Invoke throws.
                    AuthAPISvc.PosInvoke();
                }

                errString = errString + AuthAPISvc.ErrorString;
                // The result is read whether or not Invoke threw, so errString is the only failure
                // signal here.
                result = AuthAPISvc.ResultString;


            }
            else
            {

                   AuthAPISvcProduction.PreInvoke();
            AuthAPISvcProduction.IsTest = isTest;

            AuthAPISvcProduction.AddParameter("UserToken", authParam.UserToken);
            // Unlike the test branch, production sends OperatorSecurity as the password as well as
            // in its own field.
            AuthAPISvcProduction.AddParameter("Password",  authParam.OperatorSecurity);
            AuthAPISvcProduction.AddParameter("DeviceSerialNumber", "x");
            AuthAPISvcProduction.AddParameter("CertSerialNumber", "1");
            AuthAPISvcProduction.AddParameter("ProductName", "x");
            AuthAPISvcProduction.AddParameter("ModelNumber", "x");

            AuthAPISvcProduction.AddParameter("AuthenticatedToken", "x");
            AuthAPISvcProduction.AddParameter("AdminSecurity", "x");
            AuthAPISvcProduction.AddParameter("SupervisorSecurity", authParam.SupervisorSecurity);
            AuthAPISvcProduction.AddParameter("OperatorSecurity", authParam.OperatorSecurity);

            
            try
            {
                AuthAPISvcProduction.Invoke("AuthenticateUser", false);
            }
            catch (Exception e1)
            {
                errString = e1.Message.ToString();
            }
            finally
            {
                AuthAPISvcProduction.PosInvoke();
            }

            errString = errString + AuthAPISvcProduction.ErrorString;
            result = AuthAPISvcProduction.ResultString;

            }

            return result;
        }

        /// <summary>
        /// Returns true only when the test SOAP service answers with a decryptable dongle record
        /// whose UserSessionKey, if present, equals _userTokenClear; the ref outputs are then set
        /// from that record. Other failures return false with a message in response, or with
        /// response empty when no dongle record is found.
        /// </summary>
        public static bool Login(bool isTest, String _userToken, String _supervisorSecurity, String _operatorSecurity, String _userTokenClear, ref String _serverSessionKey, ref String _supervisor, ref String _operator, ref String response)
        {
            string strServiceResult, strPlainText;
            String[] vsElementlist;
            String[] vsValuelist;
            bool result;
            String operatorName = Environment.UserDomainName + "\\" + Environment.UserName;
            WebParamAuth authParam = new WebParamAuth();

            GardaTia.PKIService2.SecuredWebServiceHeader authHeader;

            try
            {
                strPlainText = "";

                //intit the values
                authParam.UserToken = _userToken;
                authParam.ProductName = "NEO2";
                authParam.SupervisorSecurity = _supervisorSecurity;
                authParam.OperatorSecurity = _operatorSecurity;

                String errString = String.Empty;
                strServiceResult = String.Empty;

                String response1 = "";

                // Only the test path calls a service. A non-test call returns false at once and
                // leaves response untouched, because response is only cleared further down.
                if (isTest)
                {
                    // The SOAP client is closed after a successful call and aborted on failure.
                    // The exception is then rethrown to the outer catch, which turns it into an
                    // 'Error: ' response.
                    GardaTia.AuthService.WebServiceSoapClient client = new GardaTia.AuthService.WebServiceSoapClient();
                    authHeader = new GardaTia.PKIService2.SecuredWebServiceHeader();
                    authHeader.UserToken = _userToken;
                    authHeader.ProductName = "NEO2";
                    authHeader.SupervisorSecurity = _supervisorSecurity;
                    authHeader.OperatorSecurity = _operatorSecurity;
                    try
                    {
                        strServiceResult = client.AuthenticateUser(authHeader);
                        client.Close();
                    }
                    catch
                    {
                        client.Abort();
                        throw;
                    }
                }
                else
                    return false;




                // Placeholders only: ParseXMLString replaces both arrays with the parsed lists
                // when it finds matching nodes.
                vsElementlist = new String[10];
                vsValuelist = new String[10];

                response = "";

                // An error list can arrive in clear text or inside the encrypted payload, so it is
                // checked both before and after decryption.
                if (strServiceResult.Contains("errorlist"))
                {
                    XML xmlParser = new XML();
                    ExtraErrorXML(strServiceResult, ref response);
                    return false;
                }

                // useHashing true makes Decrypt derive the key from the MD5 hash of SiteGlobal's
                // key. Text that is not valid Base64, or doesn't decrypt, throws into the outer
                // catch.
                strPlainText = CryptorEngine.Decrypt(strServiceResult, true);


                if (strPlainText.Contains("errorlist"))
                {
                    XML xmlParser = new XML();
                    ExtraErrorXML(strPlainText, ref response);
                    return false;
                }


                XML xmlParser1 = new XML();

                // Example:
                // '<dongleinfo><dongle><UserSessionKey>k</UserSessionKey><UserName>op</UserName></dongle></dongleinfo>'
                // yields names [UserSessionKey, UserName] and values [k, op] at the same indexes.
                // The loops below search these by substring.
                result = xmlParser1.ParseXMLString(strPlainText, "dongleinfo/dongle", ref vsElementlist, ref vsValuelist);
                if (result == true)
                {
                    int counter = 0;
                    for (counter = 0; counter < vsElementlist.Length; counter++)
                    {
                        // Only the first name containing 'UserSessionKey' is checked. A record
                        // without one passes this test and still counts as a success.
                        if (vsElementlist[counter].Contains("UserSessionKey"))
                        {
                            if (vsValuelist[counter].ToString() != _userTokenClear)
                            {
                                result = false;
                                response = "Invalid user session key.\r\n";
                                return false;
                            }

                            break;
                        }
                    }

                    if (result == true)
                    {
                        for (counter = 0; counter < vsElementlist.Length; counter++)
                        {
                            // Matching is by Contains, so the first element whose name includes
                            // the text wins. If none matches, the ref value keeps whatever the
                            // caller passed in.
                            if (vsElementlist[counter].Contains("UserName"))
                            {
                                _operator = vsValuelist[counter].ToString();
                                break;
                            }
                        }

                        for (counter = 0; counter < vsElementlist.Length; counter++)
                        {
                            if (vsElementlist[counter].Contains("ServerSessionKey"))
                            {
                                _serverSessionKey = vsValuelist[counter].ToString();
                                break;
                            }
                        }

                        for (counter = 0; counter < vsElementlist.Length; counter++)
                        {
                            if (vsElementlist[counter].Contains("SupervisorName"))
                            {
                                _supervisor = vsValuelist[counter].ToString();
                                break;
                            }
                        }


                        return true;
                    }
                    
                }
                
            }
            catch (Exception e1)
            {
                response = "Error: " + e1.Message.ToString();
            }


            return false;

        }


        /// <summary>
        /// Same reply handling as Login, but the credentials go through ProcessAuth as an HTTP
        /// POST, both test and production are supported, and failures are written to strOutputLog.
        /// Exceptions from decryption or XML parsing are not caught here and reach the caller.
        /// </summary>
        public static bool PostLogin(bool isTest, String _userToken, String _supervisorSecurity, String _operatorSecurity, String _userTokenClear, ref String _serverSessionKey, ref String _supervisor, ref String _operator, ref String strOutputLog)
        {
            bool result = false;
            String serviceResult = "";
            // The body joins four parts with semicolons in this order: fixed prefix, token,
            // operator security, supervisor security. With token T, operator O and supervisor S it
            // is the prefix followed by ';T;O;S'.
            string postData = "MILAREX;" +  _userToken + ";" + (_operatorSecurity) + ";" + (_supervisorSecurity);

            result = ProcessAuth(isTest, postData, ref serviceResult);

             
            String[] vsElementlist = new String[10];
            String[] vsValuelist = new String[10];

            String plainText = "";

            // Checked before the result flag because ProcessAuth returns false for an HTTP error
            // status but may still hand back the server's errorlist body. This turns that body
            // into its description.
            if (serviceResult.Contains("errorlist"))
            {
                XML xmlParser = new XML();
                ExtraErrorXML(serviceResult, ref strOutputLog);
                return false;
            }

            // Any other failure logs ProcessAuth's text as is, such as the endpoint followed by
            // the WebException message.
            if (!result)
            {
                strOutputLog = serviceResult + "\r\n";
                return false;
            }

            plainText = CryptorEngine.Decrypt(serviceResult, true);


            if (plainText.Contains("errorlist"))
            {
                XML xmlParser = new XML();
                ExtraErrorXML(plainText, ref strOutputLog);
                return false;
            }


            XML xmlParser1 = new XML();

            // If no 'dongleinfo/dongle' node exists this is false, and the method returns false
            // without writing strOutputLog.
            result = xmlParser1.ParseXMLString(plainText, "dongleinfo/dongle", ref vsElementlist, ref vsValuelist);
            if (result == true)
            {
                int counter = 0;
                for (counter = 0; counter < vsElementlist.Length; counter++)
                {
                    if (vsElementlist[counter].Contains("UserSessionKey"))
                    {
                        if (vsValuelist[counter].ToString() != _userTokenClear)
                        {
                            result = false;
                            strOutputLog = "Invalid user session key.\r\n";
                            return false;
                        }

                        break;
                    }
                }

                if (result == true)
                {
                    for (counter = 0; counter < vsElementlist.Length; counter++)
                    {
                        if (vsElementlist[counter].Contains("UserName"))
                        {
                            _operator = vsValuelist[counter].ToString();
                            break;
                        }
                    }

                    for (counter = 0; counter < vsElementlist.Length; counter++)
                    {
                        if (vsElementlist[counter].Contains("ServerSessionKey"))
                        {
                            _serverSessionKey = vsValuelist[counter].ToString();
                            break;
                        }
                    }

                    for (counter = 0; counter < vsElementlist.Length; counter++)
                    {
                        if (vsElementlist[counter].Contains("SupervisorName"))
                        {
                            _supervisor = vsValuelist[counter].ToString();
                            break;
                        }
                    }


                    return true;
                }
            }


            // Reached only when parsing failed, so the value is always false here.
            return result;
        }


        /// <summary>
        /// Posts postData to the sign endpoint chosen by IsTest. On success it returns true with
        /// the body in responseText, with every double quote removed, so a reply of "abc" becomes
        /// abc. Returns false on a WebException; other exceptions propagate.
        /// </summary>
        private static bool ProcessAuth(bool IsTest, string postData, ref string responseText)
        {
            string strOutput = "";
            // This first value is always overwritten by one of the branches below.
            string strPostEndpoint = "http://203.0.113.188:8006/api/auth/sign";
            if (IsTest)
            {
                strPostEndpoint = "http://demo.webservice.example:2002/api/auth/sign";
            }
            else
            {
                strPostEndpoint = "https://203.0.113.105:2002/api/auth/sign";
                
            }
            try
            {
                
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(strPostEndpoint);

                httpWebRequest.ContentType = "application /json; charset=utf-8";
                httpWebRequest.Method = "POST";

                var data = Encoding.UTF8.GetBytes(postData);
                // ContentLength is the UTF-8 byte count, not the character count. StreamWriter's
                // default encoding is UTF-8 without a byte order mark, so the bytes written match
                // it.
                httpWebRequest.ContentLength = data.Length;


                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(postData);
                    streamWriter.Flush();
                }

                // GetResponse throws a WebException for an error status, so those replies are
                // handled in the catch below.
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    strOutput = result;
                    responseText = strOutput.Replace("\"", "");
                    return true;
                }
            }
            catch (WebException webex)
            {
                // The default text names the endpoint and the exception. It stays when there is no
                // response at all, as for a timeout or refused connection.
                responseText = strPostEndpoint + ": " + webex.Message.ToString();
                
                // ProtocolError means the server replied with an error status. Its body replaces
                // the default text, so an errorlist sent with that status still reaches PostLogin.
                if (webex.Status == WebExceptionStatus.ProtocolError)
                {
                    using (var stream = new StreamReader(webex.Response.GetResponseStream()))
                    {
                        var result = stream.ReadToEnd();
                        strOutput = result;
                        responseText = strOutput.Replace("\"", "");
                    }
                }
            }

            return false;
        }

        
        /// <summary>
        /// Sets _response to the text of the first child under 'errorlist/error' whose name
        /// contains 'desc', plus CRLF. For example,
        /// '&lt;errorlist&gt;&lt;error&gt;&lt;code&gt;5&lt;/code&gt;&lt;desc&gt;Bad
        /// token&lt;/desc&gt;&lt;/error&gt;&lt;/errorlist&gt;' gives 'Bad token\r\n'. With no such
        /// child _response is left as is, and input that isn't XML throws from LoadXml. Callers
        /// ignore the return value.
        /// </summary>
        private static bool ExtraErrorXML(String strXML, ref String _response)
        {

            String[] vsElementlist = new String[10];
            String[] vsValuelist = new String[10];

            String errorMessage = "";

            XML xmlParser1 = new XML();

            bool result = xmlParser1.ParseXMLString(strXML, "errorlist/error", ref vsElementlist, ref vsValuelist);
            if (result == true)
            {
                int counter = 0;
                for (counter = 0; counter < vsElementlist.Length; counter++)
                {
                    if (vsElementlist[counter].Contains("desc"))
                    {
                        errorMessage = vsValuelist[counter].ToString();
                        _response = errorMessage + "\r\n";
                        break;
                    }
                }
            }

            return result;
        }

    }
}
