/*
 * Holds per-instance state for a payment workflow: a communication object, a connection
 * identifier, flags for the current card read, raw data buffers, callbacks, token lookups and a
 * set of fixed response strings. The comm property resolves its connection lazily on every read.
 * When exactly one connection is registered in the shared Profile.connectionDict, it can replace
 * the identifier. It then asks Profile.getComm unless a connection was assigned directly, and
 * falls back to an uninitialized placeholder, so a read never yields null. The identifier
 * constructor is the only shown path that sets inComm.
 */
using System;
using System.Collections.Generic;
using NLog;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Configuration;

namespace GardaTia
{
    public partial class WorldPay
    {
        /// <summary>
        /// Backing store for comm; it holds either an assigned connection or the last one resolved
        /// by the getter.
        /// </summary>
        private MilaRexComm _comm;
        /// <summary>
        /// True only while a non-null connection has been assigned through the comm setter; while
        /// false, every read of comm repeats the Profile lookup.
        /// </summary>
        private bool _commSet = false;

        /// <summary>
        /// Connection used to reach the device; reading it can change _ident and _comm as side
        /// effects.
        /// </summary>
        public MilaRexComm comm
        {
            get
            {
                // Locks on the shared dictionary so its count and first entry are read together
                // while other threads may change it.
                lock (Profile.connectionDict)
                {
                    // With exactly one registered connection, that connection's ident always wins
                    // over the ident given to the constructor. With zero or several connections,
                    // _ident is kept.
                    if (Profile.connectionDict != null && Profile.connectionDict.Count == 1)
                    {
                        // Example: an instance built with "A" while the dictionary holds one entry
                        // with ident "B" ends up with _ident "B" and resolves the connection for
                        // "B".
                        _ident = Profile.connectionDict[0].ident;
                    }
                }

                // A connection assigned through the setter skips the lookup entirely, even if the
                // Profile registry has changed since.
                if (!_commSet)
                {
                    _comm = Profile.getComm(_ident);
                }

                // Covers both a failed lookup and a null assignment, so callers can use the result
                // without a null check.
                if (_comm == null)
                {
                    // When no connection is assigned and the lookup keeps failing, each read
                    // builds a new placeholder, because the next read repeats the lookup and
                    // overwrites _comm.
                    _comm = new MilaRexComm();
                    // Marks the placeholder so callers can tell it apart from a resolved
                    // connection.
                    _comm.uninitialized = true;
                }

                return _comm;
            }
            // Assigning null clears the override. The next read then goes back to the Profile
            // lookup instead of keeping null.
            set { _comm = value; _commSet = value != null; }
        }

        /// <summary>
        /// Key passed to Profile.getComm. It starts empty, is set by the identifier constructor,
        /// and can be overwritten by the comm getter.
        /// </summary>
        private string _ident = "";
        /// <summary>
        /// Set to true only by the identifier constructor; the parameterless constructor leaves it
        /// false.
        /// </summary>
        private bool inComm = false;
        private bool _requestOnly = false;

        private bool _returnRequest = false;

        /// <summary>
        /// Plain wrapper over _returnRequest; reading or writing it has no other effect.
        /// </summary>
        public bool returnRequest
        {
            get
            {
                return _returnRequest;
            }
            set
            {
                _returnRequest = value;
            }
        }

        /// <summary>
        /// State of the current card read: which interface was used, the raw bytes received, and
        /// the first transaction data captured.
        /// </summary>
        private bool goOnline = false;
        private byte[] lastRawData = null;
        private byte[] msrData = null;
        private bool isEMV = false;
        private bool isCTLS = false;
        private IDTTransactionData firstACData = null;

        /// <summary>
        /// Two callback fields of different delegate types, plus a third below. Each is held
        /// separately, so setting one does not affect the others.
        /// </summary>
        private WNCallback __myCallback;
        private WPCallback _myCallback = null;

        /// <summary>
        /// Chosen per read from isCTLS: a contactless read returns the first value, and any other
        /// read, including before a card is read, returns the second.
        /// </summary>
        private string applicationID
        {
            get
            {
                if (isCTLS)
                {
                    return "11655";
                }
                return "11654";
            }
        }

        /// <summary>
        /// Starts null; code that invokes it has to check for null first.
        /// </summary>
        private WorldPayCallback myCallback = null;

        #region Test variables
        /// <summary>
        /// Two string-keyed maps, one from key to expiry time and one from key to token text. They
        /// start empty, and each key maps to at most one entry.
        /// </summary>
        private Dictionary<string, DateTime> tokenExpire = new Dictionary<string, DateTime>();
        private Dictionary<string, string> token = new Dictionary<string, string>();
        /// <summary>
        /// Public and mutable, so callers can replace this address per instance.
        /// </summary>
        public string licSer = "https://license-server.example/License?";
        private string panData = "";
        private string nameData = "";
        /// <summary>
        /// Fixed response strings stored per instance. Nothing in this class parses or checks them.
        /// </summary>
        private string returnResponse = "PENyZWRpdENhcmRSZXR1cm5SZXNwb25zZSB4bWxucz0iaHR0cHM6Ly90cmFuc2FjdGlvbi5lbGVtZW50ZXhwcmVzcy5jb20iPgogIDxSZXNwb25zZT4KICAgIDxFeHByZXNzUmVzcG9uc2VDb2RlPjEwMzwvRXhwcmVzc1Jlc3BvbnNlQ29kZT4KICAgIDxFeHByZXNzUmVzcG9uc2VNZXNzYWdlPkludmFsaWQgVHJhbnNhY3Rpb24gVHlwZTwvRXhwcmVzc1Jlc3BvbnNlTWVzc2FnZT4KICAgIDxIb3N0UmVzcG9uc2VDb2RlPjAwPC9Ib3N0UmVzcG9uc2VDb2RlPgogICAgPEV4cHJlc3NUcmFuc2FjdGlvbkRhdGU+MjAyMzA0MTI8L0V4cHJlc3NUcmFuc2FjdGlvbkRhdGU+CiAgICA8RXhwcmVzc1RyYW5zYWN0aW9uVGltZT4xNzI5NTI8L0V4cHJlc3NUcmFuc2FjdGlvblRpbWU+CiAgICA8RXhwcmVzc1RyYW5zYWN0aW9uVGltZXpvbmU+VVRDLTA1OjAwOjAwPC9FeHByZXNzVHJhbnNhY3Rpb25UaW1lem9uZT4KICAgIDxCYXRjaD4KICAgICAgPEhvc3RCYXRjaElEPjk8L0hvc3RCYXRjaElEPgogICAgPC9CYXRjaD4KICAgIDxDYXJkPgogICAgICA8Q2FyZE51bWJlck1hc2tlZD54eHh4LXh4eHgteHh4eC0wMTE5PC9DYXJkTnVtYmVyTWFza2VkPgogICAgICA8QklOPjQ3NjE3MzwvQklOPgogICAgPC9DYXJkPgogICAgPFRyYW5zYWN0aW9uPgogICAgICA8VHJhbnNhY3Rpb25JRD48L1RyYW5zYWN0aW9uSUQ+CiAgICAgIDxBcHByb3ZhbE51bWJlcj48L0FwcHJvdmFsTnVtYmVyPgogICAgICA8UmVmZXJlbmNlTnVtYmVyPjE5Mjg0Mjg4MjMxNTY4Njc8L1JlZmVyZW5jZU51bWJlcj4KICAgICAgPFByb2Nlc3Nvck5hbWU+VkFOVElWX1RFU1Q8L1Byb2Nlc3Nvck5hbWU+CiAgICA8L1RyYW5zYWN0aW9uPgogIDwvUmVzcG9uc2U+CjwvQ3JlZGl0Q2FyZFJldHVyblJlc3BvbnNlPg==";
        private string completeResponse = "PENyZWRpdENhcmRBdXRob3JpemF0aW9uQ29tcGxldGlvblJlc3BvbnNlIHhtbG5zPSJodHRwczovL3RyYW5zYWN0aW9uLmVsZW1lbnRleHByZXNzLmNvbSI+CiAgPFJlc3BvbnNlPgogICAgPEV4cHJlc3NSZXNwb25zZUNvZGU+MDwvRXhwcmVzc1Jlc3BvbnNlQ29kZT4KICAgIDxFeHByZXNzUmVzcG9uc2VNZXNzYWdlPkFwcHJvdmVkPC9FeHByZXNzUmVzcG9uc2VNZXNzYWdlPgogICAgPEhvc3RSZXNwb25zZUNvZGU+MDA8L0hvc3RSZXNwb25zZUNvZGU+CiAgICA8RXhwcmVzc1RyYW5zYWN0aW9uRGF0ZT4yMDIzMDQxMjwvRXhwcmVzc1RyYW5zYWN0aW9uRGF0ZT4KICAgIDxFeHByZXNzVHJhbnNhY3Rpb25UaW1lPjE3Mjg1OTwvRXhwcmVzc1RyYW5zYWN0aW9uVGltZT4KICAgIDxFeHByZXNzVHJhbnNhY3Rpb25UaW1lem9uZT5VVEMtMDU6MDA6MDA8L0V4cHJlc3NUcmFuc2FjdGlvblRpbWV6b25lPgogICAgPEJhdGNoPgogICAgICA8SG9zdEJhdGNoSUQ+OTwvSG9zdEJhdGNoSUQ+CiAgICAgIDxIb3N0SXRlbUlEPjM8L0hvc3RJdGVtSUQ+CiAgICAgIDxIb3N0QmF0Y2hBbW91bnQ+NjYuMDA8L0hvc3RCYXRjaEFtb3VudD4KICAgIDwvQmF0Y2g+CiAgICA8Q2FyZD4KICAgICAgPEV4cGlyYXRpb25Nb250aD4xMjwvRXhwaXJhdGlvbk1vbnRoPgogICAgICA8RXhwaXJhdGlvblllYXI+MjI8L0V4cGlyYXRpb25ZZWFyPgogICAgICA8Q2FyZExvZ28+VmlzYTwvQ2FyZExvZ28+CiAgICAgIDxDYXJkTnVtYmVyTWFza2VkPnh4eHgteHh4eC14eHh4LTAxMTk8L0NhcmROdW1iZXJNYXNrZWQ+CiAgICAgIDxCSU4+NDc2MTczPC9CSU4+CiAgICA8L0NhcmQ+CiAgICA8VHJhbnNhY3Rpb24+CiAgICAgIDxUcmFuc2FjdGlvbklEPjwvVHJhbnNhY3Rpb25JRD4KICAgICAgPEFwcHJvdmFsTnVtYmVyPjwvQXBwcm92YWxOdW1iZXI+CiAgICAgIDxSZWZlcmVuY2VOdW1iZXI+MTU2ODQxOTQyNjc1MzU3MjwvUmVmZXJlbmNlTnVtYmVyPgogICAgICA8QWNxdWlyZXJEYXRhPjE5ODI2MHwzMTAyMTcxOTgyNjB8MDQxMjIyMjcwMXwxMDQyMDAwMzE0fEF8NXwwMDMxMDI4MDgyMTk4NDB8MDAwMHx8fHx8fHx8QSB8fHx8fHx8MDB8MDgyMHwxNzI3MDF8fHx8fHx8NDE4IDJQM3wwNDEyfHx8fHx8fHw8L0FjcXVpcmVyRGF0YT4KICAgICAgPFByb2Nlc3Nvck5hbWU+VkFOVElWX1RFU1Q8L1Byb2Nlc3Nvck5hbWU+CiAgICAgIDxUcmFuc2FjdGlvblN0YXR1cz5BcHByb3ZlZDwvVHJhbnNhY3Rpb25TdGF0dXM+CiAgICAgIDxUcmFuc2FjdGlvblN0YXR1c0NvZGU+MTwvVHJhbnNhY3Rpb25TdGF0dXNDb2RlPgogICAgPC9UcmFuc2FjdGlvbj4KICAgIDxUZXJtaW5hbD4KICAgICAgPFRlcm1pbmFsRGF0YT4xfDJ8Mnw3fDB8N3wyfDF8fHwyfDB8OXwxfDB8MXwwfDl8MnwwfDB8MHwwfDB8MHxWMS4xMHxWUDMzMDB8IHx8fDwvVGVybWluYWxEYXRhPgogICAgPC9UZXJtaW5hbD4KICA8L1Jlc3BvbnNlPgo8L0NyZWRpdENhcmRBdXRob3JpemF0aW9uQ29tcGxldGlvblJlc3BvbnNlPg==";
        private string authResponse = "PENyZWRpdENhcmRBdXRob3JpemF0aW9uUmVzcG9uc2UgeG1sbnM9Imh0dHBzOi8vdHJhbnNhY3Rpb24uZWxlbWVudGV4cHJlc3MuY29tIj4KICA8UmVzcG1fm8G+EyIlXLR0EHxojhUpa9Xzm9KfvuJpA84mWQ5qIA1UcPLnBSEnVsUmcG2tk6VUo5IaIsjcYFKeIOA5kUVqp9ZBZMLdz20jAX6xe2GrN1Y+GMTemh45GGI7H0H7sRWby8BUAMPpk18rCP4ai7LxB4L+PaXyIRO1CF6gvVYyb2HrfdPnX22lYI5cDUolXN1exAQjt1PbpjMzC35lVY5GRGRuOJlTmNLqUBGbXJGkukEoR0Aua25TAFLoDzLuUfHeSMTjHC3DiFKyCTCjIFEfgbAxF6Utg22MDBTyReneDDRqSZD5wXKre4WBltMka9YhaZjtviTxlQS+CPgqUyWjWU1PzLDdNZJdSOYhpbDeT0Svj71FaS0hUtmgDTCuSZO4uLAns8RXfbAvo2ZdcQuqmlLnyII4v07jNcEEZg0jABgeCMhrHLkbELtiwcNle3TrDE2rQMW8fG4jHGwlKRyqehH+FiZeQCW1KaO4A3u+TyRjIDIjHDzLb2T4JyG2U1mADQ06WB3Pv7R1BwA3R6dUAM3NLGKdZMggYgH9G2f+IuUdURX8U9XaQA5LGQTrCEZjXLY6vGgiJSPeo89Hb471sT2eCledDLblbFLsbWgnbe9xewQhOpnfPQAxVVW0HMxgrGUaiQjwblbiCYP+VoR1C4U8qSxnGMNte56NGMLfKgzbFYNtHUQ1V6EtWQhvS02+XvrsMOtxS7EvKKekK36+ZkEvWESdHDpLKLAKYGOgWkqVtEyto7AeMZnTWXgYTRglK9a5GQW1WPncBU8ZVER9WE2ZORIrKWJuQFTzrnQGjJ1wAZTRHFCsKRU+sJz1nM87wZc2FGv4sElaFAAvTRruG1UgVQ89xEOgtm2iq9ikHY1FRRYjXSJuTHWSLb87XeXeKsM4A3KEHf1JONGlURKxZFGfqwAZFFFivDHtv5HtfNW+HON6W7SbhhCPOEYsuETvg2GsoFV+PyKdYKA6M6YtieJ+YmEvNOR1YVAbbzYnI4Evm58+BvKaSUGcUCjLafFhm4FwrAfbqrvDKlyxKVUjelXzI2Snf32QPQ1MCEXcHVSdPUWzoTPgicBfJfVwDiLaGvyxUCOngi37QGvFjS4jVSN+TlYdGVChJCvOBGJibtNnU2HJqI4wASY+Mij2XQh5LwH2UMk9DJBeHuqoQmQdQGGvueOoYjMhRwMnAslxBATvAEJ0ZEMmvQerKZSZUJPyZeW7LCE5HEemTCAuQRjlFIlgTrR4GGBcJwDeNejqMHfrJJZvMCIdOxC3sDV9VLftSQBmTYN9DOyiJTm5EKJ4WTUkVRn6aYp5sCu1TJF6nLf0oUs8PDR3CRvuQUvtVwT4NDK0jBp9cHu7WPC0YUVDI7jwQPOomSz6xZz0vMo8O9FwuQSjdySpUNS8HM6PBWXyOIMgPRYwo6Pnn3Ijkm4qfSV+ZxGWBAyTP8NZH4I9Z1Dif1Dtt5Qbeb8mhAR+NmHnXSKiDBdLzrVis9RajKbhzxK8DIX4nk0DzZVkk0PhldJvMZ4ElmOgy2WzoJklkxZ3LVL0lk1KWPPaBLUvAZJdRR7uUMA5qV2rF1VekOMcZ37aDR42UC2QxvLgi4ThuWcuulI0TIA8y5YoJQP+PeQcNEAwYGkFt2I7XTCehiXdE4Xbk06CZY2nMJZwXHQ0S0nvu2AZeuVbb7CubRokrguWLydiAUXvXSV4DUYdsn55JPVDjI04wlX+ZS2EwDMtu8PtSLDub4SvxX8QBAUqGNDfFG6zgXrgtwvGhiYwe6DznWqyqkbYJvPzPwClIojnLIHjHKy4VVhlWlW3q53br9FgVK5sCBO5eW4iBZE+WfIfSYBxLNfAUGD+MkUaJVRuWCL6DrPoSfa7XgQhPwR4VSG2HoXkMZW2S6OYLq9YNQEvTNMtJPGxiSEmXSQuzHAfFnDgQC6zWG12lJGaoi7rOIWlTGiqLMbvQtN7Q9PjlUXwJVDoaXWqYhXfUT4jEQ33uFQknz9JGPZmWHMiLFW6d0FspODlHUAsEKLxcDPVbB7vVZS+ESc1OuLlFQ1FqCS6SO9CphVuUVT9BVo0AyDsPxWcKgcsURAdSE5KitIuu9CcoJxobc8VEDKgIWbHSVAanJ3ynO0FVMIlCPHaTL0txQ9OJ5wBu1ClFfD9W94qkM4YV1bYg9JzDxicWVOpIH5ZRLJnnX9ljY1IGCX6C7Qev9KthmRkFsp9G0NoKUNejJOumvFWrKCws8FxhcF4qO7qFdGnhF9vs5N+";
        private string voidResponse = "PENyZWRpdENhcmRWb2lkUmVzcG9uc2UgeG1sbnM9Imh0dHBzOi8vdHJhbnNhY3Rpb24uZWxlbWVudGV4cHJlc3MuY29tIj4KICA8UmVzcG9uc2U+CiAgICA8RXhwcmVzc1Jlc3BvbnNlQ29kZT4wPC9FeHByZXNzUmVzcG9uc2VDb2RlPgogICAgPEV4cHJlc3NSZXNwb25zZU1lc3NhZ2U+U3VjY2VzczwvRXhwcmVzc1Jlc3BvbnNlTWVzc2FnZT4KICAgIDxIb3N0UmVzcG9uc2VDb2RlPjAwPC9Ib3N0UmVzcG9uc2VDb2RlPgogICAgPEV4cHJlc3NUcmFuc2FjdGlvbkRhdGU+MjAyMzA0MTI8L0V4cHJlc3NUcmFuc2FjdGlvbkRhdGU+CiAgICA8RXhwcmVzc1RyYW5zYWN0aW9uVGltZT4xNzI1MzY8L0V4cHJlc3NUcmFuc2FjdGlvblRpbWU+CiAgICA8RXhwcmVzc1RyYW5zYWN0aW9uVGltZXpvbmU+VVRDLTA1OjAwOjAwPC9FeHByZXNzVHJhbnNhY3Rpb25UaW1lem9uZT4KICAgIDxCYXRjaD4KICAgICAgPEhvc3RCYXRjaElEPjk8L0hvc3RCYXRjaElEPgogICAgICA8SG9zdEl0ZW1JRD4yPC9Ib3N0SXRlbUlEPgogICAgICA8SG9zdEJhdGNoQW1vdW50PjE2LjAwPC9Ib3N0QmF0Y2hBbW91bnQ+CiAgICA8L0JhdGNoPgogICAgPENhcmQ+CiAgICAgIDxDYXJkTG9nbz5WaXNhPC9DYXJkTG9nbz4KICAgICAgPENhcmROdW1iZXJNYXNrZWQ+eHh4eC14eHh4LXh4eHgtMDExOTwvQ2FyZE51bWJlck1hc2tlZD4KICAgICAgPEJJTj40NzYxNzM8L0JJTj4KICAgIDwvQ2FyZD4KICAgIDxUcmFuc2FjdGlvbj4KICAgICAgPFRyYW5zYWN0aW9uSUQ+PC9UcmFuc2FjdGlvbklEPgogICAgICA8QXBwcm92YWxOdW1iZXI+PC9BcHByb3ZhbE51bWJlcj4KICAgICAgPFJlZmVyZW5jZU51bWJlcj41MjkxNjg0MjU5MjE0MTE1PC9SZWZlcmVuY2VOdW1iZXI+CiAgICAgIDxQcm9jZXNzb3JOYW1lPlZBTlRJVl9URVNUPC9Qcm9jZXNzb3JOYW1lPgogICAgICA8VHJhbnNhY3Rpb25TdGF0dXM+U3VjY2VzczwvVHJhbnNhY3Rpb25TdGF0dXM+CiAgICAgIDxUcmFuc2FjdGlvblN0YXR1c0NvZGU+ODwvVHJhbnNhY3Rpb25TdGF0dXNDb2RlPgogICAgPC9UcmFuc2FjdGlvbj4KICAgIDxUZXJtaW5hbD4KICAgICAgPE1vdG9FQ0lDb2RlPjE8L01vdG9FQ0lDb2RlPgogICAgPC9UZXJtaW5hbD4KICA8L1Jlc3BvbnNlPgo8L0NyZWRpdENhcmRWb2lkUmVzcG9uc2U+";
        private string saleResponse = "PENyZWRpdENhcmRTYWxlUmVzcG9uc2UgeG1sbnM9Imh0dHBzOi8vdHJhbnNhY3Rpb24uZWxlbWVudGV4cHJlc3MuY29tIj4KICA8UmVzcG9uc2U+CiAgICA8RXhwcmVzc1Jlc3BvbnNlQ29kZT4wPC9FeHByZXNzUmVzcG9uc2VDb2RlPgogICAgPEV4cHJlc3NSZXNwb25zZU1lc3NhZ2U+QXBwcm92ZWQ8L0V4cHJlc3NSZXNwb25zZU1lc3NhZ2U+CiAgICA8SG9zdFJlc3BvbnNlQ29kZT4wMDwvSG9zdFJlc3BvbnNlQ29kZT4KICAgIDxFeHByZXNzVHJhbnNhY3Rpb25EYXRlPjIwMjMwNDEyPC9FeHByZXNzVHJhbnNhY3Rpb25EYXRlPgogICAgPEV4cHJlc3NUcmFuc2FjdGlvblRpbWU+MTcxNDM4PC9FeHByZXNzVHJhbnNhY3Rpb25UaW1lPgogICAgPEV4cHJlc3NUcmFuc2FjdGlvblRpbWV6b25lPlVUQy0wNTowMDowMDwvRXhwcmVzc1RyYW5zYWN0aW9uVGltZXpvbmU+CiAgICA8QmF0Y2g+CiAgICAgIDxIb3N0QmF0Y2hJRD45PC9Ib3N0QmF0Y2hJRD4KICAgICAgPEhvc3RJdGVtSUQ+MjwvSG9zdEl0ZW1JRD4KICAgICAgPEhvc3RSZXZlcnNhbFF1ZXVlSUQ+MzEwMjE3MTk2MzA5PC9Ib3N0UmV2ZXJzYWxRdWV1ZUlEPgogICAgICA8SG9zdEJhdGNoQW1vdW50PjE3LjAwPC9Ib3N0QmF0Y2hBbW91bnQ+CiAgICA8L0JhdGNoPgogICAgPENhcmQ+CiAgICAgIDxFeHBpcmF0aW9uTW9udGg+MTI8L0V4cGlyYXRpb25Nb250aD4KICAgICAgPEV4cGlyYXRpb25ZZWFyPjIyPC9FeHBpcmF0aW9uWWVhcj4KICAgICAgPENhcmRMb2dvPlZpc2E8L0NhcmRMb2dvPgogICAgICA8RU1WRGF0YT5rUXFPdnphZ0hON2ZKakF3aWdJd01BPT08L0VNVkRhdGE+CiAgICAgIDxDYXJkTnVtYmVyTWFza2VkPnh4eHgteHh4eC14eHh4LTAxMTk8L0NhcmROdW1iZXJNYXNrZWQ+CiAgICAgIDxCSU4+NDc2MTczPC9CSU4+CiAgICAgIDxDYXJkTGV2ZWxSZXN1bHRzPkEgPC9DYXJkTGV2ZWxSZXN1bHRzPgogICAgPC9DYXJkPgogICAgPFRyYW5zYWN0aW9uPgogICAgICA8VHJhbnNhY3Rpb25JRD48L1RyYW5zYWN0aW9uSUQ+CiAgICAgIDxBcHByb3ZhbE51bWJlcj48L0FwcHJvdmFsTnVtYmVyPgogICAgICA8UmVmZXJlbmNlTnVtYmVyPjg5MTU0NTM2ODU5MTY2MjE8L1JlZmVyZW5jZU51bWJlcj4KICAgICAgPEFjcXVpcmVyRGF0YT4xOTYzMDl8MzEwMjE3MTk2MzA5fDA0MTIyMjE0Mzh8MTA0MjAwMDMxNHxBfDV8MDAzMTAyODAwNzk5ODM4fDAwMDB8fHx8fHx8fEEgfHx8fHx8fDAwfDA4MjB8MTcxNDM4fHx8fHx8fDQxOCAyUDN8MDQxMnx8fHx8fHx8PC9BY3F1aXJlckRhdGE+CiAgICAgIDxQcm9jZXNzb3JOYW1lPlZBTlRJVl9URVNUPC9Qcm9jZXNzb3JOYW1lPgogICAgICA8VHJhbnNhY3Rpb25TdGF0dXM+QXBwcm92ZWQ8L1RyYW5zYWN0aW9uU3RhdHVzPgogICAgICA8VHJhbnNhY3Rpb25TdGF0dXNDb2RlPjE8L1RyYW5zYWN0aW9uU3RhdHVzQ29kZT4KICAgICAgPEhvc3RUcmFuc2FjdGlvbklEPjAxMDAwMDwvSG9zdFRyYW5zYWN0aW9uSUQ+CiAgICAgIDxBcHByb3ZlZEFtb3VudD48L0FwcHJvdmVkQW1vdW50PgogICAgICA8TmV0d29ya1RyYW5zYWN0aW9uSUQ+MDAzMTAyODAwNzk5ODM4PC9OZXR3b3JrVHJhbnNhY3Rpb25JRD4KICAgICAgPFBBUj5WMDAxMDAxMzgyMDE3OTg2MTA3MzY5MDkzMzA0NDwvUEFSPgogICAgICA8UmV0cmlldmFsUmVmZXJlbmNlTnVtYmVyPjMxMDIxNzE5NjMwOTwvUmV0cmlldmFsUmVmZXJlbmNlTnVtYmVyPgogICAgICA8U3lzdGVtVHJhY2VBdWRpdE51bWJlcj4xOTYzMDk8L1N5c3RlbVRyYWNlQXVkaXROdW1iZXI+CiAgICA8L1RyYW5zYWN0aW9uPgogIDwvUmVzcG9uc2U+CjwvQ3JlZGl0Q2FyZFNhbGVSZXNwb25zZT4=";
        #endregion

        #region xml/json objects
        /// <summary>
        /// Data object for the current transaction; it stays null until something assigns it.
        /// </summary>
        private WorldPayData currentDataLocal;
        #endregion

        #region constructors

        /// <summary>
        /// Leaves _ident empty and inComm false, so the comm getter depends on the
        /// single-connection rule or a direct assignment to find a connection.
        /// </summary>
        public WorldPay(){}

        /// <summary>
        /// Stores the identifier that comm uses for its Profile lookup and marks the instance as in
        /// communication. A single registered connection still overrides this identifier on the
        /// first read of comm.
        /// </summary>
        public WorldPay(String ident)
        {
            _ident = ident;
            inComm = true;
        }
        #endregion
    }
}
