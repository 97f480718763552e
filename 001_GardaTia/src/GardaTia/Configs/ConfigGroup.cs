/*
 * Reads, writes, removes and verifies a reader's configuration groups. Each group is TLV data
 * whose group number sits in tag FFE4 or DFEE2D; that number is kept apart in Group, and the
 * remaining tags are re-encoded as a hex string in Data. Reads go through the shared controller,
 * parse each block with processTLVUnencrypted and strip the group tags. Writes prepend the group
 * tag in whichever form isNewTags reports for the terminal data, then read the group back through
 * GetConfigGroup to verify it. Group 0 stands for the terminal data and uses separate controller
 * calls. Outcomes go out through sendViVOConfigCallback and Error.PrintError, and most warnings
 * also set the connection's verifyWarning flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GardaTia.Configs
{
    public class ConfigGroup
    {
        /// <summary>
        /// Group number taken from the FFE4 or DFEE2D tag; 0 means the terminal data rather than a
        /// numbered group.
        /// </summary>
        [JsonProperty("group", NullValueHandling = NullValueHandling.Ignore)]
        public int Group { get; set; }

        /// <summary>
        /// Remaining TLV of the group as a hex string with the group tags removed; AddConfigGroup
        /// writes nothing when this is null or empty.
        /// </summary>
        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public string Data { get; set; }

        /// <summary>
        /// Returns 15 for the device type checked below, 20 for any other type, and 0 when no
        /// connection exists for ident.
        /// </summary>
        private int NumOfGroups(string ident)
        {
            MilaRexComm comm = Profile.getComm(ident);
            if (comm == null) return 0;
            if(comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_DYNAPROMINI)
            {
                return 15;
            }
            return 20;
        }

        public List<ConfigGroup> GetConfigGroupListV1(string ident)
        {
            // The bypassCheck flag is set anew before every controller call in these files; keep
            // that pairing when adding calls.
            byte[][] cgList = null;

            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rt = IDT_Device.SharedController.ctls_getAllConfigurationGroups(ref cgList, ident);
            // Returns null on failure and also when the reader reports no groups, so callers never
            // receive an empty list.
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (cgList != null && cgList.Count() > 0)
                {
                    List<ConfigGroup> ConfigGroups = new List<ConfigGroup>();
                    foreach (byte[] bb in cgList)
                    {
                        ConfigGroup cg = new ConfigGroup();
                        Dictionary<string, string> cgTLV = Common.processTLVUnencrypted(bb, false);
                        // If a block carries both group tags, DFEE2D is read second and wins. A
                        // value such as "0A" parses as 10, and a block with neither tag keeps
                        // Group 0.
                        if (cgTLV.ContainsKey("FFE4"))
                        {
                            cg.Group = Convert.ToInt32(cgTLV["FFE4"], 16);
                            // Group tags are removed so Data holds only the group's settings.
                            cgTLV.Remove("FFE4");
                        }
                        if (cgTLV.ContainsKey("DFEE2D"))
                        {
                            cg.Group = Convert.ToInt32(cgTLV["DFEE2D"], 16);
                            cgTLV.Remove("DFEE2D");
                        }
                        // The settings that remain are re-encoded to TLV bytes and then to hex so
                        // they can be stored as a JSON string.
                        cg.Data = Common.getHexStringFromBytes(Common.encodeTags(cgTLV));
                        ConfigGroups.Add(cg);
                    }

                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Get all Configuration Groups", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                    return ConfigGroups;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                Error.PrintError(ident, "Get all Configuration Groups failed", rt);
                return null;
            }
        }

        public List<ConfigGroup> GetConfigGroupList(string ident)
        {
            // Public entry point that delegates to the V1 implementation.
            return GetConfigGroupListV1(ident);
        }

        public ConfigGroup GetConfigGroup(int group, string ident)
        {
            ConfigGroup cg = new ConfigGroup();
            byte[] cgData = null;
            RETURN_CODE rt;

            // Group 0 reads the terminal data; any other number reads that numbered group.
            if(group == 0)
            {
                Profile.getComm(ident).bypassCheck = true;
                rt = IDT_Device.SharedController.ctls_retrieveTerminalData(ref cgData, ident);
            }
            else
            {
                Profile.getComm(ident).bypassCheck = true;
                rt = IDT_Device.SharedController.ctls_getConfigurationGroup(group, ref cgData, ident);
            }

            // This return code is reported as a missing-group warning instead of an error, and the
            // method returns null.
            if ((int)rt == 0x0D05)
            {
                Profile.getComm(ident).verifyWarning = true;
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + " No Configuration Group " + group + " found", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                return null;
            }

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (cgData != null && cgData.Count() > 0)
                {
                    Dictionary<string, string> cgTLV = Common.processTLVUnencrypted(cgData, false);
                    // Group tags are stripped so that Data from here compares directly with the
                    // stripped reference that AddConfigGroup verifies against.
                    cgTLV.Remove("FFE4");
                    cgTLV.Remove("DFEE2D");
                    // A block that held nothing but group tags counts as absent and yields null.
                    if (cgTLV.Count == 0) return null;

                    // Group is set from the argument, not from the tags read back.
                    cg.Group = group;
                    cg.Data = Common.getHexStringFromBytes(Common.encodeTags(cgTLV));

                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Get Configuration Group " + group, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                    return cg;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                Error.PrintError(ident, "Get Configuration Group " + group + " failed", rt);
                return null;
            }
        }

        /// <summary>
        /// Remove all Configuration Groups from Device.
        /// </summary>
        public void RemoveAllConfigGroups(string ident)
        {
            // Delegates to the V1 implementation.
            RemoveAllConfigGroupsV1(ident);
        }

        /// <summary>
        /// Reads the full group list, then removes each group one call at a time through
        /// RemoveConfigGroup. Nothing is reported when the list is empty.
        /// </summary>
        public void RemoveAllConfigGroupsV1(string ident)
        {
            byte[][] raw = null;
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rt = IDT_Device.SharedController.ctls_getAllConfigurationGroups(ref raw, ident);

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (raw != null && raw.Length > 0)
                {
                    foreach (byte[] bb in raw)
                    {
                        Dictionary<string, string> cgTLV = Common.processTLVUnencrypted(bb, false);
                        int cgg = 0;
                        if (cgTLV.ContainsKey("FFE4"))
                        {
                            cgg = Convert.ToInt32(cgTLV["FFE4"], 16);
                        }
                        if (cgTLV.ContainsKey("DFEE2D"))
                        {
                            cgg = Convert.ToInt32(cgTLV["DFEE2D"], 16);
                        }
                        // Entries without a group tag, or with group 0, are skipped, so the
                        // terminal data is never removed here.
                        if (cgg != 0)
                        {
                            RemoveConfigGroup(cgg, ident);
                        }
                    }
                }
            }
            else
            {
                // This particular failure code ends the method silently instead of printing an
                // error.
                if((int)rt == 0x0D60)
                {
                    return;
                }
                Error.PrintError(ident, "Remove all Configuration Groups failed", rt);
            }
        }

        /// <summary>
        /// Chooses the tag format for writes. It returns true when the terminal data contains
        /// DFEE2D in either letter case, and false when that tag is absent or the terminal data
        /// cannot be read.
        /// </summary>
        public bool isNewTags(string ident)
        {
            byte[] data = null;
            Profile.getComm(ident).bypassCheck = true;
            if(IDT_Device.SharedController.ctls_retrieveTerminalData(ref data, ident) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return false;
            }

            if (data == null || data.Length == 0) return false;

            Dictionary<string, string> tags = Common.processTLVUnencrypted(data, false);
            if (tags.ContainsKey("DFEE2D")) return true;
            if (tags.ContainsKey("dfee2d")) return true;
            return false;
        }

        /// <summary>
        /// Overwrite existing Configuration Groups with new Configuration Groups.
        /// </summary>
        public void OverwriteConfigGroups(List<ConfigGroup> cgs, string ident, bool isVerify = false, bool ignoreDFED22 = false, bool ignore9F1E = false)
        {
            // The tag format is read once and reused for every group. Each group is written even
            // if it already exists, unlike in AddConfigGroupsV1.
            bool isNewReaderTags = isNewTags(ident);

            foreach (ConfigGroup cg in cgs)
            {
                AddConfigGroup(cg, ident, isNewReaderTags, isVerify, ignoreDFED22, ignore9F1E);
            }
        }

        /// <summary>
        /// Remove a list of Configuration Groups.
        /// </summary>
        public void RemoveConfigGroups(List<ConfigGroup> cgs, string ident)
        {
            // Only each group's number is used; Data is ignored, and entries with group 0 are
            // skipped by RemoveConfigGroup.
            foreach (ConfigGroup cg in cgs)
            {
                RemoveConfigGroup(cg.Group, ident);
            }
        }

        /// <summary>
        /// Add or overwrite a Configuration Group.
        /// </summary>
        public void AddConfigGroup(ConfigGroup cg, string ident, bool isNewTag, bool isVerify, bool ignoreDFED22, bool ignore9F1E)
        {
            // Writes one group in up to two candidate encodings and then verifies it by reading it
            // back. With isVerify true, the write is skipped and only verification runs.
            if (cg.Data == null || cg.Data.Length == 0)
            {
                return;
            }

            int group = cg.Group;
            byte[] cgDataSensitive = null;
            byte[] cgData = null;

            // cgwData is converted to the reader's tag format. The tags set below is parsed from
            // the unconverted Data, which gives two candidate payloads.
            byte[] cgwData = Common.getByteArray(cg.Data);
            if (isNewTag)
            {
                cgwData = Common.updateTags_Old_To_New(cgwData);
            }
            else
            {
                cgwData = Common.updateTags_New_To_Old(cgwData);
            }
            Dictionary<string, string> tagsSensitive = Common.processTLVUnencrypted(cgwData, false);

            Dictionary<string, string> tags = Common.processTLVUnencrypted(Common.getByteArray(cg.Data), false);
            
            // Besides the group tags, the converted set drops these tags. It serves as the
            // fallback payload and as the reference that the read-back is compared against.
            tagsSensitive.Remove("DFEE15");
            tagsSensitive.Remove("DFEE16");
            tagsSensitive.Remove("DFEE17");
            tagsSensitive.Remove("DFEE18");
            tagsSensitive.Remove("DFEE1B");
            tagsSensitive.Remove("DFEE1E");
            tagsSensitive.Remove("DFEE1F");
            tagsSensitive.Remove("DFEE20");
            tagsSensitive.Remove("DFEE21");
            tagsSensitive.Remove("DFEE22");
            tagsSensitive.Remove("DF891B");

            MilaRexComm comm = Profile.getComm(ident);
            if (comm == null) return;

            // Group tags are removed from both sets so that the header added below is the only
            // group tag sent.
            tagsSensitive.Remove("DFEE2D");
            tagsSensitive.Remove("FFE4");
            tags.Remove("DFEE2D");
            tags.Remove("FFE4");
            tags.Remove("DF891B");

            if (group != 0)
            {
                if (isNewTag)
                {
                    // The header is the tag, a length of 01, then the group as two hex digits.
                    // Group 5 gives DFEE2D0105, or FFE40105 in the older format.
                    cgDataSensitive = Common.combineByteArrays(Common.getByteArray("DFEE2D01" + group.ToString("x2")), Common.encodeTags(tagsSensitive));
                    cgData = Common.combineByteArrays(Common.getByteArray("DFEE2D01" + group.ToString("x2")), Common.encodeTags(tags));
                }
                else
                {
                    cgDataSensitive = Common.combineByteArrays(Common.getByteArray("FFE401" + group.ToString("x2")), Common.encodeTags(tagsSensitive));
                    cgData = Common.combineByteArrays(Common.getByteArray("FFE401" + group.ToString("x2")), Common.encodeTags(tags));
                }
            }
            else
            {
                // Terminal Config
                cgDataSensitive = Common.encodeTags(tagsSensitive);
                cgData = Common.encodeTags(tags);
            }

            if (!isVerify)
            {
                byte[] returnTags = null;
                byte[] updatedTags = null;

                RETURN_CODE rt;
                // The unconverted payload is tried first; only when the reader rejects it is the
                // converted, reduced payload sent.
                if (group == 0)
                {
                    Profile.getComm(ident).bypassCheck = true;
                    rt = IDT_Device.SharedController.ctls_trySetTerminalData(cgData, ref returnTags, ref updatedTags, ident);
                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        Profile.getComm(ident).bypassCheck = true;
                        rt = IDT_Device.SharedController.ctls_trySetTerminalData(cgDataSensitive, ref returnTags, ref updatedTags, ident);
                    }
                }
                else
                {
                    Profile.getComm(ident).bypassCheck = true;
                    rt = IDT_Device.SharedController.ctls_setConfigurationGroup(cgData, ident);
                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        Profile.getComm(ident).bypassCheck = true;
                        rt = IDT_Device.SharedController.ctls_setConfigurationGroup(cgDataSensitive, ident);
                    }
                }

                if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // returnTags and updatedTags are filled only by the terminal-data call, so
                    // numbered groups never raise these two warnings.
                    if (returnTags != null && returnTags.Length > 0)
                    {
                        Profile.getComm(ident).verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "The following TLV were rejected by firmware: " + Common.getHexStringFromBytes(returnTags), RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                    }

                    if(updatedTags != null && updatedTags.Length > 0)
                    {
                        Profile.getComm(ident).verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "The following TLV are the updated values from a previous format: " + Common.getHexStringFromBytes(updatedTags), RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                    }

                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Save Configuration Group " + group, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
                else
                {
                    Error.PrintError(ident, "Save Configuration Group " + group + " failed", rt);
                }
            }

            // Verification runs even when the write failed. GetConfigGroup strips the group tags,
            // which matches the stripped reference built below.
            ConfigGroup readerCG = GetConfigGroup(group, ident);
            if (readerCG == null)
            {
                comm.verifyWarning = true;
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verification Failed: Missing Configuration Group " + group, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                return;
            }

            if (readerCG.Data == null || readerCG.Data.Length == 0)
            {
                comm.verifyWarning = true;
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verification Failed: Missing Configuration Group " + group, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                return;
            }

            byte[] cgDataNacked = Common.encodeTags(tagsSensitive);

            byte[] readerData = Common.getByteArray(readerCG.Data);
            // The code treats the result as follows: 1 means verified, above 1 means verified but
            // the reader returned extra tags, 0 triggers a retry with the four extra flags set,
            // and anything else is a mismatch.
            int compareResults = Common.compareTLV(readerData, cgDataNacked);
            
            if (compareResults == 0)
            {
                compareResults = Common.compareTLV(readerData, cgDataNacked, true, true, true, true);
            }

            // This fallback re-reads the raw group with its tags included and accepts an exact hex
            // match with either payload that was built. It also runs for results above 1, turning
            // them into a plain verified result when it matches.
            if (compareResults != 1)
            {
                // Second verification after compareTLV fails
                byte[] extraData = null;
                comm.bypassCheck = true;
                IDT_Device.SharedController.ctls_getConfigurationGroup(group, ref extraData, ident);
                if (extraData != null && extraData.Length > 0 && cgData != null && cgData.Length > 0 && Common.getHexStringFromBytes(extraData).Equals(Common.getHexStringFromBytes(cgData)))
                {
                    compareResults = 1;
                }
                if (compareResults != 1 && extraData != null && extraData.Length > 0 && cgDataSensitive != null && cgDataSensitive.Length > 0 && Common.getHexStringFromBytes(extraData).Equals(Common.getHexStringFromBytes(cgDataSensitive)))
                {
                    compareResults = 1;
                }
            }

            if (compareResults > 0)
            {
                if (compareResults == 1)
                {
                    IDT_Device.sendViVOConfigCallback(ident, "ViVOconfig > Verified Configuration Group " + group, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
                else
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verified with warning: Tags verified, but FW returning additional tags for " + group, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
            }
            else
            {
                comm.verifyWarning = true;
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verification Failed: Data Mismatch in Configuration Group " + group, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
            }
        }

        /// <summary>
        /// Remove Configuration Group
        /// </summary>
        public void RemoveConfigGroup(int group, string ident)
        {
            // Ignore Terminal Group
            if (group == 0)
            {
                return;
            }

            // Group 0 has already returned above, so only numbered groups reach the controller.
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rt = IDT_Device.SharedController.ctls_removeConfigurationGroup(group, ident);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Remove Configuration Group " + group, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
            }
            else
            {
                // This code is checked before the switch and ends with a warning, so it never
                // reaches the clearing fallback below.
                if ((int)rt == 0x0D05)
                {
                    Profile.getComm(ident).verifyWarning = true;
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + " Not allowed to remove Configuration Group " + group, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                    return;
                }

                switch (rt)
                {
                    // When removal is refused or finds no data, the group is written instead with
                    // a payload holding only its group tag. The DFEE2D form is tried first and
                    // then FFE4; group 3 gives DFEE2D0103, then FFE40103.
                    case RETURN_CODE.RETURN_CODE_NOT_ALLOWED:
                    case RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE:
                        MilaRexComm comm = Profile.getComm(ident);
                        if (comm == null) return;

                        byte[] cgDataClean = Common.getByteArray("DFEE2D01" + group.ToString("x2"));

                        Profile.getComm(ident).bypassCheck = true;
                        rt = IDT_Device.SharedController.ctls_setConfigurationGroup(cgDataClean, ident);
                        if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Clear Configuration Group " + group, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                        }
                        else
                        {
                            cgDataClean = Common.getByteArray("FFE401" + group.ToString("x2"));

                            Profile.getComm(ident).bypassCheck = true;
                            rt = IDT_Device.SharedController.ctls_setConfigurationGroup(cgDataClean, ident);
                            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            {
                                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Clear Configuration Group " + group, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                            }
                            else
                            {
                                Error.PrintError(ident, "Clear Configuration Group " + group + " failed", rt);
                            }
                        }

                        
                        break;
                    default:
                        Error.PrintError(ident, "Remove Configuration Group " + group + " failed", rt);
                        break;
                }
            }
        }

        /// <summary>
        /// Adds only groups that are not already on the reader. A group already present is skipped
        /// with a warning rather than overwritten, and nothing is added when the group list cannot
        /// be read.
        /// </summary>
        public void AddConfigGroupsV1(List<ConfigGroup> cgs, string ident)
        {
            byte[][] cgList = null;

            if (Profile.getComm(ident) == null) return;

            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rt = IDT_Device.SharedController.ctls_getAllConfigurationGroups(ref cgList, ident);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                List<int> installedCG = new List<int>();
                if (cgList != null && cgList.Count() > 0)
                {
                    foreach (byte[] bb in cgList)
                    {
                        Dictionary<string, string> cgTLV = Common.processTLVUnencrypted(bb, false);
                        if (cgTLV.ContainsKey("FFE4"))
                        {
                            // Numbers from both group tags are collected; a block carrying both
                            // tags adds its number twice, which does not change the lookup below.
                            installedCG.Add(Convert.ToInt32(cgTLV["FFE4"], 16));
                        }
                        if (cgTLV.ContainsKey("DFEE2D"))
                        {
                            installedCG.Add(Convert.ToInt32(cgTLV["DFEE2D"], 16));
                        }
                    }
                }

                // Writes use the detected tag format, and each write is followed by verification.
                bool isNewReaderTags = isNewTags(ident);

                foreach (ConfigGroup cg in cgs)
                {
                    if (installedCG.IndexOf(cg.Group) == -1)
                    {
                        AddConfigGroup(cg, ident, isNewReaderTags, false, false, false);
                    }
                    else
                    {
                        Profile.getComm(ident).verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + cg.Group + " already exist, skipped", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                    }
                }
            }
            else
            {
                Error.PrintError(ident, "Save Configuration Groups failed", rt);
            }
        }
    }
}
