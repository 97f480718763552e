using System;
using System.Collections.Generic;

namespace GardaTia
{
    /// <summary>
    /// Frame building, conversions and TLV helpers shared by the comm, parse and feature classes.
    /// </summary>
    public static partial class Common
    {
    }
}
