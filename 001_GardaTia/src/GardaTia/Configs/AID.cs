/*
 * Reads, writes, removes and verifies application entries on a reader, in either the contact or
 * the contactless (isCTLS) table, through IDT_Device.SharedController keyed by ident. GetAIDList
 * fetches the raw list from the device, works out each entry's name and hands it to GetAid, which
 * turns it into an AID whose Name and Value are hex strings. AddAIDS checks incoming entries
 * against the device list and writes only new ones through AddAID, while OverwriteAIDS and
 * RemoveAIDS loop over a list and stop as soon as Profile.checkVivoCancel reports a cancel. Each
 * device call is preceded by setting bypassCheck on the comm object from Profile.getComm. After
 * writing, AddAID reads the entry back and compares it, setting verifyWarning when the entry is
 * missing or differs.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GardaTia.Configs
{
    /// <summary>
    /// Serves both as the JSON record for one entry and as the object that runs the device
    /// operations. The methods never read this instance's Name or Value, only their parameters.
    /// </summary>
    public class AID
    {
        /// <summary>
        /// Required.Always makes Newtonsoft reject a JSON entry without this key. Name holds the
        /// hex of the identifier bytes, and Value holds the hex of the entry's re-encoded TLV data.
        /// </summary>
        [JsonProperty("name", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public String Name { get; set; }
        [JsonProperty("value", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public String Value { get; set; }

        /// <summary>
        /// Returns null on cancel, on an empty list, on a failed listing (after PrintError), or on
        /// a cancel between entries. Entries for which GetAid returns null are dropped, and the
        /// rest are sorted by Name.
        /// </summary>
        public List<AID> GetAIDList(Boolean isCTLS, String ident)
        {
            MilaRexComm comm = Profile.getComm(ident);
            byte[][] aa = null;
            RETURN_CODE rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            comm.bypassCheck = true;
            if (isCTLS)
            {
                rc = IDT_Device.SharedController.ctls_retrieveAIDList(ref aa, ident);
            }
            else
            {
                rc = IDT_Device.SharedController.emv_retrieveAIDList(ref aa, ident);
            }
            if (rc == RETURN_CODE.RETURN_CODE_CANCELED)
            {
                return null;
            }
            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (aa.Length == 0)
                {
                    return null;
                }
                else
                {
                    List<AID> aids = new List<AID>();
                    foreach (var item in aa)
                    {
                        byte[] name;
                        // Contactless list items are whole records, so the name is cut out of
                        // them. Contact items are already the name bytes, so GetAid queries the
                        // device for their data.
                        if (isCTLS)
                        {
                            name = GetAidNameCTLS(item);
                        }
                        else
                        {
                            name = item;
                        }
                        AID aid = GetAid(name, isCTLS, ident);
                        if (aid != null)
                        {
                            aids.Add(aid);
                        }
                        // The cancel check runs after each entry, so a cancel throws away every
                        // entry already read, not just the rest.
                        if (Profile.checkVivoCancel(comm))
                        {
                            return null;
                        }
                    }
                    return aids.OrderBy(o => o.Name).ToList();
                }
            }
            else
            {
                Error.PrintError(ident, "List " + GetName(isCTLS) + " failed", rc);
                return null;
            }
        }

        /// <summary>
        /// When the first byte is 0xDF or 0xFF, the bytes are taken as a complete record and no
        /// device call is made. The name length sits at index 6, shifted one place to index 7 for
        /// 0xDF, and the name bytes follow it. Example: first byte 0xFF and byte 6 = 5 gives five
        /// bytes copied from index 7. First byte 0xDF reads the length at index 7 and copies from
        /// index 8.
        /// </summary>
        public AID GetAid(byte[] name, Boolean isCTLS, String ident)
        {
            if (name[0] == 0xDF || name[0] == 0xFF)
            {
                int adjust = 0;
                if (name[0] == 0xDF) { adjust = 1; }
                int len = 0;

                len = name[6 + adjust];

                byte[] aidn = new byte[len];
                Array.Copy(name, 7 + adjust, aidn, 0, len);
                String aidname = Common.getHexStringFromBytes(aidn);
                AID output = new AID()
                {
                    Name = aidname,
                    Value = Common.getHexStringFromBytes(Common.encodeTags(Common.processTLVUnencrypted(name)))
                };
                IDT_Device.sendViVOConfigCallback(ident, GardaTia.Constants.DEVICE_LOG_PREFIX_SUCCESS + "Get " + GetName(isCTLS) + " " + Common.getHexStringFromBytes(aidn), RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                return output;
            }
            else
            {
                // Any other first byte means the bytes are the name itself, so the entry's data is
                // fetched from the device and Name is that hex.
                byte[] aa = null;
                RETURN_CODE rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                Profile.getComm(ident).bypassCheck = true;
                if (isCTLS)
                {
                    rc = IDT_Device.SharedController.ctls_retrieveApplicationData(name, ref aa, ident);
                }
                else
                {
                    rc = IDT_Device.SharedController.emv_retrieveApplicationData(name, ref aa, ident);
                }
                if (rc == RETURN_CODE.RETURN_CODE_CANCELED)
                {
                    return null;
                }
                if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    AID output = new AID()
                    {
                        Name = Common.getHexStringFromBytes(name),
                        Value = Common.getHexStringFromBytes(Common.encodeTags(Common.processTLVUnencrypted(aa)))
                    };
                    IDT_Device.sendViVOConfigCallback(ident, GardaTia.Constants.DEVICE_LOG_PREFIX_SUCCESS + "Get " + GetName(isCTLS) + " " + Common.getHexStringFromBytes(name), RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    return output;
                }
                else
                {
                    Error.PrintError(ident, "Get " + GetName(isCTLS) + " " + Common.getHexStringFromBytes(name), rc);
                    return null;
                }
            }
        }

        /// <summary>
        /// Uses the same offsets as GetAid's inline path, but applies the one-byte shift only for
        /// 0xDF. Any other first byte reads the length at index 6.
        /// </summary>
        private byte[] GetAidNameCTLS(byte[] tlv)
        {
            int adjust = 0;
            if (tlv[0] == 0xDF) { adjust = 1; }
            int len = tlv[6 + adjust];
            byte[] name = new byte[len];
            Array.Copy(tlv, 7 + adjust, name, 0, len);
            return name;
        }

        /// <summary>
        /// The contact table is cleared with one call. The contactless table is listed and its
        /// entries are removed one at a time, so a listing that returns null removes nothing.
        /// </summary>
        public void RemoveAllAID(Boolean isCTLS, String ident)
        {
            if (isCTLS)
            {
                RemoveAIDS(GetAIDList(isCTLS, ident), isCTLS, ident);
            }
            else
            {
                Profile.getComm(ident).bypassCheck = true;
                RETURN_CODE rc = IDT_Device.SharedController.emv_removeAllApplicationData(ident);
                // Cancel and disconnect end the call quietly, with no error printed.
                if (rc == RETURN_CODE.RETURN_CODE_CANCELED || rc == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
                {
                    return;
                }
                if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    IDT_Device.sendViVOConfigCallback(ident, GardaTia.Constants.DEVICE_LOG_PREFIX_SUCCESS + "Remove all AID Successful", RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                }
                else
                {
                    Error.PrintError(ident, "Remove all AID failed", rc);
                }
            }
        }

        /// <summary>
        /// Only entries not already on the device are written. Existing ones are skipped, not
        /// updated.
        /// </summary>
        public void AddAIDS(List<AID> aids, Boolean isCTLS, String ident)
        {

            byte[][] aa = null;
            RETURN_CODE rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            Profile.getComm(ident).bypassCheck = true;
            if (isCTLS)
            {
                rc = IDT_Device.SharedController.ctls_retrieveAIDList(ref aa, ident);
            }
            else
            {
                rc = IDT_Device.SharedController.emv_retrieveAIDList(ref aa, ident);
            }
            if (rc == RETURN_CODE.RETURN_CODE_CANCELED)
            {
                return;
            }
            // When no list came back at all, every entry is written through OverwriteAIDS with no
            // duplicate check.
            if (aa != null)
            {
                foreach (var item in aids)
                {
                    Boolean isDup = false;
                    for (int i = 0; i < aa.Length; i++)
                    {
                        String innerAid;
                        String config;
                        // For contactless entries, the comparison uses the name cut from the
                        // config's Value bytes, not item.Name. Contact entries compare the list
                        // item's hex with item.Name by exact string equality.
                        if (isCTLS)
                        {
                            innerAid = Common.getHexStringFromBytes(GetAidNameCTLS(aa[i]));
                            config = Common.getHexStringFromBytes(GetAidNameCTLS(Common.getByteArray(item.Value)));
                        }
                        else
                        {
                            innerAid = Common.getHexStringFromBytes(aa[i]);
                            config = item.Name;
                        }
                        if (innerAid == config)
                        {
                            isDup = true;
                            break;
                        }
                    }
                    if (!isDup)
                    {
                        AddAID(item, isCTLS, ident);
                    }
                    else
                    {
                        // A skipped duplicate still raises verifyWarning, so the run ends with a
                        // warning.
                        Profile.getComm(ident).verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, GardaTia.Constants.DEVICE_LOG_PREFIX_WARNING + GetName(isCTLS) + " " + item.Name + " already exist, skipped", RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    }
                }
            }
            else
            {
                OverwriteAIDS(aids, isCTLS, ident);
            }
        }

        /// <summary>
        /// Writes every entry with no duplicate check, pausing 200 ms between entries. With
        /// isVerify true, AddAID writes nothing and only reads each entry back to compare. A cancel
        /// is checked before each entry.
        /// </summary>
        public void OverwriteAIDS(List<AID> aids, Boolean isCTLS, String ident, Boolean isVerify = false)
        {
            MilaRexComm comm = Profile.getComm(ident);
            foreach (var item in aids)
            {
                if (Profile.checkVivoCancel(comm))
                {
                    return;
                }
                AddAID(item, isCTLS, ident, isVerify);
                Common.pause(200);
            }
        }

        /// <summary>
        /// A null list, such as a failed GetAIDList result, is ignored.
        /// </summary>
        public void RemoveAIDS(List<AID> aids, Boolean isCTLS, String ident)
        {
            if (aids == null)
            {
                return;
            }
            MilaRexComm comm = Profile.getComm(ident);
            foreach (var item in aids)
            {
                if (Profile.checkVivoCancel(comm))
                {
                    return;
                }
                RemoveAID(item, isCTLS, ident);
            }
        }

        /// <summary>
        /// An entry with a null Name or Value, or a missing comm for ident, is skipped without any
        /// message.
        /// </summary>
        public void AddAID(AID aid, Boolean isCTLS, String ident, Boolean isVerify = false)
        {

            if (aid == null || aid.Name == null || aid.Value == null)
            {
                return;
            }

            MilaRexComm comm = Profile.getComm(ident);
            if (comm == null)
            {
                return;
            }
            byte[] name = Common.getByteArray(aid.Name);
            byte[] data = Common.getByteArray(aid.Value);

            RETURN_CODE rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            if (!isVerify)
            {
                if (isCTLS)
                {
                    Profile.getComm(ident).bypassCheck = true;
                    // Contactless writes retry in a fixed order: the plain converted form first,
                    // then after 500 ms the plain form again. A malformed-data answer switches to
                    // the system form, in which ConvertTlvForInput drops extra tags. If the write
                    // still fails, it waits 100 ms and tries the plain form once more, then the
                    // system form on another malformed answer. That makes at most five calls, and
                    // only the first is checked for cancel before the shared check below.
                    rc = IDT_Device.SharedController.ctls_setApplicationData(ConvertTlvForInput(data, false), ident);
                    if (rc == RETURN_CODE.RETURN_CODE_CANCELED)
                    {
                        return;
                    }
                    if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        Common.pause(500);
                        Profile.getComm(ident).bypassCheck = true;
                        rc = IDT_Device.SharedController.ctls_setApplicationData(ConvertTlvForInput(data, false), ident);
                    }
                    if (rc == RETURN_CODE.RETURN_CODE_P2_MAL_FORMATTED_DATA)
                    {
                        Profile.getComm(ident).bypassCheck = true;
                        rc = IDT_Device.SharedController.ctls_setApplicationData(ConvertTlvForInput(data, true), ident);
                    }
                    if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        Common.pause(100);
                        Profile.getComm(ident).bypassCheck = true;
                        rc = IDT_Device.SharedController.ctls_setApplicationData(ConvertTlvForInput(data, false), ident);
                        if (rc == RETURN_CODE.RETURN_CODE_P2_MAL_FORMATTED_DATA)
                        {
                            Profile.getComm(ident).bypassCheck = true;
                            rc = IDT_Device.SharedController.ctls_setApplicationData(ConvertTlvForInput(data, true), ident);
                        }
                    }
                }
                else
                {
                    byte[] data2 = data;
                    // Only these two device types get the converted layout for contact writes.
                    // Others get the raw Value bytes, with one retry on failure.
                    if (comm.getDeviceType() == GardaTia.IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII ||
                        comm.getDeviceType() == GardaTia.IDT_DEVICE_Types.IDT_DEVICE_UNIMAG)
                    {
                        data2 = ConvertTlvForInput(data, false);
                    }
                    Profile.getComm(ident).bypassCheck = true;
                    rc = IDT_Device.SharedController.emv_setApplicationData(name, data2, ident);
                    if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        Profile.getComm(ident).bypassCheck = true;
                        rc = IDT_Device.SharedController.emv_setApplicationData(name, data2, ident);
                    }
                }

                // A cancel returns before the read-back, so no verification message is sent.
                if (rc == RETURN_CODE.RETURN_CODE_CANCELED)
                {
                    return;
                }
                if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    IDT_Device.sendViVOConfigCallback(ident, GardaTia.Constants.DEVICE_LOG_PREFIX_SUCCESS + "Save " + GetName(isCTLS) + " " + aid.Name, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                }
                else
                {
                    Error.PrintError(ident, "Save " + GetName(isCTLS) + " " + aid.Name, rc);
                }
            }

            String rangeChecking = " Contact ";
            if (isCTLS)
            {
                rangeChecking = " CTLS ";
            }

            // The read-back runs both after a write and in verify-only mode.
            byte[] result = null;
            Profile.getComm(ident).bypassCheck = true;
            if (isCTLS)
            {
                rc = IDT_Device.SharedController.ctls_retrieveApplicationData(name, ref result, ident);
            }
            else
            {
                rc = IDT_Device.SharedController.emv_retrieveApplicationData(name, ref result, ident);
            }
            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // The stored bytes are compared against the original Value, not the converted form
                // sent for contactless. A result of 1 is a full match. Any other positive result
                // is reported as a match where the device returned extra tags. Zero or below
                // counts as different data.
                int compareResult = Common.compareTLV(Common.getByteArray(aid.Value), result, false);
                if (compareResult > 0)
                {
                    if (compareResult == 1)
                    {
                        IDT_Device.sendViVOConfigCallback(ident, "ViVOconfig > Verfied" + rangeChecking + "AID " + aid.Name, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    }
                    else
                    {
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                            "Verified with warning: Tags verified, but FW returning additional tags in config file for " + rangeChecking + "AID " + aid.Name, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    }
                }
                else
                {
                    comm.verifyWarning = true;
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                        "Verification Failed: Different data for " + rangeChecking + "AID " + aid.Name, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                }
            }
            else
            {
                comm.verifyWarning = true;
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                    "Verification Failed: Missing " + rangeChecking + "AID " + aid.Name, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
            }
        }

        /// <summary>
        /// Rebuilds the TLV when it contains FFE4 (or DFEE2D). That tag comes first with length 01
        /// and its value, then 9F06 with its length worked out from the hex, then the remaining
        /// tags re-encoded. Example: 9F06 value "A1B2C3" is 6 hex characters, so lastlen is 3,
        /// written as "03". Input with neither tag is returned unchanged.
        /// </summary>
        private byte[] ConvertTlvForInput(byte[] tlv, Boolean system)
        {
            var temp = Common.processTLVUnencrypted(tlv);
            byte[] res = tlv;
            String iccplus = "";
            if (temp.ContainsKey("FFE4"))
            {
                iccplus = temp["FFE4"];
                temp.Remove("FFE4");
                String last = temp["9F06"];
                temp.Remove("9F06");
                String lastlen = ((last.Length / 2).ToString("x2"));
                // The system form also drops FFE0 and FFE2 before re-encoding.
                if (system)
                {
                    temp.Remove("FFE0");
                    temp.Remove("FFE2");
                }
                res = Common.getByteArray(
                    string.Format("ffe401{0}9f06{1}{2}{3}", iccplus, lastlen, last, Common.getHexStringFromBytes(Common.encodeTags(temp))));
            }
            if (temp.ContainsKey("DFEE2D"))
            {
                iccplus = temp["DFEE2D"];
                temp.Remove("DFEE2D");
                String last = temp["9F06"];
                temp.Remove("9F06");
                String lastlen = ((last.Length / 2).ToString("x2"));
                // Same as the FFE4 case, except that the system form drops DFEE4A and DFEE4C.
                if (system)
                {
                    temp.Remove("DFEE4A");
                    temp.Remove("DFEE4C");
                }
                res = Common.getByteArray(
                    string.Format("dfee2d01{0}9f06{1}{2}{3}", iccplus, lastlen, last, Common.getHexStringFromBytes(Common.encodeTags(temp))));
            }
            return res;
        }

        /// <summary>
        /// The name is turned from hex back to bytes and removed from the selected table. A cancel
        /// or disconnect ends the call quietly.
        /// </summary>
        public void RemoveAID(AID aid, Boolean isCTLS, String ident)
        {

            byte[] name = Common.getByteArray(aid.Name);

            RETURN_CODE rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            Profile.getComm(ident).bypassCheck = true;
            if (isCTLS)
            {
                rc = IDT_Device.SharedController.ctls_removeApplicationData(name, ident);
            }
            else
            {
                rc = IDT_Device.SharedController.emv_removeApplicationData(name, ident);
            }
            if (rc == RETURN_CODE.RETURN_CODE_CANCELED || rc == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
            {
                return;
            }
            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Remove " + GetName(isCTLS) + " " + aid.Name, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
            }
            else
            {
                Error.PrintError(ident, "Remove " + GetName(isCTLS) + " " + aid.Name, rc);
            }
        }

        /// <summary>
        /// Builds the label used in every log message: "CTLS AID" or "Contact AID".
        /// </summary>
        private String GetName(Boolean isCTLS)
        {
            return (isCTLS ? "CTLS" : "Contact") + " AID";
        }
    }
}
