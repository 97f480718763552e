using System.Collections.Generic;

namespace GardaTia
{
    public class MsrSetting
    {
    }
}
