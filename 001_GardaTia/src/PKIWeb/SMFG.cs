using System;
using System.Linq;

using GardaTia;
using RKIWeb;

namespace PKIWeb
{
    #region Client
    public class SMFG
    {
        /// <summary>
        /// Returns success even when the reply has no certificate elements, in which case both
        /// arrays come back empty. On an errorlist reply the result is FAILED, response holds the
        /// raw XML, and the arrays keep ten null slots.
        /// </summary>
        public static RETURN_CODE DeviceClientCerts(String serialnum, ref String[] certlist, ref String[] certvalue, ref String response)
        {
            RETURN_CODE result = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            GardaTia.PKIService.CertServiceSoapClient client = null;
            try
            {
                String serviceResult = "";

                String operatorName = Environment.UserDomainName + "\\" + Environment.UserName;

                client = new GardaTia.PKIService.CertServiceSoapClient();
                GardaTia.PKIService2.SecuredWebServiceHeader authHeader;

                //init auth
                authHeader = new GardaTia.PKIService2.SecuredWebServiceHeader();

                authHeader.Username = operatorName;
                authHeader.Password = "";
                authHeader.DeviceSerialNumber = serialnum;
                authHeader.CertSerialNumber = serialnum;
                authHeader.ProductName = "UNKNOWN";

                certlist = new String[10];
                certvalue = new String[10];

                //call service
                serviceResult = client.DeviceClientCerts(authHeader);
                XMLParser xmlParser = new XMLParser();
                if (serviceResult.Contains("errorlist"))
                {
                    response = serviceResult;
                    result = RETURN_CODE.RETURN_CODE_FAILED;
                }
                else
                {
                    Array.Resize(ref certvalue, 10);
                    Array.Resize(ref certvalue, 10);
                    xmlParser.ParseXMLString(serviceResult, "certificate", ref certlist, ref certvalue);
                }
            }
            catch (Exception e1)
            {
                response = "Error: " + e1.Message.ToString();
                result = RETURN_CODE.RETURN_CODE_FAILED;
            }
            finally
            {
                // Close can throw on a faulted channel, so Abort releases it instead. This runs
                // after success, service errors and exceptions alike.
                if (client != null)
                {
                    try { client.Close(); }
                    catch { client.Abort(); }
                }
            }

            return result;
        }
    }
    #endregion
}
