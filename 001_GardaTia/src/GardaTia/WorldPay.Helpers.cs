/*
 * Turns card data read from a card reader into the hex or Base64 strings stored on a WorldPayData,
 * and posts request bodies over HTTP. createQCKB chooses one source: a Base64 payload when
 * isWorldNet is set, a swipe converted by msrToKB, or EMV tags fetched from the shared device
 * controller. The EMV tags are parsed by processTLV into plain, masked and encrypted maps, merged
 * under renamed keys, and written out again as tag, length and value text in a fixed tag order.
 * The framing helpers makeCommand, getSUM and getLRC, and the hex helpers getByteArray and
 * getHexStringFromBytes, serve all of these steps. postWorldNetData and postXMLData send JSON or
 * XML and return either the response body or an "ERROR: " string.
 */
using GardaTia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace GardaTia
{
    public partial class WorldPay
    {
        #region helpers
        /// <summary>
        /// Produces the card payload for one read and stores it on currentData. Contact EMV and
        /// swipes go to cardData, and contactless EMV goes to emvData as Base64. It also resets and
        /// refills panData and nameData, and may set emvDataKSN, emvDataTrack1 and emvDataTrack2.
        /// Every early exit returns without a value, and most failures leave cardData null.
        /// </summary>
        public void createQCKB(ref WorldPayData currentData, bool isCTLS, byte[] msrData, IDTTransactionData card, string ident)
        {
            // This branch sets nothing but cardData. The bytes at index 12 and 13 form a
            // big-endian length N, and the N bytes from index 14 are taken. For example, 0x01 and
            // 0x20 give N = 288, so at least 302 bytes are required. If the payload is too short,
            // cardData is left unchanged.
            if (currentData.isWorldNet)
            {
                // For a contact read with no card passed in, the data saved from the first
                // application cryptogram stands in for the card.
                if (card == null && !isCTLS && firstACData != null)
                    card = firstACData;
                if (card != null && card.Base64 != null)
                {
                    byte[] decNTBin = Common.B64ToByteArray(card.Base64);
                    if (decNTBin != null && decNTBin.Length > 16 && 14 + decNTBin[12] * 256 + decNTBin[13] <= decNTBin.Length)
                    {
                        byte[] decNT = new byte[decNTBin[12] * 256 + decNTBin[13]];
                        System.Array.Copy(decNTBin, 14, decNT, 0, decNT.Length);
                        currentData.cardData = Common.getHexStringFromBytes(decNT);
                    }
                }

                return;
            }
            // When this instance is not already communicating and multi-device bypass is off, the
            // work is handed to the comm registered for ident. That comm's WorldPay is created on
            // first use, is given this instance's returnRequest, and computes the result in place
            // of this call.
            if (!bypassMultiDevice && !inComm)
            {
                MilaRexComm temp = Profile.getComm(ident);
                if (temp != null)
                {
                    if (temp.worldPay == null)
                        temp.worldPay = new WorldPay(temp.ident);
                    temp.worldPay.returnRequest = returnRequest;
                    temp.worldPay.createQCKB(ref currentData, isCTLS, msrData, card, temp.ident);
                    return;
                }
            }
            string ret = null;

            // These are cleared before any path runs, so a swipe or a failed EMV read leaves them
            // empty and never keeps values from an earlier card.
            panData = "";
            nameData = "";
            // Swipe data skips all EMV handling. The result is whatever msrToKB builds,
            // upper-cased.
            if (msrData != null)
            {
                ret = msrToKB(msrData).ToUpper();
                currentData.cardData = ret;
                return;
            }

            
            // This list fixes both the tags requested from the reader and the order in which
            // values are written out for contact reads.
            string[] tagLookup = {"DFEE25", "DFEE26","DFEE12","4F","50","DFEF5D","57","DFEF5B","5A","82","84","87","8A","95","9A","9B","9C","5F24","5F2A","5F30","5F34","9F02","9F03","9F06","9F07","9F08","9F09","9F11","9F0D","9F0E","9F0F","9F12","9F1A","9F1E","9F21","9F33","9F34","9F35","9F36","9F37","9F38","9F39","9F3C","9F40","9F41","9F53","9F6E","9F7C","5F20","5F28","5F2D","5F56","DFEE23","FFEE01","9F26","9F27","9F10","DFEF4C","DFEF4D","DFEF57","FFEE12"
            };
            // The contactless list is a different set and repeats several tags, for example 9F12,
            // 9F1A, 9F1E and 9F6E. Each entry is handled by the output loop in turn.
            if (isCTLS)
            {
                tagLookup = new string[] { "DFEE26","DFEE12", "4F", "50", "DFEF5D", "57", "DFEF5B", "5A", "82", "84", "87", "8A", "95", "9A", "9B", "9C", "5F24", "5F2A", "5F30", "5F34", "9F02","9F06", "9F07", "9F08", "9F09", "9F11", "9F12", "9F1A", "9F1E", "9F0D", "9F0E", "9F0F", "9F12", "9F1A", "9F1E", "9F21", "9F33", "9F34", "9F35", "9F36", "9F37", "9F38", "9F39", "9F3C", "9F40", "9F41", "9F53", "9F6E", "9F7C", "5F20", "5F28", "5F2D", "5F56", "9F26","9F27", "9F10", "DFEF4C", "DFEF4D","9F6E","9F42","DF8115","9F03"};
            }

            // The request to the reader is just the listed tag identifiers joined together with no
            // separators.
            StringBuilder tlvBuilder = new StringBuilder();
            foreach (string s in tagLookup)
            {
                tlvBuilder.Append(s);
            }

            if (card == null)
            {
                // The code waits one second before asking the reader for the transaction result. A
                // non-zero return code means the read failed.
                Common.pause(1000);
                if (IDT_Device.SharedController.emv_retrieveTransactionResult(getByteArray(tlvBuilder.ToString()), ref card,  ident) != 0)
                {
                    ret = null;
                    currentData.cardData = ret;
                    return;
                }
            }

            if (card == null)
            {
                ret = null;
                currentData.cardData = ret;
                return;
            }
            // Without unencrypted tags there is nothing to build on, so no card data is produced.
            if(card.emv_unencryptedTags == null || card.emv_unencryptedTags.Length == 0)
            {
                ret = null;
                currentData.cardData = ret;
                return;
            }
            Dictionary<string, string> uentags = null;
            Dictionary<string, string> firstUnHashTags = null;
            Dictionary<string, string> encTags = null;
            Dictionary<string, string> maskTags = null;
            // The first-cryptogram tags are kept apart, so 9F10 and 9F26 from that exchange can
            // replace the final values in the output loop.
            if (firstACData != null && firstACData.emv_unencryptedTags != null)
                firstUnHashTags = processTLVUnencrypted(firstACData.emv_unencryptedTags);
          
            uentags = processTLVUnencrypted(card.emv_unencryptedTags);
            // FF8106 is a container. Its inner unencrypted tags are lifted to the top level, and
            // they replace any outer tag with the same key.
            if (uentags.ContainsKey("FF8106"))
            {
                string data = uentags["FF8106"];
                Dictionary<string, Dictionary<string, string>> t9FD12 = processTLV(getByteArray(data));
                if (t9FD12.ContainsKey("unencrypted"))
                {
                    foreach (KeyValuePair<string, string> k in t9FD12["unencrypted"])
                    {
                        if (uentags.ContainsKey(k.Key))
                            uentags.Remove(k.Key);
                        uentags.Add(k.Key, k.Value);
                    }
                }
            }
            // FF8105 is unpacked in the same way. For contactless reads, its encrypted and masked
            // children are also merged, and their maps are kept in encTags and maskTags.
            if (uentags.ContainsKey("FF8105"))
            {
                string data = uentags["FF8105"];
                Dictionary<string, Dictionary<string, string>> t9FD12 = processTLV(getByteArray(data));
                if (t9FD12.ContainsKey("unencrypted"))
                {
                    foreach (KeyValuePair<string, string> k in t9FD12["unencrypted"])
                    {
                        if (uentags.ContainsKey(k.Key))
                            uentags.Remove(k.Key);
                        uentags.Add(k.Key, k.Value);
                    }
                }
                if (isCTLS)
                {
                    if (t9FD12.ContainsKey("encrypted"))
                    {
                        foreach (KeyValuePair<string, string> k in t9FD12["encrypted"])
                        {
                            if (uentags.ContainsKey(k.Key))
                                uentags.Remove(k.Key);
                            uentags.Add(k.Key, k.Value);
                        }
                        // The card's own encrypted tag list is merged after the container's, so on
                        // a duplicate key the card's value wins.
                        if(card != null && card.emv_encryptedTags != null && card.emv_encryptedTags.Length > 0)
                        {
                            Dictionary<string, string> tVAL = Common.processTLVUnencrypted(card.emv_encryptedTags);
                            foreach (KeyValuePair<string, string> k in tVAL)
                            {
                                if (uentags.ContainsKey(k.Key))
                                    uentags.Remove(k.Key);
                                uentags.Add(k.Key, k.Value);
                            }
                        }
                    }
                    // Masked children are stored under new keys and never under their own: 9F6B
                    // becomes DFEF5E, 5A becomes DFEF5B, 56 becomes DFEF5C, 57 becomes DFEF5D,
                    // FFEE14 becomes DFEF60 and FFEE13 becomes DFEF5F. This is the same mapping
                    // that maskTagToKBTag uses.
                    if (t9FD12.ContainsKey("masked"))
                    {
                        foreach (KeyValuePair<string, string> k in t9FD12["masked"])
                        {
                            if (k.Key.ToUpper().Equals("9F6B"))
                            {
                               if (uentags.ContainsKey("DFEF5E"))
                                    uentags.Remove("DFEF5E");
                                 uentags.Add("DFEF5E", k.Value);
                       
                            }
                            if (k.Key.ToUpper().Equals("5A"))
                            {
                                if (uentags.ContainsKey("DFEF5B"))
                                    uentags.Remove("DFEF5B");
                                uentags.Add("DFEF5B", k.Value);
                               
                            }
                            if (k.Key.ToUpper().Equals("56"))
                            {
                                if (uentags.ContainsKey("DFEF5C"))
                                    uentags.Remove("DFEF5C");
                                 uentags.Add("DFEF5C", k.Value);
                             
                            }
                            if (k.Key.ToUpper().Equals("57"))
                            {
                                if (uentags.ContainsKey("DFEF5D"))
                                    uentags.Remove("DFEF5D");
                                uentags.Add("DFEF5D", k.Value);
                               
                            }
                            if (k.Key.ToUpper().Equals("FFEE14"))
                            {
                                if (uentags.ContainsKey("DFEF60"))
                                    uentags.Remove("DFEF60");
                                uentags.Add("DFEF60", k.Value);
                              
                            }
                            if (k.Key.ToUpper().Equals("FFEE13"))
                            {
                                if (uentags.ContainsKey("DFEF5F"))
                                    uentags.Remove("DFEF5F");
                                uentags.Add("DFEF5F", k.Value);
                                
                            }
                        }
                        // The card's masked tag list is renamed with the same mapping and applied
                        // after the container's masked tags, so its values win.
                        if (card != null && card.emv_maskedTags != null && card.emv_maskedTags.Length > 0)
                        {
                            Dictionary<string, string> mVAL = Common.processTLVUnencrypted(card.emv_maskedTags);
                            foreach (KeyValuePair<string, string> k in mVAL)
                            {
                                if (k.Key.ToUpper().Equals("9F6B"))
                                {
                                    if (uentags.ContainsKey("DFEF5E"))
                                        uentags.Remove("DFEF5E");
                                    uentags.Add("DFEF5E", k.Value);

                                }
                                if (k.Key.ToUpper().Equals("5A"))
                                {
                                    if (uentags.ContainsKey("DFEF5B"))
                                        uentags.Remove("DFEF5B");
                                    uentags.Add("DFEF5B", k.Value);

                                }
                                if (k.Key.ToUpper().Equals("56"))
                                {
                                    if (uentags.ContainsKey("DFEF5C"))
                                        uentags.Remove("DFEF5C");
                                    uentags.Add("DFEF5C", k.Value);

                                }
                                if (k.Key.ToUpper().Equals("57"))
                                {
                                    if (uentags.ContainsKey("DFEF5D"))
                                        uentags.Remove("DFEF5D");
                                    uentags.Add("DFEF5D", k.Value);

                                }
                                if (k.Key.ToUpper().Equals("FFEE14"))
                                {
                                    if (uentags.ContainsKey("DFEF60"))
                                        uentags.Remove("DFEF60");
                                    uentags.Add("DFEF60", k.Value);

                                }
                                if (k.Key.ToUpper().Equals("FFEE13"))
                                {
                                    if (uentags.ContainsKey("DFEF5F"))
                                        uentags.Remove("DFEF5F");
                                    uentags.Add("DFEF5F", k.Value);

                                }
                            }
                        }
                    }

                }
                // processTLV always returns all three keys, so both lookups succeed. The maps can
                // be empty, and because they are not null, the later fallback parses at the null
                // checks are skipped.
                encTags = t9FD12["encrypted"];
                maskTags = t9FD12["masked"];
            }
            // Contactless reads are padded with the reader's application and terminal
            // configuration. Values are only added when a tag is missing, so tags read from the
            // card always win.
            if (isCTLS)
            {
                // Tag 84 is preferred over 4F as the AID used to look up application data.
                if (uentags.ContainsKey("84") || uentags.ContainsKey("4F"))
                {
                    string aid = null;
                    if (uentags.ContainsKey("84"))
                    {
                        aid = uentags["84"];
                    }
                    else
                    {
                        aid = uentags["4F"];
                    }
                    if (aid != null && aid.Length > 0)
                    {
                        byte[] aidTags = null;
                        IDT_Device.SharedController.ctls_retrieveApplicationData(getByteArray(aid), ref aidTags, ident);
                        if (aidTags != null && aidTags.Length > 0)
                        {
                            Dictionary<string, string> kaid = processTLVUnencrypted(aidTags);
                            // FFE4 or DFEE2D names a configuration group. It must be exactly two
                            // hex characters, one byte, to be parsed. For example, "0A" selects
                            // group 10.
                            if (kaid.ContainsKey("FFE4") || kaid.ContainsKey("DFEE2D"))
                            {
                                string conID = null;
                                if (kaid.ContainsKey("FFE4"))
                                {
                                    conID = kaid["FFE4"];
                                }
                                else
                                {
                                    conID = kaid["DFEE2D"];
                                }

                                if (conID != null && conID.Length == 2)
                                {
                                    int conID2 = int.Parse(conID, System.Globalization.NumberStyles.HexNumber);
                                    aidTags = null;
                                    IDT_Device.SharedController.ctls_getConfigurationGroup(conID2, ref aidTags, ident);
                                    if (aidTags != null && aidTags.Length > 0)
                                    {
                                        Dictionary<string, string> config = processTLVUnencrypted(aidTags);
                                        if (config != null && config.Count > 0)
                                        {
                                            foreach (KeyValuePair<string, string> kvp in config)
                                            {
                                                if (!uentags.ContainsKey(kvp.Key))
                                                    uentags.Add(kvp.Key, kvp.Value);
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                // Terminal data is merged last, so it only fills tags that are still missing after
                // the card data and the group configuration.
                byte[] mTags = null;
                IDT_Device.SharedController.ctls_retrieveTerminalData(ref mTags, ident);
                if (mTags != null && mTags.Length > 0)
                {
                    Dictionary<string, string> kaid = processTLVUnencrypted(mTags);
                    if(kaid != null && kaid.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> kvp in kaid)
                        {
                            if (!uentags.ContainsKey(kvp.Key))
                                uentags.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }

            // If DFEE23 holds a framed swipe, its hex text starts with 02 and ends with 03. It is
            // converted like swipe data, and all EMV output is dropped.
            if (uentags.ContainsKey("DFEE23"))
            {
                
                string t = uentags["DFEE23"];
                if (t.StartsWith("02") && t.EndsWith("03")) //Valid track data
                {
                    ret = msrToKB(getByteArray(t)).ToUpper();
                    currentData.cardData = ret;
                    return;
                }
            }

            if (card.emv_encryptedTags != null && encTags == null)
            {
               
                encTags = processTLVUnencrypted(card.emv_encryptedTags);
            }

            // Encrypted values replace plain ones, and their keys are upper-cased. A lower-case
            // key is removed before the upper-case copy is added.
            if(encTags != null && encTags.Count > 0) {
                foreach (KeyValuePair<string, string> e in encTags)
                {
                    if (uentags.ContainsKey(e.Key))
                        uentags.Remove(e.Key);
                    string tag = e.Key.ToUpper();
                    if (uentags.ContainsKey(tag))
                        uentags.Remove(tag);
                    uentags.Add(tag, e.Value);
                }
            }

            // The card's encrypted tags are parsed again and merged a second time, even when
            // encTags came from FF8105.
            if (card.emv_encryptedTags != null)
            {
                encTags = processTLVUnencrypted(card.emv_encryptedTags);
            }

            if (encTags != null && encTags.Count > 0)
            {
                foreach (KeyValuePair<string, string> e in encTags)
                {
                    string tag = e.Key.ToUpper();
                    // When FFEE13 is merged, track 1 is taken from whatever DFEF4D holds at that
                    // moment, before this entry is stored.
                    if(tag.Equals("FFEE13") && uentags.ContainsKey("DFEF4D"))
                        currentData.emvDataTrack1 = uentags["DFEF4D"];
                    if (uentags.ContainsKey(tag))
                        uentags.Remove(tag);
                    uentags.Add(tag, e.Value);
                }
            }

            if (card.emv_maskedTags != null && maskTags == null)
            {
                
                maskTags = processTLVUnencrypted(card.emv_maskedTags);
            }

            if (maskTags != null && maskTags.Count > 0)
            {
                foreach (KeyValuePair<string, string> e in maskTags)
                {
                    // Masked values go under their renamed keys, so they never overwrite the real
                    // 57, 56, 5A and similar tags.
                    string tag = maskTagToKBTag(e.Key);
                    if (uentags.ContainsKey(tag))
                        uentags.Remove(tag);
                    uentags.Add(tag, e.Value);
                }
            }

            StringBuilder cardData = new StringBuilder();
            // For contactless reads this collects every key. Listed tags are struck off in the
            // loop below, so afterwards the list holds only extra tags.
            List<string> adds = new List<string>();
            if (isCTLS)
            {
                foreach (KeyValuePair<string, string> e in uentags)
                {
                    adds.Add(e.Key);
                }
            }
            // Each tag in the list is looked up, possibly replaced or derived, given a length, and
            // appended as tag, then length, then value. Missing tags become an empty value.
            foreach (string str in tagLookup)
            {
                if(adds.Contains(str))
                    adds.Remove(str);
                string val = "";
                if (uentags.ContainsKey(str))
                {
                    val = uentags[str];
                }
                if (val.Length > 0 && str.Equals("DFEF5B"))
                {
                    panData = val;
                }
                // The PAN falls back to the masked track 2 text up to its first separator. The hex
                // is lower case, so the separator appears as "d". For example, "1234d5678" gives
                // "1234". DFEF5B is checked first in the list, so its value takes priority.
                if (val.Length > 0 && str.Equals("DFEF5D") && string.IsNullOrEmpty(panData))
                {
                    panData = val.Substring(0, val.IndexOf("d"));
                }
                // Tags 5F20 and 50 both decode ASCII into nameData. In both lists 50 comes first,
                // so 5F20 wins when both are present.
                if (val.Length > 0 && str.Equals("5F20"))
                {
                    byte[] data = Common.getByteArray(val);
                    nameData = Encoding.ASCII.GetString(data);
                }
                if (val.Length > 0 && str.Equals("50"))
                {
                    byte[] data = Common.getByteArray(val);
                    nameData = Encoding.ASCII.GetString(data);
                }
                // Contact reads always carry DFEE25 and DFEE26. When the card supplied neither,
                // fixed two-byte defaults are written with their length already included.
                if (val.Length == 0 && str.Equals("DFEE25") && !isCTLS)
                {
                    cardData.Append("DFEE25020203");
                    continue;
                }
                if (val.Length == 0 && str.Equals("DFEE26") && !isCTLS)
                {
                    if (!isCTLS)
                        cardData.Append("DFEE26022000");
                    continue;
                }
         
                if (val.Length > 0 && str.Equals("DFEE12"))
                {
                    currentData.emvDataKSN = val;
                }
                else if (val.Length > 0 && str.Equals("9F10") && firstUnHashTags != null && firstUnHashTags.ContainsKey("9F10"))
                {
                    // 9F10 and 9F26 from the first cryptogram replace the final values, but only
                    // when both the current value and the first-cryptogram value exist.
                    val = firstUnHashTags["9F10"];
                }
                else if (val.Length > 0 && str.Equals("9F26") && firstUnHashTags != null && firstUnHashTags.ContainsKey("9F26"))
                {
                    val = firstUnHashTags["9F26"];
                }
                else if (val.Length == 0 && str.Equals("DFEE12") && uentags.ContainsKey("FFEE12"))
                {
                    // When DFEE12 is missing, FFEE12 supplies both the output value and the KSN.
                    // FFEE12 itself is never written out.
                    val = uentags["FFEE12"];
                    currentData.emvDataKSN = val;
                }
                else if (val.Length == 0 && str.Equals("57") && uentags.ContainsKey("DFEF4C"))
                {
                    // The first two bytes of DFEF4C give the leading and track lengths. Each is
                    // rounded up to a multiple of 8. For example, 5 and 19 become 8 and 24, so
                    // bytes 8 to 31 of DFEF4D become the value of 57, and DFEF4D must hold at
                    // least 32 bytes.
                    byte[] posts = getByteArray(uentags["DFEF4C"]);
                    if (posts != null && posts.Length > 1)
                    {
                        int pre = posts[0];
                        int post = posts[1];
                        int preMask = 8 - (pre % 8);
                        if (preMask == 8)
                            preMask = 0;
                        int postMask = 8 - (post % 8);
                        if (postMask == 8)
                            postMask = 0;
                        pre = pre + preMask;
                        post = post + postMask;
                        // A failed decode of DFEF4D is ignored, and 57 stays empty.
                        try
                        {
                            byte[] actualData = getByteArray(uentags["DFEF4D"]);
                            if (actualData != null && actualData.Length >= pre + post)
                            {
                                byte[] newData = new byte[post];
                                System.Array.Copy(actualData, pre, newData, 0, post);
                                val = getHexStringFromBytes(newData);
                                if(string.IsNullOrEmpty(currentData.emvDataTrack2))
                                    currentData.emvDataTrack2 = val;
                            }
                        }
                        catch
                        {
                           
                        }
                    }
                }
                else if(val.Length == 0 && str.Equals("DFEF57"))
                {
                    // A missing DFEF57 is filled with the reader's firmware version string,
                    // hex-encoded as ASCII.
                    string fwVer = null;
                    if (IDT_Device.SharedController.device_getFirmwareVersion(ref fwVer, ident) == 0)
                    {
                        if (fwVer != null && fwVer.Length > 0)
                        {
                            byte[] changed = Encoding.ASCII.GetBytes(fwVer);
                            val = getHexStringFromBytes(changed);
                        }
                    }
                }
                // The length follows the BER form. Under 128 bytes it is one byte, 128 to 255
                // bytes is 81 plus one byte, and anything larger is 82 plus two bytes. For
                // example, 200 bytes gives "81C8" and 300 bytes gives "82012C".
                int lenInt = 0;
                string lenInd = "00";
                if (val.Length > 0)
                {
                    lenInt = val.Length / 2;
                }
                if (lenInt < 128)
                {
                    lenInd = lenInt.ToString("X2");
                }
                else if (lenInt < 256)
                {
                    lenInd = ("81" + lenInt.ToString("X2"));
                }
                else
                {
                    lenInd = ("82" + lenInt.ToString("X4"));
                }
                // FFEE12 is never written out, and DFEE25 is dropped for contactless reads.
                if (str.Equals("FFEE12") || (str.Equals("DFEE25") & isCTLS))
                    continue;
                // For contactless reads, tag 57 is written out only as emvDataTrack2 and never
                // appears in the TLV text.
                if (str.Equals("57") & isCTLS)
                {
                    if(string.IsNullOrEmpty(currentData.emvDataTrack2))
                        currentData.emvDataTrack2 = val;
                    continue;
                }
                // Contactless output leaves out tags with zero length, while contact output keeps
                // them with length 00.
                if (isCTLS)
                {
                    if(!lenInd.Equals("00"))
                        cardData.Append(str + lenInd + val);
                }
                else
                    cardData.Append(str + lenInd + val);

            }

            // After the listed tags, contactless output adds any other card tags except those
            // starting with FF or DF. These appear in the map's enumeration order.
            if (isCTLS)
            {
                if (adds.Count > 0)
                {
                     foreach (string str in adds)
                     {
                         int lenInt = 0;
                         string lenInd = "00";
                         string val = "";
                         if (uentags.ContainsKey(str) && !str.ToUpper().StartsWith("FF") && !str.ToUpper().StartsWith("DF"))
                         {
                             val = uentags[str];
                             if (val.Length > 0)
                             {
                                 lenInt = val.Length / 2;
                             }
                             if (lenInt < 128)
                             {
                                 lenInd = lenInt.ToString("X2");
                             }
                             else if (lenInt < 256)
                             {
                                 lenInd = ("81" + lenInt.ToString("X2"));
                             }
                             else
                             {
                                 lenInd = ("82" + lenInt.ToString("X4"));
                             }
                             cardData.Append(str + lenInd + val);
                         }
                     }
                }
                // The contactless result is Base64 of the raw TLV bytes, stored in emvData.
                // cardData is not changed.
                ret = cardData.ToString().ToUpper();
                string bb64 = Convert.ToBase64String(getByteArray(ret));
                currentData.emvData = bb64;
            }
            else
            {
                ret = cardData.ToString().ToUpper();
                currentData.cardData = ret;
            }
        }

        /// <summary>
        /// Builds text from a framed swipe. Header bytes become hex, the track bytes become text as
        /// they are, and the bytes that follow become hex. Null or empty input gives "".
        /// </summary>
        public string msrToKB(byte[] data)
        {
            if (data == null || data.Length == 0)
                return "";
           
            // Data without the 02 start byte is wrapped in a frame first, so the offsets below
            // always count from a framed header.
            if (data[0] != 0x02)
            {
               
                data = makeCommand(data);
            }
            // Frames under 20 bytes are treated as manual entry and returned entirely as hex.
            if (data.Length < 20) //Manual Entry
            {
               
                return Common.getHexStringFromBytes(data);
            }
            int len1 = 0;
            // A value of 0xC0 at index 3 means the track length is the sum of bytes 6 and 7.
            // Otherwise the low three bits of byte 8 select which of bytes 5, 6 and 7 are added.
            // For example, flags 0x03 with 20 and 15 give 35.
            if (data[3] == 0xC0)
            {
               
                len1 = data[6] + data[7];
            }
            else
            {
                

                if ((data[8] & 0x01) == 0x01)
                {
                   
                    len1 += data[5];
                }
                if ((data[8] & 0x02) == 0x02)
                {
                   
                    len1 += data[6];
                }
                if ((data[8] & 0x04) == 0x04)
                {
                   
                    len1 += data[7];
                }
            }


            // The header is 10 bytes. When bit 0x40 of byte 4 is set, it grows by one byte plus
            // the count held at index 10.
            int len2 = 10;
            if ((data[4] & 0x40) == 0x40)
            { // StartSentinel&EndSentinel
               
                len2 = len2 + 1 + data[10];
            }

            // If the header and track lengths together would run past the data, the result is "".
            if (len1 + len2 > data.Length)
                return "";

            byte[] tag = new byte[len2];
            byte[] track = new byte[len1];
            byte[] forward = new byte[data.Length - len1 - len2];
            System.Array.Copy(data, 0, tag, 0, tag.Length);
            System.Array.Copy(data, len2, track, 0, len1);
            System.Array.Copy(data, len2 + len1, forward, 0, forward.Length);
            string random = Common.getHexStringFromBytes(tag);
            // Only the track bytes are turned into text, decoded as UTF-8. The header and trailing
            // bytes stay hex.
            string ran = Encoding.UTF8.GetString(track);
            random = random + ran;
            random = random + Common.getHexStringFromBytes(forward);
            return random;
        }

        /// <summary>
        /// Returns the bytes of the hex string summed modulo 256, as two lower-case hex characters.
        /// For example, "0102" gives "03". The string must decode to at least one byte.
        /// </summary>
        public string getSUM(string strData)
        {
            byte[] data = getByteArray(strData);
            byte[] result = new byte[1];
            result[0] = data[0];

            for (int i = 1; i < data.Length; i++)
            {
                result[0] = (byte)(result[0] + data[i]);
            }
            return getHexStringFromBytes(result);
        }

        /// <summary>
        /// Returns the XOR of all bytes as two lower-case hex characters. For example, "0103" gives
        /// "02". Like getSUM, it needs at least one byte.
        /// </summary>
        public string getLRC(string strData)
        {
            byte[] data = getByteArray(strData);
            byte[] result = new byte[1];
            result[0] = data[0];
            for (int i = 1; i < data.Length; i++)
            {
                result[0] = (byte)(result[0] ^ data[i]);
            }
            return Common.getHexStringFromBytes(result);
        }

        /// <summary>
        /// Wraps a hex body into a frame: 02, then the length as two little-endian bytes, then the
        /// body, the LRC, the sum and 03. For example, "0102" becomes 02 0200 0102 03 03 03.
        /// </summary>
        public byte[] makeCommand(string commandBodyData)
        {
            string sum = this.getSUM(commandBodyData);
            string lrc = this.getLRC(commandBodyData);
            // The length is the body's byte count, derived from the hex character count. The low
            // byte is written first.
            Int16 lengthDataInt = (Int16)(commandBodyData.Length / 2);
            byte[] size = new Byte[2];
            size[0] = (byte)(lengthDataInt & 0xFF);
            size[1] = (byte)((lengthDataInt >> (byte)8) & 0xFF);
            string lengthData = getHexStringFromBytes(size);
            string resultStr = "";
            // A body that starts with this prefix is returned without a frame. Its checksums and
            // length are computed but not used.
            if (!commandBodyData.StartsWith("5669564f"))
            {
                resultStr = "02" + lengthData + commandBodyData + lrc + sum + "03";
            }
            else
            {
                resultStr = commandBodyData;
            }
            return getByteArray(resultStr);
        }

        /// <summary>
        /// Null input gives null. Otherwise the bytes are converted to hex and framed as above.
        /// </summary>
        public byte[] makeCommand(byte[] commandBodyData)
        {
            if (commandBodyData == null)
                return null;
            return makeCommand(getHexStringFromBytes(commandBodyData));
        }

        /// <summary>
        /// Removes any mix of the given characters from the end of the string. It repeats until a
        /// full pass removes nothing, so "12\r\n\r" becomes "12". A null string, or no characters
        /// to trim, returns the input unchanged.
        /// </summary>
        public string TrimEnd(string str, params char[] trimChars)
        {
            if (str == null)
            {
                return str;
            }

            if (trimChars == null || trimChars.Length == 0)
            {
                return str;
            }

            int strCount = 0;
           

            while (str.Length != strCount && str.Length > 0)
            {
                strCount = str.Length;
                foreach (char c in trimChars)
                {
                    if (str[str.Length - 1] == c)
                    {
                        str = str.Substring(0, str.Length - 1);
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Decodes hex text to bytes. Null, empty and invalid text all give an empty array, never
        /// null.
        /// </summary>
        public byte[] getByteArray(string hex)
        {
            byte[] byteArray = new byte[0];
            if (hex == null)
                return byteArray;
            // Only carriage returns and line feeds are trimmed from the end. Spaces are removed
            // anywhere in the text later.
            hex = TrimEnd(hex, new char[] {'\r', '\n'});
            if (hex == null)
                return new byte[0];
            if (hex.Length == 0)
                return new byte[0];
            hex = hex.ToUpper();
            hex = hex.Replace(" ", "");
            // An odd number of digits gets a leading zero. For example, "ABC" decodes as 0A BC.
            if ((hex.Length % 2) == 1)
            {
                hex = "0" + hex;
            }
            // Upper-casing comes first, so this range check accepts only the digits 0 to 9 and the
            // letters A to F. Any other character empties the whole result.
            foreach (char c in hex)
            {
                if (c < '0' || c > 'F')
                {
                    return byteArray;
                }
                if (c > '9' && c < 'A')
                {
                    return byteArray;
                }
            }
            int hexLen = hex.Length;
            byteArray = new byte[hexLen / 2];
            for (int i = 0; i < hexLen; i += 2)
            {
                if ((i + 1) < hexLen)
                { 
                    byteArray[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
                }
                else
                {
                    return byteArray;
                }
            }
            return byteArray;
        }

        /// <summary>
        /// Returns only the plain values from processTLV and discards the masked and encrypted
        /// maps. With enc set, the input array may be changed in place.
        /// </summary>
        public Dictionary<string, string> processTLVUnencrypted(byte[] bytes, bool enc=false)
        {
            return processTLV(bytes, enc)["unencrypted"];
        }

        /// <summary>
        /// Renames masked tags to the keys used in the card-data output. Matching ignores case, and
        /// a tag with no mapping is returned unchanged.
        /// </summary>
        public string maskTagToKBTag(string tag)
        {
            if (tag.ToUpper().Equals("57"))
            {
                return "DFEF5D";
            }
            else if (tag.ToUpper().Equals("56"))
            {
                return "DFEF5C";
            }
            else if (tag.ToUpper().Equals("5A"))
            {
                return "DFEF5B";
            }
            else if (tag.ToUpper().Equals("9F6B"))
            {
                return "DFEF5E";
            }
            else if (tag.ToUpper().Equals("FFEE13"))
            {
                return "DFEF5F";
            }
            else if (tag.ToUpper().Equals("FFEE14"))
            {
                return "DFEF60";
            }
            return tag;
        }

        /// <summary>
        /// Produces lower-case hex with two characters per byte. Null or empty input gives "".
        /// </summary>
        public string getHexStringFromBytes(byte[] byteArray)
        {
            if (byteArray == null)
                return "";
            if (byteArray.Length == 0)
                return "";
            StringBuilder hex = new StringBuilder(byteArray.Length * 2);
            foreach (byte b in byteArray)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            string str2 = hex.ToString();
            return (string)str2;
        }

        /// <summary>
        /// Sends the JSON with a bearer token from getToken and the method set on wp, and returns
        /// the response body for 200 or 201. A WebException gives "ERROR: " plus its message. Other
        /// statuses give null, and other exception types propagate.
        /// </summary>
        public string postWorldNetData(string requestJson, int timeout, WorldPayData wp)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(wp.worldNetURL);
            request.Headers.Set(HttpRequestHeader.Authorization, "Bearer " + getToken(wp.accountToken, wp.isTest));
            request.Headers.Set(HttpRequestHeader.AcceptLanguage, "en");
            byte[] requestData = Encoding.UTF8.GetBytes(requestJson);
            request.Accept = "application/json";
            request.ContentType = "application/json";
            request.ContentLength = requestData.Length;
            request.Method = wp.worldNetMethod;
            request.Timeout = timeout;


            try
            {
                Stream dataStream = request.GetRequestStream();
                dataStream.Write(requestData, 0, requestData.Length);
                dataStream.Close();
            }
            catch (WebException ex)
            {
                return "ERROR: " + ex.Message;
            }

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                return "ERROR: " + ex.Message;
            }

            return null;
        }

        /// <summary>
        /// Posts the XML and returns the body only for 200 OK. A WebException gives "ERROR: " plus
        /// its message, and any other status gives null.
        /// </summary>
        public string postXMLData(string destinationUrl, string requestXml, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(destinationUrl);
            byte[] bytes = Encoding.UTF8.GetBytes(requestXml);
            request.ContentType = "text/xml; encoding='utf-8'";
            request.ContentLength = bytes.Length;
            request.Method = "POST";
            request.Timeout = timeout;

            try
            {
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
            }
            catch (WebException ex)
            {
                return "ERROR: " + ex.Message;
            }

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                return "ERROR: " + ex.Message;
            }

            return null;
        }

        /// <summary>
        /// Parses a flat run of TLV records into three maps keyed "unencrypted", "masked" and
        /// "encrypted", each keyed by upper-case hex tag. All three keys are present on every
        /// return path.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> processTLV(byte[] bytes, bool enc=false)
        { 
            Dictionary<string, Dictionary<string, string>> bigDict = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> retDict = new Dictionary<string, string>();
            Dictionary<string, string> retDictMask = new Dictionary<string, string>();
            Dictionary<string, string> retDictHash = new Dictionary<string, string>();
            if (bytes == null)
            {
                bigDict.Add("unencrypted", retDict);
                bigDict.Add("masked", retDictMask);
                bigDict.Add("encrypted", retDictHash);
                if (bytes != null && IDT_Device.clearArrays)
                    System.Array.Clear(bytes, 0, bytes.Length);
                return bigDict;
            }
            // When enc is set and encryption is allowed, every byte is XORed with 0x55 in place,
            // which changes the caller's array.
            if (enc && IDT_Device.allowEncrypt)
            {
                for(int i =0; i < bytes.Length; i++)
                {
                    bytes[i] = ((byte)(bytes[i] ^ 0x55));
                }
            }
            if (bytes.Length == 0)
            {
                bigDict.Add("unencrypted", retDict);
                bigDict.Add("masked", retDictMask);
                bigDict.Add("encrypted", retDictHash);
                if (bytes != null && IDT_Device.clearArrays)
                    System.Array.Clear(bytes, 0, bytes.Length);
                return bigDict;
            }
            string tag = "";
            int length = bytes.Length;
            int offset = 0;
            byte[] tVal = new byte[50];
            byte[] valTemp = new byte[2000];
            int tVali = 0;
            int valTempi = 0;
            while (offset < length)
            {
                // Zero bytes between records are skipped as padding.
                while (offset < length && bytes[offset] == 0)
                    offset++;
                if (offset > (length - 1))
                    break;
                // A first byte whose low five bits are all set starts a multi-byte tag. Further
                // bytes are read while the previous one has bit 0x80 set, until tagLookup accepts
                // the bytes so far or 50 bytes have been read.
                if ((bytes[offset] & 0x1F) == 0x1F)
                {
                    tVal[tVali++] = bytes[offset++];
                    do
                    {
                        if (tVali >= tVal.Length)
                            break;
                        if (offset < length)
                            tVal[tVali++] = bytes[offset++];
                        if ((bytes[offset - 1] & 0x80) != 0x80 || tagLookup(tVal, tVali))
                            break;
                    } while (offset < length);
                }
                else if (offset < length)
                {
                    tVal[tVali++] = bytes[offset++];
                }
                // If the data ends right after a tag, with no length byte, the maps gathered so
                // far are returned.
                if (offset >= length)
                {
                    bigDict.Add("unencrypted", retDict);
                    bigDict.Add("masked", retDictMask);
                    bigDict.Add("encrypted", retDictHash);
                    if (bytes != null && IDT_Device.clearArrays)
                        System.Array.Clear(bytes, 0, bytes.Length);
                    return bigDict;
                }
                // The first length byte also sets the category. Bits 0xA0 both set mean masked,
                // and bits 0xC0 both set mean encrypted. When both apply, masked is checked first
                // and wins.
                byte fTag = bytes[offset];
                bool masked = (fTag & 0xA0) == 0xA0;
                bool hashed = (fTag & 0xC0) == 0xC0;
                int dataLength = 0;
                // A length byte below 0x80 is the length itself. Otherwise its low two bits count
                // the length bytes that follow: 0x81 then 0x05 gives 5, and 0x82 then 0x01 0x2C
                // gives 300.
                if ((bytes[offset] & 0x80) != 0x80) //length field before data (Mods for 3 lengths)
                {
                    dataLength = bytes[offset];
                    offset++;
                }
                else
                {
                    switch (bytes[offset] & 0x03)
                    {
                        case 3:
                            if (offset + 3 < bytes.Length)
                            {
                                dataLength |= bytes[offset + 1] << 16;
                                dataLength |= bytes[offset + 2] << 8;
                                dataLength |= bytes[offset + 3];
                                offset += 4 /*tag + others*/;
                            }
                            break;
                        case 2:
                            if (offset + 2 < bytes.Length)
                            {
                                dataLength |= bytes[offset + 1] << 8;
                                dataLength |= bytes[offset + 2];
                                offset += 3 /*tag + others*/;
                            }
                            break;
                        case 1:
                            if (offset + 1 < bytes.Length)
                            {
                                dataLength = bytes[offset + 1];
                                offset += 2 /*tag + others*/;
                            }
                            break;
                        // When the low two bits are zero, the length byte itself is used as the
                        // length. For example, 0xA0 gives 160.
                        default:
                            dataLength = bytes[offset];
                            offset++;
                            break;
                    }
                }
                byte[] tag_temp = new byte[tVali];
                Array.Copy(tVal, tag_temp, tag_temp.Length);
                tag = getHexStringFromBytes(tag_temp).ToUpper();
                System.Array.Clear(tVal, 0, tVal.Length);
                System.Array.Clear(tag_temp, 0, tag_temp.Length);
                // 9F37 is never filed as encrypted, even when its length byte is marked that way.
                if (tag.Equals("9F37"))
                {
                    hashed = false;
                }
                // Tags beginning with E, and values that would run past the end, are not stored.
                // Their value bytes are not consumed, so parsing resumes inside them, and the
                // children of an E template come out as top-level tags.
                if (!tag.StartsWith("E") && (((offset + dataLength - 1)) < length))
                {
                    // The value buffer grows when a length exceeds its size, and the larger buffer
                    // is kept for the rest of the parse.
                    if (dataLength > valTemp.Length)
                        valTemp = new byte[dataLength];
                    for (int i = 0; i < dataLength; i++)
                    {
                        valTemp[valTempi++] = bytes[offset++];
                    }

                    if (tag.Length > 0)
                    {
                        byte[] val_temp = new byte[valTempi];
                        Array.Copy(valTemp, val_temp, val_temp.Length);
                        Array.Clear(valTemp, 0, valTemp.Length);
                        string tempVal = "";
                        // A repeated tag replaces the earlier value only if the new one is not
                        // empty. An empty repeat keeps the first value.
                        if (masked)
                        {
                            if (!retDictMask.TryGetValue(tag, out tempVal))
                            {
                                retDictMask.Add(tag, getHexStringFromBytes(val_temp));
                            }
                            else
                            {
                                if (dataLength > 0)
                                {
                                    retDictMask.Remove(tag);
                                    retDictMask.Add(tag, getHexStringFromBytes(val_temp));
                                }
                            }
                        }
                        else
                        {
                            if (hashed)
                            {
                                if (!retDictHash.TryGetValue(tag, out tempVal))
                                {
                                    retDictHash.Add(tag, getHexStringFromBytes(val_temp));
                                }
                                else
                                {
                                    if (dataLength > 0)
                                    {
                                        retDictHash.Remove(tag);
                                        retDictHash.Add(tag, getHexStringFromBytes(val_temp));
                                    }
                                }
                            }
                            else
                            {
                                if (!retDict.TryGetValue(tag, out tempVal))
                                {
                                    retDict.Add(tag, getHexStringFromBytes(val_temp));
                                }
                                else
                                {
                                    if (dataLength > 0)
                                    {
                                        retDict.Remove(tag);
                                        retDict.Add(tag, getHexStringFromBytes(val_temp));
                                    }
                                }
                            }
                        }
                        Array.Clear(val_temp, 0, val_temp.Length);
                    }
                }
                // The buffers are wiped and their indexes reset, so the next record starts clean.
                System.Array.Clear(valTemp, 0, valTemp.Length);
                System.Array.Clear(tVal, 0, tVal.Length);
                tVali = 0;
                valTempi = 0;
            }
            bigDict.Add("unencrypted", retDict);
            bigDict.Add("masked", retDictMask);
            bigDict.Add("encrypted", retDictHash);
            retDict = null;
            retDictMask = null;
            retDictHash = null;
            // When clearArrays is set, the caller's input is zeroed after parsing, so callers must
            // not reuse it.
            if (bytes != null && IDT_Device.clearArrays)
                System.Array.Clear(bytes, 0, bytes.Length);
            return bigDict;
        }
        #endregion
    }
}
