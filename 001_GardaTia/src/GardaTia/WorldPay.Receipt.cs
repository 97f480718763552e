/*
 * Turns card-reader results and host replies into receipts, and drives the reader-side steps of a
 * card payment for this partial WorldPay class. MessageCallBack receives device events and EMV tag
 * data, and either asks the reader to authenticate or complete the transaction, or builds a
 * request with worldPayXML and posts or stores it. It then hands the outcome to endTransaction,
 * which calls whichever of three callbacks is registered; only the _myCallback path gets a
 * ReceiptData built by ReceiptCTLS. executeTransaction registers those callbacks. The
 * per-transaction WorldPayData lives in currentDataDict (keyed by ident) or currentDataLocal, and
 * the msrData, lastRawData, isEMV, goOnline and firstACData fields carry state from one device
 * callback to the next.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Net.Security;
using System.Xml;
using System.Xml.Linq;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GardaTia
{
    public partial class WorldPay
    {
        /// <summary>
        /// Builds a ReceiptData from the card's TLV tags and the reply text in xml, then shows one
        /// of two reader messages through sendMessageID. The xml argument is whatever
        /// endTransaction received as its reason, so it may be a host reply or a short status text.
        /// </summary>
        public ReceiptData
        ReceiptCTLS(IDTTransactionData card, string xml, string ident)
        {
            // A reply that begins with "{" is treated as JSON and gets no receipt, so
            // endTransaction passes a null ReceiptData to its callback.
            if (xml != null && xml.StartsWith("{") == true)
            {
                return null;
            }
            
            
			// When multi-device routing applies, the work is done by the WorldPay instance owned
			// by the MilaRexComm for this ident, created on first use. returnRequest is copied
			// over so that instance formats replies the same way. The comm's own ident is passed
			// on.
			if (!bypassMultiDevice && !inComm)
			{
				MilaRexComm comm = Profile.getComm(ident);
				if (comm != null)
				{
					if (comm.worldPay == null)
						comm.worldPay = new WorldPay(comm.ident);
					comm.worldPay.returnRequest = this.returnRequest;
					return comm.worldPay.ReceiptCTLS(card, xml, comm.ident);
				}
			}
			ReceiptData receiptData = new ReceiptData();

            // The local flag is inverted: true means not approved. It becomes
            // receiptData.isApproved only after being negated further down.
            bool approved = true;
            if (xml == null) xml = "";
            // This is the default before any card or reply data is read. An empty reply starts as
            // not approved, and any non-empty text starts as approved until later checks change
            // it.
            approved = string.IsNullOrEmpty(xml);

            WorldPayData cd;
            // Same lookup order as in MessageCallBack and endTransaction: the entry for this ident
            // first, then the single local entry, then a fresh WorldPayData with default amounts.
            if (!string.IsNullOrEmpty(ident) && currentDataDict.ContainsKey(ident))
                cd = currentDataDict[ident];
            else if (currentDataLocal != null)
                cd = currentDataLocal;
            else
                cd = new WorldPayData();

            receiptData.saleType = cd.transactionType;
            receiptData.tokenSubstitute = cd.tokenSubstitute;

            // Despite its name, this dictionary is parsed from the unencrypted tags. Every later
            // tag lookup except 5A reads from it, so the merges below must finish before those
            // lookups run.
            Dictionary<string, string> tags_encrypted = new Dictionary<string, string>();
            if (card != null && card.emv_unencryptedTags != null)
            {
                tags_encrypted = Common.processTLVUnencrypted(card.emv_unencryptedTags, false);
            }

            Dictionary<string, string> tags_masked = new Dictionary<string, string>();
            if (card != null && card.emv_maskedTags != null)
            {
                tags_masked = Common.processTLVUnencrypted(card.emv_maskedTags, false);
            }

            // Must parse MagneprintData first. Data is placed in DFEE25 data object.
            if (!string.IsNullOrEmpty(xml))
            {
                string magneprintData = Common.getXMLValue(xml, "MagneprintData");
                if (!string.IsNullOrEmpty(magneprintData) && magneprintData.StartsWith("DFEE25"))
                {
                    // Tags carried inside the DFEE25 MagneprintData element are merged in. A key
                    // that already exists is removed first, so the reply's value replaces the
                    // card's value.
                    foreach (var pair in Common.processTLVUnencrypted(Common.getByteArray(magneprintData), false))
                    {
                        if (tags_encrypted.ContainsKey(pair.Key)) tags_encrypted.Remove(pair.Key);
                        tags_encrypted.Add(pair.Key, pair.Value);
                    }
                }
            }

			//if tags has FF8105, strip data into its components
			string ffee05 = "";
            // TryGetValue sets the out value to null when the key is missing, so the IsNullOrEmpty
            // test skips the expansion. The tags nested in the FF8105 container are then merged
            // into the same dictionary.
            tags_encrypted.TryGetValue("FF8105", out ffee05);
			if (!string.IsNullOrEmpty (ffee05)) 
			{
				foreach (var pair in Common.processTLVUnencrypted(Common.getByteArray (ffee05), false)) 
				{
					if (tags_encrypted.ContainsKey (pair.Key))
						tags_encrypted.Remove (pair.Key);
					tags_encrypted.Add (pair.Key, pair.Value);
				}
			}
            
            // FF8106 is expanded after FF8105, so when both hold the same inner tag, the FF8106
            // value is the one kept.
            tags_encrypted.TryGetValue("FF8106", out ffee05);
			if (!string.IsNullOrEmpty (ffee05)) 
			{
				foreach (var pair in Common.processTLVUnencrypted(Common.getByteArray (ffee05), false)) 
				{
					if (tags_encrypted.ContainsKey (pair.Key))
						tags_encrypted.Remove (pair.Key);
					tags_encrypted.Add (pair.Key, pair.Value);
				}
			}

            string reason = "";
            if (card != null)
            {
                // This sets a first reason and outcome from the reader's result code. The tag
                // checks and the ExpressResponseMessage check below can still replace both.
                switch (card.emv_resultCode)
                {
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED:
                        reason = "REASON: APPROVED";
                        approved = false;
                        break;
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED_OFFLINE:
                        reason = "REASON: APPROVED OFFLINE";
                        approved = false;
                        break;
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED_OFFLINE:
                        reason = "REASON: DECLINED OFFLINE";
                        approved = true;
                        break;
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED:
                        reason = "REASON: DECLINED";
                        approved = true;
                        break;
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_CALL_YOUR_BANK:
                        reason = "CALL YOUR BANK";
                        approved = true;
                        break;
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_NOT_ACCEPTED:
                        reason = "REASON: NOT ACCEPTED";
                        approved = true;
                        break;
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_TIMEOUT:
                        reason = "TRANSACTION TIMEOUT";
                        approved = true;
                        break;
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_CTLS_TWO_CARDS:
                        reason = "TWO CARDS DETECTED";
                        approved = true;
                        break;
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_CTLS_TERMINATE:
                        reason = "REASON: TERMINATE";
                        approved = true;
                        break;
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_CTLS_TERMINATE_TRY_ANOTHER:
                        reason = "TRY ANOTHER CARD";
                        approved = true;
                        break;
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_FAILED:
                        reason = "REASON: FAILED";
                        // Short plain text is shown as the reason for a failed result. For
                        // example, "EMV Transaction Failure" (23 characters) replaces "REASON:
                        // FAILED", but a full XML reply is too long and does not.
                        if (!string.IsNullOrEmpty(xml) && xml.Length < 35) reason = xml;
                        approved = true;
                        break;
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_ADVISE_REQUIRED:
                        reason = "ADVISE REQUIRED";
                        approved = true;
                        break;
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_REVERSAL_REQUIRED:
                        reason = "REVERSAL REQUIRED";
                        approved = true;
                        break;
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_ADVISE_REVERSAL_REQUIRED:
                        reason = "ADVISE REVERSAL REQUIRED";
                        approved = true;
                        break;
                    case EMV_RESULT_CODE.EMV_RESULT_CODE_NO_ADVISE_REVERSAL_REQUIRED:
                        reason = "NO ADVISE REVERSAL REQUIRED";
                        approved = true;
                        break;
                    // Any result code not listed above, such as GO_ONLINE, is shown as approved.
                    default:
                        reason = "REASON: APPROVED";
                        approved = false;
                        break;
                }
            }

            //if tags does not have FFEE 1F, results code is considered to be FFEE 02
            string value = "";
            // FFEE1F takes precedence, and DFEE02 is consulted only when FFEE1F is missing or
            // empty. Each value needs at least two bytes, and only the first byte is tested. Any
            // other first byte leaves the outcome from the switch unchanged.
            tags_encrypted.TryGetValue("FFEE1F", out value);
            string ffee02 = "";
            tags_encrypted.TryGetValue("DFEE02", out ffee02);
            if (!string.IsNullOrEmpty(value))
            {
                byte[] transactionResult = Common.getByteArray(value);
                if (transactionResult != null && transactionResult.Length > 1)
                {
                    if (transactionResult[0] == 0x20)   //CardNotSupported
                    {
                        reason = "CARD NOT SUPPORTED";
                        approved = true;
                    }
                    // In the FFEE1F branch, both 0x42 and 0x55 give the same decline.
                    if (transactionResult[0] == 0x42 || transactionResult[0] == 0x55) //DeclinedOffline || DeclinedOfflineLeavingMenu
                    {
                        reason = "DECLINE OFFLINE";
                        approved = true;
                    }
                    if (transactionResult[0] == 0x27)  //ApplicationNotSupported
                    {
                        reason = "NOT SUPPORTED";
                        approved = true;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(ffee02))
            {
                byte[] transactionResult = Common.getByteArray(ffee02);
                if (transactionResult != null && transactionResult.Length > 1)
                {
                    if (transactionResult[0] == 0x20)   //CardNotSupported
                    {
                        reason = "CARD NOT SUPPORTED";
                        approved = true;
                    }
                    // The DFEE02 branch tests 0x42 alone; it has no 0x55 case.
                    if (transactionResult[0] == 0x42) //DeclinedOffline
                    {
                        reason = "DECLINE OFFLINE";
                        approved = true;
                    }
                    if (transactionResult[0] == 0x27)  //ApplicationNotSupported
                    {
                        reason = "NOT SUPPORTED";
                        approved = true;
                    }
                }
            }

            string result = null;
            if (!string.IsNullOrEmpty(xml))
            {
                // When there is reply text, its ExpressResponseMessage decides the final outcome,
                // compared without regard to case. "Approved" or "success" approve and set the
                // reason in upper case. Anything else declines.
                result = Common.getXMLValue(xml, "ExpressResponseMessage");
                if (result != null && (result.ToUpper().Equals("APPROVED") || result.ToUpper().Equals("SUCCESS")))
                {
                    reason = result.ToUpper();
                    approved = false;
                }
                else
                {
                    if (result != null && result.ToUpper().Equals ("DECLINED")) 
                    {
                        reason = result.ToUpper ();
                    }
                    else {
                        // Any other message, including whatever getXMLValue returns when the
                        // element is missing, is used as the reason unchanged.
                        reason = result;
                    }
                    approved = true;
                }
            }
            else if (!string.IsNullOrEmpty(result) && approved == false)
            {
                reason = result;
                approved = !result.ToUpper().Equals("APPROVED");
            }

            // The inverted local flag is negated here, so isApproved is true only when the flag
            // ended up false.
            receiptData.isApproved = !approved;
            receiptData.result = reason;

			// A non-contactless read starts as swipe. The capture-type mapping below can then
			// replace it.
			if (card != null && card.isCTLS != 1)
			{
				receiptData.entryMethod = ENTRY_METHOD.ENTRY_METHOD_SWIPE;
			}

			// data that will be retrieved from the tags dictionary
            string maskedPAN = "";

            // The card number comes from tag 57 when that tag exists, even if it is empty.
            // Otherwise tag 5A is read from the masked-tag dictionary.
            if (!tags_encrypted.TryGetValue("57", out maskedPAN))
            {
                tags_masked.TryGetValue("5A", out maskedPAN);
            }

            // set card input code
            if (card != null && card.captureCardType == CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_CONTACT)   // EMV Transaction
            {
				if (card != null && card.isCTLS == 1)
				{
					receiptData.entryMethod = ENTRY_METHOD.ENTRY_METHOD_CTLS;
				}
            }
            else
            {
                if (card != null && card.captureCardType == CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_CTLS_EMV)
                {
                    receiptData.entryMethod = ENTRY_METHOD.ENTRY_METHOD_CONTACT;
                }
                if (card != null && card.captureCardType == CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_CTLS_MSD)
                {
                    receiptData.entryMethod = ENTRY_METHOD.ENTRY_METHOD_CTLS;
                }
                if (card != null && card.captureCardType == CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_UNKNOWN)
                {
                    receiptData.entryMethod = ENTRY_METHOD.ENTRY_METHOD_CTLS;
                }
                if (card != null && card.captureCardType == CAPTURE_CARD_TYPE.CAPTURE_CARD_TYPE_MSR)
                {
                    receiptData.entryMethod = ENTRY_METHOD.ENTRY_METHOD_SWIPE;
                }
            }

            // Get masked PAN from MSR if entry method is swipe
            if (card != null && card.msr_track2Length > 0)
            {
                maskedPAN = card.msr_track2;
            }

            if (maskedPAN == null) maskedPAN = "";

            // Process PAN
            if (maskedPAN.Length > 0)
            {
                // Only the text before the first '=' is kept. For example,
                // "1234567890123456=2512101" becomes "1234567890123456". A value with no '=' is
                // kept whole.
                maskedPAN = maskedPAN.Split(new[] { '=' })[0];
            }

            // Get card holder name
            string name = "";
            // The name is looked up in this order: tag 5F20 (hex converted to ASCII), then tag
            // 5F20 inside the FFEE05 container, then the second '^' field of track 1, then tag 50.
            // A 5F20 that exists but is empty yields "", which skips the FFEE05 and track-1 steps
            // and goes straight to tag 50.
            tags_encrypted.TryGetValue("5F20", out name);
            if (name != null)
            {
                if (name.Length > 0)
                {
                    name = Common.getASCIIArray(name);
                }
            }
            else
            {
                // The FFEE05 container is expanded into the shared dictionary only when 5F20 is
                // absent. Its inner tags therefore also become visible to every later lookup, such
                // as 84, 9F26 and 9F34.
                tags_encrypted.TryGetValue("FFEE05", out name);
                if (name != null)
                {
                    if (name.Length > 0)
                    {
                        foreach (var pair in Common.processTLVUnencrypted(Common.getByteArray(name), false))
                        {
                            if (tags_encrypted.ContainsKey(pair.Key)) tags_encrypted.Remove(pair.Key);
                            tags_encrypted.Add(pair.Key, pair.Value);
                        }
                        tags_encrypted.TryGetValue("5F20", out name);
                        if (name != null)
                        {
                            if (name.Length > 0)
                            {
                                name = Common.getASCIIArray(name);
                            }
                        }
                    }
                }
            }
            
            // For example, a track 1 of "B1234^NAME/TEST^2512" gives the name "NAME/TEST". A track
            // with no '^' leaves the name null.
            if (card != null && name == null && card.msr_track1 != null && card.msr_track1.Length > 0)
            {
                string[] track1List = card.msr_track1.Split(new[] { '^' });
                if (track1List.Length > 1)
                {
                    name = track1List[1];
                }
            }

			if (string.IsNullOrEmpty (name)) 
			{
				// The tag 50 value, when present, is also converted from hex to ASCII.
				tags_encrypted.TryGetValue("50", out name);
				if (name != null) 
				{
					if (name.Length > 0)
					{
						name = Common.getASCIIArray(name);
					}
				}
			}

            string value_5F34 = "";
            // The AID is read from tag 84 and falls back to 9F06 only when 84 is missing entirely,
            // not when it is empty.
            tags_encrypted.TryGetValue("84", out value_5F34);
            if (value_5F34 == null) tags_encrypted.TryGetValue("9F06", out value_5F34);

            string transactionType = "";
            // The raw hex of tag 9C is passed through to transType, or null if the tag is absent.
            tags_encrypted.TryGetValue("9C", out transactionType);

            if (!string.IsNullOrEmpty(xml))
            {
                // A CardLogo from the reply sets the card brand. Otherwise receiptData.card keeps
                // its default.
                string cardLogo = Common.getXMLValue(xml, "CardLogo");
                if (!string.IsNullOrEmpty(cardLogo))
                {
                    receiptData.card = cardLogo;
                }
            }

            if (!string.IsNullOrEmpty(xml))
            {
                // When there is reply text, its CardNumberMasked replaces every number found
                // above. If the element is missing, the account ends up blank even if the card
                // supplied a number.
                maskedPAN = Common.getXMLValue(xml, "CardNumberMasked");
                if (maskedPAN == null)
                {
                    maskedPAN = "";
                }
            }

            // Only the last four characters are kept behind twelve asterisks. For example,
            // "123456XXXXXX7890" becomes "************7890". A value of six characters or fewer is
            // shown as it is.
            if (maskedPAN.Length > 6)
            {
                receiptData.account = "************" + maskedPAN.Substring(maskedPAN.Length - 4, 4);
            }
            else
            {
                receiptData.account = maskedPAN;
            }

            receiptData.transType = transactionType;
            // The timestamp is the local time at which the receipt is built. The amounts are
            // copied from the transaction data chosen above, not from the reply.
            receiptData.dateTime = DateTime.Now;
            receiptData.subtotal = cd.originalAmount;
            receiptData.tax = cd.salesTax;
            receiptData.tip = cd.tip;
            receiptData.amount = cd.amount;

            if (!string.IsNullOrEmpty(xml))
            {
                // The approved amount, auth code and transaction ID are filled only from reply
                // text. Without a reply they keep their ReceiptData defaults.
                receiptData.approvedAmount = Common.getXMLValue(xml, "ApprovedAmount");
                if (receiptData.approvedAmount == null)
                {
                    receiptData.approvedAmount = "";
                }
            }

            string value_91 = "";
            // Tag 91 is copied only when it has a value, so a receipt without it keeps the default
            // iad.
            if (tags_encrypted.TryGetValue("91", out value_91))
            {
                if (!string.IsNullOrEmpty(value_91)) receiptData.iad = value_91;
            }

            receiptData.aid = value_5F34;

            if (!string.IsNullOrEmpty(xml))
            {
                receiptData.authCode = Common.getXMLValue(xml, "ApprovalNumber");
                if (receiptData.authCode == null)
                {
                    receiptData.authCode = "";
                }
            }

            if (!string.IsNullOrEmpty(xml))
            {
                receiptData.transID = Common.getXMLValue(xml, "TransactionID");
                if (receiptData.transID == null)
                {
                    receiptData.transID = "";
                }
            }

            string value_9F26 = "";
            // The tag 9F26 cryptogram is copied as is and is null when the tag is absent.
            tags_encrypted.TryGetValue("9F26", out value_9F26);
            receiptData.cert = value_9F26;

            if (name == null)
            {
                name = "";
            }

            string cvmResults = "";
            // The first byte of the 9F34 CVM results is tested by its hex text. 1E or 5E asks for
            // a signature, and 1F or 5F marks the receipt as no-CVM, regardless of approval.
            tags_encrypted.TryGetValue("9F34", out cvmResults);

            bool signature = false;
            if (!string.IsNullOrEmpty(cvmResults))
            {
                if (cvmResults.ToUpper().StartsWith ("1E") || cvmResults.ToUpper().StartsWith ("5E")) {
                    signature = true;
                }
                else if (cvmResults.ToUpper().StartsWith ("1F") || cvmResults.ToUpper().StartsWith ("5F")) {
                    receiptData.cvm = CVM_TYPE.CVM_TYPE_NO_CVM;
                    signature = false;
                }
            }

            // Tag 9F66 is checked only if 9F34 did not already ask for a signature. It must be
            // exactly four bytes, and bit 0x40 of its second byte asks for a signature.
            if (signature == false)
            {
                string tsi = "";
                tags_encrypted.TryGetValue("9F66", out tsi);
                if (!string.IsNullOrEmpty(tsi))
                {
                    byte[] TSIbyte = Common.getByteArray(tsi);
                    if (TSIbyte != null && TSIbyte.Length == 4 && (TSIbyte[1] & 0x40) == 0x40)
                    {
                        signature = true;
                    }
                }
            }

            string value_9F71 = "";
            tags_encrypted.TryGetValue("9F71", out value_9F71);
            // When tag 9F71 is exactly four hex characters (two bytes), bit 0x40 of its first byte
            // decides the signature flag outright. This replaces the result of the earlier checks,
            // whether they set it or cleared it.
            if (!string.IsNullOrEmpty(value_9F71) && value_9F71.Length == 4)
            {
                signature = (Common.getByteArray(value_9F71)[0] & 0x40) == 0x40;
            }

            receiptData.name = name;
            // A signature line is requested only on an approved receipt.
            if (!approved && signature)
            {
                receiptData.cvm = CVM_TYPE.CVM_TYPE_SIGNATURE;
            }
			// The outcome is shown on the reader. The message is routed through MessageCallBack,
			// so it reaches the registered device callback unless goOnline is set.
			if (receiptData.isApproved == true) 
			{
				sendMessageID(3, ident);
			}
			else
			{
				sendMessageID(7, ident);
			}
            return receiptData;
        }
		/// <summary>
		/// Handles every device event for a transaction. It records stripe data, ends early on
		/// reader-reported failures, and advances the EMV flow: authenticate, then complete online,
		/// then build and send the host request. Unless the event comes from sendMessage or
		/// sendMessageID, it also does the work for the current WorldPayData in currentDataDict or
		/// currentDataLocal.
		/// </summary>
		void MessageCallBack (IDT_DEVICE_Types type, DeviceState state, byte[] data, IDTTransactionData cardData, EMV_Callback emvCallback, RETURN_CODE transactionResultCode, string ident)
		{
            // A language-selection prompt is answered at once with choice 1, and nothing else is
            // done for that event.
            if (emvCallback != null && emvCallback.callbackType == EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_LCD && emvCallback.lcd_displayMode == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_LANGUAGE_SELECT)
            {
                IDT_Device.SharedController.emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_LANGUAGE_SELECT, 1, "");
                return;
            }

            // The first card data with EMV tags sets msrData from its DFEE23 tag, when that tag
            // has a value, and marks the run as EMV. Stripe-only data is copied instead. msrData
            // is not replaced once it is set.
            if (cardData != null && cardData.emv_unencryptedTags != null && msrData == null)
			{
				Dictionary<string, string> tags = Common.processTLVUnencrypted(cardData.emv_unencryptedTags, false);
				if (tags.ContainsKey("DFEE23"))
				{
					string value = tags["DFEE23"];
					if (value != null && value.Length > 0)
					{
						msrData = Common.getByteArray(value);
					}
				}
                isEMV = true;
            }
            else if (cardData != null && cardData.emv_unencryptedTags == null && cardData.msr_rawData != null)
            {
                msrData = new byte[cardData.msr_rawData.Length];
                Array.Copy(cardData.msr_rawData, msrData, msrData.Length);
            }

            // The latest raw stripe bytes are kept as a copy. The posting branch falls back to
            // them when no other stripe data was captured and the run is not EMV.
            if (cardData != null && cardData.msr_rawData != null)
            {
                lastRawData = new byte[cardData.msr_rawData.Length];
                Array.Copy(cardData.msr_rawData, lastRawData, lastRawData.Length);
            }

            WorldPayData cd;
            if (!string.IsNullOrEmpty(ident) && currentDataDict.ContainsKey(ident))
                cd = currentDataDict[ident];
            else if (currentDataLocal != null)
                cd = currentDataLocal;
            else
                cd = new WorldPayData();

            // Without a device callback registered for this ident, no event is acted on, although
            // the stripe fields above have already been updated.
            if (IDT_Device.getIPCallback(ident, true) != null)
            {
				if ((state != DeviceState.DataReceived) && state != DeviceState.DataSent)
				{
					if (state == DeviceState.EMVCallback)
					{
						// After emv_completeTransaction has been started, LCD prompts are
						// swallowed rather than forwarded.
						if (emvCallback != null && emvCallback.callbackType == EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_LCD && goOnline)
						{
							return;
						}
					}
                    // Transaction timeout or error
                    if (state == DeviceState.TransactionFailed)
					{
                        // The else below belongs to the TransactionData test. A TransactionFailed
                        // event therefore ends the transaction and is also forwarded to the device
                        // callback.
                        endTransaction(type, "EMV Transaction Failure", RETURN_CODE.RETURN_CODE_FAILED, EMV_RESULT_CODE.EMV_RESULT_CODE_TIMEOUT, ident, cardData, cd.storeTransaction);
                    }

                    if (state == DeviceState.TransactionData)
					{
						if (cardData != null)
						{
							// The processing message re-enters MessageCallBack as an EMVCallback
							// event with no card data, so it only reaches the device callback.
							sendMessageID (0x68, ident);	// Processing
							if (cardData.emv_unencryptedTags != null) 
							{
                                    Dictionary<string, string> tags = Common.processTLVUnencrypted(cardData.emv_unencryptedTags, false);
                                    string ffee1f = "";
                                    tags.TryGetValue("FFEE1F", out ffee1f);

                                    string ffee05 = "";
                                    tags.TryGetValue("DFEE02", out ffee05);

                                    string value_9F10 = "";
                                    tags.TryGetValue("9F10", out value_9F10);

                                    // Unlike ReceiptCTLS, this check needs more than three bytes,
                                    // because byte 3 is also read. A first byte of 0x00 with 0x04
                                    // in byte 3 is also cancelled.
                                    if (!string.IsNullOrEmpty(ffee1f))
                                    {
                                        byte[] transactionResult = Common.getByteArray(ffee1f);
                                        bool cancel = false;
                                        string declineReason = "";
                                        //"FFEE1F", "FF8003" only applies to LTM. defaulting to card not supported for 5A
                                        if (transactionResult != null && transactionResult.Length > 3)
                                        {
                                            if (transactionResult[0] == 0x20)   //CardNotSupported
                                            {
                                                declineReason = "CARD NOT SUPPORTED";
                                                cancel = true;
                                            }
                                            if (transactionResult[0] == 0x00 && transactionResult[3] == 0x04)   //Do not process, kernel not loaded
                                            {
                                                declineReason = "CARD NOT SUPPORTED";
                                                cancel = true;
                                            }
                                            if (transactionResult[0] == 0x42)   //DeclinedOffline
                                            {
                                                declineReason = "DECLINE OFFLINE";
                                                cancel = true;
                                            }
                                            if (transactionResult[0] == 0x27)  //ApplicationNotSupported
                                            {
                                                declineReason = "NOT SUPPORTED";
                                                cancel = true;
                                            }
                                        }
                                        if (cancel == true)
                                        {
                                            // A cancelled read ends at once as a P2 decline,
                                            // without reaching the host.
                                            endTransaction(type, declineReason, RETURN_CODE.RETURN_CODE_P2_DECLINED, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, ident, cardData);
                                            return;
                                        }
                                    }
							 }

                            // The isCTLS field is set from each TransactionData event and passed
                            // to createQCKB below.
                            isCTLS = cardData.isCTLS == 1;

							// For a contactless read, any reader return code other than success
							// ends the transaction here.
							if (isCTLS == true && transactionResultCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) 
							{
								endTransaction(type, "Data Authentication Failure", transactionResultCode, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, ident, cardData);
								return;
							}

							// A contactless read that carries encrypted tags is forced into the
							// UNABLE_TO_REACH_HOST path with a success code. That path posts it
							// and hands this card data to createQCKB.
							if (isCTLS == true && cardData.emv_encryptedTags != null && cardData.emv_encryptedTags.Length != 0)
                            {
                                cardData.emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_UNABLE_TO_REACH_HOST;
                                transactionResultCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                            }

                            if (cardData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_AUTHENTICATE_TRANSACTION)
							{
								byte[] taglist = null;
								// A tag list is requested only for WorldNet. In every other case,
								// null is passed to emv_authenticateTransaction.
								if (cd.isWorldNet == true)
                                {
                                    taglist = Common.getByteArray("dfee1a5e57dfee04dfee12dfee13dfee14869f4e9f429f419f409f399f379f369f359f349f339f279f269f219f1e9f1c9f1a9f169f109f0f9f0e9f0d9f099f079f069f039f029f019f1b9c9b9a958e8d8c84824f5f345f305f2a5f255f245f205a50");
                                }
										
								RETURN_CODE ret = IDT_Device.SharedController.emv_authenticateTransaction (taglist, cd.deviceID);
                                if (ret == RETURN_CODE.RETURN_CODE_FAILED)    // could be caused by required fields in the request.
                                    ret = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
								if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                {
                                    endTransaction(type, "Data Authentication Failure", ret, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, ident, cardData);
                                }
							}
							else if (cardData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE)
							{
								// The first-AC card data is kept for later use. goOnline is set
								// only after completion succeeds. While it is set, LCD prompts are
								// swallowed and an APPROVED or DECLINED result is routed to the
								// posting branch below.
								firstACData = cardData;
								RETURN_CODE ret = IDT_Device.SharedController.emv_completeTransaction (true,null,null,null,null,cd.deviceID);
                                if (ret == RETURN_CODE.RETURN_CODE_FAILED)    // could be caused by required fields in the request.
                                    ret = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                                if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                {
                                    endTransaction(type, "Complete Transaction Failure", ret, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, ident, cardData);
                                    return;
                                }
                                goOnline = true;
							}
                            else if (((int)cardData.emv_resultCode == -1 && msrData != null) ||
							        cardData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_CARD_REJECTED ||
							        cardData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_MSR_SWIPE_CAPTURED ||
							        (int)cardData.emv_resultCode == 128 ||
							        ((cardData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED && cardData.emv_unencryptedTags != null && cardData.emv_unencryptedTags.Length > 50) || ((goOnline || type == IDT_DEVICE_Types.IDT_DEVICE_VIVO) && (cardData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED || cardData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED)) || cardData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_UNABLE_TO_REACH_HOST))
							{
								// This is the posting branch: stripe data, rejected cards, code
								// 128, declines carrying more than 50 bytes of unencrypted tags,
								// results after going online (or from a VIVO reader), and
								// unreachable-host reads. goOnline is reset here, but firstACData
								// keeps the first card data seen.
								goOnline = false;
								if (firstACData == null)
									firstACData = cardData;

                                // The input code is chosen by precedence. Chip read is the
                                // default, and stripe data with result -1 makes it swipe. Saved
                                // raw data on a non-EMV run also makes it swipe and becomes
                                // msrData. Otherwise a rejected card marks a chip-read failure,
                                // and a captured swipe makes it swipe. Code 128 is checked last
                                // and always makes it swipe.
                                cd.cardInputCode = WorldPay.CARD_INPUT_CODE.CARD_INPUT_CODE_CHIP_READ;	// Assume Contact EMV

								if ((int)cardData.emv_resultCode == -1 && msrData != null)
									cd.cardInputCode = WorldPay.CARD_INPUT_CODE.CARD_INPUT_CODE_MAGSTRIPE_READ;	// Swipe
								else if (lastRawData != null && msrData == null && !isEMV) {
                                    msrData = lastRawData;
									cd.cardInputCode = WorldPay.CARD_INPUT_CODE.CARD_INPUT_CODE_MAGSTRIPE_READ;	// Swipe
								}

								else if (cardData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_CARD_REJECTED)
									cd.cardInputCode = WorldPay.CARD_INPUT_CODE.CARD_INPUT_CODE_MAGSTRIPE_READ_CHIP_READ_FAILURE;	// EMV Failure

								else if (cardData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_MSR_SWIPE_CAPTURED)
									cd.cardInputCode = WorldPay.CARD_INPUT_CODE.CARD_INPUT_CODE_MAGSTRIPE_READ;	// Swipe

								if ((int)cardData.emv_resultCode == 128)
									cd.cardInputCode = WorldPay.CARD_INPUT_CODE.CARD_INPUT_CODE_MAGSTRIPE_READ;	// Swipe

                                // cd is passed by reference, so createQCKB may replace it. The
                                // card data is passed only for the unreachable-host case.
                                createQCKB(ref cd, isCTLS, msrData, cardData.emv_resultCode == EMV_RESULT_CODE.EMV_RESULT_CODE_UNABLE_TO_REACH_HOST ? cardData : null, ident);                                

                                // The possibly replaced cd is written back to wherever it was
                                // found. The dictionary entry is removed and then added again, and
                                // currentDataLocal is used when there is no entry for this ident.
                                if (!string.IsNullOrEmpty(ident) && currentDataDict.ContainsKey (ident))
                                {
                                    currentDataDict.Remove (ident);
                                    currentDataDict.Add (ident, cd);
                                }
                                else
                                {
                                    currentDataLocal = cd;
                                }

                                string xmlData = worldPayXML(cd, true);
								// In request-only mode, or for a quick-chip start, the built
								// request text itself becomes the transaction result and nothing
								// is posted.
								if (_requestOnly || cd.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_QUICK_CHIP_START)
								{
                                    endTransaction(type, xmlData, RETURN_CODE.RETURN_CODE_DO_SUCCESS, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, ident, cardData);
                                }
								else
								{
									string xmlReply = "";

                                    // A transaction already marked for storing is never posted, so
                                    // xmlReply stays empty unless storing produces a summary.
                                    if (!cd.storeTransaction)
                                        xmlReply = postToWorldPay(cd.isTest, xmlData, 20000, false, cd.worldNetURL, cd.isWorldNet, cd);
                                    
                                    // A reply starting with "ERROR" switches to storing only when
                                    // cd allows storing on host network errors.
                                    if (!string.IsNullOrEmpty(xmlReply) && xmlReply.ToUpper().StartsWith("ERROR") && cd.storeOnHostNetworkError)
                                    {
                                        cd.storeTransaction = true;
                                    }
                                    if (cd.storeTransaction)
                                    {
                                        // When storing returns a record, its summary text replaces
                                        // the reply. If it returns null, xmlReply keeps its
                                        // previous value.
                                        SAF_Record saf = storeTransaction(xmlData, cd, "", "", cardData);
                                        if (saf != null)
                                        {
                                            var sb = new StringBuilder();
                                            sb.AppendLine(">>>TRANSACTION STORED<<<");
                                            sb.AppendLine("Timestamp: " + saf.timestamp);
                                            sb.AppendLine("Identifier: " + JSON.Stringify(saf.id));
                                            if (!string.IsNullOrEmpty(saf.amount)) sb.AppendLine("Amount: " + saf.amount);
                                            if (!string.IsNullOrEmpty(saf.type)) sb.AppendLine("Type: " + saf.type);
                                            if (!string.IsNullOrEmpty(saf.name)) sb.AppendLine("Name: " + saf.name);
                                            // The stored PAN is shown in lower case, with every
                                            // 'f' removed and every 'c' turned into '*'. For
                                            // example, "1234cccccc5678f" becomes "1234******5678".
                                            if (!string.IsNullOrEmpty(saf.pan)) sb.AppendLine("PAN: " + saf.pan.ToLower().Replace("f", "").Replace("c", "*"));
                                            if (!string.IsNullOrEmpty(saf.transactionID)) sb.AppendLine("TransactionID: " + saf.transactionID);
                                            if (!string.IsNullOrEmpty(saf.paymentAccountID)) sb.AppendLine("Payment Account ID: " + saf.paymentAccountID);
                                            if (!string.IsNullOrEmpty(saf.memo)) sb.AppendLine("Memo: " + saf.memo);
                                            if (saf.encrypted) sb.AppendLine("Password Protected: YES");
                                            xmlReply = sb.ToString();
                                        }
                                    }
                                    // This test looks for "ERROR:" with the colon. Such a reply
                                    // ends as a P2 decline that carries the card's own result
                                    // code.
                                    if (xmlReply.Contains ("ERROR:")) {
                                        if (returnRequest)
                                            xmlReply = PrettyXml(xmlData) + "\r\n\r\n" + xmlReply;
                                        endTransaction(type, xmlReply, RETURN_CODE.RETURN_CODE_P2_DECLINED, cardData.emv_resultCode, ident, cardData, cd.storeTransaction);
                                    } else {
                                        if (returnRequest)
                                            xmlReply = PrettyXml(xmlData) + "\r\n\r\n" + xmlReply;
                                        // A VIVO reader is told the outcome with 0x00 when the
                                        // reply contains that exact, case-sensitive approval
                                        // element, and with 0x01 otherwise, including for stored
                                        // summaries.
                                        if (type == IDT_DEVICE_Types.IDT_DEVICE_VIVO)
                                        {
                                            byte[] pResponse = null;
                                            if (xmlReply.Contains("<ExpressResponseMessage>Approved</ExpressResponseMessage>"))
                                            {
                                                IDT_Device.SharedController.device_sendVivoCommandP2(3, 3, new byte[] { 0x00 }, ref pResponse, ident);
                                            }
                                            else
                                            {
                                                IDT_Device.SharedController.device_sendVivoCommandP2(3, 3, new byte[] { 0x01 }, ref pResponse, ident);
                                            }
                                        }
                                        // The reply, or the stored summary, goes to endTransaction
                                        // as its reason. That is the text ReceiptCTLS later
                                        // parses.
                                        endTransaction(type, xmlReply, RETURN_CODE.RETURN_CODE_DO_SUCCESS, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, ident, cardData, cd.storeTransaction);
                                    }
                                }
							}
							else
                            {
                                // Every other result code ends the transaction as a P2 decline.
                                endTransaction(type, "EMV Transaction Failure", RETURN_CODE.RETURN_CODE_P2_DECLINED, cardData.emv_resultCode, ident, cardData, cd.storeTransaction);
                            }
						}
					}
                    else
                    {
                        IDT_Device.getIPCallback(ident, true)(type, state, data, cardData, emvCallback, transactionResultCode, ident);
                    }
				}
				else
				{
					IDT_Device.getIPCallback(ident, true)(type, state, data, cardData, emvCallback, transactionResultCode, ident);
				}
            }
		}
        /// <summary>
        /// Delivers the final result to exactly one callback and clears it. If several are set,
        /// myCallback is chosen first, then _myCallback (which also gets the card data and a
        /// receipt), then __myCallback (which also gets the card data). Each call removes this
        /// ident's entry from IDT_Device.wpcallbackDict. Because the callback is cleared after use,
        /// a second call for the same run only resets WorldPayActive.
        /// </summary>
        void endTransaction(IDT_DEVICE_Types sender, string reason, RETURN_CODE return_code, EMV_RESULT_CODE emvCode, string ident, IDTTransactionData _cardData = null, bool storedTransaction = false)
        {
            // Any reason starting with "ERROR", in any case, replaces the return code given with
            // ERR_TIMEDOUT.
            if (reason != null && reason.ToUpper().StartsWith ("ERROR")) 
			{
				return_code = RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT;
			}

			bool requestONLY = _requestOnly;
			WorldPayData cd;
			if (!string.IsNullOrEmpty(ident) && currentDataDict.ContainsKey(ident))
				cd = currentDataDict[ident];
			else if (currentDataLocal != null)
				cd = currentDataLocal;
			else
				cd = new WorldPayData();
			// This uses the comm field of the instance, not a per-ident lookup.
			if(comm != null)
				comm.WorldPayActive = false;
			// An unstored quick-chip start keeps its data and card in qcData and qcCard and
			// reports a fixed reason. The local request-only flag is set, so no receipt is built.
			if (!storedTransaction && cd.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_QUICK_CHIP_START)
                        {
                            reason = "QUICKCHIP DATA CAPTURED";
                            qcData = cd;
                            qcCard = _cardData;
							requestONLY = true;
			}

            if (myCallback != null)
			{
				myCallback (sender, reason, return_code, emvCode, ident);
				if (IDT_Device.wpcallbackDict != null && IDT_Device.wpcallbackDict.ContainsKey(ident)) IDT_Device.wpcallbackDict.Remove(ident);
				myCallback = null;
                cd = null;
            }
            else 
			{
				if (_myCallback != null) 
				{
					ReceiptData rData = null;

					// No receipt is built for request-only runs or stored transactions, because
					// their reason text is not a host reply.
					if (!requestONLY && !storedTransaction)
					{
                        rData = ReceiptCTLS(_cardData, reason, ident);
                    }

                    // An empty cardholder name on the receipt falls back to the company name in
                    // the transaction data.
                    if (rData != null && string.IsNullOrEmpty(rData.name))
                        rData.name = cd.companyName;
					_myCallback (sender, reason, return_code, emvCode, ident, _cardData, rData);
					if (IDT_Device.wpcallbackDict != null && IDT_Device.wpcallbackDict.ContainsKey(ident)) IDT_Device.wpcallbackDict.Remove(ident);
					_myCallback = null;
                    cd = null;
                }
                else 
				{
					if (__myCallback != null) 
					{
						__myCallback (sender, reason, return_code, emvCode, ident, _cardData);
						if (IDT_Device.wpcallbackDict != null && IDT_Device.wpcallbackDict.ContainsKey(ident)) IDT_Device.wpcallbackDict.Remove(ident);
						__myCallback = null;
                        cd = null;
                    }
                }
            }
        }
		/// <summary>
		/// Indents reply text for display. Text starting with "{" is parsed and reformatted as
		/// JSON. Anything else is loaded as XML and rewritten with indentation through a UTF-16
		/// writer, and then read back as a string.
		/// </summary>
		static string PrettyXml(string XML)
		{
            if (XML.StartsWith ("{")) {
                return JValue.Parse (XML).ToString (Newtonsoft.Json.Formatting.Indented);
            } else {
                string Result = "";

                MemoryStream MS = new MemoryStream();
                XmlTextWriter W = new XmlTextWriter(MS, Encoding.Unicode);
                XmlDocument D = new XmlDocument();
                try
                {
                    D.LoadXml(XML);

                    W.Formatting = System.Xml.Formatting.Indented;

                    D.WriteContentTo(W);
                    W.Flush();
                    MS.Flush();
                    MS.Position = 0;
                    StreamReader SR = new StreamReader(MS);

                    Result = SR.ReadToEnd();
                }
                catch (XmlException)
                {
                    // Text that is not well-formed XML, such as a plain error message or a stored
                    // summary, is returned unchanged.
                    return XML;
                }
                MS.Close();

                return Result;
            }
		}
		/// <summary>
		/// Registers the result callback, then starts the transaction through the other
		/// executeTransaction overload. As in ReceiptCTLS, the call is first forwarded to the
		/// per-ident MilaRexComm instance when multi-device routing applies.
		/// </summary>
		public RETURN_CODE executeTransaction (WorldPayData data, WPCallback callback, bool requestOnly, string ident = "",WNCallback callback2 = null)
		{
			if (!bypassMultiDevice)
			{
				if (!inComm)
				{
					MilaRexComm comm = Profile.getComm(ident);
					if (comm != null)
					{
						if (comm.worldPay == null)
							comm.worldPay = new WorldPay(comm.ident);
						comm.worldPay.returnRequest = this.returnRequest;
						return comm.worldPay.executeTransaction(data, callback, requestOnly, comm.ident, callback2);
					}
				}
			}

            // A WPCallback takes precedence over a WNCallback, and the other callback fields are
            // cleared so that endTransaction calls only this one. When neither is given, the
            // existing registrations are left as they are.
            if (callback != null)
            {
                _myCallback = callback;
                if (data == null || _myCallback == null)
                    return RETURN_CODE.RETURN_CODE_EMV_SYSTEM_ERROR;
                myCallback = null;
                __myCallback = null;
            }
            else if (callback2 != null)
            {
                __myCallback = callback2;
                if (data == null || __myCallback == null)
                    return RETURN_CODE.RETURN_CODE_EMV_SYSTEM_ERROR;
                myCallback = null;
                _myCallback = null;
            }

            // The cast selects the WorldPayCallback overload and passes it no callback, so results
            // come back through the fields set above.
            return executeTransaction(data, (WorldPayCallback)null, requestOnly, ident);
		}

        /// <summary>
        /// Shows a predefined reader message by id. It builds an LCD message callback and sends it
        /// through MessageCallBack with no card data.
        /// </summary>
        void sendMessageID(byte id, string ident = "")
        {
            EMV_Callback c = new EMV_Callback();
            c.callbackType = EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_LCD;
            c.lcd_displayMode = EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_MESSAGE;
            c.language = new byte[2] { 0x45, 0x4e };
            // The message bytes are 0x81, the id and 0x1c. For example, sendMessageID(3) produces
            // {0x81, 0x03, 0x1c}.
            c.lcd_messages = new byte[] { 0x81, id, 0x1c };

            // Send message to screen via callback response
			MessageCallBack (IDT_Device.getDeviceType(null), DeviceState.EMVCallback, null, null, c, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
        }

        /// <summary>
        /// Shows free text on the reader. It builds an LCD message callback and sends it through
        /// MessageCallBack, where it is forwarded to the device callback unless goOnline is set.
        /// </summary>
        void sendMessage(string msg, string ident = "")
        {
            EMV_Callback c = new EMV_Callback();
            c.callbackType = EMV_CALLBACK_TYPE.EMV_CALLBACK_TYPE_LCD;
            byte[] smalllcdmessage = System.Text.Encoding.ASCII.GetBytes(msg);
            // The text is framed by a leading 1 and a trailing 28. For example, "HI" becomes {1,
            // 0x48, 0x49, 28}. Characters outside ASCII are turned into '?' by the ASCII encoder.
            c.lcd_messages = new byte[smalllcdmessage.Length + 2];
            c.lcd_messages[0] = 1;
            c.lcd_messages[c.lcd_messages.Length - 1] = 28;
            Array.Copy(smalllcdmessage, 0, c.lcd_messages, 1, smalllcdmessage.Length);
            c.language = new byte[2] { 0x45, 0x4e };
            c.lcd_displayMode = EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_MESSAGE;

            // Send message to screen via callback response
			MessageCallBack (IDT_Device.getDeviceType(null), DeviceState.EMVCallback, null, null, c, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ident);
        }
    }
}
