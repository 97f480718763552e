/*
 * Declares data only: a firmware-stage enumeration nested in XamarinUpdate, and
 * XamarinManifestUpdate, a mutable holder whose public fields carry manifest, script, version and
 * status values. No methods here read or write them.
 */
namespace GardaTia
{
    public partial class MilaRex_device
    {
        public partial class XamarinUpdate
        {
            public enum FW_STAGE
            {
                FW_STAGE_ENTER_BOOTLOADER = 0,
                /// <summary>
                /// Each member is one more than the previous, so the values run 0, 1, 2.
                /// </summary>
                FW_STAGE_EXIT_BOOTLOADER = FW_STAGE_ENTER_BOOTLOADER + 1,
                FW_STAGE_ERROR = FW_STAGE_EXIT_BOOTLOADER + 1
            };
        }

        public class XamarinManifestUpdate
        {
            /// <summary>
            /// Only these three version strings start empty; the other strings and object
            /// references start null, the bools false and ADFState 0.
            /// </summary>
            public string ver1050VersionString = "";
            public string blVersionString = "";
            public string fwVersionString = "";
            public FWManifest manifest;
            public string manifestFilePath;
            public string ident;
            public FirmwareUpdateCallback callback;
            public bool bypassCheck;
            public string currentScript;
            public string modver;
            public string blver;
            public string fwver;
            public string ver1050;
            public string verdt;
            public bool forcenexdtload;
            public bool isBootloader;
            public bool failedFlag;
            public int ADFState;
            public bool isK81;
            public RETURN_CODE error;
            public FWScript script;
            public bool isFWScript;
            public bool isKB;
            public bool errorTriggered;
            public bool dtError;
        };
    }
}
