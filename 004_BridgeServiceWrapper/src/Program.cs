/*
 * Hosts the Wrapper as a Windows service through Topshelf, running as LocalSystem, with
 * Wrapper.Start and Wrapper.Stop called when the service starts and stops.
 */
using log4net;
using log4net.Config;
using System;
using System.Reflection;
using Topshelf;

namespace BridgeServiceWrapper
{
    internal class Program
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static void Main(string[] args)
        {
            // Loads the log4net settings from the application config before anything logs,
            // including the catch below.
            XmlConfigurator.Configure();
            try
            {
                HostFactory.Run(x =>
                {
                    x.Service<Wrapper>(s =>
                    {
                        s.ConstructUsing(name => new Wrapper());
                        s.WhenStarted(tc => tc.Start());
                        s.WhenStopped(tc => tc.Stop());
                    });
                    x.RunAsLocalSystem();

                    x.SetDescription("C@O PIN Pad Bridge Service");
                    x.SetDisplayName("C@O Pinpad Bridge");
                    // Windows identifies the installed service by this name, not by the display
                    // name.
                    x.SetServiceName("MagtekBridge");
                });
            }
            catch (Exception e)
            {
                // Only exceptions that escape HostFactory.Run reach this log entry.
                log.Error("Exception in Method: " + MethodBase.GetCurrentMethod().Name, e);
            }
        }
    }
}
