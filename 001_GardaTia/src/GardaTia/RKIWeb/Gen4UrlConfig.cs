/*
 * Builds the remote key loading addresses from one shared instance that holds a base address and
 * port for the test and production servers, plus one path per scheme. Both getters first return
 * the device profile's address override, if there is one. Otherwise they pick the server by the
 * test flag, append the port, then append the path. The static setters change the shared instance,
 * so every later call sees their values.
 */
using System;

namespace GardaTia.RKIWeb
{
    public class Gen4UrlConfig
    {
        private string _testUrl = "https://pki-api.uat.rki-service.example";
        /// <summary>
        /// A port of -1 means none, because the getters append a port only when it is zero or more.
        /// </summary>
        private int _testPort = -1;
        private string _prodUrl = "https://pki-api.rki-service.example";
        private int _prodPort = -1;

        private string _revARouting = "/api/lrki/process";
        private string _revBRouting = "/api/srki/process";
        private string _pkiRkiRouting = "/api/prki/process";

        private string _rkiDataRouting = "/api/inquiry/device";

        private static Gen4UrlConfig _config = null;

        /// <summary>
        /// For RevB in test mode with test port 8443, the result is the test base address, then
        /// ":8443", then the RevB path.
        /// </summary>
        public static string GetGen4Url(bool isTest, RKIType rkiType, string ident)
        {
            MilaRexComm comm = Profile.getComm(ident);
            if (comm != null && !string.IsNullOrEmpty(comm.URLOverride))
            {
                // The override replaces the whole address, so no port or path is added to it.
                return comm.URLOverride;
            }

            Gen4UrlConfig config = GetConfig();
            string url = config._prodUrl;
            if (isTest)
            {
                url = config._testUrl;
            }

            int port = isTest ? config._testPort : config._prodPort;
            if (port >= 0)
            {
                url += string.Format(":{0}", port);
            }

            switch (rkiType)
            {
                case RKIType.RevA:
                    return url + config._revARouting;
                case RKIType.RevB:
                    return url + config._revBRouting;
                case RKIType.PKIRKI:
                    return url + config._pkiRkiRouting;
                default:
                    // Any scheme other than the three listed throws here.
                    throw new InvalidCastException("Invalid rki type");
            }
        }

        /// <summary>
        /// Follows the same override, server and port steps as the key loading address, but always
        /// ends in the device inquiry path.
        /// </summary>
        public static string GetGen4RkiDataUrl(bool isTest, string ident)
        {
            MilaRexComm comm = Profile.getComm(ident);
            if (comm != null && !string.IsNullOrEmpty(comm.URLOverride))
            {
                return comm.URLOverride;
            }

            Gen4UrlConfig config = GetConfig();
            string url = config._prodUrl;
            if (isTest)
            {
                url = config._testUrl;
            }

            int port = isTest ? config._testPort : config._prodPort;
            if (port >= 0)
            {
                url += string.Format(":{0}", port);
            }

            return url + config._rkiDataRouting;
        }

        /***********************************
         * Setters 
         * *********************************/

        public static void SetProdUrl(string url = null, int port = -1)
        {
            Gen4UrlConfig config = GetConfig();
            // A null or empty address keeps the current one.
            if (!string.IsNullOrEmpty(url))
            {
                config._prodUrl = url;
            }

            // Only a positive port is stored, and zero or a negative value keeps the previous
            // port, so a port once set cannot be reset to none here.
            if (port > 0)
            {
                config._prodPort = port;
            }
        }

        public static void SetTestingUrl(string url = null, int port = -1)
        {
            Gen4UrlConfig config = GetConfig();
            if (!string.IsNullOrEmpty(url))
            {
                config._testUrl = url;
            }

            if (port > 0) {
                config._testPort = port;
            }
        }

        /* RevA RKI Routing */
        public static void SetRevARouting(string routing)
        {
            // The path is stored as given and appended directly after the base address and port.
            GetConfig()._revARouting = routing;
        }

        /* RevB RKI Routing */
        public static void SetRevBRouting(string routing)
        {
            GetConfig()._revBRouting = routing;
        }

        /* PKI RKI Routing */
        public static void SetPKIRKIRouting(string routing)
        {
            GetConfig()._pkiRkiRouting = routing;
        }

        private static void SetRkiDataRouting(string routing)
        {
            GetConfig()._rkiDataRouting = routing;
        }

        private static Gen4UrlConfig GetConfig()
        {
            // The first getter or setter call creates the instance with the default field values.
            if (_config == null)
            {
                _config = new Gen4UrlConfig();
            }

            return _config;
        }
    }
}
