using System;

namespace GardaTia
{
    /// <summary>
    /// Magnetic-stripe feature class: one per comm, created with its ident like its siblings.
    /// </summary>
    public partial class MilaRex_msr
    {
    }
}
