/*
 * Pairs a property-set GUID with a property id to name a device property.
 */
using System;

namespace GardaTia.Model.USB
{
    public struct DEVPROPKEY
    {
        public Guid Fmtid;
        public uint Pid;
    }
}
