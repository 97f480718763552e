/*
 * Configures the OWIN pipeline for the self-hosted server. It enables attribute routes and the
 * conventional api/{controller}/{id} route. Cross-origin calls are allowed from https plus the
 * RemoteHostUri setting, with any header and method. Web API is then attached to the app.
 */
using System.Configuration;
using System.Web.Http;
using System.Web.Http.Cors;
using Owin;
using log4net;

namespace PinPadBridgeService
{
    public class Startup
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            // Configure Web API for self-host. 
            HttpConfiguration config = new HttpConfiguration();
            config.MapHttpAttributeRoutes();
            var log = LogManager.GetLogger(GetType());
            string remoteHost = ConfigurationManager.AppSettings["RemoteHostUri"];
            log.InfoFormat("Adding CORS origin https://{0}", remoteHost);
            var cors = new EnableCorsAttribute("https://" + remoteHost, "*", "*");
            log.InfoFormat("Adding CORS origin https://{0}", remoteHost);
            cors.Origins.Add("https://" + remoteHost);
            
            config.EnableCors(cors);
            // For example, POST api/RequestPin reaches RequestPinController.Post and GET
            // api/PinTest reaches PinTestController.Get, with no id needed.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            appBuilder.UseWebApi(config);
            
        }
    }
}
