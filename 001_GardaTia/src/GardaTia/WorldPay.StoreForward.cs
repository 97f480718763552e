/*
 * Builds payment-host requests, checks them before sending, and keeps a local store-and-forward
 * queue for transactions that cannot be sent yet. executeHostedPayments runs validateWP, then
 * worldPayHostedXML and postToWorldPay, and pulls a setup ID or error out of the reply.
 * storeTransaction writes a request (encrypted with EncryptString when a storage password is set)
 * plus card and data JSON sidecars into the local application data folder, and appends a record to
 * saf_directory.json. forwardTransaction later picks a record from that directory, decrypts and
 * posts it, then removes its files and rewrites the directory. getToken caches bearer tokens per
 * API key, and validLicense asks a licence service through http.
 */
using System;
using System.IO.Compression;
using System.Net;
using System.Xml;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;

namespace GardaTia
{
    public partial class WorldPay
    {
        /// <summary>
        /// Collects every missing required field for the chosen setup method into one message
        /// rather than stopping at the first. Returns false with error set when anything is missing
        /// or the setup method is refused; error is left untouched on success.
        /// </summary>
        private bool validateWP(WorldPayData wp, ref string error)
        {
            List<string> missing = new List<string>();

            // A setup built from an existing transaction needs only its TransactionID; every other
            // setup needs the three credential values.
            if (wp.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_TRANS_ID)
            {
                if (string.IsNullOrEmpty(wp.transactionID)) missing.Add("TransactionID");
            }
            else
            {
                if (string.IsNullOrEmpty(wp.accountID)) missing.Add("AccountID");
                if (string.IsNullOrEmpty(wp.accountToken)) missing.Add("AccountToken");
                if (string.IsNullOrEmpty(wp.acceptorID)) missing.Add("AcceptorID");
                // Relies on the enum's declaration order: values below PAYMENT_ACCOUNT_CREATE are
                // transaction setups that need amount and terminal data, while payment-account
                // operations skip this block entirely.
                if (wp.transactionSetup < TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_CREATE)
                {
                    // AVS-only setups carry no money movement, so amount, terminal and lane are
                    // not required for them.
                    if ((string.IsNullOrEmpty(wp.amount)) && (wp.transactionSetup != TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_CREDIT_CARD_AVS_ONLY)) missing.Add("Amount");
                    if ((string.IsNullOrEmpty(wp.terminalID)) && (wp.transactionSetup != TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_CREDIT_CARD_AVS_ONLY)) missing.Add("TerminalID");
                    if ((string.IsNullOrEmpty(wp.laneNumber)) && (wp.transactionSetup != TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_CREDIT_CARD_AVS_ONLY)) missing.Add("LaneNumber");
                    // Raw card number and expiry are demanded only for a credit; other transaction
                    // setups get card data elsewhere.
                    if ((string.IsNullOrEmpty(wp.cardNumber)) && (wp.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_CREDIT_CARD_CREDIT)) missing.Add("CardNumber");
                    if ((string.IsNullOrEmpty(wp.expirationMonth)) && (wp.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_CREDIT_CARD_CREDIT)) missing.Add("ExpirationMonth");
                    if ((string.IsNullOrEmpty(wp.expirationYear)) && (wp.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_CREDIT_CARD_CREDIT)) missing.Add("ExpirationYear");

                    // Completion, reversal and void act on an earlier transaction, so they cannot
                    // go out without its ID.
                    if (string.IsNullOrEmpty(wp.transactionID))
                    {
                        if ((wp.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_COMPLETION) || (wp.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_REVERSAL) || (wp.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_VOID)) missing.Add("TransactionID");
                    }
                }
            }

            // Each name is followed by two spaces, e.g. missing amount and lane gives "The
            // following required values are missing:  Amount  LaneNumber  ".
            if (missing.Count > 0)
            {
                StringBuilder info = new StringBuilder();
                info.Append("The following required values are missing:  ");
                foreach (string s in missing)
                {
                    info.Append(s + "  ");
                }
                error = info.ToString();
                return false;
            }

            // These setup values are refused even when every field is present, so a caller passing
            // them always gets this message.
            if ((wp.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_DEFAULT) || (wp.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_CREDIT_CARD_FORCE) || (wp.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_CHECK_SALE))
            {
                error = "Invalid TransactionSetup value defined.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the XML body for a payment-account request. The root element name comes from the
        /// setup method, and the request stops early at the point each operation needs: token
        /// report after paging, record count after the application block, query and delete after
        /// the payment account block. Any other setup, including create-with-transaction-ID and
        /// update, gets the full body.
        /// </summary>
        public string executePASSFromID(WorldPayData data)
        {
            StringBuilder request = new StringBuilder();
            // Default name covers any setup not matched below, so an unlisted setup value builds a
            // create-with-transaction-ID request.
            string passName = "PaymentAccountCreateWithTransID";
            if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_UPDATE) passName = "PaymentAccountUpdate";
            if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_QUERY) passName = "PaymentAccountQuery";
            if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_RECORD_COUNT) passName = "PaymentAccountQueryRecordCount";
            if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_TOKEN_REPORT) passName = "PaymentAccountQueryTokenReport";
            if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_DELETE) passName = "PaymentAccountDelete";

            // The same passName opens and closes the root, so each early return must append the
            // matching closing tag itself.
            request.Append('<');
            request.Append(passName);
            request.AppendLine(" xmlns=\"https://services.elementexpress.com\">");
            request.AppendLine("    <Credentials>");
            request.Append("        <AccountID>");
            request.Append(data.accountID);
            request.AppendLine("</AccountID>");
            request.Append("        <AccountToken>");
            request.Append(data.accountToken);
            request.AppendLine("</AccountToken>");
            request.Append("        <AcceptorID>");
            request.Append(data.acceptorID);
            request.AppendLine("</AcceptorID>");
            request.AppendLine("    </Credentials>");
            request.AppendLine("    <Application>");
            request.Append("        <ApplicationID>");
            request.Append(applicationID);
            request.AppendLine("</ApplicationID>");
            request.AppendLine("        <ApplicationName>IPS_Hosted_Payments</ApplicationName>");
            request.AppendLine("        <ApplicationVersion>1.00</ApplicationVersion>");
            request.AppendLine("    </Application>");

            // Token report requests carry only credentials, application and the page number from
            // data.page.
            if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_TOKEN_REPORT)
            {
                request.AppendLine("    <Paging>");
                request.AppendLine("        <Page>" + data.page.ToString() + "</Page>");
                request.AppendLine("    </Paging>");

                request.Append("</" + passName + ">");
                return request.ToString();
            }
            // Record count needs no account or paging data, so the body ends straight after the
            // application block.
            if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_RECORD_COUNT)
            {
                request.Append("</" + passName + ">");
                return request.ToString();
            }

            request.AppendLine("    <PaymentAccount>");
            if (!string.IsNullOrEmpty(data.paymentAccountID))
            {
                request.AppendLine("        <PaymentAccountID>" + data.paymentAccountID + "</PaymentAccountID>");
            }

            // When no reference number is supplied the current local time is used, formatted by
            // DateTime.ToString under the current culture.
            if (!string.IsNullOrEmpty(data.paymentAccountReferenceNumber))
            {
                request.AppendLine("        <PaymentAccountReferenceNumber>" + data.paymentAccountReferenceNumber + "</PaymentAccountReferenceNumber>");
            }
            else
            {
                request.AppendLine("        <PaymentAccountReferenceNumber>" + DateTime.Now.ToString() + "</PaymentAccountReferenceNumber>");
            }
            request.AppendLine("        <PaymentAccountType>0</PaymentAccountType>");
            request.AppendLine("    </PaymentAccount>");

            // Query and delete identify the account by the PaymentAccount block alone.
            if ((data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_QUERY) || (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_DELETE))
            {
                request.Append("</" + passName + ">");
                return request.ToString();
            }

            request.AppendLine("    <Transaction>");
            // The Transaction element is always written, empty when there is no transactionID.
            if (!string.IsNullOrEmpty(data.transactionID))
            {
                request.AppendLine("        <TransactionID>" + data.transactionID + "</TransactionID>");
            }
            request.AppendLine("    </Transaction>");

            // Expiry goes out only when both month and year are present; one without the other
            // drops the whole Card block.
            if (!string.IsNullOrEmpty(data.expirationMonth) && !string.IsNullOrEmpty(data.expirationYear))
            {
                request.AppendLine("    <Card>");
                request.AppendLine("        <ExpirationMonth>" + data.expirationMonth + "</ExpirationMonth>");
                request.AppendLine("        <ExpirationYear>" + data.expirationYear + "</ExpirationYear>");
                request.AppendLine("    </Card>");
            }

            // Only non-empty address fields become elements; an all-empty address still yields an
            // empty Address element.
            request.AppendLine("    <Address>");
            if (!string.IsNullOrEmpty(data.billingName))
            {
                request.AppendLine("        <BillingName>" + data.billingName + "</BillingName>");
            }
            if (!string.IsNullOrEmpty(data.billingEmail))
            {
                request.AppendLine("        <BillingEmail>" + data.billingEmail + "</BillingEmail>");
            }
            if (!string.IsNullOrEmpty(data.billingPhone))
            {
                request.AppendLine("        <BillingPhone>" + data.billingPhone + "</BillingPhone>");
            }
            if (!string.IsNullOrEmpty(data.billingAddress1))
            {
                request.AppendLine("        <BillingAddress1>" + data.billingAddress1 + "</BillingAddress1>");
            }
            if (!string.IsNullOrEmpty(data.billingAddress2))
            {
                request.AppendLine("        <BillingAddress2>" + data.billingAddress2 + "</BillingAddress2>");
            }
            if (!string.IsNullOrEmpty(data.billingCity))
            {
                request.AppendLine("        <BillingCity>" + data.billingCity + "</BillingCity>");
            }
            if (!string.IsNullOrEmpty(data.billingState))
            {
                request.AppendLine("        <BillingState>" + data.billingState + "</BillingState>");
            }
            if (!string.IsNullOrEmpty(data.billingZipcode))
            {
                request.AppendLine("        <BillingZipcode>" + data.billingZipcode + "</BillingZipcode>");
            }
            if (!string.IsNullOrEmpty(data.shippingPhone))
            {
                request.AppendLine("        <ShippingPhone>" + data.shippingPhone + "</ShippingPhone>");
            }
            if (!string.IsNullOrEmpty(data.shippingEmail))
            {
                request.AppendLine("        <ShippingEmail>" + data.shippingEmail + "</ShippingEmail>");
            }
            if (!string.IsNullOrEmpty(data.shippingAddress1))
            {
                request.AppendLine("        <ShippingAddress1>" + data.shippingAddress1 + "</ShippingAddress1>");
            }
            if (!string.IsNullOrEmpty(data.shippingAddress2))
            {
                request.AppendLine("        <ShippingAddress2>" + data.shippingAddress2 + "</ShippingAddress2>");
            }
            if (!string.IsNullOrEmpty(data.shippingCity))
            {
                request.AppendLine("        <ShippingCity>" + data.shippingCity + "</ShippingCity>");
            }
            if (!string.IsNullOrEmpty(data.shippingState))
            {
                request.AppendLine("        <ShippingState>" + data.shippingState + "</ShippingState>");
            }
            if (!string.IsNullOrEmpty(data.shippingZipcode))
            {
                request.AppendLine("        <ShippingZipcode>" + data.shippingZipcode + "</ShippingZipcode>");
            }
            if (!string.IsNullOrEmpty(data.shippingName))
            {
                request.AppendLine("        <ShippingName>" + data.shippingName + "</ShippingName>");
            }
            request.AppendLine("    </Address>");

            request.Append("</" + passName + ">");
            return request.ToString();
        }


        /// <summary>
        /// Returns either a usable result or a human-readable error string; callers tell them apart
        /// by content, not by type. Simulation is refused outright for this path.
        /// </summary>
        public string executeHostedPayments(WorldPayData data)
        {
            if (data == null)
                return "WorldPay Data Object is Null";

            if (data.isSimulated)
                return "Cannot execute simulator for this transaction type";

            string errorInfo = null;
            if (!validateWP(data, ref errorInfo))
                return errorInfo;

            // doSAFcheck is passed on to postToWorldPay and is set only for payment-account
            // operations from create up to, but not including, the token report.
            string xml = worldPayHostedXML(data);
            bool doSAFcheck = false;
            if ((data.transactionSetup >= TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_CREATE) && (data.transactionSetup < TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_TOKEN_REPORT))
            {
                doSAFcheck = true;
            }

            string res = postToWorldPay(data.isTest, xml, 20000, doSAFcheck, "", false, data);

            // These setups, and every payment-account setup, hand back the raw host reply
            // unparsed.
            if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_COMPLETION)
                return res;
            if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_REVERSAL)
                return res;
            if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_VOID)
                return res;
            if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_CREDIT_CARD_CREDIT)
                return res;
            if (data.transactionSetup == TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_UPDATE)
                return res;
            if (data.transactionSetup >= TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_CREATE)
                return res;

            // For the remaining transaction setups a TransactionSetupID longer than 10 characters
            // counts as success; otherwise the host's ExpressResponseMessage is returned prefixed
            // with "ERROR: ", and if neither is present a fixed error text is returned.
            string retVal = Common.getXMLValue(res, "TransactionSetupID");
            if ((!string.IsNullOrEmpty(retVal)) && (retVal.Length > 10))
                return retVal;
            else
            {
                retVal = Common.getXMLValue(res, "ExpressResponseMessage");
                if (!string.IsNullOrEmpty(retVal))
                    return "ERROR: " + retVal;
            }

            return "Error retrieving URL";
        }

        /// <summary>
        /// Encrypts text with DES and returns Base64, or an empty string if anything throws.
        /// DecryptString must use the same key handling and IV to read the result back.
        /// </summary>
        public string EncryptString(string inputString, string encryptKey)
        {
            MemoryStream ms = null;
            try
            {
                byte[] rgbKey = new byte[0];
                byte[] rgbIV = new byte[] { 0x0C, 0x15, 0x2B, 0x11, 0x39, 0x23, 0x43, 0x1B };
                // The key is padded with a fixed digit string and cut to eight characters, so
                // "abc" becomes "abc12345" and any password longer than eight characters only
                // counts its first eight. A null key becomes just the digit string.
                encryptKey += "12345678";
                encryptKey = encryptKey.Substring(0, 8);
                rgbKey = System.Text.Encoding.UTF8.GetBytes(encryptKey);
                byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(inputString);
                // DES.Create uses CBC mode with PKCS7 padding by default, so FlushFinalBlock is
                // needed to write the final padded block.
                var cryptoProvider = System.Security.Cryptography.DES.Create();
                ms = new MemoryStream();
                var cs = new System.Security.Cryptography.CryptoStream(ms, cryptoProvider.CreateEncryptor(rgbKey, rgbIV), System.Security.Cryptography.CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
            }
            catch (Exception)
            {
                // Failure is reported as an empty string, which callers that store the result
                // would write as an empty payload.
                return "";
            }
            return (Convert.ToBase64String(ms.ToArray()));
        }

        /// <summary>
        /// Reverses EncryptString: Base64-decodes, then DES-decrypts with the same eight-character
        /// key derivation and IV. Returns an empty string on bad Base64 or a decryption exception.
        /// </summary>
        public string DecryptString(string inputString, string encryptKey)
        {
            MemoryStream ms = null;

            try
            {
                byte[] rgbKey = new byte[0];
                byte[] rgbIV = new byte[] { 0x0C, 0x15, 0x2B, 0x11, 0x39, 0x23, 0x43, 0x1B };
                encryptKey += "12345678";
                encryptKey = encryptKey.Substring(0, 8);
                rgbKey = System.Text.Encoding.UTF8.GetBytes(encryptKey);
                byte[] inputByteArray = new byte[inputString.Length];
                // The array allocated above is replaced here; the decoded length is what gets
                // decrypted.
                inputByteArray = Convert.FromBase64String(inputString);
                var cryptoProvider = System.Security.Cryptography.DES.Create();
                ms = new MemoryStream();
                var cs = new System.Security.Cryptography.CryptoStream(ms, cryptoProvider.CreateDecryptor(rgbKey, rgbIV), System.Security.Cryptography.CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // With a wrong key the final block usually fails the padding check and throws,
                // giving an empty string; when it does not, the result is unreadable text that
                // forwardTransaction's content check rejects.
                cs.FlushFinalBlock();
            }
            catch (Exception)
            {
                return "";
            }
            System.Text.Encoding encoding = System.Text.Encoding.UTF8;
            return encoding.GetString(ms.ToArray());
        }

        /// <summary>
        /// Returns the raw JSON of the stored-transaction directory, or an empty string when it is
        /// absent or cannot be read.
        /// </summary>
        public string getSAFListing()
        {
            string saf_directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "saf_directory.json");

            if (!File.Exists(saf_directory))
                return "";

            string json = "";
            try
            {
                json = File.ReadAllText(saf_directory);
            }
            catch
            {
                return "";
            }

            return json;
        }

        /// <summary>
        /// Queues a transaction for later sending. Returns null without writing anything when data
        /// is null or, for non-WorldNet data, when xml lacks a Transaction element. The request
        /// file is written before the directory, so a failed request write leaves the directory
        /// unchanged. Returns the new record only when the directory rewrite also succeeds.
        /// </summary>
        public SAF_Record storeTransaction(string xml, WorldPayData data, string name, string pan, ZALNORIATransactionData card)
        {
            if (data == null)
                return null;
            // Non-WorldNet requests must be marked as deferred authorisation before storage.
            if (!data.isWorldNet)
            {
                if (string.IsNullOrEmpty(xml))
                    return null;
                if (!xml.Contains("<Transaction>"))
                    return null;

                // The first replace strips an indicator already sitting right after the opening
                // tag (exact CRLF and eight-space layout), and the second inserts one, so storing
                // the same XML twice still leaves a single indicator.
                xml = xml.Replace("<Transaction>\r\n        <DeferredAuthIndicator>1</DeferredAuthIndicator>", "<Transaction>");
                xml = xml.Replace("<Transaction>", "<Transaction>\r\n        <DeferredAuthIndicator>1</DeferredAuthIndicator>");
            }

            SAF_Records records = null;

            string saf_directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "saf_directory.json");

            // A missing directory starts an empty list; an unreadable one is also replaced by an
            // empty list, so existing entries in a corrupt file are lost on the next write.
            if (!File.Exists(saf_directory))
            {
                records = new SAF_Records();
                records.records = new List<SAF_Record>();
            }

            if (records == null)
            {
                try
                {
                    records = JSON.Parse<SAF_Records>(File.ReadAllText(saf_directory));
                    if (records.records == null)
                        records.records = new List<SAF_Record>();
                }
                catch
                {
                    records = new SAF_Records();
                    records.records = new List<SAF_Record>();
                }
            }

            SAF_Record record = new SAF_Record();

            // For WorldNet the xml is a hex string of card tags. The lookup tries the 9F6B marker,
            // then 5A, then the 57 marker, and keeps the first one found. When none is found,
            // panData keeps whatever value it already held.
            if (data.isWorldNet)
            {
                int pos = 0;
                pos = xml.ToUpper().IndexOf("9F6BA1");
                if (pos != -1)
                {
                    // The two hex characters after the six-character marker give the value's byte
                    // count. For example "08" selects the next 16 hex characters.
                    byte[] length = Common.getByteArray(xml.Substring(pos + 6, 2));
                    string dataTLV = xml.Substring(pos + 8, length[0] * 2);
                    // Track-style data holds the PAN before the first lowercase "d" separator.
                    panData = dataTLV.Substring(0, dataTLV.IndexOf("d"));
                }
                else
                {
                    pos = xml.ToUpper().IndexOf("5AA1");
                    if (pos != -1) // Has Card
                    {
                        byte[] length = Common.getByteArray(xml.Substring(pos + 4, 2));
                        panData = xml.Substring(pos + 6, length[0] * 2);
                    }
                    else
                    {
                        pos = xml.ToUpper().IndexOf("57A1");
                        if (pos != -1) // Has Track 2
                        {
                            byte[] length = Common.getByteArray(xml.Substring(pos + 4, 2));
                            string dataTLV = xml.Substring(pos + 6, length[0] * 2);
                            panData = dataTLV.Substring(0, dataTLV.IndexOf("d"));
                        }
                    }
                }
                // The cardholder name value is hex-encoded ASCII, decoded to text here.
                pos = xml.ToUpper().IndexOf("5F20");
                if (pos != -1)
                {
                    byte[] NameLen = Common.getByteArray(xml.Substring(pos + 4, 2));
                    byte[] Name = Common.getByteArray(xml.Substring(pos + 6, NameLen[0] * 2));
                    nameData = System.Text.Encoding.ASCII.GetString(Name);
                }
            }

            // Masks the stored PAN: lower-cased, "f" padding removed and "c" nibbles shown as
            // asterisks, e.g. "4761ccccccc0119f" becomes "4761*******0119".
            record.pan = panData.ToLower().Replace("f", "").Replace("c", "*");
            record.name = nameData;
            // Every type other than sale is recorded as "Pre-Auth".
            record.type = (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_SALE) ? "Sale" : "Pre-Auth";

            record.amount = data.amount;
            // The destination URL is fixed at store time, and forwardTransaction posts to this
            // stored URL.
            record.url = postURL(data);
            record.transactionID = data.transactionID;
            record.paymentAccountID = data.paymentAccountID;
            record.memo = data.storageMemo;

            // The encrypted flag is set before encryption runs, so it is true even if
            // EncryptString returns an empty string.
            if (!string.IsNullOrEmpty(data.storagePassword))
            {
                record.encrypted = true;
                xml = EncryptString(xml, data.storagePassword);
            }

            try
            {
                // record.id names all of this record's files: the request in id.txt, the card in
                // id_card.txt and the data in id_wp.txt.
                File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), record.id.ToString() + ".txt"), xml);
            }
            catch (Exception e)
            {
                e.Message.ToString();
                return null;
            }

            // Card and data sidecars are optional; their write failures are ignored and the record
            // is still queued.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(card, Newtonsoft.Json.Formatting.Indented);

            try
            {
                File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), record.id.ToString() + "_card.txt"), json);
            }
            catch
            {
            }

            json = Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented);
            try
            {
                File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), record.id.ToString() + "_wp.txt"), json);
            }
            catch { }

            // The whole directory is reserialised with the new record at the end, so an
            // empty-forwardID forward takes the oldest stored entry first.
            records.records.Add(record);

            string result = Newtonsoft.Json.JsonConvert.SerializeObject(records, Newtonsoft.Json.Formatting.Indented);

            try
            {
                // Deleting first means a failed write leaves no directory file at all, while the
                // request and sidecar files stay on disk.
                File.Delete(saf_directory);
                File.WriteAllText(saf_directory, result);
            }
            catch
            {
                return null;
            }
            return record;
        }

        /// <summary>
        /// Passes straight through to checkAlive with the test, PASS and WorldNet flags.
        /// </summary>
        public bool hostReachable(bool isTest, bool isPASS, bool isWorldNet = false)
        {
            return checkAlive(isTest, isPASS, isWorldNet);
        }

        /// <summary>
        /// Reports reachable only if every listed endpoint answers, both test and production,
        /// stopping at the first failure.
        /// </summary>
        public bool hostReachable(bool isWorldNet = false)
        {
            if (isWorldNet)
            {
                if (!checkAlive("https://testpayments.worldnettps.com/merchant/", isWorldNet))
                    return false;
                if (!checkAlive("https://payments.worldnettps.com/merchant/", isWorldNet))
                    return false;
            }
            else
            {
                if (!checkAlive("https://transaction.elementexpress.com", isWorldNet))
                    return false;
                if (!checkAlive("https://certtransaction.elementexpress.com", isWorldNet))
                    return false;
                if (!checkAlive("https://services.elementexpress.com", isWorldNet))
                    return false;
                if (!checkAlive("https://certservices.elementexpress.com", isWorldNet))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True only when the directory file exists, parses, and holds at least one record; any
        /// read or parse error counts as empty.
        /// </summary>
        private bool hasSAF()
        {
            string saf_directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "saf_directory.json");

            if (!File.Exists(saf_directory))
                return false;

            SAF_Records records = null;

            try
            {
                records = JSON.Parse<SAF_Records>(File.ReadAllText(saf_directory));
                if (records == null || records.records == null)
                    return false;

                if (records.records.Count == 0)
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Sends one stored transaction and removes it from the queue. When a device link exists
        /// for ident, the call is handed to that link's WorldPay instance. forwardID selects a
        /// record by id or memo, otherwise the first record is used. Files and the directory entry
        /// are removed only after a successful post, or at once when bypassProcessing is set.
        /// Returns a RETURN_CODE describing the first failing step.
        /// </summary>
        public RETURN_CODE forwardTransaction(WPCallback callback, string forwardID = "", string password = "", string ident = "", bool bypassProcessing = false, bool isWorldNet = false, WNCallback callback2 = null)
        {
            // Delegation creates the link's WorldPay lazily and copies returnRequest to it before
            // recursing; the recursive call passes comm.ident as ident.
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
                        return comm.worldPay.forwardTransaction(callback, forwardID, password, comm.ident, bypassProcessing, isWorldNet, callback2);
                    }
                }
            }

            // Only one callback field stays set, and callback wins when both are given; when both
            // are null the previously stored callbacks remain in use.
            if (callback != null)
            {
                _myCallback = callback;
                __myCallback = null;
                myCallback = null;
            }
            else if (callback2 != null)
            {
                __myCallback = callback2;
                _myCallback = null;
                myCallback = null;
            }

            string saf_directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "saf_directory.json");

            if (!File.Exists(saf_directory))
                return RETURN_CODE.RETURN_CODE_COULD_NOT_READ_STORED_TRANSACTION;

            SAF_Record currentRecord = null;
            SAF_Records records = null;

            try
            {
                records = JSON.Parse<SAF_Records>(File.ReadAllText(saf_directory));
                if ((records == null) || (records.records == null) || (records.records.Count == 0))
                    return RETURN_CODE.RETURN_CODE_SAF_DIRECTORY_DOES_NOT_EXIST;

                // forwardID may match a record's id text or its memo, whichever comes first in
                // list order. With no forwardID the first record is taken, and an empty list was
                // already rejected above.
                if (!string.IsNullOrEmpty(forwardID))
                {
                    foreach (SAF_Record r in records.records)
                    {
                        if (r.id.ToString().Equals(forwardID))
                        {
                            currentRecord = r;
                            break;
                        }
                        else if (!string.IsNullOrEmpty(r.memo))
                        {
                            if (r.memo.Equals(forwardID))
                            {
                                currentRecord = r;
                                break;
                            }
                        }
                    }
                }
                else
                    currentRecord = System.Linq.Enumerable.First(records.records); // Get first record
            }
            catch
            {
                return RETURN_CODE.RETURN_CODE_SAF_DIRECTORY_DOES_NOT_EXIST;
            }

            if (currentRecord == null)
                return RETURN_CODE.RETURN_CODE_SAF_DIRECTORY_DOES_NOT_EXIST;

            // A directory entry whose request file is missing is reported as a missing directory,
            // not as a read error.
            string filepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), currentRecord.id.ToString() + ".txt");

            if (!File.Exists(filepath))
                return RETURN_CODE.RETURN_CODE_SAF_DIRECTORY_DOES_NOT_EXIST;

            string xmlData = File.ReadAllText(filepath);
            // Without a password the file is used as stored, so an encrypted record forwarded
            // without its password fails the content check below.
            if (!string.IsNullOrEmpty(password))
                xmlData = DecryptString(xmlData, password);

            // Decrypted text must contain either a Credentials element or "customerAccount".
            // Failure is blamed on the password only when one was given.
            if ((string.IsNullOrEmpty(xmlData)) || ((!xmlData.Contains("<Credentials>")) && (!xmlData.Contains("customerAccount"))))
            {
                if (!string.IsNullOrEmpty(password))
                    return RETURN_CODE.RETURN_CODE_INCORRECT_PASSWORD_STORED_TRANSACTION;
                else
                    return RETURN_CODE.RETURN_CODE_SAF_DIRECTORY_DOES_NOT_EXIST;
            }

            // When network checking is on, all endpoints for the chosen host family must be
            // reachable before anything is posted.
            if (!bypassNetworkChecking)
            {
                if (!hostReachable(isWorldNet))
                {
                    return RETURN_CODE.RETURN_CODE_HOST_UNREACHABLE; // no connection
                }
            }

            // The card sidecar is optional; a missing or unparsable file leaves card null for
            // endTransaction.
            ZALNORIATransactionData card = null;
            string cardFilepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), currentRecord.id.ToString() + "_card.txt");

            if (File.Exists(cardFilepath))
            {
                try
                {
                    card = JSON.Parse<ZALNORIATransactionData>(File.ReadAllText(cardFilepath));
                }
                catch
                {
                }
            }          

            // The path variable is reused for the data sidecar, so the cleanup below deletes this
            // data file and the request file.
            cardFilepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), currentRecord.id.ToString() + "_wp.txt");

            if (File.Exists(cardFilepath))
            {
                try
                {
                    string json = File.ReadAllText(cardFilepath);
                    currentDataLocal = JSON.Parse<WorldPayData>(json);
                }
                catch { }
            }

            // With bypassProcessing the record is deleted without being sent.
            if (!bypassProcessing)
            {
                // Always posts with isTest false to the URL stored with the record, and treats it
                // as WorldNet when that URL contains "WORLDNET" in any letter case.
                string xmlReceived = postToWorldPay(false, xmlData, 20000, false, currentRecord.url, currentRecord.url.ToUpper().Contains("WORLDNET"), currentDataLocal);

                ZALNORIA_DEVICE_Types device = ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE;
                if (comm != null)
                    device = comm.deviceType;

                // A reply containing "ERROR:" is sent to the device callback and returns before
                // cleanup, so the record stays queued for another attempt.
                if (xmlReceived.Contains("ERROR:"))
                {
                    ZALNORIA_Device.sendCallbackMessage(xmlReceived, ident);
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }

                // When returnRequest is set, the formatted request is placed before the reply,
                // separated by a blank line.
                if (returnRequest)
                    xmlReceived = PrettyXml(xmlData) + "\r\n\r\n" + xmlReceived;

                // Hands the reply to endTransaction with a success return code and a failed EMV
                // result code, together with the restored card data.
                endTransaction(device, xmlReceived, RETURN_CODE.RETURN_CODE_DO_SUCCESS, EMV_RESULT_CODE.EMV_RESULT_CODE_FAILED, ident, card, false);
            }

            if (File.Exists(cardFilepath))
                File.Delete(cardFilepath);

            if (File.Exists(filepath))
                File.Delete(filepath);

            // The directory is rewritten without this record; a failed rewrite is ignored and
            // still reports success.
            records.records.Remove(currentRecord);
            string result = Newtonsoft.Json.JsonConvert.SerializeObject(records, Newtonsoft.Json.Formatting.Indented);
            
            try
            {
                File.Delete(saf_directory);
                File.WriteAllText(saf_directory, result);
            }
            catch (Exception) { }

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// A token is needed when none is cached for the key or its expiry time has passed.
        /// </summary>
        private bool needsToken(string APIKey)
        {
            if (!tokenExpire.ContainsKey(APIKey))
                return true;

            if (tokenExpire[APIKey] < DateTime.Now)
                return true;

            return false;
        }

        /// <summary>
        /// Returns a cached token while it is still valid, otherwise authenticates with the API key
        /// as a Basic credential and caches the new token and its expiry. A web failure returns an
        /// "ERROR: " string instead of a token and caches nothing.
        /// </summary>
        private string getToken(string APIKey, bool isTest)
        {
            if (!needsToken(APIKey))
                return token[APIKey];

            // The authentication path is added to the base URL chosen by postURL for this
            // environment.
            HttpWebRequest post = (HttpWebRequest)WebRequest.Create(postURL(isTest, false, true) + "api/v1/account/authenticate");
            post.Headers.Set(HttpRequestHeader.Authorization, "Basic " + APIKey);

            try
            {
                using (HttpWebResponse responsePost = (HttpWebResponse)post.GetResponse())
                using (Stream streamPost = responsePost.GetResponseStream())
                using (StreamReader readerPost = new StreamReader(streamPost))
                {
                    // Retrieve token from return

                    string resultPost = readerPost.ReadToEnd();
                    // Parses the JSON reply by text position. For {"token":"abc","expiresIn":8}
                    // begin is 1, end is 13, the token starts 9 characters past begin and has
                    // length 13-1-9 = 3, giving "abc".
                    int begin = resultPost.IndexOf("\"token\":");
                    int end = resultPost.IndexOf("\",\"expiresIn\":");

                    string tok = resultPost.Substring(begin + 9, end - begin - 9);

                    // Exactly one character after the 14-character ","expiresIn": marker is read
                    // as the number of hours; in the example above that is 8.
                    int hours = Convert.ToInt32(resultPost.Substring(end + 14, 1));
                    DateTime expire = DateTime.Now.AddHours(hours);

                    // The remove-then-add keeps one entry per key in both dictionaries, so a
                    // refresh overwrites the old token and expiry.
                    if (tokenExpire.ContainsKey(APIKey))
                        tokenExpire.Remove(APIKey);
                    tokenExpire.Add(APIKey, expire);

                    if (token.ContainsKey(APIKey))
                        token.Remove(APIKey);
                    token.Add(APIKey, tok);

                    return tok;
                }

            }
            catch (WebException we)
            {
                return "ERROR: " + we.Message;
            }
        }

        /// <summary>
        /// Performs a GET and returns the body on HTTP 200, an "ERROR: " string on WebException,
        /// and null for other status codes that do not throw.
        /// </summary>
        public string http(string destinationUrl)
        {
            var request = (HttpWebRequest)WebRequest.Create(destinationUrl);
            request.Method = "GET";

            try
            {
                var response = (HttpWebResponse)request.GetResponse();

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return new StreamReader(response.GetResponseStream()).ReadToEnd();
                }
            }
            catch (WebException we)
            {
                return "ERROR: " + we.Message;
            }
            return null;
        }


        /// <summary>
        /// Asks the licence service whether a licence is valid and maps its reply to a RETURN_CODE.
        /// A null licence, an empty licence, an empty reply or a reply without braces gives the
        /// invalid-licence code.
        /// </summary>
        public RETURN_CODE validLicense(WorldPayData license)
        {
            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_INVALID_CUSTOMER_LICENSE;
            if (license == null)
                return retVal;
            if (string.IsNullOrEmpty(license.license))
                return retVal;

            // Fills blank token and serial with "unknown" on the caller's object, so these values
            // stay changed after the call.
            if (string.IsNullOrEmpty(license.accountToken)) license.accountToken = "unknown";
            if (string.IsNullOrEmpty(license.serialNumber)) license.serialNumber = "unknown";

            // Values are appended unencoded to the licSer prefix as query parameters.
            string result = http(licSer + "Mode=Validate&License=" + license.license + "&AccountToken=" + license.accountToken + "&LicenseSN=" + license.serialNumber);
            if (!string.IsNullOrEmpty(result))
            {
                // The code is the text between the first "{" and the first "}". For example
                // "{RETURN_CODE_DO_SUCCESS}" yields that enum member.
                int pos1 = result.IndexOf("{");
                int pos2 = result.IndexOf("}");

                if ((pos1 < 0) || (pos2 < 0))
                    return retVal;

                string data = result.Substring(pos1 + 1, pos2 - pos1 - 1);
                try
                {
                    // Names and numbers both parse; if parsing fails, TryParse sets retVal to the
                    // enum's default value rather than keeping the invalid-licence code.
                    Enum.TryParse(data, out retVal);
                }
                catch { }
            }
            return retVal;
        }
    }
}
