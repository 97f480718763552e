using System;
using HidSharp;

namespace GardaTia.HID
{
}
