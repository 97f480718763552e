/*
 * Hosts the self-hosted Web API server: Start reads the ListenerPort app setting, builds an HTTPS
 * address from it and starts the pipeline that Startup configures, and Stop disposes that server.
 */
using System;
using System.Configuration;
using Microsoft.Owin.Hosting;
namespace PinPadBridgeService
{
    public class PinPadBridgeService
    {
        private string baseAddress = "https://+:";
        private IDisposable _server;
        public void Start()
        {
            try
            {
                string listenPort = ConfigurationManager.AppSettings["ListenerPort"];
                _server = WebApp.Start<Startup>(baseAddress + listenPort);
            }
            catch(Exception e)
            {
                throw;
            }
        }

        public void Stop()
        {
            try
            {
                _server.Dispose();
            }
            catch (Exception e)
            {

            }
        }
    }
}
