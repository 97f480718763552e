/*
 * Wraps calls to a remote authentication service and a CA signing web service that issue device
 * certificates and sign manufacturing and secure-message commands. Most public pki_ methods fill a
 * WebParamCASigning and pass it to Signing. Signing picks the demo or production client, adds
 * every field as a named parameter, invokes the requested API method and reduces the XML reply to
 * the text of its <Method>Result element. The callers then treat any "errorlist" text as failure
 * and, for certificate calls, read certificates out with XMLParser. Three static clients are
 * shared by every caller, and Signing takes a lock on the one it uses. The secure-message methods
 * skip Signing and call a SOAP client directly, and only when isTest is true.
 */
using System;
using System.Xml;
using System.ServiceModel;
using RKIWeb;

namespace PKIWeb
{
    public class API
    {
        private const string CE_PaddingMethod = "2";
        private const string SA_SaltLength = "2";
        private const string FC_ServerSessionKey = "1";
        private const string RF_ReturnMethod = "0";
        private const string RG_HashAlgorithm = "1";
        private const string SuccessCode = "89";

        /// <summary>
        /// Authentication client held in a static field, so every AuthenticateUser call in the
        /// process uses the same instance until ChangeUrl replaces it.
        /// </summary>
        private static WebServiceAuth AuthAPISvc = new WebServiceAuth(SiteGlobal.WebSvcURI_Auth);
        /// <summary>
        /// Demo signing client. Signing uses it when isTest is true, and SigningSingleCert and
        /// MFGCommandSigning always use it.
        /// </summary>
        private static WebServiceCASigning webSvc = new WebServiceCASigning(SiteGlobal.WebSvcURI_CaSigning);
        /// <summary>
        /// Production signing client. Signing uses it when isTest is false, including every call on
        /// a stage server, where callers force isTest to false.
        /// </summary>
        private static WebServiceCASigning webSvcP = new WebServiceCASigning(SiteGlobal.WebSvcURI_CaSigning_P);

        /// <summary>
        /// Replaces only the authentication client. Both signing clients keep the endpoints read
        /// from SiteGlobal when the type was initialized.
        /// </summary>
        public static void ChangeUrl(string webserviceEndpoint)
        {
            AuthAPISvc = new WebServiceAuth(webserviceEndpoint);
        }

        /// <summary>
        /// Sends one AuthenticateUser request on the shared client and returns its ResultString.
        /// The caller's errString is overwritten by any exception message, and the client's
        /// ErrorString is then appended to it.
        /// </summary>
        public static string AuthenticateUser(WebParamAuth authParam, bool isTest, ref string errString)
        {
            // PreInvoke comes before the parameters are added. PosInvoke runs in the finally block
            // below, so it still runs when Invoke throws.
            AuthAPISvc.PreInvoke();
            AuthAPISvc.IsTest = isTest;

            // Only UserToken and the two security values come from authParam; every other
            // parameter is a fixed literal.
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
                AuthAPISvc.Invoke("AuthenticateUser", isTest);
            }
            catch (Exception ex)
            {
                // The exception message replaces errString rather than being appended, and no
                // exception reaches the caller.
                errString = ex.Message.ToString();
            }
            finally
            {
                AuthAPISvc.PosInvoke();
            }
            // ResultString is returned even after a failed Invoke, so callers have to read
            // errString to tell success from failure.
            errString = errString + AuthAPISvc.ErrorString;
            return AuthAPISvc.ResultString;
        }

        /// <summary>
        /// Sends one request through the demo or production client and returns the request's
        /// payload. errString comes back as a log that starts with the mode banner and the method
        /// name, followed by any failure text. When the reply holds a &lt;APIMethod&gt;Result
        /// element, its inner text is returned; otherwise the raw reply is returned.
        /// </summary>
        private static string Signing(WebParamCASigning param, bool isTest, ref string errString)
        {
            String responseString = string.Empty;
            string APIMethod = param.APIMethod;
            // This assignment discards whatever errString the caller passed in. The banner is
            // switched to PRODUCTION below when isTest is false.
            errString = "CA Signing (DEMO)\r\n";

            if (!isTest)
            {
                errString = "CA Signing (PRODUCTION)\r\n";
                // The lock keeps two concurrent calls from mixing their parameters on the one
                // shared production client, since a request is built from several separate
                // AddParameter calls.
                lock (webSvcP)
                {
                webSvcP.PreInvoke();

               
                webSvcP.AddParameter("Username", param.UserName);
                webSvcP.AddParameter("Password", param.Password);
                webSvcP.AddParameter("DeviceSerialNumber", param.DeviceSerialNumber);
                webSvcP.AddParameter("CertSerialNumber", param.DeviceSerialNumber);
                webSvcP.AddParameter("ProductName", param.ProductName);
                webSvcP.AddParameter("ModelNumber", param.ModelNumber);
                webSvcP.AddParameter("AuthenticatedToken", param.AuthenticatedToken);
                webSvcP.AddParameter("DataContent", param.DataContent);
                webSvcP.AddParameter("EchoMsg", param.EchoMsg);
                webSvcP.AddParameter("IsTobeHashed", param.IsTobeHashed);
                webSvcP.AddParameter("FileContent", param.FileContent);	

                // The method name is checked only after all parameters have been added. When it is
                // missing, the method returns the client's current ResultString without calling
                // Invoke or PosInvoke.
                if (string.IsNullOrEmpty(param.APIMethod))
                {
                    errString = errString + "API method is missing.\r\n";
                    errString = errString + webSvcP.ErrorString;
                    return webSvcP.ResultString;
                }

                // The method name is logged before the call, so errString shows what was attempted
                // even when Invoke throws.
                errString = errString + "API method: " + param.APIMethod + "\r\n";
               
                try
                {
                    webSvcP.Invoke(param.APIMethod, isTest);
                    
                }
                catch (Exception ex)
                {
                    // On an exception the banner and method lines are replaced by the exception
                    // message, followed by ':' and the SiteGlobal.WebSvcURI_CaSigning value.
                    errString = ex.Message.ToString() + ":" + SiteGlobal.WebSvcURI_CaSigning.ToString();
                }
                finally
                {
                    webSvcP.PosInvoke();
                }
                // The client's own ErrorString is appended whether or not Invoke threw.
                errString = errString + webSvcP.ErrorString;
                responseString = webSvcP.ResultString;
                }

            }
            else
            {
                // The same lock-and-build sequence runs for the demo client, so demo and
                // production calls do not block each other.
                lock (webSvc)
                {
                webSvc.PreInvoke();


                webSvc.AddParameter("Username", param.UserName);
                webSvc.AddParameter("Password", param.Password);
                webSvc.AddParameter("DeviceSerialNumber", param.DeviceSerialNumber);
                webSvc.AddParameter("CertSerialNumber", param.DeviceSerialNumber);
                webSvc.AddParameter("ProductName", param.ProductName);
                webSvc.AddParameter("ModelNumber", param.ModelNumber);
                webSvc.AddParameter("AuthenticatedToken", param.AuthenticatedToken);
                webSvc.AddParameter("DataContent", param.DataContent);
                webSvc.AddParameter("EchoMsg", param.EchoMsg);
                webSvc.AddParameter("IsTobeHashed", param.IsTobeHashed);
                webSvc.AddParameter("FileContent", param.FileContent);	

                if (string.IsNullOrEmpty(param.APIMethod))
                {
                    errString = errString + "API method is missing.\r\n";
                    errString = errString + webSvc.ErrorString;
                    return webSvc.ResultString;
                }

                errString = errString + "API method: " + param.APIMethod + "\r\n";
               
                try
                {
                    webSvc.Invoke(param.APIMethod, isTest);
                }
                catch (Exception ex)
                {
                    // On an exception the log so far is replaced by the exception message and the
                    // demo endpoint.
                    errString = ex.Message.ToString() + ":" + SiteGlobal.WebSvcURI_CaSigning.ToString();
                }
                finally
                {
                    webSvc.PosInvoke();
                }
                errString = errString + webSvc.ErrorString;
                responseString = webSvc.ResultString;
                }

            }

            // The raw reply is returned unchanged unless the reply contains the <APIMethod>Result
            // tag name.
            string returnvalue = responseString;



            // Example: with APIMethod "Signing", a reply holding <SigningResult>…</SigningResult>
            // is parsed, and the inner text of that element is returned with its entities decoded.
            // If several elements match, the loop keeps the last one.
            if (responseString.Contains(APIMethod + "Result"))
            {
                returnvalue = string.Empty;
                XmlDocument xmldoc = new XmlDocument();
                // A null XmlResolver stops XmlDocument from fetching external DTDs or entities
                // while it parses the reply.
                xmldoc.XmlResolver = null;
                // A reply that is not well-formed XML makes LoadXml throw XmlException. Signing
                // does not catch it, so it reaches the catch block of the pki_ method that called
                // Signing.
                xmldoc.LoadXml(responseString);
                XmlNodeList xnList = xmldoc.GetElementsByTagName(APIMethod + "Result");
                foreach (XmlNode xn in xnList)
                {
                    returnvalue = xn.InnerText.ToString();
                }
            }

           return returnvalue;
        }

        /// <summary>
        /// SigningSingleCert API
        /// </summary>
        private static string SigningSingleCert(WebParamCASigning param, ref string errString)
        {
            // Unlike Signing, this method uses the demo client without taking its lock, and it
            // passes param.IsTest to Invoke rather than a separate flag.
            webSvc.PreInvoke();

            webSvc.AddParameter("Username", param.UserName);
            webSvc.AddParameter("Password", param.Password);
            webSvc.AddParameter("DeviceSerialNumber", param.DeviceSerialNumber);
            webSvc.AddParameter("CertSerialNumber", param.DeviceSerialNumber);
            webSvc.AddParameter("ProductName", param.ProductName);
            webSvc.AddParameter("ModelNumber", param.ModelNumber);
            webSvc.AddParameter("AuthenticatedToken", param.AuthenticatedToken);
            webSvc.AddParameter("DataContent", param.DataContent);
            webSvc.AddParameter("EchoMsg", param.EchoMsg);
            webSvc.AddParameter("IsTobeHashed", param.IsTobeHashed);
            webSvc.AddParameter("FileContent", param.FileContent);	
   
            try
            {
                webSvc.Invoke("SigningSingleCert", param.IsTest);
            }
            catch (Exception ex)
            {
                // The exception message replaces the caller's errString, and the client's
                // ErrorString is appended after PosInvoke.
                errString = ex.Message.ToString();
            }
            finally
            {
                webSvc.PosInvoke();
            }
            errString = errString + webSvc.ErrorString;

        
            return webSvc.ResultString;
        }

        /// <summary>
        /// MFGCommandSigning API
        /// </summary>
        private static string MFGCommandSigning(WebParamCASigning param, ref string errString)
        {
            // Builds the same parameter set as SigningSingleCert on the unlocked demo client and
            // invokes MFGCommandSigning. Failures are reported through errString in the same way.
            webSvc.PreInvoke();

            webSvc.AddParameter("Username", param.UserName);
            webSvc.AddParameter("Password", param.Password);
            webSvc.AddParameter("DeviceSerialNumber", param.DeviceSerialNumber);
            webSvc.AddParameter("CertSerialNumber", param.DeviceSerialNumber);
            webSvc.AddParameter("ProductName", param.ProductName);
            webSvc.AddParameter("ModelNumber", param.ModelNumber);
            webSvc.AddParameter("AuthenticatedToken", param.AuthenticatedToken);
            webSvc.AddParameter("DataContent", param.DataContent);
            webSvc.AddParameter("EchoMsg", param.EchoMsg);
            webSvc.AddParameter("IsTobeHashed", param.IsTobeHashed);
            webSvc.AddParameter("FileContent", param.FileContent);	
   
            try
            {
                webSvc.Invoke("MFGCommandSigning", param.IsTest);
            }
            catch (Exception ex)
            {
                errString = ex.Message.ToString();
            }
            finally
            {
                webSvc.PosInvoke();
            }
            errString = errString + webSvc.ErrorString;

         
            return webSvc.ResultString;
        }

        /// <summary>
        /// Hex-encodes a device CSR and sends it to SigningSingleCert under the current Windows
        /// identity. It then picks out the returned certificate whose name contains serialnum and
        /// stores it in deviceCert. Any exception becomes RETURN_CODE_FAILED, with the message in
        /// response.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_SignCertSingle(bool isTest, byte[] deviceCSR, string serialnum, ref byte[] deviceCert, ref string[] certlist, ref string[] certvalue, ref string response)
        {
            GardaTia.RETURN_CODE retval = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            try
            {
             
                // An empty CSR fails before any network call. A null CSR throws here, and the
                // catch block below turns that into an "Error: " response.
                if (deviceCSR.Length == 0)
                {
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    return retval;
                }

                string user = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

                string HexCsr = GardaTia.Common.getHexStringFromBytes(deviceCSR);

                string errString = string.Empty;
                string returnXML = string.Empty;

                // On a stage server the caller's isTest is ignored, so the request always goes to
                // the production client.
                if (SiteGlobal.isStageServer)
                {
                    isTest = false;
                }

                returnXML = Signing(new WebParamCASigning()
                 {
                     UserName = user,
                     Password = "x",
                     DeviceSerialNumber = serialnum,
                     CertSerialNumber = serialnum,
                     ProductName = "UNKNONWN",
                     ModelNumber = "UNKNONWN",
                     AuthenticatedToken = user,
                     DataContent = "x",
                     EchoMsg = "x",
                     IsTobeHashed = "x",
                     FileContent = HexCsr,
                     APIMethod = "SigningSingleCert"

                 }, isTest, ref errString);

                // certlist is replaced with a new ten-slot array, so anything the caller passed in
                // is discarded before parsing.
                certlist = new string[10];
                string[] certval = new string[10];

                XMLParser p = new XMLParser();

                // Any occurrence of "errorlist" in the reply counts as failure, and the whole
                // reply is passed back in response. An empty reply does not match and goes on to
                // parsing.
                if (returnXML.Contains("errorlist"))
                {
                    response = returnXML;
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    return retval;
                }
                else
                {
                    Array.Resize<string>(ref certlist, 10);
                    Array.Resize<string>(ref certval, 10);


                    // When parsing succeeds, the loop takes the first non-null certlist entry that
                    // contains serialnum and decodes the certvalue entry at the same index. For
                    // example, with serialnum "123" and certlist {"Root", "Dev 123"}, index 1 is
                    // used. If nothing matches, deviceCert is left unchanged and the result stays
                    // success.
                    if (p.ParseXMLString(returnXML, "certificate", ref certlist, ref certvalue))
                    {
                        for (int i = 0; i < certlist.Length; i++)
                        {
                             if (certlist[i] != null && certlist[i].Contains(serialnum))
                            {
                                deviceCert = GardaTia.Common.getByteArray(certvalue[i].ToString());
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A false result from the parser is a failure, but response is left as the
                        // caller passed it.
                        retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    }
                }
            }
            catch (Exception resopnseString)
            {
                // The exception message replaces response.
                response = "Error: " + resopnseString.Message.ToString();
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }
        
            return retval;
        }

        /// <summary>
        /// Same flow as pki_SignCertSingle, except that the caller's username and token are the
        /// credentials. There is no stage-server override, and an empty reply also counts as
        /// failure.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_SignCertSingle_WithUser(bool isTest, string username, string token, byte[] deviceCSR, string serialnum, ref byte[] deviceCert, ref string[] certlist, ref string[] certvalue, ref string response)
        {
            GardaTia.RETURN_CODE retval = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            try
            {

                if (deviceCSR.Length == 0)
                {
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    return retval;
                }

                string HexCsr = GardaTia.Common.getHexStringFromBytes(deviceCSR);

                string errString = string.Empty;
                string returnXML = string.Empty;

               
                returnXML = Signing(new WebParamCASigning()
                {
                    UserName = username,
                    Password = token,
                    DeviceSerialNumber = serialnum,
                    CertSerialNumber = serialnum,
                    ProductName = "UNKNONWN",
                    ModelNumber = "UNKNONWN",
                    AuthenticatedToken = username,
                    DataContent = "x",
                    EchoMsg = "x",
                    IsTobeHashed = "x",
                    FileContent = HexCsr,
                    APIMethod = "SigningSingleCert",
                    IsTest = false

                }, isTest, ref errString);

                certlist = new string[10];
                string[] certval = new string[10];

                XMLParser p = new XMLParser();

                // An empty reply is a failure; response then gets Signing's errString log, because
                // there is no reply text to return.
                if (returnXML.Contains("errorlist")|| string.IsNullOrEmpty(returnXML))
                {
                    if (string.IsNullOrEmpty(returnXML))
                    {
                        response = errString;
                    }
                    else
                    {
                        response = returnXML;
                    }
                    
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    return retval;
                }
                else
                {
                    Array.Resize<string>(ref certlist, 10);
                    Array.Resize<string>(ref certval, 10);


                    if (p.ParseXMLString(returnXML, "certificate", ref certlist, ref certvalue))
                    {
                        for (int i = 0; i < certlist.Length; i++)
                        {
                            if (certlist[i] != null && certlist[i].Contains(serialnum))
                            {
                                deviceCert = GardaTia.Common.getByteArray(certvalue[i].ToString());
                                break;
                            }
                        }
                    }
                    else
                    {
                        retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    }
                }
            }
            catch (Exception resopnseString)
            {
                response = "Error: " + resopnseString.Message.ToString();
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            return retval;
        }


        /// <summary>
        /// Signs a CSR through the "Signing" API method under the current Windows identity with an
        /// empty password. Certificates are selected by serialnum as in pki_SignCertSingle, and
        /// isTest is used as given, with no stage-server override.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_SignCert(bool isTest, byte[] deviceCSR, string serialnum, ref byte[] deviceCert, ref string[] certlist, ref string[] certvalue, ref string response)
        {
            GardaTia.RETURN_CODE retval = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            string user = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

            // The CSR is hex-encoded before the try block, so an exception thrown by this call is
            // not turned into a return code.
            string HexCsr = GardaTia.Common.getHexStringFromBytes(deviceCSR);

            string errString = string.Empty;
            string returnXML = string.Empty;

            try
            {
                if (deviceCSR.Length == 0)
                {
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    return retval;
                }

                returnXML = Signing(new WebParamCASigning()
                {
                    UserName = user,
                    Password = "",
                    DeviceSerialNumber = serialnum,
                    CertSerialNumber = serialnum,
                    ProductName = "UNKNONWN",
                    ModelNumber = "UNKNONWN",
                    AuthenticatedToken = user,
                    DataContent = "x",
                    EchoMsg = "x",
                    IsTobeHashed = "x",
                    FileContent = HexCsr,
                    APIMethod = "Signing"

                }, isTest, ref errString);

                certlist = new string[10];
                string[] certval = new string[10];

                XMLParser p = new XMLParser();

            // An "errorlist" reply is returned as is. An empty reply is replaced by Signing's log,
            // which shows the mode, the method and any exception text.
            if (returnXML.Contains("errorlist")|| string.IsNullOrEmpty(returnXML))
            {
                if (string.IsNullOrEmpty(returnXML))
                {
                    response = errString;
                }
                else
                {
                    response = returnXML;
                }
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                return retval;
            }
            else
                {
                    Array.Resize<string>(ref certlist, 10);
                    Array.Resize<string>(ref certval, 10);


                    if (p.ParseXMLString(returnXML, "certificate", ref certlist, ref certvalue))
                    {
                        for (int i = 0; i < certlist.Length; i++)
                        {
                            if (certlist[i] != null && certlist[i].Contains(serialnum))
                            {
                                deviceCert = GardaTia.Common.getByteArray(certvalue[i].ToString());
                                break;
                            }
                        }
                    }
                    else
                    {
                        retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    }
                }
            }
            catch (Exception resopnseString)
            {
                // Unlike the single-cert variants, this appends the error to the existing response
                // instead of replacing it.
                response = response + "Error: " + resopnseString.Message.ToString();
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            return retval;
        }

        /// <summary>
        /// Caller-credential form of pki_SignCert. It calls the "Signing" method with username and
        /// token and returns the same codes, with the same response rules.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_SignCert_WithUser(bool isTest, string username, string token, byte[] deviceCSR, string serialnum, ref byte[] deviceCert, ref string[] certlist, ref string[] certvalue, ref string response)
        {
            GardaTia.RETURN_CODE retval = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            // As in pki_SignCert, the hex encoding runs outside the try block.
            string HexCsr = GardaTia.Common.getHexStringFromBytes(deviceCSR);

            string returnXML = string.Empty;
            string errString = string.Empty;

            try
            {
                if (deviceCSR.Length == 0)
                {
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    return retval;
                }

                returnXML = Signing(new WebParamCASigning()
                {
                    UserName = username,
                    Password = token,
                    DeviceSerialNumber = serialnum,
                    CertSerialNumber = serialnum,
                    ProductName = "UNKNONWN",
                    ModelNumber = "UNKNONWN",
                    AuthenticatedToken = username,
                    DataContent = "x",
                    EchoMsg = "x",
                    IsTobeHashed = "x",
                    FileContent = HexCsr,
                    APIMethod = "Signing"

                }, isTest, ref errString);

                certlist = new string[10];
                string[] certval = new string[10];

                XMLParser p = new XMLParser();

            if (returnXML.Contains("errorlist") || string.IsNullOrEmpty(returnXML))
            {
                if (string.IsNullOrEmpty(returnXML))
                {
                    response = errString;
                }
                else
                {
                    response = returnXML;
                }
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                return retval;
            }
            else
            {
                Array.Resize<string>(ref certlist, 10);
                Array.Resize<string>(ref certval, 10);


                if (p.ParseXMLString(returnXML, "certificate", ref certlist, ref certvalue))
                {
                    for (int i = 0; i < certlist.Length; i++)
                    {
                        if (certlist[i] != null && certlist[i].Contains(serialnum))
                        {
                            deviceCert = GardaTia.Common.getByteArray(certvalue[i].ToString());
                            break;
                        }
                    }
                }
                else
                {
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                }
            }
            }
            catch (Exception resopnseString)
            {
                response = response + "Error: " + resopnseString.Message.ToString();
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            return retval;
        }

        
        /// <summary>
        /// Asks DeviceClientCerts for the certificates of a device, sending no CSR. It returns them
        /// in certlist and certvalue without selecting one by serial number.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_DeviceClientCerts(bool isTest, string username, string token, string serialnum, ref string[] certlist, ref string[] certvalue, ref string response)
        {
            GardaTia.RETURN_CODE retval = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            try
            {
                string returnXML = string.Empty;
                string errString = string.Empty;
                returnXML = Signing(new WebParamCASigning()
                {
                    UserName = username,
                    Password = token,
                    DeviceSerialNumber = serialnum,
                    CertSerialNumber = serialnum,
                    ProductName = "UNKNONWN",
                    ModelNumber = "UNKNONWN",
                    AuthenticatedToken = username,
                    DataContent = "x",
                    EchoMsg = "x",
                    IsTobeHashed = "x",
                    FileContent = "x",
                    APIMethod = "DeviceClientCerts"

                }, isTest, ref errString);

                certlist = new string[10];
                string[] certval = new string[10];

                XMLParser p = new XMLParser();

                if (returnXML.Contains("errorlist") || string.IsNullOrEmpty(returnXML))
                {
                    if (string.IsNullOrEmpty(returnXML))
                    {
                        response = errString;
                    }
                    else
                    {
                        response = returnXML;
                    }
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    return retval;
                }
                else
                {
                    Array.Resize<string>(ref certlist, 10);
                    Array.Resize<string>(ref certval, 10);


                    // Here a parse failure returns right away. A successful parse leaves the
                    // caller to search the two arrays.
                    if (!p.ParseXMLString(returnXML, "certificate", ref certlist, ref certvalue))
                    {
                        retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                        return retval;
                    }
                }
            }
            catch (Exception resopnseString)
            {
                response = response + "Error: " + resopnseString.Message.ToString();
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            return retval;
        }


        /// <summary>
        /// Builds a hex payload from the nonce, the ASCII serial number, the command byte, the
        /// subcommand bytes and optional data. It has that payload signed through MFGCommandSigning
        /// under the current Windows identity, and the signed reply or an error text comes back in
        /// response.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_SignMFGCommand(bool isTest, byte[] nouncebyte, byte[] commandbyte, byte[] subcommandbyte, string serialnum, byte[] commandData, ref string response)
        {
            GardaTia.RETURN_CODE retval = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;

           

            try
            {
                string AuthenticatedToken = "";
                

                string commandWithnouce;
                string nouce = "";

                /// nouce
                nouce = GardaTia.Common.getHexStringFromBytes(nouncebyte).ToUpper();

                // The comparison below is between hex encodings. commandbyte is accepted only when
                // its encoding equals the encoding of this one-byte array.
                byte[] mfgCommand = new byte[1] { 0x91 };

                string hexCMD = GardaTia.Common.getHexStringFromBytes(commandbyte);

                if (GardaTia.Common.getHexStringFromBytes(commandbyte) != GardaTia.Common.getHexStringFromBytes(mfgCommand))
                {
                    response = "Invalid MFG Command." + hexCMD;
                    return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                }

                // The echo message is the command hex followed by the uppercased subcommand hex.
                // The nonce hex is appended to it when EchoMsg is set.
                string echoMSG1 = hexCMD + GardaTia.Common.getHexStringFromBytes(subcommandbyte).ToUpper();

                /// serial number
                string hexSerialNumber = StringHelper.ASCIItoHex(serialnum);

                /// commandWithnouce
                commandWithnouce = nouce + hexSerialNumber + GardaTia.Common.getHexStringFromBytes(commandbyte) + GardaTia.Common.getHexStringFromBytes(subcommandbyte);

                // Data is appended only when it is non-null and non-empty, so a null commandData
                // simply leaves out that part. The whole payload is uppercased when it is put into
                // DataContent.
                if (commandData != null && commandData.Length > 0)
                {
                    string HexcommandData = GardaTia.Common.getHexStringFromBytes(commandData).ToUpper();
                    commandWithnouce = nouce + hexSerialNumber + GardaTia.Common.getHexStringFromBytes(commandbyte) + GardaTia.Common.getHexStringFromBytes(subcommandbyte) + HexcommandData;
                }

                AuthenticatedToken = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

                string signdata = string.Empty;
                string errString = string.Empty;

                // On a stage server the request always goes to the production client, whatever
                // isTest the caller passed.
                if (SiteGlobal.isStageServer)
                {
                    isTest = false;
                }
                
                signdata = Signing(new WebParamCASigning()
                {
                    UserName = AuthenticatedToken,
                    Password = "",
                    DeviceSerialNumber = serialnum,
                    CertSerialNumber = serialnum,
                    ProductName = "UNKNONWN",
                    ModelNumber = "UNKNONWN",
                    AuthenticatedToken = System.Environment.UserDomainName + "\\" + System.Environment.UserName,
                    EchoMsg = echoMSG1 + nouce,
                    DataContent = commandWithnouce.ToUpper(),
                    FileContent = "x",
                    APIMethod = "MFGCommandSigning"

                }, isTest, ref errString);
                // response holds the signed reply before the checks. An "errorlist" reply stays in
                // response as is.
                response = signdata;

                if (signdata.Contains("errorlist"))
                {

                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                }
                // This check is separate from the one above. An empty reply turns into a failure,
                // and response is set to Signing's log.
                if (string.IsNullOrEmpty(signdata))
                {
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    response = errString;
                }

            }
            catch (Exception resopnseString)
            {
                response = "Error: " + resopnseString.Message.ToString();
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            return retval;
        }

        /// <summary>
        /// Caller-credential form of pki_SignMFGCommand with no stage-server override.
        /// AuthenticatedToken is still the local Windows identity, not the supplied username.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_SignMFGCommand_IDG_WithUser(bool isTest, string username, string token, byte[] nouncebyte, byte[] commandbyte, byte[] subcommandbyte, string serialnum, byte[] commandData, ref string response)
        {
            GardaTia.RETURN_CODE retval = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            try
            {
                string commandWithnouce;
                string nouce = "";

                /// nouce
                nouce = GardaTia.Common.getHexStringFromBytes(nouncebyte).ToUpper();

                byte[] mfgCommand = new byte[1] { 0x91 };

                string hexCMD = GardaTia.Common.getHexStringFromBytes(commandbyte);

                if (GardaTia.Common.getHexStringFromBytes(commandbyte) != GardaTia.Common.getHexStringFromBytes(mfgCommand))
                {
                    response = "Invalid MFG Command." + hexCMD;
                    return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                }

                string echoMSG1 = hexCMD + GardaTia.Common.getHexStringFromBytes(subcommandbyte).ToUpper();

                /// serial number
                string hexSerialNumber = StringHelper.ASCIItoHex(serialnum);

                /// commandWithnouce
                commandWithnouce = nouce + hexSerialNumber + GardaTia.Common.getHexStringFromBytes(commandbyte) + GardaTia.Common.getHexStringFromBytes(subcommandbyte);

                if (commandData != null && commandData.Length > 0)
                {
                    string HexcommandData = GardaTia.Common.getHexStringFromBytes(commandData).ToUpper();
                    commandWithnouce = nouce + hexSerialNumber + GardaTia.Common.getHexStringFromBytes(commandbyte) + GardaTia.Common.getHexStringFromBytes(subcommandbyte) + HexcommandData;
                }

                string signdata = string.Empty;
                string errString = string.Empty;

                signdata = Signing(new WebParamCASigning()
                {
                    UserName = username,
                    Password = token,
                    DeviceSerialNumber = serialnum,
                    CertSerialNumber = serialnum,
                    ProductName = "UNKNONWN",
                    ModelNumber = "UNKNONWN",
                    AuthenticatedToken = System.Environment.UserDomainName + "\\" + System.Environment.UserName,
                    EchoMsg = echoMSG1 + nouce,
                    DataContent = commandWithnouce.ToUpper(),
                    FileContent = "x",
                    APIMethod = "MFGCommandSigning"

                }, isTest, ref errString);
                response = signdata;

                // Unlike pki_SignMFGCommand, an "errorlist" reply puts Signing's log into
                // response, so the reply text itself is not returned.
                if (signdata.Contains("errorlist"))
                {
                     response = errString;
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                }
                if (string.IsNullOrEmpty(signdata))
                {
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    response = errString;
                }

            }
            catch (Exception resopnseString)
            {
                response = "Error: " + resopnseString.Message.ToString();
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            return retval;
        }



        /// <summary>
        /// Sends commandData hex-encoded as the whole payload, without adding a nonce or serial.
        /// The signed reply is returned in signdata, and only "errorlist" counts as failure, so an
        /// empty reply still returns success.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_SignMFGCommand_NGA(bool isTest, string serialnum, byte[] commandData, ref string signdata)
        {
            GardaTia.RETURN_CODE retval = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            try
            {
                string AuthenticatedToken = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

                string HexSerialnumber = StringHelper.ASCIItoHex(serialnum);

                string commandWithnouce = GardaTia.Common.getHexStringFromBytes(commandData);

                string errString = string.Empty;

                signdata = Signing(new WebParamCASigning()
                {
                    UserName = AuthenticatedToken,
                    Password = "x",
                    DeviceSerialNumber = serialnum,
                    CertSerialNumber = serialnum,
                    ProductName = "UNKNONWN",
                    ModelNumber = "UNKNONWN",
                    AuthenticatedToken = System.Environment.UserDomainName + "\\" + System.Environment.UserName,
                    EchoMsg = serialnum,
                    DataContent = commandWithnouce.ToUpper(),
                    FileContent = "x",
                    APIMethod = "MFGCommandSigning"

                }, isTest, ref errString);

                // On an exception, signdata carries the "Error: " text instead of a signature.
                if (signdata.Contains("errorlist"))
                {
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                }
            }
            catch (Exception resopnseString)
            {
                signdata = "Error: " + resopnseString.Message.ToString();
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            return retval;
        }


        /// <summary>
        /// Caller-credential form of pki_SignMFGCommand_NGA. The signed reply goes to signdata and
        /// Signing's log goes to response, so callers can check the mode and method that were used.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_SignMFGCommand_NGA_WithUser(bool isTest, string username, string token, string serialnum, byte[] commandData, ref string signdata, ref string response)
        {
            GardaTia.RETURN_CODE retval = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            try
            {
                string HexSerialnumber = StringHelper.ASCIItoHex(serialnum);

                string commandWithnouce = GardaTia.Common.getHexStringFromBytes(commandData);

                string errString = string.Empty;

                WebParamCASigning webparam = new WebParamCASigning();
                webparam.UserName = username;
                webparam.Password = token;
                webparam.DeviceSerialNumber = serialnum;
                webparam.CertSerialNumber = serialnum;
                webparam.ProductName = "UNKNONWN";
                webparam.ModelNumber = "UNKNONWN";
                webparam.AuthenticatedToken = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                webparam.EchoMsg = serialnum;
                webparam.DataContent = commandWithnouce.ToUpper();
                webparam.FileContent = "x";
                webparam.APIMethod = "MFGCommandSigning";

                signdata = Signing(webparam, isTest, ref errString);
                // The log is copied out before the failure check, so response describes the call
                // even when the reply contains "errorlist".
                response = errString;

                if (signdata.Contains("errorlist"))
                {
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                }

            }
            catch (Exception resopnseString)
            {
                response = "Error: " + resopnseString.Message.ToString();
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            return retval;
        }


        /// <summary>
        /// Checks for a different one-byte command, builds the same nonce, serial, command and data
        /// payload, and sends it to MSGSigning on a SOAP client created for this call. This happens
        /// only in test mode; otherwise RETURN_CODE_COMMAND_UNAVAILABLE is returned.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_SignSecureMSG(bool isTest, byte[] nouncebyte, byte[] commandbyte, byte[] subcommandbyte, string serialnum, byte[] commandData, ref string response)
        {
            GardaTia.RETURN_CODE retval = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            try
            {
                string commandWithnouce;
                string nouce = "";

                byte[] mfgCommand = new byte[1] { 0x93 };

                string hexCMD = GardaTia.Common.getHexStringFromBytes(commandbyte);

                if (GardaTia.Common.getHexStringFromBytes(commandbyte) != GardaTia.Common.getHexStringFromBytes(mfgCommand))
                {
                    response = "Invalid Secure MSG Command." + hexCMD;
                    return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                }

                // nouce
                nouce = GardaTia.Common.getHexStringFromBytes(nouncebyte).ToUpper();

                //serial number
                string hexSerialNumber = StringHelper.ASCIItoHex(serialnum);

                // commandWithnouce
                commandWithnouce = nouce + hexSerialNumber + GardaTia.Common.getHexStringFromBytes(commandbyte) + GardaTia.Common.getHexStringFromBytes(subcommandbyte);

                if (commandData != null && commandData.Length > 0)
                {
                    string HexcommandData = GardaTia.Common.getHexStringFromBytes(commandData).ToUpper();
                    commandWithnouce = nouce + hexSerialNumber + GardaTia.Common.getHexStringFromBytes(commandbyte) + GardaTia.Common.getHexStringFromBytes(subcommandbyte) + HexcommandData;
                }

                string signdata = "";

                // Because of this override, a stage server always falls through to
                // RETURN_CODE_COMMAND_UNAVAILABLE below.
                if (SiteGlobal.isStageServer)
                {
                    isTest = false;
                }

                if (isTest)
                {
                    // A new client is made for each call. Close runs on success, and Abort runs
                    // when the call throws, followed by a rethrow so that the outer catch block
                    // reports the error.
                    GardaTia.PKIService.CertServiceSoapClient client = new GardaTia.PKIService.CertServiceSoapClient();
                    GardaTia.PKIService2.SecuredWebServiceHeader header = new GardaTia.PKIService2.SecuredWebServiceHeader();

                    header.Username = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                    header.Password = "";
                    header.DeviceSerialNumber = serialnum;
                    header.AuthenticatedToken = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                    // Only the nonce hex goes in EchoMsg here, unlike the manufacturing path,
                    // which prefixes the command and subcommand.
                    header.EchoMsg = nouce;
                    header.DataContent = commandWithnouce.ToUpper();
                    try
                    {
                        signdata = client.MSGSigning(header).ToString();
                        client.Close();
                    }
                    catch
                    {
                        client.Abort();
                        throw;
                    }
                }
                else
                {
                    // This returns before response is set, so response keeps the caller's value.
                    return GardaTia.RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;
                }

                response = signdata;

                if (signdata.Contains("errorlist"))
                {

                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                }
            }
            catch (Exception resopnseString)
            {
                response = "Error: " + resopnseString.Message.ToString();
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            return retval;
        }


        /// <summary>
        /// Sends a payload that the caller already built to MSGSigning in test mode only. It uses
        /// serial "0" and puts the local identity in both AuthenticatedToken and EchoMsg.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_SecureMSG(bool isTest, byte[] commandData, ref string response)
        {
            GardaTia.RETURN_CODE retval = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            try
            {
                // An empty payload fails without a call. A null payload throws, and the catch
                // block below reports it.
                if (commandData.Length == 0)
                {
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    return retval;
                }

                string commandWithnouce = GardaTia.Common.getHexStringFromBytes(commandData);


                string AuthenticatedToken = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

                string signdata = "";



                if (isTest)
                {
                    GardaTia.PKIService.CertServiceSoapClient client = new GardaTia.PKIService.CertServiceSoapClient();
                    GardaTia.PKIService2.SecuredWebServiceHeader header = new GardaTia.PKIService2.SecuredWebServiceHeader();

                    header.Username = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                    header.Password = "";
                    header.DeviceSerialNumber = "0";
                    header.AuthenticatedToken = AuthenticatedToken;
                    header.EchoMsg = AuthenticatedToken;
                    header.DataContent = commandWithnouce.ToUpper();
                    try
                    {
                        signdata = client.MSGSigning(header).ToString();
                        client.Close();
                    }
                    catch
                    {
                        client.Abort();
                        throw;
                    }
                }
                else
                {
                    return GardaTia.RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;
                }
                response = signdata;

                if (signdata.Contains("errorlist"))
                {

                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                }
            }
            catch (Exception resopnseString)
            {
                response = "Error: " + resopnseString.Message.ToString();
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            return retval;
        }
        /// <summary>
        /// Sends a pre-built payload through Signing's MFGCommandSigning with the local identity.
        /// Only "errorlist" counts as failure, so an empty reply returns success with an empty
        /// response.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_SecureMFG(bool isTest,byte[] commandData, string serialnum, ref string response)
        {
            GardaTia.RETURN_CODE retval = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;



            try
            {
                if (commandData.Length == 0)
                {
                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    return retval;
                }

                string commandWithnouce = GardaTia.Common.getHexStringFromBytes(commandData);


                string AuthenticatedToken = System.Environment.UserDomainName + "\\" + System.Environment.UserName;

                string signdata = string.Empty;
                string errString = string.Empty;
                WebParamCASigning parm = new WebParamCASigning();
                parm.UserName = AuthenticatedToken;
                parm.Password = "";
                parm.DeviceSerialNumber = serialnum;
                parm.CertSerialNumber = serialnum;
                parm.ProductName = "UNKNONWN";
                parm.ModelNumber = "UNKNONWN";
                parm.AuthenticatedToken = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                parm.EchoMsg = serialnum;
                parm.DataContent = commandWithnouce.ToUpper();
                parm.FileContent = "";
                parm.APIMethod = "MFGCommandSigning";
             
                signdata = Signing(parm, isTest, ref errString);
                response = signdata;

          

                if (signdata.Contains("errorlist"))
                {

                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                }
            }
            catch (Exception resopnseString)
            {
                response = "Error: " + resopnseString.Message.ToString();
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }


            return retval;

        }

        /// <summary>
        /// Test-only MSGSigning call for a pre-built payload, with the ASCII serial in hex as
        /// EchoMsg. In other modes it returns RETURN_CODE_COMMAND_UNAVAILABLE without setting
        /// response.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_SignSecureMSG_NGA(bool isTest, string serialnum, byte[] commandData, ref string response)
        {
            GardaTia.RETURN_CODE retval = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            try
            {
                string commandWithnouce = GardaTia.Common.getHexStringFromBytes(commandData).ToUpper();

                string HexSerialnumber = StringHelper.ASCIItoHex(serialnum);

                string signdata = "";

                if (isTest)
                {
                    GardaTia.PKIService.CertServiceSoapClient client = new GardaTia.PKIService.CertServiceSoapClient();
                    GardaTia.PKIService2.SecuredWebServiceHeader header = new GardaTia.PKIService2.SecuredWebServiceHeader();

                    header.Username = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                    header.DeviceSerialNumber = serialnum;
                    header.AuthenticatedToken = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                    header.Password = "";
                    header.EchoMsg = HexSerialnumber;
                    header.DataContent = commandWithnouce.ToUpper();

                    try
                    {
                        signdata = client.MSGSigning(header).ToString();
                        client.Close();
                    }
                    catch
                    {
                        client.Abort();
                        throw;
                    }
                }
                else
                {
                    return GardaTia.RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;
                }

                // The reply is copied out before the "errorlist" check, so a failed signature
                // still returns the service's error text.
                response = signdata;

                if (signdata.Contains("errorlist"))
                {

                    retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                }
            }
            catch (Exception resopnseString)
            {
                response = "Error: " + resopnseString.Message.ToString();
                retval = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            return retval;
        }
    }
}
