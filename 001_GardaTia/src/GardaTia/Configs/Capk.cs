/*
 * Reads, writes, removes and checks public-key records held by a card reader, in a contact set or
 * a contactless set picked by the isCTLS flag on every method. Each record moves as one byte block
 * through IDT_Device.SharedController and is kept here as hex strings cut into fixed fields.
 * GetCapkList fetches the list of names, then calls GetCapk for each one, which normalizes the raw
 * block with CheckCapkString and slices it into a Capk. AddCAPKS and OverwriteCAPKS feed AddCAPK,
 * which writes a record, retries with the modulus length bytes swapped, then reads it back to
 * compare. Outcomes are reported through config callbacks or Error.PrintError.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GardaTia.Configs
{
    /// <summary>
    /// Serves both as the JSON shape of one key record, with every field a hex string, and as the
    /// helper whose methods talk to the device; the methods read no instance fields, so any
    /// instance can run them.
    /// </summary>
    public class Capk
    {
        #region PROPERTIES
        /// <summary>
        /// Name is the 6-byte key name as 12 hex characters, as GetCapkList cuts it from the device
        /// list. DisallowNull lets JSON omit a field but rejects an explicit null, and Ignore
        /// leaves null fields out when writing.
        /// </summary>
        [JsonProperty("name", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        /// <summary>
        /// Hex widths follow the slices in GetCapk: 2 characters here and for EncryptionAlgorithm,
        /// 40 for HashValue, 8 for Exponent and 4 for ModulusLength.
        /// </summary>
        [JsonProperty("hash_algorithm", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string HashAlgorithm { get; set; }
        [JsonProperty("encryption_algorithm", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string EncryptionAlgorithm { get; set; }
        [JsonProperty("hash_value", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string HashValue { get; set; }
        [JsonProperty("exponent", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Exponent { get; set; }
        /// <summary>
        /// Holds the two length bytes in whatever order the device used; AddCAPK may rewrite this
        /// in place to the order it sends for each set.
        /// </summary>
        [JsonProperty("modulus_length", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string ModulusLength { get; set; }
        [JsonProperty("modulus", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Modulus { get; set; }
        #endregion

        #region CAPK OPERATION
        /// <summary>
        /// Returns the keys of one set sorted by Name, or null on disconnect, on cancel, on an
        /// empty list (after a warning) or on a failed listing. Each name costs one more device
        /// read through GetCapk, and names whose read fails are left out instead of failing the
        /// whole call.
        /// </summary>
        public List<Capk> GetCapkList(bool isCTLS, string ident)
        {
            MilaRexComm comm = Profile.getComm(ident);
            byte[] capk_list = null;
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_ERR_OTHER;
            // bypassCheck is set on the comm object immediately before every controller call in
            // this class.
            Profile.getComm(ident).bypassCheck = true;
            if (isCTLS)
            {
                rt = IDT_Device.SharedController.ctls_retrieveCAPKList(ref capk_list, ident);
            }
            else
            {
                rt = IDT_Device.SharedController.emv_retrieveCAPKList(ref capk_list, ident);
            }

            if (rt == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
            {
                return null;
            }
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (capk_list.Length > 0)
                {
                    List<Capk> capks = new List<Capk>();
                    // The list is a run of 6-byte names, so a 12-byte list yields two names, taken
                    // at offsets 0 and 6.
                    for (int i = 0; i < capk_list.Length; i = i + 6)
                    {
                        byte[] name = { capk_list[i], capk_list[i + 1], capk_list[i + 2], capk_list[i + 3], capk_list[i + 4], capk_list[i + 5] };
                        Capk capk = GetCapk(name, isCTLS, ident);
                        if (capk != null)
                        {
                            capks.Add(capk);
                        }
                        // Cancel is checked after each name, so a cancelled run throws away the
                        // names gathered so far and returns null.
                        if (Profile.checkVivoCancel(comm))
                        {
                            return null;
                        }
                    }
                    // OrderBy uses the default string comparer on the hex names.
                    return capks.OrderBy(o => o.Name).ToList();
                }
                else
                {
                    // An empty list counts as a warning, not an error: verifyWarning is raised and
                    // null returned.
                    Profile.getComm(ident).verifyWarning = true;
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "No " + GetName(isCTLS) + " found", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
            }
            else
            {
                Error.PrintError(ident, "List " + GetName(isCTLS) + " failed", rt);
            }
            return null;
        }

        /// <summary>
        /// Reads one key by its 6-byte name and slices the normalized hex into fields; returns null
        /// on disconnect, on a block CheckCapkString rejects, or on a failed read, reporting the
        /// last two.
        /// </summary>
        public Configs.Capk GetCapk(byte[] name, bool isCTLS, string ident)
        {
            byte[] capk_value = null;
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_ERR_OTHER;
            Profile.getComm(ident).bypassCheck = true;
            if (isCTLS)
            {
                rt = IDT_Device.SharedController.ctls_retrieveCAPK(name, ref capk_value, ident);
            }
            else
            {
                rt = IDT_Device.SharedController.emv_retrieveCAPK(name, ref capk_value, ident);
            }
            if (rt == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
            {
                return null;
            }
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                string nameHex = Common.getHexStringFromBytes(name);
                string capkString = CheckCapkString(nameHex, capk_value);
                if (capkString == null)
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_FAILED + "Incorrect CAPK format when trying to parse CAPK data.", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                    return null;
                }
                // Hex characters 52 to 55 are the two modulus length bytes. Only one of them
                // becomes the byte count: the first, or the second when the first is zero. Bytes
                // 00 90 and 90 00 both give 144, so the modulus is 288 hex characters from offset
                // 56.
                byte[] modulusLength = Common.getByteArray(capkString.Substring(52, 4));
                int length = modulusLength[0];
                if (length == 0)
                {
                    length = modulusLength[1];
                }
                Configs.Capk capk = new Configs.Capk
                {
                    Name = nameHex,
                    HashAlgorithm = capkString.Substring(0, 2),
                    EncryptionAlgorithm = capkString.Substring(2, 2),
                    HashValue = capkString.Substring(4, 40),
                    Exponent = capkString.Substring(44, 8),
                    ModulusLength = Common.getHexStringFromBytes(modulusLength),
                    Modulus = capkString.Substring(56, length * 2),
                };
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Get " + GetName(isCTLS) + " " + Common.getHexStringFromBytes(name), RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);

                return capk;
            }
            Error.PrintError(ident, "Get " + GetName(isCTLS) + " " + Common.getHexStringFromBytes(name), rt);
            return null;
        }

        /// <summary>
        /// Returns the block as hex starting at the hash algorithm byte, or null when no layout
        /// fits. A plain block has a 28-byte header (hash and encryption algorithm bytes, 20-byte
        /// hash, 4-byte exponent, 2-byte length) before the modulus; a block that also leads with
        /// the 6-byte name has a 34-byte header. Length checks in both byte orders come first, and
        /// the hash is recomputed only when none match.
        /// </summary>
        private string CheckCapkString(string name, byte[] capk)
        {
            // Blocks under 28 bytes cannot hold the plain header.
            if (capk.Length < 28)
            {
                return null;
            }
            string capkHex = Common.getHexStringFromBytes(capk);
            // Length stored low byte first: a 156-byte block with bytes 26 and 27 equal to 80 and
            // 00 reads as 128, which matches the 128 bytes after the header, so it passes.
            if ((capk[27] << 8 | capk[26]) == capk.Length - 28)
            {
                return capkHex;
            }
            if ((capk[26] << 8 | capk[27]) == capk.Length - 28)
            {
                return capkHex;
            }
            // Same check with the 6-byte name in front, so the header ends at byte 34 and the
            // returned hex drops the first 12 characters.
            if ((capk[33] << 8 | capk[32]) == capk.Length - 34)
            {
                return capkHex.Substring(12);
            }
            // When no length matches and the hash algorithm byte is 01, the stored hash is checked
            // instead: SHA-1 over name, modulus and exponent, with the modulus cut using the
            // low-byte-first length.
            if (capkHex.Substring(0, 2) == "01")
            {
                string modulus = capkHex.Substring(56, (capk[27] << 8 | capk[26]) * 2);
                // The 4 exponent bytes become minimal hex, then are padded to even length: 00 00
                // 00 03 gives 03, and 00 01 00 01 gives 10001, padded to 010001.
                string exponent = string.Format("{0:x2}", capk[22] << 24 | capk[23] << 16 | capk[24] << 8 | capk[25]);
                if (exponent.Length % 2 == 1)
                {
                    exponent = "0" + exponent;
                }
                if (Hash(name + modulus + exponent) == capkHex.Substring(4, 40))
                {
                    return capkHex;
                }
            }
            // Same hash check for a block that leads with the name, with every offset moved 6
            // bytes (12 hex characters) along.
            if (capkHex.Substring(12, 2) == "01")
            {
                string modulus = capkHex.Substring(68, (capk[33] << 8 | capk[32]) * 2);
                string exponent = string.Format("{0:x2}", capk[28] << 24 | capk[29] << 16 | capk[30] << 8 | capk[31]);
                if (exponent.Length % 2 == 1)
                {
                    exponent = "0" + exponent;
                }
                if (Hash(name + modulus + exponent) == capkHex.Substring(16, 40))
                {
                    return capkHex.Substring(12);
                }
            }
            return null;
        }

        /// <summary>
        /// Passes the hex input through Common.getByteArray, hashes the bytes with SHA-1 and
        /// returns 40 lowercase hex characters, compared by CheckCapkString against the
        /// 40-character hash field.
        /// </summary>
        private string Hash(string input)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Common.getByteArray(input));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Clears one whole set. Disconnect and command-response errors return with no message;
        /// other failures go to Error.PrintError.
        /// </summary>
        public void RemoveAllCAPK(bool isCTLS, string ident)
        {
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_ERR_OTHER;
            Profile.getComm(ident).bypassCheck = true;
            if (isCTLS)
            {
                rt = IDT_Device.SharedController.ctls_removeAllCAPK(ident);
            }
            else
            {
                rt = IDT_Device.SharedController.emv_removeAllCAPK(ident);
            }
            if (rt == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT || rt == RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE)
            {
                return;
            }
            else if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Remove all " + GetName(isCTLS) + " Successful", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
            }
            else
            {
                Error.PrintError(ident, "Remove all " + GetName(isCTLS) + " failed", rt);
            }
        }

        /// <summary>
        /// Adds only keys whose Name is not already found in the device's name list, warning for
        /// each one skipped. The list is searched as one hex string, so a match is a substring
        /// test. If the listing left the list null, every key is written through OverwriteCAPKS
        /// instead.
        /// </summary>
        public void AddCAPKS(List<Capk> capks, bool isCTLS, string ident)
        {
            byte[] capk_list = null;
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_ERR_OTHER;
            Profile.getComm(ident).bypassCheck = true;
            if (isCTLS)
            {
                rt = IDT_Device.SharedController.ctls_retrieveCAPKList(ref capk_list, ident);
            }
            else
            {
                rt = IDT_Device.SharedController.emv_retrieveCAPKList(ref capk_list, ident);
            }
            if (rt == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
            {
                return;
            }
            else if (capk_list != null)
            {
                string cl = Common.getHexStringFromBytes(capk_list);
                foreach ( var capk in capks)
                {
                    if (!cl.Contains(capk.Name))
                    {
                        AddCAPK(capk, isCTLS, ident);
                    }
                    else
                    {
                        Profile.getComm(ident).verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + GetName(isCTLS) + " " + capk.Name + " already exist, skipped", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                    }
                }
            }
            else
            {
                OverwriteCAPKS(capks, isCTLS, ident);
            }
        }

        /// <summary>
        /// Writes every key with no existence check, stopping early when cancel is seen before a
        /// key, with a 200 ms pause after each write. With isVerify true, AddCAPK only reads back
        /// and compares.
        /// </summary>
        public void OverwriteCAPKS(List<Capk> capks, bool isCTLS, string ident, bool isVerify = false)
        {
            MilaRexComm comm = Profile.getComm(ident);
            foreach (var capk in capks)
            {
                if (Profile.checkVivoCancel(comm))
                {
                    return;
                }
                AddCAPK(capk, isCTLS, ident, isVerify);
                Common.pause(200);
            }
        }

        /// <summary>
        /// Removes keys one at a time with no cancel check; each failure is reported by RemoveCAPK
        /// and the loop goes on.
        /// </summary>
        public void RemoveCAPKS(List<Capk> capks, bool isCTLS, string ident)
        {
            foreach (var capk in capks)
            {
                RemoveCAPK(capk, isCTLS, ident);
            }
        }

        /// <summary>
        /// Returns with no message if the key or any field is null. Otherwise the write is skipped
        /// when isVerify is true, and the read-back check always runs afterward, even after a
        /// failed write unless the first attempt reported a disconnect.
        /// </summary>
        public void AddCAPK(Capk capk, bool isCTLS, string ident, bool isVerify = false)
        {
            if (capk == null || capk.Name == null || capk.HashAlgorithm == null || capk.EncryptionAlgorithm == null || capk.HashValue == null || capk.Exponent == null || capk.ModulusLength == null || capk.Modulus == null)
            {
                return;
            }
            // Reorders the length bytes per set and stores the result back into the caller's
            // object. For 0090, little is 144 and big is 36864: the contact set swaps it to 9000,
            // the contactless set keeps it. For 9000 the reverse happens, so for lengths under
            // 1024 contact ends low byte first and contactless high byte first.
            if (capk != null && capk.ModulusLength != null && capk.ModulusLength.Length == 4)
            {
                bool needSwitch = false;
                byte[] l = Common.getByteArray(capk.ModulusLength);
                int little = l[0] * 256 + l[1];
                int big = l[1] * 256 + l[0];
                if (little < 1024 && isCTLS == false)
                {
                    needSwitch = true;
                }

                if (big<1024 & isCTLS == true)
                {
                    needSwitch = true;
                }
                if (needSwitch)
                {
                    byte[] switchedData = { l[1], l[0] };
                    capk.ModulusLength = Common.getHexStringFromBytes(switchedData);
                }
            }

            MilaRexComm comm = Profile.getComm(ident);
            string acpk = capk.Name + capk.HashAlgorithm + capk.EncryptionAlgorithm + capk.HashValue + capk.Exponent + capk.ModulusLength + capk.Modulus;
            byte[] set = Common.getByteArray(acpk);
            // set_switch is the same record with the two length bytes reversed, used by the
            // retries below.
            byte[] set_switch = Common.getByteArray(capk.Name + capk.HashAlgorithm + capk.EncryptionAlgorithm + capk.HashValue + capk.Exponent + capk.ModulusLength.Substring(2, 2) + capk.ModulusLength.Substring(0, 2) + capk.Modulus);
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_ERR_OTHER;
            // Up to four writes alternate between set and set_switch, the last two after 500 ms
            // pauses, and the first success ends the chain. Only a disconnect on the first write
            // returns early.
            if (isVerify == false)
            {
                Profile.getComm(ident).bypassCheck = true;
                if (isCTLS)
                {
                    rt = IDT_Device.SharedController.ctls_setCAPK(set, ident);
                }
                else
                {
                    rt = IDT_Device.SharedController.emv_setCAPK(set, ident);
                }
                if (rt == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
                {
                    return;
                }
                else if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    Profile.getComm(ident).bypassCheck = true;
                    if (isCTLS)
                    {
                        rt = IDT_Device.SharedController.ctls_setCAPK(set_switch, ident);
                    }
                    else
                    {
                        rt = IDT_Device.SharedController.emv_setCAPK(set_switch, ident);
                    }
                }
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    Common.pause(500);
                    Profile.getComm(ident).bypassCheck = true;
                    if (isCTLS)
                    {
                        rt = IDT_Device.SharedController.ctls_setCAPK(set, ident);
                    }
                    else
                    {
                        rt = IDT_Device.SharedController.emv_setCAPK(set, ident);
                    }
                }
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    Common.pause(500);
                    Profile.getComm(ident).bypassCheck = true;
                    if (isCTLS)
                    {
                        rt = IDT_Device.SharedController.ctls_setCAPK(set_switch, ident);
                    }
                    else
                    {
                        rt = IDT_Device.SharedController.emv_setCAPK(set_switch, ident);
                    }
                }
                if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Save " + GetName(isCTLS) + " " + capk.Name, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
                else
                {
                    Error.PrintError(ident, "Save " + GetName(isCTLS) + " " + capk.Name, rt);
                }
            }

            // The record is fetched by name and compared case-insensitively by containment in
            // either direction, so a readback shorter or longer than the assembled hex can still
            // match. acpk uses the length order after the swap above, and the reversed order is
            // tried if that fails.
            byte[] capk_value = null;
            byte[] name = Common.getByteArray(capk.Name);
            string contactCtls = " Contact ";
            if (isCTLS)
            {
                contactCtls = " CTLS ";
            }
            Profile.getComm(ident).bypassCheck = true;
            comm.bypassCheck = true;
            if (isCTLS)
            {
                rt = IDT_Device.SharedController.ctls_retrieveCAPK(name, ref capk_value, ident);
            }
            else
            {
                rt = IDT_Device.SharedController.emv_retrieveCAPK(name, ref capk_value, ident);
            }
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                bool verified = acpk.ToUpper().Contains(Common.getHexStringFromBytes(capk_value).ToUpper());
                if (!verified)
                {
                    verified = Common.getHexStringFromBytes(capk_value).ToUpper().Contains(acpk.ToUpper());
                }
                if (!verified)
                {
                    acpk = capk.Name + capk.HashAlgorithm + capk.EncryptionAlgorithm + capk.HashValue + capk.Exponent + capk.ModulusLength.Substring(2, 2) + capk.ModulusLength.Substring(0, 2) + capk.Modulus;
                    verified = acpk.ToUpper().Contains(Common.getHexStringFromBytes(capk_value).ToUpper());
                    if (!verified)
                    {
                        verified = Common.getHexStringFromBytes(capk_value).ToUpper().Contains(acpk.ToUpper());
                    }
                }
                // A match only sends a message; a mismatch or a failed read raises verifyWarning
                // on the comm object.
                if (verified)
                {
                    IDT_Device.sendViVOConfigCallback(ident, "ViVOconfig > Verfied" + contactCtls + "CAPK " + capk.Name, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
                else
                {
                    comm.verifyWarning = true;
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verification Failed: Different Data for " + contactCtls + "CAPK " + capk.Name, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
            }
            else
            {
                comm.verifyWarning = true;
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verification Failed: Missing " + contactCtls + "CAPK " + capk.Name, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
            }
        }
        
        /// <summary>
        /// Removes one key by its hex Name turned into bytes; like RemoveAllCAPK, disconnect and
        /// command-response errors return with no message.
        /// </summary>
        public void RemoveCAPK(Capk capk, bool isCTLS, string ident)
        {
            byte[] name = Common.getByteArray(capk.Name);
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_ERR_OTHER;
            Profile.getComm(ident).bypassCheck = true;
            if (isCTLS)
            {
                rt = IDT_Device.SharedController.ctls_removeCAPK(name, ident);
            }
            else
            {
                rt = IDT_Device.SharedController.emv_removeCAPK(name, ident);
            }
            if (rt == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT || rt == RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE)
            {
                return;
            }
            else if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                Profile.getComm(ident).bypassCheck = true;
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Remove " + GetName(isCTLS) + " " + capk.Name, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
            }
            else
            {
                Error.PrintError(ident, "Remove " + GetName(isCTLS) + " " + capk.Name, rt);
            }
        }

        /// <summary>
        /// Label used in every message here: "CTLS CAPK" or "Contact CAPK".
        /// </summary>
        private string GetName(bool isCTLS)
        {
            return (isCTLS ? "CTLS" : "Contact") + " CAPK";
        }

        #endregion
    }
}
