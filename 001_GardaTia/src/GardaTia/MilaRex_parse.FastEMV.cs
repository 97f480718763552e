/*
 * Turns an EMV transaction that went online, or a forced call, into one hex TLV string stored in
 * cData.fastEMV. An unforced call whose result is GO_ONLINE feeds a fixed byte sequence to
 * comm.parserEMVCallback, polls the controller for the transaction result, waits for the card to
 * leave the reader and then starts an MSR swipe, setting comm.isFastEMV so that a later call
 * reaches the merge stage. The merge stage reads the result into the shared _cardTLV, folds in the
 * tags that cData carries, including the FF8105, FF8106 and FFEE01 containers, and moves a few
 * tags ahead of the rest. The fields _swipeCaptured, _cardTLV and comm.isFastEMV carry state from
 * one call to the next. A forced call returns true on every return path; an unforced call returns
 * true only after the follow-up swipe has started, and when it builds output from a captured swipe
 * it hands cData to IDT_Device.sendCallback and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using GardaTia;
using NLog;
using Newtonsoft.Json;

namespace GardaTia
{
    public partial class MilaRex_parse
    {
        /// <summary>
        /// cData is passed by ref, but the reference is never reassigned here; only its fields
        /// change. forceFastEMV selects the path that takes card data straight from cData and
        /// builds a result whether or not the go-online flow ran.
        /// </summary>
        public bool processFastEMV(ref IDTTransactionData cData, bool forceFastEMV = false)
        {
            // Stays null except in the forced path with a card in the ICC slot. When it is set, it
            // holds a complete DFEE23 TLV that later replaces any DFEE23 among the merged tags.
            string swipeResult = null;
            if (forceFastEMV == true)
            {
                byte[] track = null;
                // Raw MSR data takes precedence over a DFEE23 tag in the unencrypted EMV tags.
                // When neither exists, the forced path has no swipe to convert and goes on to the
                // flag checks below.
                if (cData?.msr_rawData != null && cData.msr_rawData.Length > 0)
                {
                    track = cData.msr_rawData;
                }
                else if (cData?.emv_unencryptedTags != null && cData.emv_unencryptedTags.Length > 0)
                {
                    var dict = Common.processTLVUnencrypted(cData.emv_unencryptedTags, false);
                    if (dict.ContainsKey("DFEE23") && dict["DFEE23"] != null && dict["DFEE23"].Length > 0)
                    {
                        // The DFEE23 value is hex text, so it is turned back into bytes and both
                        // sources reach msrToKB in the same form.
                        track = Common.getByteArray(dict["DFEE23"]);
                    }
                }
                if (track != null)
                {
                    // With no card in the ICC slot (iccPresent other than 1), the converted swipe
                    // alone is the result, and the method returns before any merging.
                    if (cData.iccPresent != 1)
                    {
                        cData.fastEMV = Common.msrToKB(track);
                        return true;
                    }
                    else
                    {
                        // Force emv transacion with swipe data result, we need to create DFEE23 for Passthrough
                        StringBuilder sb = new StringBuilder();
                        sb.Append("DFEE23");
                        string msr = Common.msrToKB(track);
                        int len = msr.Length;
                        byte[] lenBytes = null;
                        // The length takes a short or long form: below 127 it is a single byte,
                        // below 256 it is 0x81 plus one byte, otherwise 0x82 plus two bytes, high
                        // byte first. For example, a converted string of 200 characters gives 81C8
                        // and one of 300 gives 82012C.
                        if (len < 127)
                        {
                            lenBytes = new byte[] { (byte)(len) };
                        }
                        else if (len < 256)
                        {
                            lenBytes = new byte[] { 0x81, (byte)(len) };
                        }
                        else
                        {
                            lenBytes = new byte[] { 0x82, (byte)(len / 0x100), (byte)(len % 0x100) };
                        }
                        sb.Append(Common.getHexStringFromBytes(lenBytes));
                        sb.Append(msr);
                        swipeResult = sb.ToString();
                    }
                }
            }
            // _swipeCaptured outlives this call. It is set here and cleared only after the
            // swipe-captured output is built, so an unforced call that follows a forced one still
            // takes that branch.
            if (forceFastEMV && cData != null && cData.msr_rawData != null && cData.msr_rawData.Length > 0)
            {
                _swipeCaptured = true;
            }
            if ((forceFastEMV == false) && cData != null && cData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE)
            {
                // A fresh container keeps tags from an earlier card out of the result polled
                // below.
                _cardTLV = new IDTTransactionData(null);// 202200217
                //set independly for each device
                IDT_Device.resetSDKStatus(comm.ident);
                // Keyboard-protocol devices get the same byte sequence with extra leading zero
                // bytes; the rest is identical.
                if (comm.getDeviceProtocol() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
                {
                    comm.parserEMVCallback(Common.getByteArray("00000000000002150049720110000300000200454e030081131c02000000af1903"));
                }
                else
                {
                    comm.parserEMVCallback(Common.getByteArray("02150049720110000300000200454e030081131c02000000af1903"));
                }

                RETURN_CODE r = RETURN_CODE.RETURN_CODE_ERR_OTHER;
                int j = 0;//wait for transaction result, up to 30 seconds
                // Up to 30 attempts, with a 1000 ms pause after each failure. j ends as the number
                // of attempts made, so success on the 30th attempt leaves j at 30 and, like a
                // timeout, skips the card-removal stage below.
                for (j = 0; j < 30 && r != RETURN_CODE.RETURN_CODE_DO_SUCCESS; j++)
                {
                    comm.bypassCheck = true;
                    r = IDT_Device.SharedController.emv_retrieveTransactionResult(Common.getByteArray("DFEE25DFEE264F50575A5F205F245F2A5F305F3482848A959A9B9C9F029F039F069F079F099F0D9F0E9F0F9F109F129F1A9F1E9F219F269F279F339F349F359F369F379F399F409F419F539F7CDFEE12DFEE25DFEE26DFEF57DFEF5BDFEF5D"), ref _cardTLV, comm.ident);
                    if (r != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        Common.pause(1000);
                    }
                }

                // kbPresent receives the card-present state from icc_getICCReaderStatus; 1 means a
                // card may still be in and the wait goes on.
                byte kbPresent = 1;
                if (j < 30)
                {
                    kbPresent = 1;
                    j = 0;
                    r = RETURN_CODE.RETURN_CODE_ERR_OTHER;
                    // For ADAM-SM the reader status is not polled. kbPresent is set to 0 so the
                    // next loop is skipped, and the code waits for comm.cardRemoved, which only
                    // code outside this method can turn true, for at most 30 checks 500 ms apart.
                    // If that wait runs out, j is 30 and no swipe is started.
                    if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_ADAM_SM)
                    {
                        comm.cardRemoved = false;//ADAM-SM has The special requirement to wait for 30 seconds for card removal after go-online first-gen-ac
                        kbPresent = 0;
                        while (j < 30 && !comm.cardRemoved)
                        {
                            j++;
                            Common.pause(500);
                        }
                    }
                    // Polls the reader status until no card is reported. A failed call forces
                    // kbPresent back to 1 and pauses 500 ms. A successful call that still reports
                    // a card resets r so the loop repeats, with no pause in that branch. Every
                    // pass counts toward the same limit of 30.
                    while (j < 30 && r != RETURN_CODE.RETURN_CODE_DO_SUCCESS && kbPresent == 1)
                    {
                        comm.bypassCheck = true;
                        r = IDT_Device.SharedController.icc_getICCReaderStatus(ref kbPresent, comm.ident);
                        if (r != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            kbPresent = 1;
                            Common.pause(500);
                        }
                        else if (kbPresent > 0)
                        {
                            r = RETURN_CODE.RETURN_CODE_ERR_OTHER;//retry
                            kbPresent = 1;
                        }
                        j++;
                    }
                }

                // Reached only when the card was reported gone within the limit.
                if (j < 30 && kbPresent == 0)
                {
                    Common.pause(200);// Wait the application to save the journal

                    if (comm.getDeviceType() != IDT_DEVICE_Types.IDT_DEVICE_TDYNAMO || !comm.useSecureMag)// Don't do it for Secure MAG
                    {
                        comm.bypassCheck = true;
                        // The cancel's return code is overwritten by the swipe start below, so a
                        // failed cancel does not stop the flow.
                        r = IDT_Device.SharedController.device_cancelTransaction(comm.ident);// For UDynamo or Q35, cancel the first transaction, or followup msr_startMSRSwipe can fail.
                    }

                    comm.bypassCheck = true;
                    // The swipe start is tried twice. On success, comm.isFastEMV lets a later call
                    // reach the merge stage, and _captureSwipe is left set for code outside this
                    // method. If both attempts fail, execution falls through to the flag checks
                    // below.
                    r = IDT_Device.SharedController.msr_startMSRSwipe(60, comm.ident);

                    if (r == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        comm.isFastEMV = true;
                        _captureSwipe = true;
                        return true;
                    }
                    else
                    {
                        comm.bypassCheck = true;
                        r = IDT_Device.SharedController.msr_startMSRSwipe(60, comm.ident);
                        if (r == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            comm.isFastEMV = true;
                            _captureSwipe = true;
                            return true;
                        }
                    }
                }
            }
            MilaRexComm classC = null;
            // For TDYNAMO with secure mag, classC is comm itself, so its flag is read and cleared
            // together with comm's.
            if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_TDYNAMO && comm.useSecureMag)
            {
                classC = comm;
            }

            bool isFastEMV = comm.isFastEMV;
            if (classC != null)
            {
                isFastEMV = isFastEMV || classC.isFastEMV;
            }

            // The flag is consumed here, before any further work, so each successful swipe start
            // admits one merge.
            comm.isFastEMV = false;
            if (classC != null)
            {
                classC.isFastEMV = false;
            }
            // An unforced call without the flag stops here, having changed only the state above.
            if (isFastEMV == false && forceFastEMV == false)
            {
                return false;
            }

            // With raw MSR data and no card in the slot, the transaction is reported as an MSR
            // fallback. The raw data passes through makeCommand, and its hex goes into fastEMV.
            // Only a forced call reports success here.
            if (cData != null && cData.iccPresent != 1 && cData.msr_rawData != null && cData.msr_rawData.Length > 0)
            {
                cData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_FALLBACK_TO_MSR;
                byte[] command = Common.makeCommand(cData.msr_rawData);
                cData.fastEMV = Common.getHexStringFromBytes(command);
                //Report eventResponseData during fastEMV detection
                if (forceFastEMV == true)
                {
                    return true;
                }
                return false;
            }

            RETURN_CODE encStatus = RETURN_CODE.RETURN_CODE_SDK_BUSY_EMV;

            // The result is read from the device again unless an earlier forced call captured a
            // swipe and this call is not forced. In that case, _cardTLV keeps whatever the last
            // retrieval stored.
            if (!_swipeCaptured || forceFastEMV == true)
            {
                _cardTLV = new IDTTransactionData(null);// 202200217
                Common.pause(750);//sma-793 sma-798 sma-818 sma-828, pause and retry twice
                // When raw MSR data exists, the requested tag list leaves out DFEE23 because the
                // swipe comes from cData; otherwise DFEE23 is appended to the list.
                if (cData?.msr_rawData != null && cData.msr_rawData.Length > 0)
                {
                    comm.bypassCheck = true;
                    encStatus = IDT_Device.SharedController.emv_retrieveTransactionResult(Common.getByteArray("4F50575A5F205F245F2A5F305F3482848A959A9B9C9F029F039F069F079F099F0D9F0E9F0F9F109F129F1A9F1E9F219F269F279F339F349F359F369F379F399F409F419F539F7CDFEE12DFEE25DFEE26DFEF57DFEF5BDFEF5D"), ref _cardTLV, comm.ident);
                }
                else
                {
                    comm.bypassCheck = true;
                    encStatus = IDT_Device.SharedController.emv_retrieveTransactionResult(Common.getByteArray("4F50575A5F205F245F2A5F305F3482848A959A9B9C9F029F039F069F079F099F0D9F0E9F0F9F109F129F1A9F1E9F219F269F279F339F349F359F369F379F399F409F419F539F7CDFEE12DFEE25DFEE26DFEF57DFEF5BDFEF5DDFEE23"), ref _cardTLV, comm.ident);
                }
                // One retry after another 750 ms pause. The status is not checked again, so a
                // second failure still goes on to the merge with whatever _cardTLV holds.
                if (encStatus != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    Common.pause(750);
                    if (cData?.msr_rawData != null && cData.msr_rawData.Length > 0)
                    {
                        comm.bypassCheck = true;
                        encStatus = IDT_Device.SharedController.emv_retrieveTransactionResult(Common.getByteArray("4F50575A5F205F245F2A5F305F3482848A959A9B9C9F029F039F069F079F099F0D9F0E9F0F9F109F129F1A9F1E9F219F269F279F339F349F359F369F379F399F409F419F539F7CDFEE12DFEE25DFEE26DFEF57DFEF5BDFEF5D"), ref _cardTLV, comm.ident);
                    }
                    else
                    {
                        comm.bypassCheck = true;
                        encStatus = IDT_Device.SharedController.emv_retrieveTransactionResult(Common.getByteArray("4F50575A5F205F245F2A5F305F3482848A959A9B9C9F029F039F069F079F099F0D9F0E9F0F9F109F129F1A9F1E9F219F269F279F339F349F359F369F379F399F409F419F539F7CDFEE12DFEE25DFEE26DFEF57DFEF5BDFEF5DDFEE23"), ref _cardTLV, comm.ident);
                    }
                }
            }

            // Three accumulators hold the merged unencrypted, masked and encrypted tags. The nine
            // dictionaries below receive the unencrypted, encrypted and masked parts of the FF8105
            // (aaa, bbb, ccc), FF8106 (ddd, eee, fff) and FFEE01 (ggg, jjj, hhh) containers.
            Dictionary<string, string> _cardUnencryTLV = new Dictionary<string, string>();
            Dictionary<string, string> _cardMaskedTLV = new Dictionary<string, string>();
            Dictionary<string, string> _cardEncTLV = new Dictionary<string, string>();
            Dictionary<string, string> aaa = new Dictionary<string, string>();
            Dictionary<string, string> bbb = new Dictionary<string, string>();
            Dictionary<string, string> ccc = new Dictionary<string, string>();
            Dictionary<string, string> ddd = new Dictionary<string, string>();
            Dictionary<string, string> eee = new Dictionary<string, string>();
            Dictionary<string, string> fff = new Dictionary<string, string>();
            Dictionary<string, string> ggg = new Dictionary<string, string>();
            Dictionary<string, string> hhh = new Dictionary<string, string>();
            Dictionary<string, string> jjj = new Dictionary<string, string>();
            
            // When _cardTLV is null, all merging is skipped and the method returns forceFastEMV.
            if (_cardTLV != null)
            {
                if (_cardTLV.emv_unencryptedTags != null && _cardTLV.emv_unencryptedTags.Length > 0)
                {
                    _cardUnencryTLV = Common.processTLVUnencrypted(_cardTLV.emv_unencryptedTags, false);
                }
                if (_cardTLV.emv_maskedTags != null && _cardTLV.emv_maskedTags.Length > 0)
                {
                    _cardMaskedTLV = Common.processTLVUnencrypted(_cardTLV.emv_maskedTags, false);
                }
                if (_cardTLV.emv_encryptedTags != null && _cardTLV.emv_encryptedTags.Length > 0)
                {
                    _cardEncTLV = Common.processTLVUnencrypted(_cardTLV.emv_encryptedTags, false);
                }

                //Unpack FF8105, FF8106, FFEE01 on eventResponseData
                if (cData.emv_unencryptedTags != null && cData.emv_unencryptedTags.Length > 0)
                {
                    // cData's tags are applied after _cardTLV's, so on a shared key the cData
                    // value replaces the device result. The three container tags are not copied
                    // themselves; processTLV splits their contents into parts.
                    foreach (KeyValuePair<string, string> obj in Common.processTLVUnencrypted(cData.emv_unencryptedTags, false))
                    {
                        if (obj.Key.Equals("FF8105"))
                        {
                            var ret = Common.processTLV(Common.getByteArray(obj.Value), false);
                            if (ret.ContainsKey("unencrypted"))
                            {
                                aaa = ret["unencrypted"];
                            }
                            if (ret.ContainsKey("encrypted"))
                            {
                                bbb = ret["encrypted"];

                            }
                            if (ret.ContainsKey("masked"))
                            {
                                ccc = ret["masked"];
                            }
                        }
                        else if (obj.Key.Equals("FF8106"))
                        {
                            var ret = Common.processTLV(Common.getByteArray(obj.Value), false);
                            if (ret.ContainsKey("unencrypted"))
                            {
                                ddd = ret["unencrypted"];
                            }
                            if (ret.ContainsKey("encrypted"))
                            {
                                eee = ret["encrypted"];

                            }
                            if (ret.ContainsKey("masked"))
                            {
                                fff = ret["masked"];
                            }
                        }
                        else if (obj.Key.Equals("FFEE01"))
                        {
                            var ret = Common.processTLV(Common.getByteArray(obj.Value), false);
                            if (ret.ContainsKey("unencrypted"))
                            {
                                ggg = ret["unencrypted"];
                            }
                            if (ret.ContainsKey("encrypted"))
                            {
                                jjj = ret["encrypted"];

                            }
                            if (ret.ContainsKey("masked"))
                            {
                                hhh = ret["masked"];
                            }
                        }
                        else if (_cardUnencryTLV.ContainsKey(obj.Key))
                        {
                            _cardUnencryTLV.Remove(obj.Key);
                            _cardUnencryTLV.Add(obj.Key, obj.Value);
                        }
                        else
                        {
                            _cardUnencryTLV.Add(obj.Key, obj.Value);
                        }
                    }
                }
                // Container parts overwrite in the order FF8106, FF8105, FFEE01. On a shared key,
                // FFEE01 wins, then FF8105, then FF8106, then cData's own tags, and _cardTLV's
                // value last.
                if (ddd != null && ddd.Count > 0)
                {
                    foreach (KeyValuePair<string, string> obj in ddd)
                    {
                        if (_cardUnencryTLV.ContainsKey(obj.Key))
                        {
                            _cardUnencryTLV.Remove(obj.Key);
                        }
                        _cardUnencryTLV.Add(obj.Key, obj.Value);
                    }
                }
                if (aaa != null && aaa.Count > 0)
                {
                    foreach (KeyValuePair<string, string> obj in aaa)
                    {
                        if (_cardUnencryTLV.ContainsKey(obj.Key))
                        {
                            _cardUnencryTLV.Remove(obj.Key);
                        }
                        _cardUnencryTLV.Add(obj.Key, obj.Value);
                    }
                }
                if (ggg != null && ggg.Count > 0)
                {
                    foreach (KeyValuePair<string, string> obj in ggg)
                    {
                        if (_cardUnencryTLV.ContainsKey(obj.Key))
                        {
                            _cardUnencryTLV.Remove(obj.Key);
                        }
                        _cardUnencryTLV.Add(obj.Key, obj.Value);
                    }
                }
                // Masked tags follow the same precedence: _cardTLV, then cData's masked tags, then
                // FF8106, FF8105 and FFEE01.
                if (cData.emv_maskedTags != null && cData.emv_maskedTags.Length > 0)
                {
                    foreach (KeyValuePair<string, string> obj in Common.processTLVUnencrypted(cData.emv_maskedTags, false))
                    {
                        if (_cardMaskedTLV.ContainsKey(obj.Key))
                        {
                            _cardMaskedTLV.Remove(obj.Key);
                        }
                        _cardMaskedTLV.Add(obj.Key, obj.Value);
                    }

                }
                if (fff != null && fff.Count > 0)
                {
                    foreach (KeyValuePair<string, string> obj in fff)
                    {
                        // The check tests fff, which always holds its own key, so the key is
                        // removed from _cardMaskedTLV each time. Removing an absent key does
                        // nothing, so the Add never meets a duplicate; the same holds for ccc and
                        // hhh below.
                        if (fff.ContainsKey(obj.Key))
                        {
                            _cardMaskedTLV.Remove(obj.Key);
                        }
                        _cardMaskedTLV.Add(obj.Key, obj.Value);
                    }
                }
                if (ccc != null && ccc.Count > 0)
                {
                    foreach (KeyValuePair<string, string> obj in ccc)
                    {
                        if (ccc.ContainsKey(obj.Key))
                        {
                            _cardMaskedTLV.Remove(obj.Key);
                        }
                        _cardMaskedTLV.Add(obj.Key, obj.Value);
                    }
                }
                if (hhh != null && hhh.Count > 0)
                {
                    foreach (KeyValuePair<string, string> obj in hhh)
                    {
                        if (hhh.ContainsKey(obj.Key))
                        {
                            _cardMaskedTLV.Remove(obj.Key);
                        }
                        _cardMaskedTLV.Add(obj.Key, obj.Value);
                    }
                }
                if (cData.emv_encryptedTags != null && cData.emv_encryptedTags.Length > 0)
                {
                    foreach (KeyValuePair<string, string> obj in Common.processTLVUnencrypted(cData.emv_encryptedTags, false))
                    {
                        // Remove before Add works whether or not the key is present, since
                        // Dictionary.Remove returns false for a missing key. Encrypted tags then
                        // take the same container order as the others.
                        _cardEncTLV.Remove(obj.Key);
                        _cardEncTLV.Add(obj.Key, obj.Value);
                    }
                }
                if (eee != null && eee.Count > 0)
                {
                    foreach (KeyValuePair<string, string> obj in eee)
                    {
                        if (eee.ContainsKey(obj.Key))
                        {
                            _cardEncTLV.Remove(obj.Key);
                        }
                        _cardEncTLV.Add(obj.Key, obj.Value);
                    }
                }
                if (bbb != null && bbb.Count > 0)
                {
                    foreach (KeyValuePair<string, string> obj in bbb)
                    {
                        if (bbb.ContainsKey(obj.Key))
                        {
                            _cardEncTLV.Remove(obj.Key);
                        }
                        _cardEncTLV.Add(obj.Key, obj.Value);
                    }
                }
                if (jjj != null && jjj.Count > 0)
                {
                    foreach (KeyValuePair<string, string> obj in jjj)
                    {
                        if (jjj.ContainsKey(obj.Key))
                        {
                            _cardEncTLV.Remove(obj.Key);
                        }
                        _cardEncTLV.Add(obj.Key, obj.Value);
                    }
                }

                //Cleanup combine tags (Don't want encTags over write clean text
                foreach (KeyValuePair<string, string> obj in _cardEncTLV)
                {
                    // Encrypted values replace unencrypted ones under the same key, so wherever
                    // both exist, the merged set holds the encrypted value.
                    if (_cardUnencryTLV.ContainsKey(obj.Key))
                    {
                        _cardUnencryTLV.Remove(obj.Key);
                    }
                    _cardUnencryTLV.Add(obj.Key, obj.Value);
                }


                //Cleanup empty values before formatting - format won't accept this
                Dictionary<string, string> cleanTLV = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> element in _cardUnencryTLV)
                {
                    // Keys with null or empty values are dropped here, so none of them reach
                    // encodeTags.
                    if (element.Value != null && element.Value.Length > 0)
                    {
                        cleanTLV.Add(element.Key, element.Value);
                    }
                }


                //Add some extra tags for swipe / FastEMV transactions
                if (_cardMaskedTLV.ContainsKey("57") && _cardMaskedTLV["57"] != null && _cardMaskedTLV["57"].Length > 0 && !cleanTLV.ContainsKey("DFEF5D"))
                {
                    // Each masked value is copied under a second tag only when it is non-empty and
                    // that tag is not already in cleanTLV, so a value the device returned under
                    // that tag is kept.
                    cleanTLV.Add("DFEF5D", _cardMaskedTLV["57"]); // Track 2 swipe
                }
                if (_cardMaskedTLV.ContainsKey("56") && _cardMaskedTLV["56"] != null && _cardMaskedTLV["56"].Length > 0 && !cleanTLV.ContainsKey("DFEF5C"))
                {
                    cleanTLV.Add("DFEF5C", _cardMaskedTLV["56"]); // Track 1 swipe
                }
                if (_cardMaskedTLV.ContainsKey("5A") && _cardMaskedTLV["5A"] != null && _cardMaskedTLV["5A"].Length > 0 && !cleanTLV.ContainsKey("DFEF5B"))
                {
                    cleanTLV.Add("DFEF5B", _cardMaskedTLV["5A"]); // Card PAN
                }
                if (_cardMaskedTLV.ContainsKey("9F6B") && _cardMaskedTLV["9F6B"] != null && _cardMaskedTLV["9F6B"].Length > 0 && !cleanTLV.ContainsKey("DFEF5E"))
                {
                    cleanTLV.Add("DFEF5E", _cardMaskedTLV["9F6B"]); // Track 3 swipe
                }
                if (_cardMaskedTLV.ContainsKey("FFEE13") && _cardMaskedTLV["FFEE13"] != null && _cardMaskedTLV["FFEE13"].Length > 0 && !cleanTLV.ContainsKey("DFEF5F"))
                {
                    cleanTLV.Add("DFEF5F", _cardMaskedTLV["FFEE13"]);
                }
                if (_cardMaskedTLV.ContainsKey("FFEE14") && _cardMaskedTLV["FFEE14"] != null && _cardMaskedTLV["FFEE14"].Length > 0 && !cleanTLV.ContainsKey("DFEF60"))
                {
                    cleanTLV.Add("DFEF60", _cardMaskedTLV["FFEE14"]);
                }
                // A swipe in cData overrides the EMV outcome. DFEE23 is added if it is missing,
                // 9F39 is set to 80, and the result code becomes MSR_SWIPE_CAPTURED, which later
                // selects the cancel retry for secure mag.
                if (cData.msr_rawData != null && cData.msr_rawData.Length > 0)
                {
                    if (!cleanTLV.ContainsKey("DFEE23"))
                    {
                        // Each of the three masks includes bit 0x80, so any first byte with that
                        // bit set takes the makeCommand branch. For example, a first byte of 0x85
                        // does and 0x02 does not.
                        if ((cData.msr_rawData[0] & 0x80) == 0x80 || (cData.msr_rawData[0] & 0x90) == 0x90 || (cData.msr_rawData[0] & 0xc0) == 0xc0)
                        {
                            cleanTLV.Add("DFEE23", Common.getHexStringFromBytes(Common.makeCommand(cData.msr_rawData)));
                        }
                        else
                        {
                            cleanTLV.Add("DFEE23", Common.getHexStringFromBytes(cData.msr_rawData));
                        }
                    }
                    if (cleanTLV.ContainsKey("9F39"))
                    {
                        cleanTLV.Remove("9F39");
                    }
                    cleanTLV.Add("9F39", "80");
                    cData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_MSR_SWIPE_CAPTURED;//swipe with card data result
                }

                // hexString collects the fields that lead the output; the encoded remainder of
                // cleanTLV is appended after them.
                StringBuilder hexString = new StringBuilder();

                // The device's DFEE25 is copied only when no swipe was captured and the result is
                // not approved. Its length byte is the hex-character count halved; for example,
                // the value 0004 gives DFEE25020004.
                if (cleanTLV.ContainsKey("DFEE25") && _swipeCaptured == false && cData != null && cData.emv_resultCode != EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED)
                {
                    hexString.Append("DFEE25");
                    hexString.Append(Common.getHexStringFromBytes(new byte[] { (byte)(cleanTLV["DFEE25"].Length / 2) }));
                    hexString.Append(cleanTLV["DFEE25"]);
                    cleanTLV.Remove("DFEE25");
                }

                // Any DFEE25 still in cleanTLV is dropped so that it is not encoded again with the
                // remaining tags.
                if (cleanTLV.ContainsKey("DFEE25"))// Remove AAP ticket response
                {
                    cleanTLV.Remove("DFEE25");
                }

                // Fixed DFEE25 values: one for a captured swipe, another for an approved result or
                // a forced call.
                if (_swipeCaptured)
                {
                    hexString.Append("DFEE25025005");
                }
                else if ((cData != null && cData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED) || forceFastEMV == true)
                {
                    hexString.Append("DFEE25020001");
                }
                // DFEE26 and then DFEE12 are moved from cleanTLV to the front, each with a
                // one-byte length computed the same way as for DFEE25.
                if (cleanTLV.ContainsKey("DFEE26"))
                {
                    hexString.Append("DFEE26");
                    hexString.Append(Common.getHexStringFromBytes(new byte[] { (byte)(cleanTLV["DFEE26"].Length / 2) }));
                    hexString.Append(cleanTLV["DFEE26"]);
                    cleanTLV.Remove("DFEE26");
                }
                if (cleanTLV.ContainsKey("DFEE12"))
                {
                    hexString.Append("DFEE12");
                    hexString.Append(Common.getHexStringFromBytes(new byte[] { (byte)(cleanTLV["DFEE12"].Length / 2) }));
                    hexString.Append(cleanTLV["DFEE12"]);
                    cleanTLV.Remove("DFEE12");
                }
                // firstGenACTags, a field set outside this method, replaces values only for keys
                // already in cleanTLV; its other tags are not added.
                if (firstGenACTags != null && firstGenACTags.Length > 0)
                {
                    foreach (KeyValuePair<string, string> pair in Common.processTLVUnencrypted(firstGenACTags, false))
                    {
                        if (cleanTLV.ContainsKey(pair.Key))
                        {
                            cleanTLV.Remove(pair.Key);
                            cleanTLV.Add(pair.Key, pair.Value);
                        }
                    }
                }

                if (_swipeCaptured)
                {
                    // 202201306 SDK-3026
                    if (cleanTLV.ContainsKey("9F39"))
                    {
                        // In the swipe-captured output, 9F39 is written first as the fixed
                        // 9F390180 and removed from cleanTLV so it does not appear twice.
                        cleanTLV.Remove("9F39");
                    }
                    hexString.Append("9F390180");

                    // Normally we expect swipe data to be -video from misc_apis() command, but for cDynamos, we take from the original swipe
                    if (swipeResult != null)
                    {
                        // swipeResult takes the place of any merged DFEE23, so the converted swipe
                        // is the only DFEE23 in the output.
                        if (cleanTLV.ContainsKey("DFEE23"))
                        {
                            cleanTLV.Remove("DFEE23");
                        }
                        hexString.Append(swipeResult);
                    }

                    // Clearing the flag here ends the state set by a forced call, so the next call
                    // retrieves fresh data from the device.
                    _swipeCaptured = false;
                    hexString.Append(Common.getHexStringFromBytes(Common.encodeTags(cleanTLV)));
                    cData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;// 20220217
                    if (forceFastEMV)
                    {
                        // The forced branch stores the string without upper-casing and returns it
                        // through cData.
                        cData.fastEMV = hexString.ToString();
                        return true;
                    }
                    else
                    {
                        cData.fastEMV = hexString.ToString().ToUpper();

                        int i = 0;
                        // Up to 10 cancel attempts. The body pauses 500 ms and sets bypassCheck
                        // before each cancel in the loop's update step, so even the first cancel
                        // is delayed, and the loop stops at the first success.
                        for (RETURN_CODE r = RETURN_CODE.RETURN_CODE_SDK_BUSY_EMV; i < 10 && r != RETURN_CODE.RETURN_CODE_DO_SUCCESS; r = IDT_Device.SharedController.device_cancelTransaction(comm.ident), i++)
                        {
                            Common.pause(500);// 20220323 device_cancelTransaction can fail if it does not delay a little bit (SDK-3040)
                            comm.bypassCheck = true;
                        }
                        // Unforced swipe results are delivered through the TransactionData
                        // callback, and the SDK status for this device is reset before the method
                        // returns false.
                        IDT_Device.sendCallback(DeviceState.TransactionData, null, cData, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, comm.ident, false);

                        IDT_Device.resetSDKStatus(comm.ident);
                        return false;
                    }
                }
                else
                {
                    // Without a captured swipe, the output is the leading fields followed by the
                    // encoded remaining tags, upper-cased.
                    hexString.Append(Common.getHexStringFromBytes(Common.encodeTags(cleanTLV)));

                    cData.fastEMV = hexString.ToString().ToUpper();

                    // 20220323 SDK-3040 Secure-mag cancelTransaction right after EMV transaction can fail, we handle by retrying cancelTransaction
                    if (cData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_MSR_SWIPE_CAPTURED)
                    {
                        // The same delayed cancel retry, used here only for TDYNAMO with secure
                        // mag after a swipe replaced the EMV outcome.
                        if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_TDYNAMO && comm.useSecureMag)
                        {
                            int i = 0;
                            for (RETURN_CODE r = RETURN_CODE.RETURN_CODE_SDK_BUSY_EMV;
                                i < 10 &&
                                r != RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                                r = IDT_Device.SharedController.device_cancelTransaction(comm.ident), i++)
                            {
                                Common.pause(500);// 20220323 device_cancelTransaction can fail if it does not delay a little bit (SDK-3040)
                                comm.bypassCheck = true;
                            }
                        }
                    }
                }
            }
            // The final result is true for a forced call and false otherwise, including when
            // _cardTLV was null.
            if (forceFastEMV)
            {
                return true;
            }
            return false;
        }
    }
}
