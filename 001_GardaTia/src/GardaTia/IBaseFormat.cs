/*
 * Declares loading a profile from a file and capturing one from commands; both take the device
 * ident by ref.
 */
using System.Collections.Generic;
using GardaTia.Configs;

namespace GardaTia
{
    public interface IBaseFormat
    {
        RETURN_CODE LoadProfile(ref string ident, string filepath, bool isVerify);
        RETURN_CODE CaptureProfile(ref string ident, string memo, InstallRules rules, List<DeviceCommand> cmds, Config cConfig);
    }
}
