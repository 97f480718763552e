/*
 * WorldNet wraps a single WorldPay instance and passes each request to it. Before every call
 * except getSAFListing, it copies its own returnRequest flag onto that instance. Callers fill a
 * WorldNetData, and its wpData getter converts it into a WorldPay.WorldPayData marked as WorldNet.
 * That object goes to the matching WorldPay method, and the return code or flag comes straight
 * back. The static bypassNetworkChecking property reads and writes WorldPay's static setting
 * directly, so it has no state of its own.
 */
using Newtonsoft.Json;

namespace GardaTia
{
    public class WorldNet
    {
        /// <summary>
        /// Converted to WorldPay.TRANSACTION_TYPE by underlying number, so position matters: SALE
        /// is 0, PRE_AUTH 1, COMPLETION 2, VOID 3, RETURN 4.
        /// </summary>
        public enum TRANSACTION_TYPE
        {
            TRANSACTION_TYPE_SALE,
            TRANSACTION_TYPE_PRE_AUTH,
            TRANSACTION_TYPE_COMPLETION,
            TRANSACTION_TYPE_VOID,
            TRANSACTION_TYPE_RETURN
        };

        /// <summary>
        /// Held here and pushed onto wp at the start of each forwarding method, not when the
        /// property is set.
        /// </summary>
        private bool _returnRequest = false;
        /// <summary>
        /// One WorldPay per WorldNet object, so every call on the same WorldNet goes through the
        /// same instance and whatever state it keeps.
        /// </summary>
        private WorldPay wp = new WorldPay();

        public WorldNet()
        {
        }

        /// <summary>
        /// Setting this does not touch wp at once; the new value takes effect at the next call that
        /// copies it across.
        /// </summary>
        public bool returnRequest
        {
            set
            {
                _returnRequest = value;
            }
            get
            {
                return _returnRequest;
            }
        }
        /// <summary>
        /// Plain property bag whose only logic is the wpData conversion; every setter stores the
        /// value as given, without checks.
        /// </summary>
        public class WorldNetData
        {
            private TRANSACTION_TYPE _transactionType;
            private string _amount = "";
            private string _terminal = "";
            private string _orderID = "";
            private string _worldNetURL = "";
            private string _worldNetMethod = "";
            private string _serialNumber = "";
            private string _cardData = "";
            /// <summary>
            /// Has no initializer, so it is null until set, while the other string fields start as
            /// empty strings.
            /// </summary>
            private string _transactionID;
            private string _refundReason = "";
            private string _operator = "";
            private string _license = "";
            private string _deviceID = "";
            /// <summary>
            /// A new WorldNetData is marked as test unless the caller sets isTest to false.
            /// </summary>
            private bool _isTest = true;
            private string _apiKey = "";
            /// <summary>
            /// Passed through unchanged as WorldPayData.timeout.
            /// </summary>
            private int _timeout = 30;
            private string _storagePassword = "";
            private string _storageMemo = "";
            private bool _storeTransaction = false;
            private bool _storeOnHostNetworkError = false;
            private string _additionalTags = "";
            /// <summary>
            /// Builds a fresh WorldPayData on every read, so changes made to the returned object
            /// never flow back into these fields. Several fields are renamed on the way: terminal
            /// becomes accountID, apiKey becomes accountToken, orderID becomes referenceNumber, and
            /// Operator becomes theTperator.
            /// </summary>
            public WorldPay.WorldPayData wpData
            {
                get
                {
                    WorldPay.WorldPayData data = new WorldPay.WorldPayData();
                    data.isWorldNet = true;
                    data.amount = _amount;
                    data.license = _license;
                    data.accountToken = _apiKey;
                    data.accountID = _terminal;
                    data.transactionID = _transactionID;
                    data.worldNetURL = _worldNetURL;
                    data.worldNetMethod = _worldNetMethod;
                    data.serialNumber = _serialNumber;
                    data.cardData = _cardData;
                    // Numeric cast; for example, TRANSACTION_TYPE_VOID (3) arrives as whichever
                    // WorldPay member has value 3.
                    data.transactionType = (WorldPay.TRANSACTION_TYPE)_transactionType;
                    data.deviceID = _deviceID;
                    data.isTest = _isTest;
                    data.referenceNumber = _orderID;
                    data.timeout = _timeout;
                    data.storeTransaction = _storeTransaction;
                    data.storagePassword = _storagePassword;
                    data.storageMemo = _storageMemo;
                    data.storeOnHostNetworkError = _storeOnHostNetworkError;
                    data.refundReason = _refundReason;
                    data.theTperator = _operator;
                    data.additionalTags = _additionalTags;
                    return data;
                }
            }

            public string additionalTags
            {
                get { return _additionalTags; }
                set { _additionalTags = value; }
            }

            public bool storeOnHostNetworkError
            {
                get { return _storeOnHostNetworkError; }
                set { _storeOnHostNetworkError = value; }
            }
            public string storageMemo
            {
                get { return _storageMemo; }
                set { _storageMemo = value; }
            }
            public string storagePassword
            {
                get { return _storagePassword; }
                set { _storagePassword = value; }
            }
            public bool storeTransaction
            {
                get { return _storeTransaction; }
                set { _storeTransaction = value; }
            }

            public int timeout
            {
                get { return _timeout; }
                set { _timeout = value; }
            }

            public string transactionID
            {
                get { return _transactionID; }
                set { _transactionID = value; }
            }

            public string apiKey
            {
                get { return _apiKey; }
                set { _apiKey = value; }
            }

            public bool isTest
            {
                get { return _isTest; }
                set { _isTest = value; }
            }

            public string deviceID
            {
                get { return _deviceID; }
                set { _deviceID = value; }
            }
            public string amount
            {
                get { return _amount; }
                set { _amount = value; }
            }

            public string terminal
            {
                get { return _terminal; }
                set { _terminal = value; }
            }

            public string license
            {
                get { return _license; }
                set { _license = value; }
            }

            public string orderID
            {
                get { return _orderID; }
                set { _orderID = value; }
            }

            public string serialNumber
            {
                get { return _serialNumber; }
                set { _serialNumber = value; }
            }

            public string worldNetMethod
            {
                get { return _worldNetMethod; }
                set { _worldNetMethod = value; }
            }

            public string worldNetURL
            {
                get { return _worldNetURL; }
                set { _worldNetURL = value; }
            }

            public string cardData
            {
                get { return _cardData; }
                set { _cardData = value; }
            }

            public TRANSACTION_TYPE transactionType
            {
                get { return _transactionType; }
                set { _transactionType = value; }
            }

            public string refundReason
            {
                get { return _refundReason; }
                set { _refundReason = value; }
            }

            public string Operator
            {
                get { return _operator; }
                set { _operator = value; }
            }
        }

        /// <summary>
        /// Passes a null WPCallback and true in the argument after bypassProcessing. The WorldNet
        /// callback goes last.
        /// </summary>
        public RETURN_CODE forwardTransaction(WorldPay.WNCallback callback, string forwardID = "", string password = "", string ident = "", bool bypassProcessing = false, bool isWorldNet = false)
        {
            wp.returnRequest = returnRequest;
            return wp.forwardTransaction((WorldPay.WPCallback)null, forwardID, password, ident, bypassProcessing, true, callback);
        }
        /// <summary>
        /// The cast null picks the WorldPay overload that takes a WPCallback, with the WorldNet
        /// callback passed as the final argument.
        /// </summary>
        public RETURN_CODE executeTransaction(WorldNetData data, WorldPay.WNCallback callback, bool requestOnly, string ident = "")
        {
            wp.returnRequest = returnRequest;
            return wp.executeTransaction(data.wpData, (WorldPay.WPCallback)null, requestOnly, ident, callback);
        }

        /// <summary>
        /// Overload for callers with a WorldPayCallback: the data is converted the same way, but no
        /// WorldNet callback is passed.
        /// </summary>
        public RETURN_CODE executeTransaction(WorldNetData data, WorldPay.WorldPayCallback callback, bool requestOnly, string ident = "")
        {
            wp.returnRequest = returnRequest;
            return wp.executeTransaction(data.wpData, (WorldPay.WorldPayCallback)callback, requestOnly, ident);
        }
        public string getSAFListing()
        {
            return wp.getSAFListing();
        }
        public RETURN_CODE cancelTransaction(string ident = "")
        {
            wp.returnRequest = returnRequest;
            return wp.cancelTransaction(ident);
        }
        /// <summary>
        /// Converts data through wpData, so the check sees the same URL, test flag and credentials
        /// a transaction would use.
        /// </summary>
        public bool checkAlive(WorldNetData data)
        {
            wp.returnRequest = returnRequest;
            return wp.checkAlive(data.wpData);
        }

        /// <summary>
        /// Checks by test/live choice alone, passing the fixed flags false and true to WorldPay.
        /// </summary>
        public bool checkAlive(bool isTest)
        {
            wp.returnRequest = returnRequest;
            return wp.checkAlive(isTest, false, true);
        }
        /// <summary>
        /// Checks a caller-supplied URL directly, passing false as the second flag.
        /// </summary>
        public bool checkAlive(string url)
        {
            wp.returnRequest = returnRequest;
            return wp.checkAlive(url, false);
        }

        /// <summary>
        /// Static and stored on WorldPay, so a change here applies process-wide to every WorldNet
        /// and WorldPay user.
        /// </summary>
        public static bool bypassNetworkChecking
        {
            get
            {
                return WorldPay.bypassNetworkChecking;
            }
            set
            {
                WorldPay.bypassNetworkChecking = value;
            }

        }
    }
}
