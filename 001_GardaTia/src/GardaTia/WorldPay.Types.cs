/*
 * Defines the shared types and static state used by the WorldPay partial class. These include
 * numbered enums for terminal, card-entry, market, reversal and transaction-setup codes,
 * serializable SAF record classes, three callback delegate shapes, a receipt holder, and the
 * WorldPayData settings object with its defaults. Process-wide statics cover two bypass flags, a
 * string-keyed map of WorldPayData and two slots that start null. Two private helpers sit
 * alongside them. One accepts a two-byte tag only inside fixed byte ranges. The other builds a
 * simulated host reply by choosing a stored base64 response from the request's closing element and
 * filling in the amount, an approval number and a transaction ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Serialization;
using System.Timers;
using NLog;
using static GardaTia.WorldPay;
using Newtonsoft.Json;
using System.IO.Compression;

namespace GardaTia
{
    public partial class WorldPay
    {
        /// <summary>
        /// Public static, so one value is shared by every WorldPay instance in the process; it
        /// starts false and nothing in this file reads it.
        /// </summary>
        public static bool bypassNetworkChecking = false;
        /// <summary>
        /// Same process-wide scope as bypassNetworkChecking, also starting false; any change
        /// affects every instance at once.
        /// </summary>
        public static bool bypassMultiDevice = false;

        /// <summary>
        /// Static, so all instances share one map from a string key to WorldPayData; Dictionary
        /// throws on Add of a key already present and on an indexer read of an absent key, so
        /// callers must choose between Add, the indexer setter and TryGetValue to match the case
        /// they expect.
        /// </summary>
        static Dictionary<string, WorldPayData> currentDataDict = new Dictionary<string, WorldPayData>();

        /// <summary>
        /// Members without explicit values count up from the previous one, so NO_TERMINAL is 1 and
        /// ECOMMERCE is 6; inserting a member mid-list renumbers every later member, changing any
        /// integer already cast from them.
        /// </summary>
        public enum TERMINAL_ENVIRONMENT_CODE_TYPE
        {
            TERMINAL_ENVIRONMENT_CODE_DEFAULT = 0,
            TERMINAL_ENVIRONMENT_CODE_NO_TERMINAL,
            TERMINAL_ENVIRONMENT_CODE_LOCAL_ATTENDED,
            TERMINAL_ENVIRONMENT_CODE_LOCAL_UNATTENDED,
            TERMINAL_ENVIRONMENT_CODE_REMOTE_ATTENDED,
            TERMINAL_ENVIRONMENT_CODE_REMOTE_UNATTENDED,
            TERMINAL_ENVIRONMENT_CODE_ECOMMERCE
        }

        /// <summary>
        /// SALE is 0, so a WorldPayData whose transactionType is never set reads as a sale;
        /// counting on, VOID is 3, RETURN is 4 and REVERSAL_PARTIAL is 9.
        /// </summary>
        public enum TRANSACTION_TYPE
        {
            TRANSACTION_TYPE_SALE = 0,
            TRANSACTION_TYPE_PRE_AUTH,
            TRANSACTION_TYPE_COMPLETION,
            TRANSACTION_TYPE_VOID,
            TRANSACTION_TYPE_RETURN,
            TRANSACTION_TYPE_CREDIT,
            TRANSACTION_TYPE_QUICK_CHIP_START,
            TRANSACTION_TYPE_QUICK_CHIP_FINISH,
            TRANSACTION_TYPE_REVERSAL_FULL,
            TRANSACTION_TYPE_REVERSAL_PARTIAL
        }

        /// <summary>
        /// UNKNOWN is 0 and is default(TERMINAL_TYPE), but WorldPayData starts its terminal type at
        /// POINT_OF_SALE, value 1.
        /// </summary>
        public enum TERMINAL_TYPE
        {
            TERMINAL_TYPE_UNKNOWN = 0,
            TERMINAL_TYPE_POINT_OF_SALE,
            TERMINAL_TYPE_ECOMMERCE,
            TERMINAL_TYPE_MOTO,
            TERMINAL_TYPE_FUEL_PUMP,
            TERMINAL_TYPE_ATM,
            TERMINAL_TYPE_VOICE
        }

        /// <summary>
        /// WorldPayData starts at CONTACTLESS_CHIP_READER, the last member, value 7; DEFAULT (0)
        /// and UNKNOWN (1) are distinct values.
        /// </summary>
        public enum TERMINAL_CAPABILITY_CODE
        {
            TERMINAL_CAPABILITY_CODE_DEFAULT = 0,
            TERMINAL_CAPABILITY_CODE_UNKNOWN,
            TERMINAL_CAPABILITY_CODE_NO_TERMINAL,
            TERMINAL_CAPABILITY_CODE_MAGSRIPE_READER,
            TERMINAL_CAPABILITY_CODE_CONTACTLESS_MAGSTRIPE_READER,
            TERMINAL_CAPABILITY_CODE_KEY_ENTERED,
            TERMINAL_CAPABILITY_CODE_CHIP_READER,
            TERMINAL_CAPABILITY_CODE_CONTACTLESS_CHIP_READER
        }

        /// <summary>
        /// DEFAULT (0) and UNKNOWN (1) are separate values; WorldPayData starts at PRESENT, value
        /// 2.
        /// </summary>
        public enum CARD_PRESENT_CODE
        {
            CARD_PRESENT_CODE_DEFAULT = 0,
            CARD_PRESENT_CODE_UNKNOWN,
            CARD_PRESENT_CODE_PRESENT,
            CARD_PRESENT_CODE_NOT_PRESENT
        }

        /// <summary>
        /// WorldPayData starts at PRESENT, value 2; the order-channel members follow, with
        /// ECOMMERCE at 7.
        /// </summary>
        public enum CARD_HOLDER_PRESENT_CODE
        {
            CARD_HOLDER_PRESENT_CODE_DEFAULT = 0,
            CARD_HOLDER_PRESENT_CODE_UNKNOWN,
            CARD_HOLDER_PRESENT_CODE_PRESENT,
            CARD_HOLDER_PRESENT_CODE_NOT_PRESENT,
            CARD_HOLDER_PRESENT_CODE_MAIL_ORDER,
            CARD_HOLDER_PRESENT_CODE_PHONE_ORDER,
            CARD_HOLDER_PRESENT_CODE_STANDING_AUTH,
            CARD_HOLDER_PRESENT_CODE_ECOMMERCE
        }

        /// <summary>
        /// Values run from 0 to 10; WorldPayData starts at CHIP_READ, which counts to 6, and
        /// MAGSTRIPE_READ_CHIP_READ_FAILURE is 9.
        /// </summary>
        public enum CARD_INPUT_CODE
        {
            CARD_INPUT_CODE_DEFAULT = 0,
            CARD_INPUT_CODE_UNKNOWN,
            CARD_INPUT_CODE_MAGSTRIPE_READ,
            CARD_INPUT_CODE_CONTACTLESS_MAGSTRIPE_READ,
            CARD_INPUT_CODE_MANUAL_KEYED,
            CARD_INPUT_CODE_MANUAL_KEYED_MAGSTRIPE_FAILURE,
            CARD_INPUT_CODE_CHIP_READ,
            CARD_INPUT_CODE_CONTACTLESS_CHIP_READ, 
            CARD_INPUT_CODE_MANUAL_KEYED_CHIP_READ_FAILURE,
            CARD_INPUT_CODE_MAGSTRIPE_READ_CHIP_READ_FAILURE, 
            CARD_INPUT_CODE_MAGSTRIPE_READ_NON_TECHNICAL_FALLBACK
        }

        /// <summary>
        /// WorldPayData starts at RETAIL, value 7, not DEFAULT (0).
        /// </summary>
        public enum MARKET_CODE
        {
            MARKET_CODE_DEFAULT = 0,
            MARKET_CODE_AUTO_RENTAL,
            MARKET_CODE_DIRECT_MARKETING,
            MARKET_CODE_ECOMMERCE,
            MARKET_CODE_FOOD_RESTAURANT,
            MARKET_CODE_HOTEL_LODGING,
            MARKET_CODE_PETROLEUM,
            MARKET_CODE_RETAIL,
            MARKET_CODE_QSR,
            MARKET_CODE_GROCERY
        }

        /// <summary>
        /// A WorldPayData whose transactionSetup is never set holds DEFAULT (0); counting on, SALE
        /// is 9, VOID is 12 and TRANSARMOR_FINAL is 21, and the trailing comma after it is legal
        /// C#.
        /// </summary>
        public enum TRANSACTION_SETUP_METHOD
        {
            TRANSACTION_SETUP_METHOD_DEFAULT = 0,
            TRANSACTION_SETUP_METHOD_CREDIT_CARD_SALE,
            TRANSACTION_SETUP_METHOD_CREDIT_CARD_AUTHORIZATION,
            TRANSACTION_SETUP_METHOD_CREDIT_CARD_AVS_ONLY,
            TRANSACTION_SETUP_METHOD_CREDIT_CARD_FORCE,
            TRANSACTION_SETUP_METHOD_DEBIT_CARD_SALE,
            TRANSACTION_SETUP_METHOD_CHECK_SALE,
            TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_CREATE,
            TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_UPDATE,
            TRANSACTION_SETUP_METHOD_SALE,
            TRANSACTION_SETUP_METHOD_COMPLETION,
            TRANSACTION_SETUP_METHOD_REVERSAL,
            TRANSACTION_SETUP_METHOD_VOID,
            TRANSACTION_SETUP_METHOD_CREDIT_CARD_CREDIT,
            TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_TRANS_ID,
            TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_QUERY,
            TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_RECORD_COUNT,
            TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_TOKEN_REPORT,
            TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_DELETE,
            TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_SALE,
            TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_AUTHORIZATION,
            TRANSACTION_SETUP_METHOD_TRANSARMOR_FINAL,
        }

        /// <summary>
        /// Numbering starts at 1, so FULL is 1 and PARTIAL is 2; a default(REVERSAL_TYPE) value is
        /// 0, which matches no named member.
        /// </summary>
        public enum REVERSAL_TYPE
        {
            REVERSAL_TYPE_FULL = 1,
            REVERSAL_TYPE_PARTIAL,
        };

        /// <summary>
        /// UNKNOWN is 0 and is also ReceiptData's starting value, so a receipt whose entry method
        /// is never filled in reads as UNKNOWN.
        /// </summary>
        public enum ENTRY_METHOD
        {
            ENTRY_METHOD_UNKNOWN = 0,
            ENTRY_METHOD_SWIPE,
            ENTRY_METHOD_CONTACT,
            ENTRY_METHOD_CTLS,
            ENTRY_METHOD_MANUAL
        };

        /// <summary>
        /// As with ENTRY_METHOD, UNKNOWN is 0 and is ReceiptData's starting cvm.
        /// </summary>
        public enum CVM_TYPE
        {
            CVM_TYPE_UNKNOWN = 0,
            CVM_TYPE_NO_CVM,
            CVM_TYPE_SIGNATURE
        };

        /// <summary>
        /// With [DataContract], a data-contract serializer writes only the fields marked
        /// [DataMember], so a field added here without that attribute is not persisted;
        /// [Serializable] also allows runtime serializers that write every field.
        /// </summary>
        [Serializable()]
        [DataContract()]
        public class SAF_Record
        {
            [DataMember]
            public bool encrypted = false;
            [DataMember]
            public string url;
            [DataMember]
            public string memo;
            [DataMember]
            public DateTime timestamp = DateTime.Now;
            [DataMember]
            public Guid id = Guid.NewGuid();
            /// <summary>
            /// The remaining string fields start as "" rather than null, while url and memo have no
            /// initializer and start null.
            /// </summary>
            [DataMember]
            public string name = "";
            [DataMember]
            public string pan = "";
            [DataMember]
            public string amount = "";
            [DataMember]
            public string type = "";
            [DataMember]
            public string transactionID = "";
            [DataMember]
            public string paymentAccountID = "";
        }

        /// <summary>
        /// Wraps the list so the whole collection serializes as one object; the list starts empty,
        /// not null.
        /// </summary>
        [Serializable()]
        [DataContract()]
        public class SAF_Records
        {
            [DataMember]
            public List<SAF_Record> records = new List<SAF_Record>();
        }

        /// <summary>
        /// All three shapes share the first five parameters; WNCallback adds an IDTTransactionData,
        /// and WPCallback adds that plus a ReceiptData, so a handler must match the exact delegate
        /// it is assigned to.
        /// </summary>
        public delegate void WorldPayCallback(IDT_DEVICE_Types sender, string xmlResponse, RETURN_CODE resultCode, EMV_RESULT_CODE emvCode, string ident);
        public delegate void WNCallback(IDT_DEVICE_Types sender, string xmlResponse, RETURN_CODE resultCode, EMV_RESULT_CODE emvCode, string ident, IDTTransactionData data);
        public delegate void WPCallback(IDT_DEVICE_Types sender, string xmlResponse, RETURN_CODE resultCode, EMV_RESULT_CODE emvCode, string ident, IDTTransactionData data, ReceiptData receipt);

        // Returns true if tag follows the IAD rules for spec. detection
        private bool tagLookup(byte[] val, int len)
        {
            // Things to check:
            // Length of the tag (must be two bytes)
            // Value of the first byte: must be 0xFF
            // Value of the second byte: 0xE0-0xEA, 0xF0-0xFF inclusive

            if (len != 2)
            {
                // The len argument, not val.Length, decides this check; when len is 2, val must
                // hold at least two bytes or the indexing below throws.
                return false;
            }

            // For example a tag {0x9F, 0x10} fails here and returns false without looking at the
            // second byte.
            if (val[0] != 0xFF)
            {
                return false;
            }

            byte secondtag = val[1];
            // Worked cases: {0xFF, 0xE5} returns true, {0xFF, 0xEB} returns false because it falls
            // in the gap between 0xEA and 0xF0, and {0xFF, 0xF3} returns true.
            if (((secondtag >= 0xE0) && (secondtag <= 0xEA)) ||
                ((secondtag >= 0xF0) && (secondtag <= 0xFF)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a canned reply for the request without contacting any host; of wp it reads only
        /// amount.
        /// </summary>
        private string wpSimulated(string request, WorldPayData wp)
        {
            // If the request matches none of the five closing elements, tags stays "" and every
            // Replace below leaves it empty, so the method returns an empty string.
            string tags = "";

            // Matching the closing element including '>' keeps "</CreditCardAuthorization>" from
            // matching a completion request, whose closing element is
            // "</CreditCardAuthorizationCompletion>"; the first branch that matches wins.
            if (request.Contains("</CreditCardSale>")) 
            {
                // Each template is base64 text held on the class; it is decoded to bytes and read
                // as ASCII, so any byte above 0x7F comes out as '?'.
                tags = System.Text.Encoding.ASCII.GetString(Common.B64ToByteArray(saleResponse));
            }
            else if (request.Contains("</CreditCardVoid>"))
            {
                tags = System.Text.Encoding.ASCII.GetString(Common.B64ToByteArray(voidResponse));
            }
            else if (request.Contains("</CreditCardAuthorization>"))
            {
                tags = System.Text.Encoding.ASCII.GetString(Common.B64ToByteArray(authResponse));
            }
            else if (request.Contains("</CreditCardAuthorizationCompletion>"))
            {
                tags = System.Text.Encoding.ASCII.GetString(Common.B64ToByteArray(completeResponse));
            }
            else if (request.Contains("</CreditCardReturn>"))
            {
                tags = System.Text.Encoding.ASCII.GetString(Common.B64ToByteArray(returnResponse));
            }

            // Only an exact "<CardLogo>Visa</CardLogo>" is relabelled; any other logo text passes
            // through unchanged.
            tags = tags.Replace("<CardLogo>Visa</CardLogo>", "<CardLogo>SIMULATED</CardLogo>");
            // Fills only an empty ApprovedAmount element; wp.amount goes in as given, with no
            // formatting or XML escaping, so "12.50" gives
            // "<ApprovedAmount>12.50</ApprovedAmount>".
            tags = tags.Replace("<ApprovedAmount></ApprovedAmount>", "<ApprovedAmount>" + wp.amount + "</ApprovedAmount>");
            // One Random instance supplies both numbers below.
            Random r = new Random();
            // The upper bound of Next is exclusive, so the number runs from 10000 to 99998 and
            // gets an "A" suffix, for example "48213A".
            tags = tags.Replace("<ApprovalNumber></ApprovalNumber>", "<ApprovalNumber>" + r.Next(10000, 99999).ToString() + "A</ApprovalNumber>");
            // Eight digits from 10000000 to 99999998 behind an "S" prefix, for example
            // "S52718409"; like the other replacements it applies only to an empty element.
            tags = tags.Replace("<TransactionID></TransactionID>", "<TransactionID>S" + r.Next(10000000, 99999999).ToString() + "</TransactionID>");

            return tags;
        }

        /// <summary>
        /// Holds receipt values; each property reads and writes its backing field with no checks,
        /// strings start as "" rather than null, isApproved starts false, entryMethod and cvm start
        /// UNKNOWN, and saleType starts at SALE.
        /// </summary>
        public class ReceiptData
        {
            private string _result = "";
            private string _transID = "";
            private string _card = "";
            private string _account = "";
            private string _transType = "";
            /// <summary>
            /// Set to local time when the receipt object is created, and changed only through
            /// dateTime.
            /// </summary>
            private DateTime _dateTime = DateTime.Now;
            private string _amount = "";
            private string _subtotal = "";
            private string _tip = "";
            private string _tax = "";
            private string _aid = "";
            private string _iad = "";
            private string _authCode = "";
            private string _cert = "";
            private string _name = "";
            private string _approvedAmount = "";
            private string _authReversal = "";
            private string _tokenSubstitute = "";
            private bool _isApproved = false;
            private ENTRY_METHOD _entryMethod = ENTRY_METHOD.ENTRY_METHOD_UNKNOWN;
            private CVM_TYPE _cvm = CVM_TYPE.CVM_TYPE_UNKNOWN;
            private TRANSACTION_TYPE _saleType = TRANSACTION_TYPE.TRANSACTION_TYPE_SALE;

            public string authReversal { get => _authReversal; set => _authReversal = value; }

            public string tokenSubstitute { get => _tokenSubstitute; set => _tokenSubstitute = value; }
            public TRANSACTION_TYPE saleType { get => _saleType; set => _saleType = value; }
            public bool isApproved { get => _isApproved; set => _isApproved = value; }
            public string transID { get => _transID; set => _transID = value; }
            public string tax { get => _tax; set => _tax = value; }
            public string tip { get => _tip; set => _tip = value; }
            public string subtotal { get => _subtotal; set => _subtotal = value; }
            public string name { get => _name; set => _name = value; }
            public string result { get => _result; set => _result = value; }
            public string iad { get => _iad; set => _iad = value; }
            public string transType { get => _transType; set => _transType = value; }
            public ENTRY_METHOD entryMethod { get => _entryMethod; set => _entryMethod = value; }
            public string card { get => _card; set => _card = value; }
            public string account { get => _account; set => _account = value; }
            public DateTime dateTime { get => _dateTime; set => _dateTime = value; }
            public string amount { get => _amount; set => _amount = value; }
            public string approvedAmount { get => _approvedAmount; set => _approvedAmount = value; }
            public string aid { get => _aid; set => _aid = value; }
            public string authCode { get => _authCode; set => _authCode = value; }
            public string cert { get => _cert; set => _cert = value; }
            public CVM_TYPE cvm { get => _cvm; set => _cvm = value; }
        }

        /// <summary>
        /// Static, so both slots are shared by every instance and outlive any single call; they
        /// start null and nothing in this file assigns them, so readers must handle null.
        /// </summary>
        private static WorldPayData qcData = null;
        private static IDTTransactionData qcCard = null;

        /// <summary>
        /// Carries the settings for one request; each public property maps to one private backing
        /// field with no validation, and the field initializers below supply the defaults a caller
        /// gets without setting anything.
        /// </summary>
        public class WorldPayData
        {
            /// <summary>
            /// theTperator reads and writes the _operator field.
            /// </summary>
            public string theTperator { get => _operator; set => _operator = value; }
            public string refundReason { get => _refundReason; set => _refundReason = value; }
            public string additionalTags { get => _additionalTags; set => _additionalTags = value; }
            public string authReversal { get => _authReversal; set => _authReversal = value; }
            public string tokenSubstitute { get => _tokenSubstitute; set => _tokenSubstitute = value; }
            public int interfaceOverride { get => _interfaceOverride; set => _interfaceOverride = value; }
            public bool declinePartial { get => _declinePartial; set => _declinePartial = value; }
            public bool isSimulated { get => _isSimulated; set => _isSimulated = value; }
            public string license { get => _license; set => _license = value; }
            public string name { get => _name; set => _name = value; }
            public string serialNumber { get => _serialNumber; set => _serialNumber = value; }
            public string worldNetMethod { get => _worldNetMethod; set => _worldNetMethod = value; }
            public string worldNetURL { get => _worldNetURL; set => _worldNetURL = value; }
            public bool isWorldNet { get => _isWorldNet; set => _isWorldNet = value; }
            public bool storeOnHostNetworkError { get => _storeOnHostNetworkError; set => _storeOnHostNetworkError = value; }
            public string storageMemo { get => _storageMemo; set => _storageMemo = value; }
            public string storagePassword { get => _storagePassword; set => _storagePassword = value; }
            public bool storeTransaction { get => _storeTransaction; set => _storeTransaction = value; }
            public int page { get => _page; set => _page = value; }
            public string commercialCardCustomerCode { get => _commercialCardCustomerCode; set => _commercialCardCustomerCode = value; }
            public string expirationYear { get => _expirationYear; set => _expirationYear = value; }
            public string expirationMonth { get => _expirationMonth; set => _expirationMonth = value; }
            public string cardNumber { get => _cardNumber; set => _cardNumber = value; }
            public string laneNumber { get => _laneNumber; set => _laneNumber = value; }
            public string merchantSuppliedTransactionID { get => _merchantSuppliedTransactionID; set => _merchantSuppliedTransactionID = value; }
            public string paymentAccountID { get => _paymentAccountID; set => _paymentAccountID = value; }
            public string paymentAccountReferenceNumber { get => _paymentAccountReferenceNumber; set => _paymentAccountReferenceNumber = value; }
            public bool addressEditAllowed { get => _addressEditAllowed; set => _addressEditAllowed = value; }
            public string billingName { get => _billingName; set => _billingName = value; }
            public string billingEmail { get => _billingEmail; set => _billingEmail = value; }
            public string billingPhone { get => _billingPhone; set => _billingPhone = value; }
            public string billingAddress1 { get => _billingAddress1; set => _billingAddress1 = value; }
            public string billingAddress2 { get => _billingAddress2; set => _billingAddress2 = value; }
            public string billingCity { get => _billingCity; set => _billingCity = value; }
            public string billingState { get => _billingState; set => _billingState = value; }
            public string billingZipcode { get => _billingZipcode; set => _billingZipcode = value; }
            public string shippingName { get => _shippingName; set => _shippingName = value; }
            public string shippingEmail { get => _shippingEmail; set => _shippingEmail = value; }
            public string shippingPhone { get => _shippingPhone; set => _shippingPhone = value; }
            public string shippingAddress1 { get => _shippingAddress1; set => _shippingAddress1 = value; }
            public string shippingAddress2 { get => _shippingAddress2; set => _shippingAddress2 = value; }
            public string shippingCity { get => _shippingCity; set => _shippingCity = value; }
            public string shippingState { get => _shippingState; set => _shippingState = value; }
            public string shippingZipcode { get => _shippingZipcode; set => _shippingZipcode = value; }
            public TRANSACTION_SETUP_METHOD transactionSetup { get => _transactionSetup; set => _transactionSetup = value; }
            public bool cvvRequired { get => _cvvRequired; set => _cvvRequired = value; }
            public bool autoReturn { get => _autoReturn; set => _autoReturn = value; }
            public string companyName { get => _companyName; set => _companyName = value; }
            public string logoURL { get => _logoURL; set => _logoURL = value; }
            public string tagLine { get => _tagLine; set => _tagLine = value; }
            public string welcomeMessage { get => _welcomeMessage; set => _welcomeMessage = value; }
            public string returnURL { get => _returnURL; set => _returnURL = value; }
            public string returnURLTitle { get => _returnURLTitle; set => _returnURLTitle = value; }
            public string orderDetails { get => _orderDetails; set => _orderDetails = value; }
            public string processTransactionTitle { get => _processTransactionTitle; set => _processTransactionTitle = value; }
            public string customCss { get => _customCss; set => _customCss = value; }
            public string emvData { get => _emvData; set => _emvData = value; }
            public string emvDataKSN { get => _emvDataKSN; set => _emvDataKSN = value; }
            public string emvDataTrack2 { get => _emvDataTrack2; set => _emvDataTrack2 = value; }
            public string emvDataTrack1 { get => _emvDataTrack1; set => _emvDataTrack1 = value; }
            public MARKET_CODE marketCode { get => _marketCode; set => _marketCode = value; }
            public bool duplicateOverride { get => _duplicateOverride; set => _duplicateOverride = value; }
            /// <summary>
            /// duplicateCheckDisable reads and writes _duplicateCheck; both it and
            /// duplicateOverride start false.
            /// </summary>
            public bool duplicateCheckDisable { get => _duplicateCheck; set => _duplicateCheck = value; }
            public string deviceID { get => _deviceID; set => _deviceID = value; }
            public int timeout { get => _timeout; set => _timeout = value; }
            public bool msrOnly { get => _msrOnly; set => _msrOnly = value; }
            public bool enableCTLS { get => _enableCTLS; set => _enableCTLS = value; }
            public bool isTest { get => _isTest; set => _isTest = value; }
            public TRANSACTION_TYPE transactionType { get => _transactionType; set => _transactionType = value; }
            public string salesTax { get => _salesTax; set => _salesTax = value; }
            public string tip { get => _tip; set => _tip = value; }
            public string cashBack { get => _cashBack; set => _cashBack = value; }
            public string originalAmount { get => _originalAmount; set => _originalAmount = value; }
            public string authAmount { get => _authAmount; set => _authAmount = value; }
            public string transactionID { get => _transactionID; set => _transactionID = value; }
            public string referenceNumber { get => _referenceNumber; set => _referenceNumber = value; }
            public string ticketNumber { get => _ticketNumber; set => _ticketNumber = value; }
            public string terminalID { get => _terminalID; set => _terminalID = value; }
            public string amount { get => _amount; set => _amount = value; }
            public string accountID { get => _accountID; set => _accountID = value; }
            public string cardData { get => _cardData; set => _cardData = value; }
            public string accountToken { get => _accountToken; set => _accountToken = value; }
            public string acceptorID { get => _acceptorID; set => _acceptorID = value; }
            public TERMINAL_ENVIRONMENT_CODE_TYPE terminalEnvironmentCode { get => _terminalEnvironmentCode; set => _terminalEnvironmentCode = value; }
            public TERMINAL_TYPE terminalType { get => _terminalType; set => _terminalType = value; }
            public TERMINAL_CAPABILITY_CODE terminalCapabilityCode { get => _terminalCapabilityCode; set => _terminalCapabilityCode = value; }
            public CARD_PRESENT_CODE cardPresentCode { get => _cardPresentCode; set => _cardPresentCode = value; }
            public CARD_HOLDER_PRESENT_CODE cardHolderPresent { get => _cardHolderPresent; set => _cardHolderPresent = value; }
            public CARD_INPUT_CODE cardInputCode { get => _cardInputCode; set => _cardInputCode = value; }

            /// <summary>
            /// With no initializer, _transactionType starts at TRANSACTION_TYPE_SALE (0), and
            /// _isTest starts false.
            /// </summary>
            private TRANSACTION_TYPE _transactionType;
            /// <summary>
            /// Starts at MARKET_CODE_RETAIL (7) rather than the enum's DEFAULT.
            /// </summary>
            private MARKET_CODE _marketCode = MARKET_CODE.MARKET_CODE_RETAIL;
            private bool _isTest;
            
            private string _referenceNumber = "";
            private string _ticketNumber = "";
            /// <summary>
            /// terminalID starts as "01", while the other identifier fields here start as "".
            /// </summary>
            private string _terminalID = "01";
            /// <summary>
            /// _amount starts as "" while the other money fields below start as "0.00", so an unset
            /// amount is empty text, not zero; every money value is a string, so nothing here
            /// parses, rounds or range-checks it.
            /// </summary>
            private string _amount = "";
            private string _cardData = "";
            private string _accountID = "";
            private string _accountToken = "";
            private string _acceptorID = "";

            /// <summary>
            /// Both start false.
            /// </summary>
            private bool _msrOnly;
            private bool _enableCTLS;

            /// <summary>
            /// These six defaults together describe a local unattended point-of-sale terminal with
            /// a contactless chip reader, card and cardholder present, and chip entry; a caller
            /// with any other setup must override each one that differs.
            /// </summary>
            TERMINAL_ENVIRONMENT_CODE_TYPE _terminalEnvironmentCode = TERMINAL_ENVIRONMENT_CODE_TYPE.TERMINAL_ENVIRONMENT_CODE_LOCAL_UNATTENDED;
            TERMINAL_TYPE _terminalType = TERMINAL_TYPE.TERMINAL_TYPE_POINT_OF_SALE;
            TERMINAL_CAPABILITY_CODE _terminalCapabilityCode = TERMINAL_CAPABILITY_CODE.TERMINAL_CAPABILITY_CODE_CONTACTLESS_CHIP_READER;
            CARD_PRESENT_CODE _cardPresentCode = CARD_PRESENT_CODE.CARD_PRESENT_CODE_PRESENT;
            CARD_HOLDER_PRESENT_CODE _cardHolderPresent = CARD_HOLDER_PRESENT_CODE.CARD_HOLDER_PRESENT_CODE_PRESENT;
            CARD_INPUT_CODE _cardInputCode = CARD_INPUT_CODE.CARD_INPUT_CODE_CHIP_READ;

            /// <summary>
            /// Each of these amounts defaults to the text "0.00", while _transactionID starts
            /// empty.
            /// </summary>
            private string _originalAmount = "0.00";
            private string _authAmount = "0.00";
            private string _transactionID = "";
            private string _salesTax = "0.00";
            private string _tip = "0.00";
            private string _cashBack = "0.00";

            private bool _duplicateCheck;
            private bool _duplicateOverride;

            private string _deviceID = "";
            /// <summary>
            /// The unit of this 30 is not fixed here; it is whatever the reader of timeout uses.
            /// </summary>
            private int _timeout = 30;

            /// <summary>
            /// The EMV and track fields start as "", so an unfilled field is empty text rather than
            /// null.
            /// </summary>
            private string _emvData = "";
            private string _emvDataKSN = "";
            private string _emvDataTrack2 = "";
            private string _emvDataTrack1 = "";

            private string _paymentAccountID = "";
            private string _paymentAccountReferenceNumber = "";

            /// <summary>
            /// Only _addressEditAllowed in this group is a bool (false by default); every billing
            /// and shipping field starts as "".
            /// </summary>
            bool _addressEditAllowed;
            private string _billingName = "";
            private string _billingEmail = "";
            private string _billingPhone = "";
            private string _billingAddress1 = "";
            private string _billingAddress2 = "";
            private string _billingCity = "";
            private string _billingState = "";
            private string _billingZipcode = "";
            private string _shippingName = "";
            private string _shippingEmail = "";
            private string _shippingPhone = "";
            private string _shippingAddress1 = "";
            private string _shippingAddress2 = "";
            private string _shippingCity = "";
            private string _shippingState = "";
            private string _shippingZipcode = "";

            /// <summary>
            /// _transactionSetup starts at TRANSACTION_SETUP_METHOD_DEFAULT (0), and _cvvRequired
            /// and _autoReturn start false.
            /// </summary>
            TRANSACTION_SETUP_METHOD _transactionSetup;
            bool _cvvRequired;    
            bool _autoReturn;
            private string _companyName = "";
            private string _logoURL = "";
            private string _tagLine = "";
            private string _welcomeMessage = "";
            private string _returnURL = "";
            private string _returnURLTitle = "";
            private string _orderDetails = "";
            private string _processTransactionTitle = "";
            private string _customCss = "";

            private string _merchantSuppliedTransactionID = "";
            private string _laneNumber = "";

            private string _cardNumber = "";
            private string _expirationMonth = "";
            private string _expirationYear = "";
            private string _commercialCardCustomerCode = "";

            private string _storagePassword = "";
            private string _storageMemo = "";

            private string _worldNetURL = "";
            private string _worldNetMethod = "";
            /// <summary>
            /// _page starts at 0 and the storage and network bools below start false.
            /// </summary>
            private int _page;
            bool _storeTransaction;
            bool _storeOnHostNetworkError;
            private string _serialNumber = "";
            private string _name = "";
            private string _license = "";
            private bool _isWorldNet;
            private string _authReversal = "";
            private string _tokenSubstitute = "";
            bool _isSimulated;
            bool _declinePartial;
            /// <summary>
            /// interfaceOverride defaults to 0 and additionalTags to "".
            /// </summary>
            int _interfaceOverride = 0;
            string _additionalTags = "";
            /// <summary>
            /// refundReason and the operator text start as "", not null.
            /// </summary>
            private string _refundReason = "";
            private string _operator = "";
        }
    }
}
