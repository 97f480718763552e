/*
 * Runs a remote key injection by delegating to ProcessRKIRevA in test or production mode and
 * returns its result. Progress goes to GardaTia.IDT_Device.aLog, and text for the caller is
 * appended to strOutputLog. Any exception becomes a false result.
 */
using System;

namespace RKIWeb
{
    public partial class API :IWebAPI
    {

        public bool ProcessRKI_Legacy(bool isTest,  string serialnum, ref string strOutputLog, string ident, string keyName)
        {
            bool status = false;
            try

            {
                if (isTest == true)
                {
                    GardaTia.IDT_Device.aLog("WEB_API Download TEST KEY");
                    // Both flag arguments mirror isTest. Only the test path appends a success line
                    // to strOutputLog and logs the outcome.
                    status = ProcessRKIRevA(true, true, serialnum, ref strOutputLog, ident, keyName);
                    if (status == true)
                    {
                        strOutputLog += ("RKI TEST Process Success");
                        GardaTia.IDT_Device.aLog("RKI Test Success after calling ProcessRKI");
                    }
                    else
                    {
                        GardaTia.IDT_Device.aLog("RKI Test process Failed after calling ProcessRKI");
                    }
                }
                else  //Production RKI
                {
                    GardaTia.IDT_Device.aLog("WEB_API Download PROD KEY");
                    status = ProcessRKIRevA(false, false, serialnum, ref strOutputLog, ident, keyName);
                }
            }
            catch (Exception ex)
            {
                // The message is appended first, so the log line below carries the whole
                // accumulated output, not just the exception text.
                strOutputLog += ex.Message.ToString();
                GardaTia.IDT_Device.aLog("RKI Exception after calling ProcessRKI - " + strOutputLog);
                return false;
            }
            return status;
        }
    }
}  //'END' NAMESPACE RKIWeb
