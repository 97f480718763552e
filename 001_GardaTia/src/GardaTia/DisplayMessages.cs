/*
 * Maps each reader message identifier to a fixed pair of English display lines and returns the
 * pair on request. retrieveMessage casts the public DISPLAY_MESSAGE_IDENTIFIER to
 * DISPLAY_MESSAGE_ID to look it up in the static english table. It falls back to two empty strings
 * when the language is not English or the identifier has no entry.
 */
using System.Collections.Generic;

namespace GardaTia
{
    /// <summary>
    /// The prompt texts of the readers' message identifiers (DISPLAY_MESSAGE_ID), two lines of up to 16 characters.
    /// </summary>
    public class DisplayMessages
    {
        /// <summary>
        /// ENGLISH is the only member and has the value 0, so a default-initialized language value
        /// selects English.
        /// </summary>
        public enum DISPLAY_MESSAGE_LANGUAGE
        {
            ENGLISH = 0
        }

        /// <summary>A message identifier; its values are those of DISPLAY_MESSAGE_ID.</summary>
        public enum DISPLAY_MESSAGE_IDENTIFIER
        {
        }

        /// <summary>
        /// Built once when the type initializes. The collection initializer calls Add, so listing
        /// one key twice would throw and make the type unusable. Every entry holds exactly two
        /// strings, and retrieveMessage reads indexes 0 and 1 without a length check. An empty
        /// second string marks a one-line message. Some identifiers share text, for example
        /// MSG_NEW_PLEASE_WAIT and MSG_NEW_PLEASE_WAIT_1. The arrays never leave this class: only
        /// their strings are copied out.
        /// </summary>
        private static readonly Dictionary<DISPLAY_MESSAGE_ID, string[]> english = new Dictionary<DISPLAY_MESSAGE_ID, string[]>
        {
            { DISPLAY_MESSAGE_ID.MSG_NEW_NULL, new string[] { "", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_AMOUNT, new string[] { "AMOUNT", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_AMOUNT_OK, new string[] { "AMOUNT OK?", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_APPROVED, new string[] { "APPROVED", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_CALL_YOUR_BANK, new string[] { "CALL YOUR BANK", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_CANCEL_OR_ENTER, new string[] { "CANCEL OR ENTER", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_CARD_ERROR, new string[] { "CARD ERROR", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_DECLINED, new string[] { "DECLINED", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ENTER_AMOUNT, new string[] { "ENTER AMOUNT", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ENTER_PIN, new string[] { "ENTER PIN", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_INCORRECT_PIN, new string[] { "INCORRECT PIN", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_INSERT_SWIPE_CARD, new string[] { "INSERT OR", "SWIPE CARD" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_CARD, new string[] { "CARD", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_INSERT_CARD, new string[] { "INSERT CARD", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_USE_CHIP_READER, new string[] { "USE CHIP READER", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_NOT_ACCEPTED, new string[] { "NOT ACCEPTED", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_PIN_OK, new string[] { "PIN OK", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_PLEASE_WAIT, new string[] { "PLEASE WAIT", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_PROCESSING_ERROR, new string[] { "PROCESSING ERROR", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_USE_MAGSTRIPE, new string[] { "USE MAGSTRIPE", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_TRY_AGAIN, new string[] { "TRY AGAIN", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_AUTHORIZING, new string[] { "AUTHORIZING", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_TRANSACTION_ERROR, new string[] { "TRANSACTION", "ERROR" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_TERMINATED, new string[] { "TERMINATED", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ADVICE, new string[] { "ADVICE", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_TIMEOUT, new string[] { "TIMEOUT", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_PROCESSING, new string[] { "PROCESSING", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_PIN_TRY_LIMIT_EXCEEDED, new string[] { "PIN TRY LIMIT", "EXCEEDED" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ISSUER_AUTH_FAILED, new string[] { "ISSUER AUTH", "FAILED" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_CONTINUE_PROCESS, new string[] { "CONTINUE PROCESS", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_GET_PIN_ERROR, new string[] { "GET PIN ERROR", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_GET_PIN_FAILED, new string[] { "GET PIN FAILED", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_NOKEY_GET_PIN, new string[] { "NO KEY", "GET PIN" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_CANCELLED, new string[] { "CANCELLED", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_LAST_PIN_TRY, new string[] { "LAST PIN TRY", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_WELCOME, new string[] { "WELCOME", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_AMOUNT_OTHER, new string[] { "AMOUNT OTHER", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ENTER_AMOUNT_OTHER, new string[] { "ENTER", "AMOUNT OTHER" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_CAPK_HASH_VALUE_FAIL, new string[] { "CAPK HASH", "VALUE FAIL" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_REMOVE_CARD, new string[] { "REMOVE CARD", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_GO_ONLINE, new string[] { "GO ONLINE", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_TRY_MSR_AGAIN, new string[] { "TRY MSR AGAIN", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_LAST_MSR_TRY, new string[] { "LAST MSR TRY", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_TRY_ICC_AGAIN, new string[] { "TRY ICC AGAIN", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_REMVOE_CARD_1, new string[] { "REMOVE CARD", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_THANK_YOU, new string[] { "THANK YOU", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_NOT_AUTHORIZED, new string[] { "NOT AUTHORIZED", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_COMPLETED, new string[] { "COMPLETED", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_FAIL, new string[] { "FAIL", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ERROR, new string[] { "ERROR", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_STOP, new string[] { "STOP", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_SEE_PHONE, new string[] { "SEE PHONE", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_PLEASE_SIGN, new string[] { "PLEASE SIGN", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_SIGNATURE_REQUIRED, new string[] { "SIGNATURE", "REQUIRED" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_NOT_CONNECTED, new string[] { "NOT CONNECTED", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_TOO_MANY_TAPS, new string[] { "TOO MANY TAPS", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_FORM_ERROR, new string[] { "FORM ERROR", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_OFFLINE_AMOUNT, new string[] { "OFFLINE AMOUNT", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_BALANCE, new string[] { "BALANCE", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_REFUND, new string[] { "REFUND", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_SWIPE_CARD, new string[] { "SWIPE CARD", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_PRESENT_CARD, new string[] { "PRESENT CARD", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_PRESENT_SWIPE_CARD, new string[] { "PRESENT OR", "SWIPE CARD" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_INSERT_PRESENT_CARD, new string[] { "INSERT OR", "PRESENT CARD" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_INSERT_PRESENT_SWIPE_CARD, new string[] { "INSERT, PRESENT", "OR SWIPE CARD" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_USE_CHIP_PIN, new string[] { "USE CHIP & PIN", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_TRY_OTHER_INTERFACE, new string[] { "TRY OTHER", "INTERFACE" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_USE_OTHER_CARD, new string[] { "USE OTHER CARD", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_PLEASE_USE_OTHER_VISA_CARD, new string[] { "PLEASE USE", "OTHER VISA CARD" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_USE_ALTERNATIVE_PAYMENT_METHOD, new string[] { "USE ALTERNATIVE", "PAYMENT METHOD" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_NO_CARD, new string[] { "NO CARD", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_PRESENT_ONE_CARD_ONLY, new string[] { "PRESENT ONE", "CARD ONLY" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_INTERNATIONAL_CARD_ONLY, new string[] { "INTERNATIONAL", "CARD ONLY" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_FALLBACK_SWIPE_AGAIN, new string[] { "SWIPE AGAIN", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_FALLBACK_SWIPE_LAST, new string[] { "LAST SWIPE", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_INSERT_CARD_AGAIN, new string[] { "INSERT CARD", "AGAIN" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_CARD_BLOCKED, new string[] { "CARD BLOCKED", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_TO_CORRECT_PIN, new string[] { "TO CORRECT PIN", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ENTER_PIN_AGAIN, new string[] { "ENTER PIN AGAIN", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_UNABLE_TO_ENTER_PIN, new string[] { "UNABLE TO", "ENTER PIN" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_SELECT_NEXT, new string[] { "SELECT NEXT", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_CARD_READ_OK_REMOVE_CARD, new string[] { "CARD READ OK", "REMOVE CARD" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_AVAILABLE, new string[] { "AVAILABLE", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_PLEASE_WAIT_1, new string[] { "PLEASE WAIT", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_INITIALIZING_PLEASE_WAIT, new string[] { "INITIALIZING", "PLEASE WAIT" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_APPROVED_BAL, new string[] { "APPROVED", "BALANCE" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_DECLINED_BAL, new string[] { "DECLINED", "BALANCE" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_PIN_REQUIRED, new string[] { "PIN REQUIRED", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_PAYMENT_TYPE_NOT_ACCEPTED, new string[] { "PAYMENT TYPE", "NOT ACCEPTED" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ONLINE_APPROVED, new string[] { "ONLINE APPROVED", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ONLINE_DECLINED, new string[] { "ONLINE DECLINED", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ONLINE_FAIL, new string[] { "ONLINE FAIL", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_BLACK_LIST, new string[] { "BLACK LIST", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_CARD_EXPIRED, new string[] { "CARD EXPIRED", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ONLINE_APPROVED_BAL, new string[] { "ONLINE APPROVED", "BALANCE" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ONLINE_DECLINED_BAL, new string[] { "ONLINE DECLINED", "BALANCE" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ODA_PERFORMED_SDA_SUCCESS, new string[] { "SDA PERFORMED", "SUCCESS" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ODA_PERFORMED_FDDA_SUCCESS, new string[] { "FDDA PERFORMED", "SUCCESS" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ODA_PERFORMED_SDA_FAIL, new string[] { "SDA PERFORMED", "FAIL" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ODA_PERFORMED_FDDA_FAIL, new string[] { "FDDA PERFORMED", "FAIL" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_ODA_FAIL, new string[] { "ODA FAIL", "" } },
            { DISPLAY_MESSAGE_ID.MSG_NEW_SEE_PINPAD, new string[] { "SEE PINPAD", "" } },
        };

        /// <summary>
        /// Both ref outputs are always overwritten. For example, MSG_NEW_INSERT_SWIPE_CARD gives
        /// line1 = "INSERT OR" and line2 = "SWIPE CARD", while MSG_NEW_AMOUNT gives "AMOUNT" and
        /// "".
        /// </summary>
        public static void retrieveMessage(DISPLAY_MESSAGE_LANGUAGE lang, DISPLAY_MESSAGE_IDENTIFIER id, ref string line1, ref string line2)
        {
            string[] lines;
            // The identifier is looked up by casting it to DISPLAY_MESSAGE_ID, so the two enums
            // must keep matching numeric values. A language value cast from any integer other than
            // 0 falls to the empty branch.
            if (lang == DISPLAY_MESSAGE_LANGUAGE.ENGLISH && english.TryGetValue((DISPLAY_MESSAGE_ID)id, out lines))
            {
                line1 = lines[0];
                line2 = lines[1];
            }
            else
            {
                // A missing entry yields empty lines rather than an exception, so callers cannot
                // tell an unknown identifier from MSG_NEW_NULL.
                line1 = "";
                line2 = "";
            }
        }
    }
}
