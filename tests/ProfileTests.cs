/*
 * Checks how Profile.getComm picks a connection from the process-wide Profile.connectionDict. It
 * can match by ident, by PATH, by the IDT_Device._path fallback when no ident is given, or by
 * device type plus interface. The test registers two connections and runs every lookup. In finally
 * it removes both connections and restores _path, because both are shared static state that later
 * tests would otherwise see.
 */
using GardaTia;
using Xunit;

namespace Security.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Builds a connection whose PATH differs from its ident by a "-path" suffix, so an
        /// assertion can tell a match on PATH from a match on ident.
        /// </summary>
        private static MilaRexComm Comm(string ident, IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection)
        {
            var comm = new MilaRexComm { deviceType = type, connection = connection, PATH = ident + "-path" };
            comm.SetIdent(ident);
            return comm;
        }

        [Fact]
        public void GetCommFindsByIdentDefaultAndTypeOnInterface()
        {
            var serial = Comm("COM7:1234567890", IDT_DEVICE_Types.IDT_DEVICE_NEO2, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL);
            var ip = Comm("127.0.0.1:5216", IDT_DEVICE_Types.IDT_DEVICE_VP3300, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP);
            var saved = IDT_Device._path;
            Profile.connectionDict.Add(serial);
            Profile.connectionDict.Add(ip);
            try
            {
                Assert.Same(ip, Profile.getComm("127.0.0.1:5216"));
                Assert.Same(serial, Profile.getComm("COM7:1234567890-path"));
                Assert.Null(Profile.getComm("nothing"));

                // With an empty or null ident, the lookup falls back to the connection whose ident
                // equals _path.
                IDT_Device._path = "COM7:1234567890";
                Assert.Same(serial, Profile.getComm(""));
                Assert.Same(serial, Profile.getComm(null));

                Assert.Same(ip, Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_VP3300, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP, ""));
                // IDT_DEVICE_NONE still finds the NEO2 connection on the serial interface, so here
                // only the interface decides. A type that differs, or an ident naming the other
                // connection, gives null.
                Assert.Same(serial, Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL, ""));
                Assert.Null(Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_VP3300, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL, ""));
                Assert.Null(Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_VP3300, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP, "COM7:1234567890"));
            }
            finally
            {
                Profile.connectionDict.Remove(serial);
                Profile.connectionDict.Remove(ip);
                IDT_Device._path = saved;
            }
        }
    }
}
