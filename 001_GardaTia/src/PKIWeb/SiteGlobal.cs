/*
 * Holds process-wide settings: the user name, the key CryptorEngine encrypts with, and paired
 * service URIs. In each pair the plain name is the test endpoint and the '_P' name the production
 * one. The static constructor sets the defaults once, before first use, and the setters can change
 * them later.
 */
using System;
using System.Security;

namespace PKIWeb
{
    public static class SiteGlobal
    {
        public static string SiteUserName { get; set; }
        public static string MilaRexSecurityKey { get; set; }

        /// <summary>
        /// AuthAPI reads the Auth pair only when its own static fields are built, so changes must
        /// be made before AuthAPI is first touched.
        /// </summary>
        public static String WebSvcURI_Auth { get; set; }
        public static String WebSvcURI_Auth_P { get; set; }

        
        public static String WebSvcURI_Reg { get; set; }
        public static String WebSvcURI_Reg_P { get; set; }
        

        

        public static String WebSvcURI_CaSigning { get; set; }
        public static String WebSvcURI_CaSigning_P { get; set; }

        public static bool isStageServer = false;

        static SiteGlobal()
        {
			// Captured once at type initialization, so it reflects the identity running at that
			// moment.
			SiteUserName =  System.Environment.UserDomainName + "\\" +  System.Environment.UserName;
            MilaRexSecurityKey = "<security-key>";

            WebSvcURI_Auth =  "http://demo.webservice.example:2002/Auth.asmx";
            WebSvcURI_Auth_P =  "http://203.0.113.105:2002/Auth.asmx";

            WebSvcURI_Reg =  "http://demo.webservice.example:3002/DeviceAPI.asmx";
            WebSvcURI_Reg_P =  "http://203.0.113.104:3002/DeviceAPI.asmx";
           
            

            WebSvcURI_CaSigning =  "http://demo.webservice.example:4011/CertService.asmx";
            WebSvcURI_CaSigning_P = "https://casigning.webservice.example/CertService.asmx";
           
        }
    }
}
