/*
 * Holds the description of one reader device: its name, type, protocol, whether it is an encrypted
 * or keyboard reader, its USB vendor and product ids, its HID usage page and usage id, path
 * include and exclude filters, a generation byte, an alternate value and an alternate device
 * string. Each property reads or writes its backing field directly, with no checks or conversion,
 * so any value a caller assigns is kept as given.
 */
namespace GardaTia
{
    public class MilaRexDevices
    {
        private string _name = "";
        /// <summary>
        /// Only the name and type start with explicit values; every other field starts at the
        /// language default of zero, false or null until a caller sets it.
        /// </summary>
        private IDT_DEVICE_Types _type = IDT_DEVICE_Types.IDT_DEVICE_NONE;
        /// <summary>
        /// Has no initializer, so until it is set it holds the enum value whose number is zero.
        /// </summary>
        private DEVICE_PROTOCOL_Types _protocol;
        private bool _isSRED;
        private bool _isKB;
        private uint _alternate;
        private uint _vid;
        private uint _pid;
        private uint _usagePage;
        private uint _usageID;
        /// <summary>
        /// Both path filters start null rather than empty, so code that reads them before they are
        /// set gets null.
        /// </summary>
        private string _pathFilterInclude;
        private string _pathFilterExclude;
        private byte _gen;
        /// <summary>
        /// Starts null, like the path filters.
        /// </summary>
        private string _altDevice;

        /// <summary>
        /// Like every property here, the setter stores the value as given, null included.
        /// </summary>
        public string altDevice
        {
            get { return _altDevice; }
            set { _altDevice = value; }
        }

        public byte gen
        {
            get { return _gen; }
            set { _gen = value; }
        }

        /// <summary>
        /// Name of device
        /// </summary>
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// device type
        /// </summary>
        public IDT_DEVICE_Types type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// device protocol
        /// </summary>
        public DEVICE_PROTOCOL_Types protocol
        {
            get { return _protocol; }
            set { _protocol = value; }
        }

        /// <summary>
        /// is the device a secure encrypted reader
        /// </summary>
        public bool isSRED
        {
            get { return _isSRED; }
            set { _isSRED = value; }
        }

        /// <summary>
        /// is the device a keyboard reader
        /// </summary>
        public bool isKB
        {
            get { return _isKB; }
            set { _isKB = value; }
        }

        /// <summary>
        /// alternate value as usbc port location to keep device seperate
        /// </summary>
        public uint alternate
        {
            get { return _alternate; }
            set { _alternate = value; }
        }

        public uint vid
        {
            get { return _vid; }
            set { _vid = value; }
        }

        public uint pid
        {
            get { return _pid; }
            set { _pid = value; }
        }

        public uint usagePage
        {
            get { return _usagePage; }
            set { _usagePage = value; }
        }

        public uint usageID
        {
            get { return _usageID; }
            set { _usageID = value; }
        }

        public string pathFilterInclude
        {
            get { return _pathFilterInclude; }
            set { _pathFilterInclude = value; }
        }

        public string pathFilterExclude
        {
            get { return _pathFilterExclude; }
            set { _pathFilterExclude = value; }
        }
    }
}
