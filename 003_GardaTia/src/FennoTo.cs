/*
 * Defines shared constants and the data classes that move between JSON manifests, certificate
 * requests and device queries. Constants gives log-tag prefixes, base service addresses and the
 * file version of whichever assembly reads ASSEMBLY_VERSION. Concierge and FWManifest map two
 * manifest shapes through Json.NET attributes: each holds a list of script entries, and each entry
 * carries version bypass conditions and a list of outcomes that refer to other scripts by name.
 * Every mapped property uses NullValueHandling.Ignore, so a null is left out on write and skipped
 * on read, and the property keeps its default. The rest are plain property bags over private
 * backing fields.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace GardaTia
{
    

    /// <summary>
    /// Mixes const fields with getter properties. A const is copied into referencing assemblies at
    /// compile time, so changing it means rebuilding them; a getter is evaluated on every access.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Prefix put on log lines that this application writes itself, as opposed to the
        /// device-tagged prefixes below.
        /// </summary>
        public const string APP_LOG_PREFIX = "ViVOconfig > "; //Used to tag log entry generated from this GUI application, for logging purpose
        /* Device Logging suffix */
        public static string DEVICE_LOG_PREFIX { get { return ""; } } //Used to tag log entry generated from the ViVOpay Touch device
        /// <summary>
        /// Built from DEVICE_LOG_PREFIX on every read, so a change to that base prefix carries into
        /// the SUCCESS, FAILED and WARNING tags with no other edits.
        /// </summary>
        public static string DEVICE_LOG_PREFIX_SUCCESS { get { return DEVICE_LOG_PREFIX + "SUCCESS: "; } } //To tag log entry from the device operation success
        public static string DEVICE_LOG_PREFIX_FAILED { get { return DEVICE_LOG_PREFIX + "FAILED: "; } } //To tag log entry from the device operation failed
        public static string DEVICE_LOG_PREFIX_WARNING { get { return DEVICE_LOG_PREFIX + "WARNING: "; } } //To tag log entry from the device operation warning

        /* API */
        public const string API_URL = "https://api.devicestate.example/";
        /// <summary>
        /// Like API_URL, this ends with a slash, so a caller can append a relative path without
        /// adding a separator.
        /// </summary>
        public const string MONITOR_URL = "https://monitor.devicestate.example/";

        /* Assembly version */

        public static string ASSEMBLY_VERSION
        {

            // Reads the version resource from disk on every access rather than caching it.
            get
            {
                // GetCallingAssembly returns the assembly whose method read this property, not
                // necessarily the one that declares Constants. The reported version therefore
                // depends on the caller. FileVersion can be null when the file carries no version
                // resource.
                return FileVersionInfo.GetVersionInfo(Assembly.GetCallingAssembly().Location).FileVersion;
            }
        }


    }

    public class VCVersion
    {
        /// <summary>
        /// A fixed string, separate from ASSEMBLY_VERSION. Changing the file version resource does
        /// not change this value, and the reverse is also true.
        /// </summary>
        public static readonly string fileVersion = "2.0.4"; //[2024-12-09] Fix web directory url used by ViVOpay plug-in update
    }

    //VIVO CONCIERGE MORE INFO
    public class Concierge
    {
        /// <summary>
        /// The attribute sets the JSON key, so C# names can differ in case or spelling from the
        /// wire names without breaking the mapping.
        /// </summary>
        [JsonProperty("PackageName", NullValueHandling = NullValueHandling.Ignore)]
        public string packageName { get; set; }

        [JsonProperty("PackageType", NullValueHandling = NullValueHandling.Ignore)]
        public string packageType { get; set; }

        [JsonProperty("MetadataVersion", NullValueHandling = NullValueHandling.Ignore)]
        public string MetadataVersion { get; set; }

        [JsonProperty("Label", NullValueHandling = NullValueHandling.Ignore)]
        public string label { get; set; }

        [JsonProperty("Platform", NullValueHandling = NullValueHandling.Ignore)]
        public string platform { get; set; }

        [JsonProperty("Product", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> product { get; set; }

        [JsonProperty("PID", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> PID { get; set; }

        [JsonProperty("Arch", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> arch { get; set; }

        [JsonProperty("Icon", NullValueHandling = NullValueHandling.Ignore)]
        public string icon { get; set; }

        /// <summary>
        /// The JSON key contains a space. That works only because the attribute gives the name
        /// explicitly.
        /// </summary>
        [JsonProperty("Description short", NullValueHandling = NullValueHandling.Ignore)]
        public string descriptionShort { get; set; }

        [JsonProperty("Description", NullValueHandling = NullValueHandling.Ignore)]
        public string description { get; set; }

        [JsonProperty("ReleaseNotes", NullValueHandling = NullValueHandling.Ignore)]
        public string releaseNotes { get; set; }

        /// <summary>
        /// An int can never be null, so it is always written. On read, an absent or null key leaves
        /// it at 0.
        /// </summary>
        [JsonProperty("VersionCode", NullValueHandling = NullValueHandling.Ignore)]
        public int versionCode { get; set; }

        [JsonProperty("VersionName", NullValueHandling = NullValueHandling.Ignore)]
        public string versionName { get; set; }

        /// <summary>
        /// Each entry pairs a file name with its SHA-256 text. Nothing here checks the hash format.
        /// </summary>
        [JsonProperty("Files", NullValueHandling = NullValueHandling.Ignore)]
        public List<FileList> files { get; set; }

        [JsonProperty("FWScripts", NullValueHandling = NullValueHandling.Ignore)]
        public FWScripts firmware { get; set; }

        /// <summary>
        /// The same VivoDescription type is also used by FWManifest, so changes to it affect both
        /// manifest shapes.
        /// </summary>
        [JsonProperty("VivoDescription", NullValueHandling = NullValueHandling.Ignore)]
        public VivoDescription VivoDescription { get; set; }

        /// <summary>
        /// A public parameterless constructor lets Json.NET create the object before it assigns the
        /// mapped properties.
        /// </summary>
        public Concierge() { }
    }
    /// <summary>
    /// Holds a file name and two switches. When the switches are absent from the JSON, they read as
    /// false.
    /// </summary>
    public class VivoDescription
    {
        [JsonProperty("fname", NullValueHandling = NullValueHandling.Ignore)]
        public string filename { get; set; }

        [JsonProperty("CheckHash", NullValueHandling = NullValueHandling.Ignore)]
        public bool checkHash { get; set; }

        [JsonProperty("CheckFWVer", NullValueHandling = NullValueHandling.Ignore)]
        public bool checkFWVer { get; set; }
    }

    public class FileList
    {
        //"file":/"configexe-2.59-4.exe", "path":"",  "sha256": "0c784b8d6f9c608d23c0089e57425316"

        [JsonProperty("fname", NullValueHandling = NullValueHandling.Ignore)]
        public string filename { get; set; }

        /// <summary>
        /// Kept as plain text. Any comparison against a computed hash happens in the code that
        /// reads this object.
        /// </summary>
        [JsonProperty("sha256", NullValueHandling = NullValueHandling.Ignore)]
        public string sha256 { get; set; }
    }

    /// <summary>
    /// The sample in the block comment below shows StartScript holding the same text as the Name of
    /// one of the Scripts entries. The three script fields hold file references, while StartScript
    /// holds a script name.
    /// </summary>
    public class FWScripts
    {
        /*
              "FWScripts": {
              "StartScript": "2_Initial_Master_Check",
              "BootloaderAScript": "../Firmware/931_03_1011.403A.fws",
              "BootloaderBScript": "../Firmware/931_03_1011.403B.fws",
              "MainFWScript": "../Firmware/931_03_1011.403.fws",
              "Scripts": [
         */

        [JsonProperty("StartScript", NullValueHandling = NullValueHandling.Ignore)]
        public string startscript { get; set; }

        /// <summary>
        /// A relative path, as the sample shows. What it is resolved against is up to the caller.
        /// </summary>
        [JsonProperty("BootloaderAScript", NullValueHandling = NullValueHandling.Ignore)]
        public string bootloaderAScript { get; set; }

        [JsonProperty("BootloaderBScript", NullValueHandling = NullValueHandling.Ignore)]
        public string bootloaderBScript { get; set; }

        [JsonProperty("MainFWScript", NullValueHandling = NullValueHandling.Ignore)]
        public string mainFWScript { get; set; }

        /// <summary>
        /// The script definitions. An entry whose name appears in StartScript or in a ResultScripts
        /// NextScript is the target of that reference.
        /// </summary>
        [JsonProperty("Scripts", NullValueHandling = NullValueHandling.Ignore)]
        public List<Scripts> scripts { get; set; }
    }

    public class Scripts
    {
        /*
        {
            "Name": "2_Initial_Master_Check",
            "Description": "Detect Kernel and Loader Firmware Version",
            "ScriptType": "ALWAYS",
            "Type": "AUTO",
            "fname": "",
            "PID": [
              "58"
            ],
            "BypassWhenVersionGreaterOrEqualTo": "1.1.403",
            "BypassWhenVersionLessOrEqualTo": "1.1.400",
            "VersionVerificationString": "",
            "ResultScripts": [
              {
                "Result": "A_BOOTLOADER_UPDATE_FAIL",
                "NextScript": "A_Update_BootLoader_A"
              },
              {
                "Result": "MAIN_FIRMWARE_UPDATE_FAIL",
                "NextScript": "A_Update_Firmware"
              }
            ]
          }
         */

        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string name { get; set; }

        /// <summary>
        /// Text of the description.
        /// </summary>
        [JsonProperty("Description", NullValueHandling = NullValueHandling.Ignore)]
        public string description { get; set; }

        /// <summary>
        /// Read from the JSON string into the enum. If the key is absent or null, the property
        /// stays at the enum's zero value.
        /// </summary>
        [JsonProperty("ScriptType", NullValueHandling = NullValueHandling.Ignore)]
        public SCRIPT_TYPE scriptType { get; set; }

        /// <summary>
        /// Same handling as scriptType. Absence leaves the zero member, which is not necessarily a
        /// real firmware type.
        /// </summary>
        [JsonProperty("Type", NullValueHandling = NullValueHandling.Ignore)]
        public FIRMWARE_TYPE firmwareType { get; set; }

        [JsonProperty("fname", NullValueHandling = NullValueHandling.Ignore)]
        public string fname { get; set; }


        /// <summary>
        /// Product IDs kept as strings. FWManifest and FWScript keep them as ints, so a comparison
        /// across the two shapes needs a conversion.
        /// </summary>
        [JsonProperty("PID", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> PID { get; set; }

        /// <summary>
        /// Stored as raw text. This class does no version parsing or comparison; the reader must
        /// apply its own ordering, for example numeric per dotted part, so that 1.1.403 is compared
        /// correctly against 1.1.400.
        /// </summary>
        [JsonProperty("BypassWhenVersionGreaterOrEqualTo", NullValueHandling = NullValueHandling.Ignore)]
        public string bypassIfVersionGreaterEqualThan { get; set; }

        /// <summary>
        /// Paired with the greater-or-equal bound above. Both are optional strings and can be null
        /// when absent.
        /// </summary>
        [JsonProperty("BypassWhenVersionLessOrEqualTo", NullValueHandling = NullValueHandling.Ignore)]
        public string bypassIfVersionLessEqualThan { get; set; }

        /// <summary>
        /// Starts as an empty string. Because a JSON null is skipped, the property stays empty
        /// rather than null unless it is explicitly assigned, so readers can call string methods on
        /// it without a null check.
        /// </summary>
        [JsonProperty("BypassWhenVersionStringMatch", NullValueHandling = NullValueHandling.Ignore)]
        public string bypassIfVersionContains { get; set; } = "";

        /// <summary>
        /// A single string. Any splitting into multiple expected versions is done by the consumer.
        /// </summary>
        [JsonProperty("VersionVerificationString", NullValueHandling = NullValueHandling.Ignore)]
        public string versionVerificationString { get; set; }

        /// <summary>
        /// Maps each result code to the name of the script to run next. Null when the key is
        /// absent.
        /// </summary>
        [JsonProperty("ResultScripts", NullValueHandling = NullValueHandling.Ignore)]
        public List<ResultScripts> resultScripts { get; set; }




    }

    /// <summary>
    /// One outcome link: when a script ends with this result, nextScript names the next entry to
    /// look up by name.
    /// </summary>
    public class ResultScripts
    {
        /// <summary>
        /// Enum parsed from its JSON name. An absent key leaves value 0.
        /// </summary>
        [JsonProperty("Result", NullValueHandling = NullValueHandling.Ignore)]
        public SCRIPT_RESULT result { get; set; }

        [JsonProperty("NextScript", NullValueHandling = NullValueHandling.Ignore)]
        public string nextScript { get; set; }


    }

    //VIVOPAY TOUCH / VIVOSTATE MS POS FIRMWARE MANIFEST
    public class FWManifest
    {
        /// <summary>
        /// FWManifest parallels FWScripts but uses FWScript and FWOutcome entries, int product IDs,
        /// and extra message and K81 fields.
        /// </summary>
        [JsonProperty("TargetDevice", NullValueHandling = NullValueHandling.Ignore)]
        public string targetDevice { get; set; }

        /// <summary>
        /// When this key is absent, the value is false.
        /// </summary>
        [JsonProperty("IsProduction", NullValueHandling = NullValueHandling.Ignore)]
        public bool isProduction { get; set; } //"1",

        [JsonProperty("Memo", NullValueHandling = NullValueHandling.Ignore)]
        public string memo { get; set; }

        [JsonProperty("StartScript", NullValueHandling = NullValueHandling.Ignore)]
        public string startscript { get; set; }

        [JsonProperty("BootloaderAScript", NullValueHandling = NullValueHandling.Ignore)]
        public string bootloaderAScript { get; set; }

        [JsonProperty("BootloaderBScript", NullValueHandling = NullValueHandling.Ignore)]
        public string bootloaderBScript { get; set; }

        /// <summary>
        /// Another script file reference, alongside the two bootloader scripts.
        /// </summary>
        [JsonProperty("K81Script", NullValueHandling = NullValueHandling.Ignore)]
        public string k81Script { get; set; }


        /// <summary>
        /// When absent, this is false.
        /// </summary>
        [JsonProperty("RequireHIDmode", NullValueHandling = NullValueHandling.Ignore)]
        public bool requireHIDMode { get; set; }//"0",

        /// <summary>
        /// Ints here, whereas Concierge and Scripts hold PID as strings.
        /// </summary>
        [JsonProperty("RequiredPID", NullValueHandling = NullValueHandling.Ignore)]
        public List<int> requiredPID { get; set; }

        [JsonProperty("StartMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string startMessage { get; set; }

        /// <summary>
        /// Shown at the end of a run, depending on success. The failure text is in the next
        /// property.
        /// </summary>
        [JsonProperty("CompleteSuccessMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string completedSuccessMessage { get; set; }

        [JsonProperty("CompleteFailMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string completedFailMessage { get; set; }

        /// <summary>
        /// Entries are looked up by scriptName from StartScript and from each outcome's runScript.
        /// </summary>
        [JsonProperty("Scripts", NullValueHandling = NullValueHandling.Ignore)]
        public List<FWScript> scripts { get; set; }

        /// <summary>
        /// The same shape that Concierge uses.
        /// </summary>
        [JsonProperty("VivoDescription", NullValueHandling = NullValueHandling.Ignore)]
        public VivoDescription VivoDescription { get; set; }
    }

    /// <summary>
    /// Holds one step of FWManifest. Unlike Scripts, it names its file Filename, adds a
    /// StartMessage, and links outcomes through FWOutcome.
    /// </summary>
    public class FWScript
    {
        /// <summary>
        /// The key that StartScript and runScript refer to. Keeping these names unique keeps the
        /// lookups unambiguous.
        /// </summary>
        [JsonProperty("ScriptName", NullValueHandling = NullValueHandling.Ignore)]
        public string scriptName { get; set; }//"Start",

        /// <summary>
        /// The C# name differs from the JSON key Memo.
        /// </summary>
        [JsonProperty("Memo", NullValueHandling = NullValueHandling.Ignore)]
        public string notes { get; set; }

        [JsonProperty("ScriptType", NullValueHandling = NullValueHandling.Ignore)]
        public SCRIPT_TYPE scriptType { get; set; }//"Always",

        /// <summary>
        /// If the key is absent, this holds the enum's zero value.
        /// </summary>
        [JsonProperty("Type", NullValueHandling = NullValueHandling.Ignore)]
        public FIRMWARE_TYPE firmwareType { get; set; } //"K81",

        /// <summary>
        /// A file name, as the trailing sample shows, rather than a path.
        /// </summary>
        [JsonProperty("Filename", NullValueHandling = NullValueHandling.Ignore)]
        public string fileName { get; set; } //"31_04_1011.006K.fws",

        /// <summary>
        /// Int product IDs, the same type as FWManifest.requiredPID.
        /// </summary>
        [JsonProperty("RequiredPID", NullValueHandling = NullValueHandling.Ignore)]
        public List<int> requiredPID { get; set; }


        /// <summary>
        /// Optional text, null when the key is absent.
        /// </summary>
        [JsonProperty("StartMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string startMessage { get; set; }


        /// <summary>
        /// Stored as text. The comparison is done by the consumer.
        /// </summary>
        [JsonProperty("BypassWhenVersionGreaterOrEqualTo", NullValueHandling = NullValueHandling.Ignore)]
        public string bypassIfVersionGreaterEqualThan { get; set; } //version number


        /// <summary>
        /// The lower bypass bound, also kept as text.
        /// </summary>
        [JsonProperty("BypassWhenVersionLessOrEqualTo", NullValueHandling = NullValueHandling.Ignore)]
        public string bypassIfVersionLessEqualThan { get; set; }  //version number


        /// <summary>
        /// Defaults to an empty string, and a JSON null does not overwrite it, so readers never see
        /// null here from deserialization.
        /// </summary>
        [JsonProperty("BypassWhenVersionStringMatch", NullValueHandling = NullValueHandling.Ignore)]
        public string bypassIfVersionContains { get; set; } = ""; //full or partial of set of the version string

        /// <summary>
        /// One string. Splitting the comma-separated form shown in the sample is left to the
        /// reader.
        /// </summary>
        [JsonProperty("VersionVerificationString", NullValueHandling = NullValueHandling.Ignore)]
        public string versionVerificationString { get; set; } //"31_04_1011.006,0.31_04_1011.006K"


        /// <summary>
        /// Each outcome names the script to run next through runScript.
        /// </summary>
        [JsonProperty("ResultScripts", NullValueHandling = NullValueHandling.Ignore)]
        public List<FWOutcome> resultScripts { get; set; }

    }

    /// <summary>
    /// Like ResultScripts, but adds a message and names the next step runScript instead of
    /// nextScript.
    /// </summary>
    public class FWOutcome
    {
        /// <summary>
        /// Parsed from the enum member name. If the key is absent, the value is 0.
        /// </summary>
        [JsonProperty("Result", NullValueHandling = NullValueHandling.Ignore)]
        public SCRIPT_RESULT result { get; set; }///*"KERNEL_UPDATE_SUCCESS" or "KERNEL_UPDATE_FAILS" or "KERNEL_UPDATE_SKIPPED"*/";

        /// <summary>
        /// Text for this outcome, such as the sample's up-to-date notice.
        /// </summary>
        [JsonProperty("Message", NullValueHandling = NullValueHandling.Ignore)]
        public string message { get; set; }//"Main firmware already up-to-date",

        /// <summary>
        /// Holds a scriptName from the same manifest, or null when the key is absent.
        /// </summary>
        [JsonProperty("RunScript", NullValueHandling = NullValueHandling.Ignore)]
        public string runScript { get; set; }//"Bootloader_A",
    }

    /// <summary>
    /// Every string backing field starts empty, so reads return "" rather than null unless a caller
    /// assigns null.
    /// </summary>
    public class twsRecord
    {
        private string _kioskLocation = "";
        private string _kioskNumber = "";
        private string _remoteKeyInjectionURL = "";
        private string _remoteKeyInjectionDiscoveryURL = "";
        /// <summary>
        /// Defaults to 0. This class sets no unit or range.
        /// </summary>
        private int _connectionTimeout;
        /// <summary>
        /// Together with token, this switch is a plain bool. Nothing here links the flag to whether
        /// token is filled.
        /// </summary>
        private bool _useToken;
        private string _token = "";
        private string _key = "";
        private bool _useCSS;
        private string _application = "";
        private string _applicationProfile = "";

        public string kioskLocation { get => _kioskLocation; set => _kioskLocation = value; }
        public string kioskNumber { get => _kioskNumber; set => _kioskNumber = value; }
        public string remoteKeyInjectionURL { get => _remoteKeyInjectionURL; set => _remoteKeyInjectionURL = value; }
        public int connectionTimeout { get => _connectionTimeout; set => _connectionTimeout = value; }
        public string remoteKeyInjectionDiscoveryURL { get => _remoteKeyInjectionDiscoveryURL; set => _remoteKeyInjectionDiscoveryURL = value; }
        public bool useToken { get => _useToken; set => _useToken = value; }
        public bool useCSS { get => _useCSS; set => _useCSS = value; }
        public string token { get => _token; set => _token = value; }
        public string key { get => _key; set => _key = value; }
        public string application { get => _application; set => _application = value; }
        public string applicationProfile { get => _applicationProfile; set => _applicationProfile = value; }
    }


    /// <summary>
    /// Three name/CSR text pairs. Each pair is independent, and all start as empty strings.
    /// </summary>
    public class RequestCSR
    {
        private string _encKeysName = "";
        private string _encKeysCSR = "";
        private string _encSigningName = "";
        private string _encSigningCSR = "";
        private string _encAppsName = "";
        private string _encAppsCSR = "";

        public string encKeysName { get => _encKeysName; set => _encKeysName = value; }
        public string encKeysCSR { get => _encKeysCSR; set => _encKeysCSR = value; }
        public string encSigningName { get => _encSigningName; set => _encSigningName = value; }
        public string encSigningCSR { get => _encSigningCSR; set => _encSigningCSR = value; }
        public string encAppsName { get => _encAppsName; set => _encAppsName = value; }
        public string encAppsCSR { get => _encAppsCSR; set => _encAppsCSR = value; }
    }

    /// <summary>
    /// Holds a request's input and the reply text together, so one instance travels through the
    /// whole exchange.
    /// </summary>
    public class SigningRequest
    {
        /// <summary>
        /// Unlike the string fields, this has no initializer, so it is null until assigned.
        /// </summary>
        private byte[] _CSR;
        private string _responseXML = "";
        private string _userName = "";
        private string _userPassword = "";
        private string _deviceSN = "";
        private string _certSN = "";
        private string _productName = "";
        /// <summary>
        /// Starts empty. A non-empty value is the only error signal this class holds.
        /// </summary>
        private string _errorMessage = "";

        public byte[] CSR { get => _CSR; set => _CSR = value; }
        public string responseXML { get => _responseXML; set => _responseXML = value; }
        public string userName { get => _userName; set => _userName = value; }
        public string userPassword { get => _userPassword; set => _userPassword = value; }
        public string deviceSN { get => _deviceSN; set => _deviceSN = value; }
        public string certSN { get => _certSN; set => _certSN = value; }
        public string productName { get => _productName; set => _productName = value; }
        public string errorMessage { get => _errorMessage; set => _errorMessage = value; }
    }


    /// <summary>
    /// No initializers here, so the name strings start null, unlike twsRecord and RequestCSR.
    /// </summary>
    public class lcdItem
    {
        private string _screenName;
        private string _objectName;
        private ushort _screenID;
        private ushort _objectID;
        /// <summary>
        /// Each coordinate is a ushort in the range 0 to 65535. Nothing checks that the
        /// bottom-right corner lies below and to the right of the top-left.
        /// </summary>
        private ushort _topLeftX;
        private ushort _topLeftY;
        private ushort _bottomRightX;
        private ushort _bottomRightY;
        public string screenName { get => _screenName; set => _screenName = value; }
        public string objectName { get => _objectName; set => _objectName = value; }
        public ushort screenID { get => _screenID; set => _screenID = value; }
        public ushort objectID { get => _objectID; set => _objectID = value; }
        public ushort topLeftX { get => _topLeftX; set => _topLeftX = value; }
        public ushort topLeftY { get => _topLeftY; set => _topLeftY = value; }
        public ushort bottomRightX { get => _bottomRightX; set => _bottomRightX = value; }
        public ushort bottomRightY { get => _bottomRightY; set => _bottomRightY = value; }
    }

    /// <summary>
    /// The strings start null. keyType starts at 0.
    /// </summary>
    public class SpectrumInfo
    {
        private string _firmwareVersion;
        private string _applicationVersion;
        private string _msrHead;
        private string _hardwareVersion;
        private string _serialNumber;
        private int _keyType;

        public string firmwareVersion { get => _firmwareVersion; set => _firmwareVersion = value; }
        public string applicationVersion { get => _applicationVersion; set => _applicationVersion = value; }
        public string msrHead { get => _msrHead; set => _msrHead = value; }
        public string hardwareVersion { get => _hardwareVersion; set => _hardwareVersion = value; }
        public string serialNumber { get => _serialNumber; set => _serialNumber = value; }
        public int keyType { get => _keyType; set => _keyType = value; }
    }

    /// <summary>
    /// Not derived from SpectrumInfo. It adds UID and two bootloader versions but lacks
    /// serialNumber and keyType, so converting between the two means copying fields one by one.
    /// </summary>
    public class SpectrumInfoExt
    {
        /// <summary>
        /// Raw identifier bytes, null until assigned.
        /// </summary>
        private byte[] _UID;
        private string _firmwareVersion;
        private string _applicationVersion;
        private string _msrHead;
        private string _hardwareVersion;
        private string _appBootloader;
        private string _fwBootloader;

        public byte[] UID { get => _UID; set => _UID = value; }
        public string firmwareVersion { get => _firmwareVersion; set => _firmwareVersion = value; }
        public string applicationVersion { get => _applicationVersion; set => _applicationVersion = value; }
        public string msrHead { get => _msrHead; set => _msrHead = value; }
        public string hardwareVersion { get => _hardwareVersion; set => _hardwareVersion = value; }
        public string appBootloader { get => _appBootloader; set => _appBootloader = value; }
        public string fwBootloader { get => _fwBootloader; set => _fwBootloader = value; }
    }

}
