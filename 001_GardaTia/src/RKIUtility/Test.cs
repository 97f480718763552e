/*
 * startRKI builds a CommandHelperRKI and returns the fixed text 'hello'. The helper is not used
 * afterwards, so only its constructor can have any effect.
 */
using System;
using System.Runtime.InteropServices; //for DLL declarations
using System.Text.RegularExpressions; //for Regex.Replace

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace RKIUtility
{
    //RKI
    #region Test Class

    
    public class Test
    {
        /// <summary>
        /// These labels are human-readable text, not device command bytes.
        /// </summary>
        const string cmdGETUID = "Get device UID";
        const string cmdGETNONCE = "Get nonce";
        const string cmdGETCERTS = "Get certficates";
        const string cmdGETSIGNKEYS = "Get sign keys";
        const string cmdGETSENDCERT = "Send certificates to reader";
        
        
        public String startRKI()
        {
        
            CommandHelperRKI cmdhelperrki = new CommandHelperRKI();

            return "hello";
        }
        
        
        

       
    }
    #endregion
}
