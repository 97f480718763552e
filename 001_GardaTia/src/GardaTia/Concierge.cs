/*
 * Newtonsoft.Json models for two JSON documents. One is a package description rooted at Concierge,
 * which lists files with sha256 strings, firmware script sets and a VivoDescription. The other is
 * a firmware manifest rooted at FWManifest, which holds an ordered list of FWScript entries. Each
 * property is tied to a fixed JSON key by JsonProperty, so C# names can change but the key strings
 * must keep matching existing documents. Every property uses NullValueHandling.Ignore: nulls are
 * left out when writing, and a JSON null is skipped when reading, so the property keeps its
 * initializer or type default. Scripts and FWScript both point to further steps through result
 * entries that carry another script as a string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GardaTia
{
    /// <summary>
    /// Root of the package document; any key absent from the JSON leaves its reference-typed
    /// property null and versionCode at 0.
    /// </summary>
    public class Concierge
    {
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

        /// <summary>
        /// PID here is a list of strings, while FWManifest.requiredPID and FWScript.requiredPID are
        /// lists of int, so the same kind of value is typed differently in the two documents.
        /// </summary>
        [JsonProperty("Product", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> product { get; set; }

        [JsonProperty("PID", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> PID { get; set; }

        [JsonProperty("Arch", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> arch { get; set; }

        [JsonProperty("Icon", NullValueHandling = NullValueHandling.Ignore)]
        public string icon { get; set; }

        /// <summary>
        /// The JSON key contains a space, "Description short", so the space must stay in the
        /// attribute string for existing documents to map onto this property.
        /// </summary>
        [JsonProperty("Description short", NullValueHandling = NullValueHandling.Ignore)]
        public string descriptionShort { get; set; }

        [JsonProperty("Description", NullValueHandling = NullValueHandling.Ignore)]
        public string description { get; set; }

        [JsonProperty("ReleaseNotes", NullValueHandling = NullValueHandling.Ignore)]
        public string releaseNotes { get; set; }
        /// <summary>
        /// A value type, so on write it is never dropped as null, and a missing or null key on read
        /// leaves it at 0.
        /// </summary>
        [JsonProperty("VersionCode", NullValueHandling = NullValueHandling.Ignore)]
        public int versionCode { get; set; }

        [JsonProperty("VersionName", NullValueHandling = NullValueHandling.Ignore)]
        public string versionName { get; set; }

        /// <summary>
        /// Each entry pairs a file name with its sha256 string; the list is null rather than empty
        /// when the key is absent.
        /// </summary>
        [JsonProperty("Files", NullValueHandling = NullValueHandling.Ignore)]
        public List<FileList> files { get; set; }

        /// <summary>
        /// Mapped from the "FWScripts" key even though the C# name is firmware; searching for the
        /// JSON key finds only this attribute.
        /// </summary>
        [JsonProperty("FWScripts", NullValueHandling = NullValueHandling.Ignore)]
        public FWScripts firmware { get; set; }
        /// <summary>
        /// The same VivoDescription type is used by FWManifest, so changing its keys affects both
        /// documents.
        /// </summary>
        [JsonProperty("VivoDescription", NullValueHandling = NullValueHandling.Ignore)]
        public VivoDescription VivoDescription { get; set; }

    }


    /// <summary>
    /// checkHash and checkFWVer stay false whenever their keys are absent or null; "fname" is the
    /// same key string used by FileList and Scripts.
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
    /// <summary>
    /// One file entry; sha256 keeps whatever string the JSON gives, and this type applies no format
    /// check.
    /// </summary>
    public class FileList
    {
        [JsonProperty("fname", NullValueHandling = NullValueHandling.Ignore)]
        public string filename { get; set; }

        [JsonProperty("sha256", NullValueHandling = NullValueHandling.Ignore)]
        public string sha256 { get; set; }
    }
    /// <summary>
    /// Four named entries are plain strings, kept apart from the Scripts list of full Scripts
    /// objects.
    /// </summary>
    public class FWScripts
    {
        [JsonProperty("StartScript", NullValueHandling = NullValueHandling.Ignore)]
        public string startscript { get; set; }

        [JsonProperty("BootloaderAScript", NullValueHandling = NullValueHandling.Ignore)]
        public string bootloaderAScript { get; set; }

        [JsonProperty("BootloaderBScript", NullValueHandling = NullValueHandling.Ignore)]
        public string bootloaderBScript { get; set; }

        [JsonProperty("MainFWScript", NullValueHandling = NullValueHandling.Ignore)]
        public string mainFWScript { get; set; }

        [JsonProperty("Scripts", NullValueHandling = NullValueHandling.Ignore)]
        public List<Scripts> scripts { get; set; }
    }
    /// <summary>
    /// One script entry in the package document. The enum properties carry no converter attribute
    /// here, and a missing or null key leaves each enum at its zero value.
    /// </summary>
    public class Scripts
    {
        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string name { get; set; }

        [JsonProperty("Description", NullValueHandling = NullValueHandling.Ignore)]
        public string description { get; set; }

        [JsonProperty("ScriptType", NullValueHandling = NullValueHandling.Ignore)]
        public SCRIPT_TYPE scriptType { get; set; }

        [JsonProperty("Type", NullValueHandling = NullValueHandling.Ignore)]
        public FIRMWARE_TYPE firmwareType { get; set; }

        [JsonProperty("fname", NullValueHandling = NullValueHandling.Ignore)]
        public string fname { get; set; }

        [JsonProperty("PID", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> PID { get; set; }

        /// <summary>
        /// Initialized to an empty string, so reading a document that omits the key or sets it to
        /// null still leaves a non-null value; on write it is emitted as "" rather than dropped,
        /// because Ignore drops only nulls.
        /// </summary>
        [JsonProperty("BypassWhenVersionStringMatch", NullValueHandling = NullValueHandling.Ignore)]
        public string bypassIfVersionContains { get; set; } = "";

        /// <summary>
        /// Unlike bypassIfVersionContains, the two bounds have no initializer, so they are null
        /// when absent and omitted again on write.
        /// </summary>
        [JsonProperty("BypassWhenVersionGreaterOrEqualTo", NullValueHandling = NullValueHandling.Ignore)]
        public string bypassIfVersionGreaterEqualThan { get; set; }


        [JsonProperty("BypassWhenVersionLessOrEqualTo", NullValueHandling = NullValueHandling.Ignore)]
        public string bypassIfVersionLessEqualThan { get; set; }

        [JsonProperty("VersionVerificationString", NullValueHandling = NullValueHandling.Ignore)]
        public string versionVerificationString { get; set; }

        /// <summary>
        /// Each entry pairs a SCRIPT_RESULT with a nextScript string; the list is null when the key
        /// is absent.
        /// </summary>
        [JsonProperty("ResultScripts", NullValueHandling = NullValueHandling.Ignore)]
        public List<ResultScripts> resultScripts { get; set; }
    }


    public class ResultScripts
    {
        [JsonProperty("Result", NullValueHandling = NullValueHandling.Ignore)]
        public SCRIPT_RESULT result { get; set; }

        [JsonProperty("NextScript", NullValueHandling = NullValueHandling.Ignore)]
        public string nextScript { get; set; }
    }

    /// <summary>
    /// Root of the manifest document, holding a target device, a production flag, messages and the
    /// FWScript list; isProduction and requireHIDMode stay false when their keys are absent.
    /// </summary>
    public class FWManifest
    {
        [JsonProperty("TargetDevice", NullValueHandling = NullValueHandling.Ignore)]
        public string targetDevice { get; set; }

        [JsonProperty("IsProduction", NullValueHandling = NullValueHandling.Ignore)]
        public bool isProduction { get; set; }

        [JsonProperty("Memo", NullValueHandling = NullValueHandling.Ignore)]
        public string memo { get; set; }


        [JsonProperty("StartScript", NullValueHandling = NullValueHandling.Ignore)]
        public string startscript { get; set; }

        [JsonProperty("BootloaderAScript", NullValueHandling = NullValueHandling.Ignore)]
        public string bootloaderAScript { get; set; }

        [JsonProperty("BootloaderBScript", NullValueHandling = NullValueHandling.Ignore)]
        public string bootloaderBScript { get; set; }

        /// <summary>
        /// K81Script exists only in the manifest; FWScripts has no matching key.
        /// </summary>
        [JsonProperty("K81Script", NullValueHandling = NullValueHandling.Ignore)]
        public string k81Script { get; set; }


        [JsonProperty("RequireHIDmode", NullValueHandling = NullValueHandling.Ignore)]
        public bool requireHIDMode { get; set; }

        /// <summary>
        /// A null list, not an empty one, results when the key is absent.
        /// </summary>
        [JsonProperty("RequiredPID", NullValueHandling = NullValueHandling.Ignore)]
        public List<int> requiredPID { get; set; }

        [JsonProperty("StartMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string startMessage { get; set; }

        [JsonProperty("CompleteSuccessMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string completedSuccessMessage { get; set; }

        [JsonProperty("CompleteFailMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string completedFailMessage { get; set; }

        [JsonProperty("Scripts", NullValueHandling = NullValueHandling.Ignore)]
        public List<FWScript> scripts { get; set; }

        [JsonProperty("VivoDescription", NullValueHandling = NullValueHandling.Ignore)]
        public VivoDescription VivoDescription { get; set; }

    }

    /// <summary>
    /// Manifest counterpart of Scripts. Its file key is "Filename" where Scripts uses "fname", its
    /// notes come from "Memo", and its results use FWOutcome, which adds a message.
    /// </summary>
    public class FWScript
    {
        [JsonProperty("ScriptName", NullValueHandling = NullValueHandling.Ignore)]
        public string scriptName { get; set; }

        [JsonProperty("Memo", NullValueHandling = NullValueHandling.Ignore)]
        public string notes { get; set; }

        [JsonProperty("ScriptType", NullValueHandling = NullValueHandling.Ignore)]
        public SCRIPT_TYPE scriptType { get; set; }

        [JsonProperty("Type", NullValueHandling = NullValueHandling.Ignore)]
        public FIRMWARE_TYPE firmwareType { get; set; }

        [JsonProperty("Filename", NullValueHandling = NullValueHandling.Ignore)]
        public string fileName { get; set; }

        [JsonProperty("RequiredPID", NullValueHandling = NullValueHandling.Ignore)]
        public List<int> requiredPID { get; set; }


        [JsonProperty("StartMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string startMessage { get; set; }

        /// <summary>
        /// Same empty-string default as in Scripts, so it is non-null after reading and written as
        /// "" unless null is assigned.
        /// </summary>
        [JsonProperty("BypassWhenVersionStringMatch", NullValueHandling = NullValueHandling.Ignore)]
        public string bypassIfVersionContains { get; set; } = "";

        [JsonProperty("BypassWhenVersionGreaterOrEqualTo", NullValueHandling = NullValueHandling.Ignore)]
        public string bypassIfVersionGreaterEqualThan { get; set; }

        [JsonProperty("BypassWhenVersionLessOrEqualTo", NullValueHandling = NullValueHandling.Ignore)]
        public string bypassIfVersionLessEqualThan { get; set; }

        [JsonProperty("VersionVerificationString", NullValueHandling = NullValueHandling.Ignore)]
        public string versionVerificationString { get; set; }

        [JsonProperty("ResultScripts", NullValueHandling = NullValueHandling.Ignore)]
        public List<FWOutcome> resultScripts { get; set; }

    }

    /// <summary>
    /// For one SCRIPT_RESULT, holds a message and a runScript string; its key is "RunScript" where
    /// ResultScripts uses "NextScript".
    /// </summary>
    public class FWOutcome
    {
        [JsonProperty("Result", NullValueHandling = NullValueHandling.Ignore)]
        public SCRIPT_RESULT result { get; set; }

        [JsonProperty("Message", NullValueHandling = NullValueHandling.Ignore)]
        public string message { get; set; }

        [JsonProperty("RunScript", NullValueHandling = NullValueHandling.Ignore)]
        public string runScript { get; set; }
    }
}
