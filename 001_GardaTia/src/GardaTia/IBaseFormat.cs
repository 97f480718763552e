/*
 * Declares loading a profile into the reader and capturing one from it; both take the device
 * ident by ref.
 */
using System.Collections.Generic;
using GardaTia.Configs;

namespace GardaTia
{
    public interface IBaseFormat
    {
        bool LoadProfile(ref string ident);
        bool CaptureProfile(ref string ident, string memo = null);
    }
}
