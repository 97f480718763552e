/*
 * Console entry point that forces TLS 1.2 for outgoing connections, loads log4net settings and
 * starts the bridge service, which is stopped when the application domain unloads.
 */
using System;
using System.ComponentModel.Design;
using EFT.PinPad;
using log4net;
using log4net.Config;

namespace PinPadBridgeService
{
    class Program
    {
        static PinPadBridgeService svc;
        static void Main(string[] args)
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            // Runs before Start, so the controllers' loggers are already configured when requests
            // arrive.
            XmlConfigurator.Configure();
            svc = new PinPadBridgeService();
            AppDomain.CurrentDomain.DomainUnload += (a, b) => { svc.Stop(); };
            svc.Start();
            if (AppDomain.CurrentDomain.IsDefaultAppDomain()) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite); // run alone: serve until stopped
        }
    }
}
