/*
 * Maps values of six status and error enums, whose members speak of card readers, EMV kernels,
 * firmware updates, key loading and certificates, to strings a caller can log or display. Each
 * public static method is a single switch over one enum. A listed member returns a fixed literal,
 * and any other value falls through to a final return of the empty string. The methods hold no
 * fields and read no shared state, so they need no setup and no order of calls, and concurrent
 * calls cannot affect each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GardaTia
{
    /// <summary>
    /// Holds nothing but static lookups. An instance carries no data, so the methods can be reached
    /// through the type name, as in errorCode.getErrorString(code), without constructing anything.
    /// </summary>
    public class errorCode
    {

        /// <summary>
        /// The constructor does nothing. Because every method is static, an errorCode object gives
        /// access to nothing that the type name alone does not.
        /// </summary>
        public errorCode()
        {
        }

        /// <summary>
        /// Returns the exact member name of a CEMV_APP_ERROR_STATE value as text, so the result
        /// matches the identifier it came from. For example, CEMV_APP_ERROR_STATE_CARD_REMOVAL
        /// yields "CEMV_APP_ERROR_STATE_CARD_REMOVAL", and a value with no case below yields "".
        /// </summary>
        public static String getEMVAppErrorState(CEMV_APP_ERROR_STATE code)
        {
            // Every case ends in return, so no case runs into the next and no break is needed. The
            // order of the cases does not change any result because each label is distinct. If two
            // members of the enum ever shared one underlying value, two labels here would collide
            // and the file would stop compiling.
            switch (code)
            {
                // Even the NONE member gets a non-empty text. The empty string at the end of the
                // method therefore never stands for this member and remains a sign that the value
                // had no case at all.
                case CEMV_APP_ERROR_STATE.CEMV_APP_ERROR_STATE_NONE:
                    return "CEMV_APP_ERROR_STATE_NONE";
                case CEMV_APP_ERROR_STATE.CEMV_APP_ERROR_STATE_SERIAL_COMM:
                    return "CEMV_APP_ERROR_STATE_SERIAL_COMM";
                case CEMV_APP_ERROR_STATE.CEMV_APP_ERROR_STATE_VALIDATE_COMMAND:
                    return "CEMV_APP_ERROR_STATE_VALIDATE_COMMAND";
                case CEMV_APP_ERROR_STATE.CEMV_APP_ERROR_STATE_TRANSACTION:
                    return "CEMV_APP_ERROR_STATE_TRANSACTION";
                case CEMV_APP_ERROR_STATE.CEMV_APP_ERROR_STATE_CANDIDATE_SELECTION:
                    return "CEMV_APP_ERROR_STATE_CANDIDATE_SELECTION";
                case CEMV_APP_ERROR_STATE.CEMV_APP_ERROR_STATE_DISPLAY_APP_MENU:
                    return "CEMV_APP_ERROR_STATE_DISPLAY_APP_MENU";
                case CEMV_APP_ERROR_STATE.CEMV_APP_ERROR_STATE_LOAD_CONFIG_GROUP:
                    return "CEMV_APP_ERROR_STATE_LOAD_CONFIG_GROUP";
                case CEMV_APP_ERROR_STATE.CEMV_APP_ERROR_STATE_CARD_REMOVAL:
                    return "CEMV_APP_ERROR_STATE_CARD_REMOVAL";
                // UNKNOWN is a named case of its own and returns its name. It is not the fallback,
                // which is the empty string returned after the switch for values such as an
                // integer cast to the enum that names no member.
                case CEMV_APP_ERROR_STATE.CEMV_APP_ERROR_STATE_UNKNOWN:
                    return "CEMV_APP_ERROR_STATE_UNKNOWN";
            };

            // Reached only when no case matched. Returning the empty string rather than null lets
            // callers concatenate or print the result without a null check. Since no case in this
            // method returns an empty literal, an empty result always means the value was not
            // listed.
            return "";

        }

        /// <summary>
        /// Uses the same scheme as getEMVAppErrorState, for CEMV_APP_ERROR_FN. Each member returns
        /// a literal spelled like its own name, so the text can be matched back to the identifier.
        /// The names fall into CEMV steps, UI display and list calls, and one PCI call, but the
        /// method treats them all alike.
        /// </summary>
        public static String getEMVAppErrorFn(CEMV_APP_ERROR_FN code)
        {
            // Cases return as soon as they match. A new enum member therefore only needs a case
            // and literal added anywhere in this switch; without one it maps to "" and nothing
            // fails.
            switch (code)
            {
                // NONE returns its name like every other member, so the empty string is kept for
                // unlisted values only.
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_NONE:
                    return "CEMV_APP_ERROR_FN_NONE";
                // Each CEMV_ member from here through the kernel configuration file update returns
                // its own name copied verbatim. For example, CEMV_APP_ERROR_FN_CEMV_COMPLETION
                // gives "CEMV_APP_ERROR_FN_CEMV_COMPLETION".
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_INITIALIZE:
                    return "CEMV_APP_ERROR_FN_CEMV_INITIALIZE";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_INITIATE_TRANSACTION:
                    return "CEMV_APP_ERROR_FN_CEMV_INITIATE_TRANSACTION";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_BUILD_CANDIDATE_LIST:
                    return "CEMV_APP_ERROR_FN_CEMV_BUILD_CANDIDATE_LIST";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_FINAL_APPLICATION_SELECTION:
                    return "CEMV_APP_ERROR_FN_CEMV_FINAL_APPLICATION_SELECTION";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_INITIATE_APPLICATION:
                    return "CEMV_APP_ERROR_FN_CEMV_INITIATE_APPLICATION";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_READ_APPLICATION_DATA:
                    return "CEMV_APP_ERROR_FN_CEMV_READ_APPLICATION_DATA";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_OFFLINE_DATA_AUTHENTICATION:
                    return "CEMV_APP_ERROR_FN_CEMV_OFFLINE_DATA_AUTHENTICATION";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_PROCESS_RESTRICTIONS:
                    return "CEMV_APP_ERROR_FN_CEMV_PROCESS_RESTRICTIONS";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_CARDHOLDER_VERIFICATION:
                    return "CEMV_APP_ERROR_FN_CEMV_CARDHOLDER_VERIFICATION";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_CARDHOLDER_VERIFICATION_CONTINUE:
                    return "CEMV_APP_ERROR_FN_CEMV_CARDHOLDER_VERIFICATION_CONTINUE";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_TERMINAL_RISK_MANAGEMENT:
                    return "CEMV_APP_ERROR_FN_CEMV_TERMINAL_RISK_MANAGEMENT";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_TERMINAL_ACTION_ANALYSIS:
                    return "CEMV_APP_ERROR_FN_CEMV_TERMINAL_ACTION_ANALYSIS";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_CARD_ACTION_ANALYSIS:
                    return "CEMV_APP_ERROR_FN_CEMV_CARD_ACTION_ANALYSIS";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_COMPLETION:
                    return "CEMV_APP_ERROR_FN_CEMV_COMPLETION";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_TRANSACTION_MODE:
                    return "CEMV_APP_ERROR_FN_CEMV_TRANSACTION_MODE";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_GET_APPLICATION_NAME:
                    return "CEMV_APP_ERROR_FN_CEMV_GET_APPLICATION_NAME";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_SET_DATA_ELEMENTS:
                    return "CEMV_APP_ERROR_FN_CEMV_SET_DATA_ELEMENTS";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_GET_DATA_ELEMENTS:
                    return "CEMV_APP_ERROR_FN_CEMV_GET_DATA_ELEMENTS";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_CEMV_UPDATE_EMV_KERNEL_CONFIG_FILE:
                    return "CEMV_APP_ERROR_FN_CEMV_UPDATE_EMV_KERNEL_CONFIG_FILE";
                // The UI_ members begin here and cover display clearing, text, buttons and list
                // handling. Like the CEMV_ ones, they return the text of their names.
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_UI_DISPLAY_CLEAR:
                    return " CEMV_APP_ERROR_FN_UI_DISPLAY_CLEAR";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_UI_DISLAY_TEXT:
                    return "CEMV_APP_ERROR_FN_UI_DISLAY_TEXT";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_UI_DISPLAY_BUTTON:
                    return "CEMV_APP_ERROR_FN_UI_DISPLAY_BUTTON";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_UI_LIST_CREATE:
                    return "CEMV_APP_ERROR_FN_UI_LIST_CREATE";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_UI_LIST_ADD_ITEM:
                    return "CEMV_APP_ERROR_FN_UI_LIST_ADD_ITEM";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_UI_LIST_READ_BUTTON:
                    return "CEMV_APP_ERROR_FN_UI_LIST_READ_BUTTON";
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_UI_LIST_GET_SELECTED_ITEM:
                    return "CEMV_APP_ERROR_FN_UI_LIST_GET_SELECTED_ITEM";
                // The single PCI_ member closes the list and also returns its own name.
                case CEMV_APP_ERROR_FN.CEMV_APP_ERROR_FN_PCI_START_CUSTOM_DISPLAY_MODE:
                    return "CEMV_APP_ERROR_FN_PCI_START_CUSTOM_DISPLAY_MODE";
            };

            // Fallback for any CEMV_APP_ERROR_FN value without a case above. None of the listed
            // cases returns an empty literal, so "" here identifies an unlisted value.
            return "";

        }

        /// <summary>
        /// Unlike the two methods above, most EXTENDED_STATUS_CODES members map to a readable
        /// sentence rather than to their own name, while some still return a name-like text such as
        /// "ERR_APPMGR_DECLINE". The cases are grouped by the part after EXTENDED_STATUS_CODE_:
        /// APPMGR, EMV, EMVD, CFG, MSRD, SOFTSAM, UF, general codes, ICCD, PCI, PICC, TLV and UI.
        /// The returned text does not always say which group it came from, so a log that needs the
        /// group should record the enum value as well.
        /// </summary>
        public static String getExtendedStatusCode(EXTENDED_STATUS_CODES code)
        {
            // Each case returns directly, so the order of the groups below affects nothing but
            // readability. A member listed twice would be a compile error, not a silent override.
            switch(code)
            {
                // The AppMgr client and access codes cover failure to create the client, a wrong
                // client type, an unavailable service and a bad response. The bad-response
                // sentence is the same literal used by the CFG, PCI and UI groups, so the wording
                // alone does not tell which service answered.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERROR_CREATING_CLIENT:
                return "Error creating AppMgr Client";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ACCESS_ERROR_INVALID_CLIENT_TYPE:
                return "Invalid client type for this operation";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ACCESS_ERROR_SERVICE_NOT_AVAILABLE:
                return "Service is not available";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ACCESS_ERROR_BAD_RESPONSE_FROM_DAEMON:
                return "Received bad response from Daemon";
                // Cancel and defer report what happened to a command. The capitalisation in the
                // returned texts differs between the two and is kept exactly as written.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CANCELED:
                return "Command was canceled";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_COMMAND_DEFERRED:
                return "Command was Deferred";
                // The module cases give distinct sentences for a failed load, for each missing
                // interface named in the texts (Init, Exit, Install, Process) and for a failed
                // install. The text alone therefore tells which check on the module failed.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_MODULE_LOAD_FAILED:
                return "Module failed to load";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_MODULE_INIT_NOT_FOUND:
                return "Module missing Init interface";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_MODULE_EXIT_NOT_FOUND:
                return "Module missing Exit interface";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_MODULE_INSTALL_NOT_FOUND:
                return "Module missing Install interface";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_MODULE_PROCESS_NOT_FOUND:
                return "Module missing Process interface";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_MODULE_INSTALL_FAILED:
                return "Failed to install module";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_PROTOCOL_VIOLATION:
                return "Protocol violation";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_BAD_NUMBER_OF_AIDS_FROM_MODULE:
                return "Bad number of AIDs for the module";
                // The contactless lookups report a missing EPS module, a missing AID module for
                // the selected application, a missing MIFARE module, and two failed MIFARE
                // operations, authenticating a sector and reading a block.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CL_NO_EPS_MODULE:
                return "No EPS module for the CL card";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_NO_AID_MODULE:
                return "No AID module for the application selected";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CL_NO_MIFARE_MODULE:
                return "No MIFARE module for the CL card";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CL_MIFARE_SECTOR_AUTHENTICATE_FAILED:
                return "Failed to authenticate MIFARE sector";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CL_MIFARE_READ_BLOCK_FAILED:
                return "Failed to read MIFARE block";
                // The fallback codes return sentences that name the source interface, contactless,
                // and the interface the transaction falls back to: magstripe, contact, other or
                // Mifare. PROCESS_MIDS is phrased as a fallback from the AID module to Mifare. The
                // contact-side fallback to magstripe is listed further down with the CT codes.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CL_FALLBACK_TO_MSR:
                return "Fallback from contactless interface to magstripe";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CL_FALLBACK_TO_CT:
                return "Fallback from contactless interface to contact";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CL_FALLBACK_TO_OTHER:
                return "Fallback from contactless interface to other";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CL_FALLBACK_TO_MIFARE:
                return "Fallback from contactless interface to Mifare";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CL_PROCESS_MIDS:
                return "Fallback from AID Module to Mifare to process specified MIDs";
                // These three members end in SUCCESS and return their own names with the
                // EXTENDED_STATUS_CODE_APPMGR_ prefix removed, for example
                // "ERR_APPMGR_CL_DESFIRE_RAW_DATA_SUCCESS". A non-empty result from this method
                // does not by itself mean a failure.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CL_DESFIRE_RAW_DATA_SUCCESS:
                return "ERR_APPMGR_CL_DESFIRE_RAW_DATA_SUCCESS";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CL_VIVOCOMM_RAW_DATA_SUCCESS:
                return "ERR_APPMGR_CL_VIVOCOMM_RAW_DATA_SUCCESS";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CL_VIVOCOMM_RAW_WRITE_SUCCESS:
                return "ERR_APPMGR_CL_VIVOCOMM_RAW_WRITE_SUCCESS";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_BAD_NUMBER_OF_AIDS_FROM_KERNEL:
                return "Bad number of AIDs for the module";
                // The contact-interface codes cover a missing application selection module, a
                // missing AID module and fallback to magstripe. They are followed by a missing
                // module for magstripe cards and a platform mismatch between a module and the
                // system.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CT_NO_APP_MODULE:
                return "No module for the CT Application Selection";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CT_NO_AID_MODULE:
                return "No AID Module to handle selected AID";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_CT_FALLBACK_TO_MSR:
                return "Fallback from contact interface to magstripe";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_MSR_NO_KERNEL_MODULE:
                return "No module registered for MSR cards";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_PLATFORM_MISMATCH:
                return "Module platform and system platform mismatch";
                // From DECLINE through REQUEST_SIGNATURE the texts are short name-like strings
                // beginning with ERR_APPMGR, such as "ERR_APPMGR_ADVICE_REQUIRED". Several of
                // these names describe a request or an outcome (advice, reversal, retry, online
                // authorisation, online PIN, signature) rather than a malfunction. A caller that
                // branches on them should use the enum value and not parse the text.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_DECLINE:
                return "ERR_APPMGR_DECLINE";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_NO_ADVICE_OR_REVERSAL_REQUIRED:
                return "ERR_APPMGR_NO_ADVICE_OR_REVERSAL_REQUIRED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_ADVICE_REQUIRED:
                return "ERR_APPMGR_ADVICE_REQUIRED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_REVERSAL_REQUIRED:
                return "ERR_APPMGR_REVERSAL_REQUIRED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_ADVICE_AND_REVERSAL_REQUIRED:
                return "ERR_APPMGR_ADVICE_AND_REVERSAL_REQUIRED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_APP_SELECTION_RETRY:
                return "ERR_APPMGR_APP_SELECTION_RETRY";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_REQUEST_ONLINE_AUTH:
                return "ERR_APPMGR_REQUEST_ONLINE_AUTH";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_CL_APPMGR_REQUEST_ONLINE_AUTH:
                return "ERR_APPMGR_CL_REQUEST_ONLINE_AUTH";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_REQUEST_ONLINE_PIN:
                return "ERR_APPMGR_REQUEST_ONLINE_PIN";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_APPMGR_ERR_APPMGR_REQUEST_SIGNATURE:
                return "ERR_APPMGR_REQUEST_SIGNATURE";
                // The EMV group starts here, with sentences about the card and the kernel: a level
                // 1 error, no card inserted, a wrong EMVD response, an unmapped kernel error, an
                // application error, a timeout, a blocked card and a refused service. FALLBACK's
                // text tells the reader that magstripe remains possible.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_GENERIC:
                return "An EMV Level 1 Error Occurred while accessing the Card";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_NO_CARD:
                return "There is no card inserted in the reader";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_RESPONSE:
                return "EMVD Response was incorrect";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_UNKNOWN_FROM_KERNEL:
                return "EMV Kernel Returned an unknown Error (or an error that has not  been mapped to a CEMV Error yet)";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_APP_ERR_FROM_CARD:
                return "Card rejected due to application level error";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_TIMEOUT_FROM_CARD:
                return "Card Failed to respond in given time";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_CARD_BLOCKED:
                return "The card is blocked";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_SERVICE_NOT_ALLOWED:
                return "Service not allowed by Card";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_FALLBACK:
                return "Smartcard transaction failed but application can fallback to  MagStripe";
                // The data-format cases each get their own sentence, covering malformed TLV data,
                // a wrong length for requested tags, badly formatted card data, missing mandatory
                // items and duplicate elements read from the card.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_PARSING_TAGS_FAILED:
                return "Mal-formatted TLV Data";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_DATA_LENGTH_INCORRECT:
                return "Length of one or more Tags requested via the CEMV_GetDataElements";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_DATA_FORMAT_INCORRECT:
                return "Data read from card is not formatted correctly";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_MISSING_MANDATORY_OBJECT:
                return "Data read from card is missing one or more mandatory data items";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_DUPLICATE_CARD_DATA_ELEMENT:
                return "Duplicate Data Element(s) read from Card";
                // In the application-selection cases, the PSE member returns a status name while
                // the rest (no applications, no match, a bad list format, name not found) are
                // sentences. Because the styles are mixed, a display layer cannot rely on every
                // text being a readable sentence.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_PSE_NOT_SUPPORTED_BY_CARD:
                return "CEMV_STATUS_PSE_NOT_SUPPORTED_BY_CARD";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_NO_APP_ON_CARD:
                return "There are no applications on the card";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_NO_MATCHING_APP:
                return "No matching application between terminal and card";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_APP_SELECTION_LIST_FORMAT:
                return "Application list returned in the selection of application has  a wrong data format";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_APP_NAME_NOT_FOUND:
                return "Application Name was not Found";
                // The card record cases cover the issuer code table index, missing AIP or AFL, a
                // wrong AFL length or value, bad expiry or effective dates, and SFI problems. The
                // SFI_NOT_CORRECT text carries a long explanatory note inside the string itself,
                // so a caller showing it on a small screen gets the whole note.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_ISS_COD_TBL_OUT_OF_RANGE:
                return "Issuer code table index received from card is not EMV compliant";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_NO_AIP_RECEIVED:
                return "Card didn’t return AIP parameter, which is mandatory in Initiate  Application Processing step";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_NO_AFL_RECEIVED:
                return "Card didn’t return AFL parameter, which is mandatory in Initiate  Application Processing step";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_AFL_LEN_OUT_OF_RANGE:
                return "AFL parameter length is wrong";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_AFL_INCORRECT:
                return "AFL parameter is wrong";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_EXP_DATE_INCORRECT:
                return "Expiry date format read from the card is incorrect";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_EFF_DATE_INCORRECT:
                return "Effective date format read from the card is incorrect";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_SFI_WRONG_VALUE:
                return "SFI (Short File Identifier) returned by card has a wrong value";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_SFI_NOT_CORRECT:
                return "Short file identifier of the record which is read is not correct Note: This seems very similar to the CEMV_STATUS_SFI_NOT_CORRECT error code and it seems that it is spurious. It is being included for now since the EMV Kernel Specs define them are two separate error codes.";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_SFI_OUT_OF_RANGE:
                return "SFI Out of Range";
                // The CA public key cases cover a key that is not found, a failed hash, an invalid
                // hash or algorithm indicator, a bad modulus length or exponent, a key that
                // already exists, no storage space and bad or corrupt key data. Each sentence
                // names the field or check that failed, which is more detail than the SOFTSAM CA
                // key codes further down, whose texts are only names.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_CA_KEY_NOT_FOUND:
                return "CA Public Key not found for Data Authentication";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_CA_KEY_HASH_CHECK_FAILED:
                return "CA Public Key failed hash check. Key data is not valid.";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_CA_KEY_HASH_IND_INVALID:
                return "CA Public Key Hash Algorithm Indicator has an invalid value.";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_CA_KEY_ALGIND_INVALID:
                return "CA Public Key Algorithm Indicator has an invalid value.";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_CA_KEY_MOD_LEN_INVALID:
                return "CA Public Key Modulus length is invalid.";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_CA_KEY_EXPONENT_INVALID:
                return "CA Public Key Exponent has an invalid value.";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_CA_KEY_ALREADY_EXISTS:
                return "CA Public Key already exists.";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_CA_KEY_INSUFFICIENT_MEM:
                return "There is no more space to store the CA Public Key.";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_CA_KEY_REVOCATION_CHECK_FAILED:
                return "CA Public Key data is bad or corrupt.";
                // These cases cover a missing terminal parameter, a wrong CVM list length,
                // inconsistent cryptogram types between the terminal's request and the card's
                // answer, tags that were not found and a wrong amount format.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_TAG_MISSING:
                return "A required terminal parameter is missing";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_CVM_LIST_FORMAT:
                return "Length of CVM List is not correct";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_CRYPTOGRAM_TYPE_INCORRECT:
                return "Cryptogram types requested by terminal and returned by card in EMV_CardActionAnalysis and EMV_Completion functions are inconsistent";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_NO_TAG_FOUND:
                return "One or More Tags were not found";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_AMOUNT_FORMAT:
                return " Amount parameter format is wrong";
                // From USER_SELECTED_LANGUAGE to TSC_NOT_INCREASED the texts mostly revert to
                // CEMV_STATUS_ names. APP_SELECTION_RETRY instead gives a sentence that includes
                // an example card status word.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_USER_SELECTED_LANGUAGE:
                return "CEMV_STATUS_USER_SELECTED_LANGUAGE";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_REQUEST_ONLINE_PIN:
                return "CEMV_STATUS_REQUEST_ONLINE_PIN";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_REQUEST_SIGNATURE:
                return "CEMV_STATUS_REQUEST_SIGNATURE";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_APP_SELECTION_RETRY:
                return "Application Selection Retry (for example if GPO returns SW=6985)";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_TSC_NOT_INCREASED:
                return "CEMV_STATUS_TSC_NOT_INCREASED";
                // The authorisation response code cases report a missing or an invalid code.
                // COMM_ERROR's text says the kernel returned a no-online-communication error.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_NO_ARC:
                return "Authorization Response Code is missing";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_INVALID_ARC:
                return "Authorization Response Code is invalid";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMV_ERR_EMV_COMM_ERROR:
                return "EMV Kernel returned No Online Comm Error";
                // The EMVD group is all CVM related and returns CEMV_STATUS_ names. Each literal
                // is the member name with its EXTENDED_STATUS_CODE_EMVD_ERR_EMV_ prefix replaced
                // by CEMV_STATUS_, so the CVM_NO_MORE_CVM member becomes
                // "CEMV_STATUS_CVM_NO_MORE_CVM".
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMVD_ERR_EMV_CVM_TYPE_UNKNOWN:
                return "CEMV_STATUS_CVM_TYPE_UNKNOWN";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMVD_ERR_EMV_CVM_AIP_NOT_SUPPORTED:
                return "CEMV_STATUS_CVM_AIP_NOT_SUPPORTED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMVD_ERR_EMV_CVM_LIST_MISSING:
                return "CEMV_STATUS_CVM_LIST_MISSING";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMVD_ERR_EMV_CVM_LIST_FORMAT_ERROR:
                return "CEMV_STATUS_CVM_LIST_FORMAT_ERROR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMVD_ERR_EMV_CVM_CODE_NOT_SUPPORTED:
                return "CEMV_STATUS_CVM_CODE_NOT_SUPPORTED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMVD_ERR_EMV_CVM_COND_CODE_NOT_SUPPORTED:
                return "CEMV_STATUS_CVM_COND_CODE_NOT_SUPPORTED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMVD_ERR_EMV_CVM_NO_MORE_CVM:
                return "CEMV_STATUS_CVM_NO_MORE_CVM";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_EMVD_ERR_EMV_CVM_PIN_BYPASSED_BEFOFRE:
                return "CEMV_STATUS_CVM_PIN_BYPASSED_BEFOFRE";
                // The CFG group reports client creation, an unavailable service and a bad
                // response. These are the same three failure kinds that the AppMgr, PCI and UI
                // groups report for their own services.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_CFG_ERR_EMV_CREATING_CLIENT:
                return "Error creating CFG Client";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_CFG_ERR_EMV_ACCESS_NO_SERVICE:
                return "CFG Service is not available";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_CFG_ERR_EMV_ACCESS_BAD_RESPONSE:
                return "Received bad response from Daemon";
                // The MSRD group covers a wrong response, a swipe that produced an error, and a
                // command used out of sequence. The out-of-sequence sentence is the same literal
                // returned by the ICCD group further down.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_MSRD_ERR_MSRD_RESPONSE:
                return "MSRD Response was Incorrect";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_MSRD_ERR_MSRD_CMD_READ_ERR:
                return "A card was swiped but an error occurred";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_MSRD_MSR_ERR_OUT_OF_SEQUENCE:
                return "Command not allowed (Command used out of sequence)";
                // In the SOFTSAM group only the first member gets a sentence. From
                // CA_KEY_NOT_FOUND on, each returns its member name without the
                // EXTENDED_STATUS_CODE_SOFTSAM_ prefix, for example "ERR_SOFTSAM_BUFFER_OVF".
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFT_RESPONSE:
                return "SoftSAM Response was Incorrect";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_CA_KEY_NOT_FOUND:
                return "ERR_SOFTSAM_CA_KEY_NOT_FOUND";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_BAD_MODULUS_LENGTH:
                return "ERR_SOFTSAM_BAD_MODULUS_LENGTH";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_BAD_EXPONENT_LENGTH:
                return "ERR_SOFTSAM_BAD_EXPONENT_LENGTH";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_BAD_CERTIFICATE_LENGTH:
                return "ERR_SOFTSAM_BAD_CERTIFICATE_LENGTH";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_MALFORMATTED_CERTIFICATE:
                return "ERR_SOFTSAM_MALFORMATTED_CERTIFICATE";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_RECOVERY_FN_FAILED:
                return "ERR_SOFTSAM_RECOVERY_FN_FAILED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_BUFFER_OVF:
                return "ERR_SOFTSAM_BUFFER_OVF";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_ALG_NOT_SUPPORTED:
                return "ERR_SOFTSAM_ALG_NOT_SUPPORTED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_HASH_ALG_NOT_SUPPORTED:
                return "ERR_SOFTSAM_HASH_ALG_NOT_SUPPORTED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_CRYPT_ALG_NOT_SUPPORTED:
                return "ERR_SOFTSAM_CRYPT_ALG_NOT_SUPPORTED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_HASH_FN_FAILED:
                return "ERR_SOFTSAM_HASH_FN_FAILED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_RID_KEY_SLOTS_FULL:
                return "ERR_SOFTSAM_RID_KEY_SLOTS_FULL";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_KEY_ALREADY_EXISTS:
                return "ERR_SOFTSAM_KEY_ALREADY_EXISTS";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_NO_SPACE_FOR_NEW_RID:
                return "ERR_SOFTSAM_NO_SPACE_FOR_NEW_RID";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_NO_FREE_KEY_SLOTS:
                return "ERR_SOFTSAM_NO_FREE_KEY_SLOTS";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_BAD_PKT_DATA_LEN:
                return "ERR_SOFTSAM_BAD_PKT_DATA_LEN";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_BAD_PACKET_NUMBERING:
                return "ERR_SOFTSAM_BAD_PACKET_NUMBERING";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_INVALID_CRYPTO_ALGORITHM:
                return "ERR_SOFTSAM_INVALID_CRYPTO_ALGORITHM";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_INVALID_CRYPTO_CMD:
                return "ERR_SOFTSAM_INVALID_CRYPTO_CMD";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_INVALID_CRYPTO_KEYTYPE:
                return "ERR_SOFTSAM_INVALID_CRYPTO_KEYTYPE";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_INVALID_CRYPTO_DATA_LENGTH:
                return "ERR_SOFTSAM_INVALID_CRYPTO_DATA_LENGTH";
                // The RESP_EMV_ members repeat several of the plain SOFTSAM kinds (CA key not
                // found, certificate length, recovery, hash, algorithm, exponent) as separate
                // values. The same kind of fault can therefore arrive as either member, and each
                // needs its own case to get text.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_RESP_EMV_FAILURE:
                return "ERR_SOFTSAM_RESP_EMV_FAILURE";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_RESP_EMV_BAD_PKT_DATA_LEN:
                return "ERR_SOFTSAM_RESP_EMV_BAD_PKT_DATA_LEN";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_RESP_EMV_CA_KEY_NOT_FOUND:
                return "ERR_SOFTSAM_RESP_EMV_CA_KEY_NOT_FOUND";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_RESP_EMV_BAD_CERTIFICATE_LENGTH:
                return "ERR_SOFTSAM_RESP_EMV_BAD_CERTIFICATE_LENGTH";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_RESP_EMV_RECOVERY_FN_FAILED:
                return "ERR_SOFTSAM_RESP_EMV_RECOVERY_FN_FAILED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_RESP_EMV_MALFORMATTED_CERTIFICATE:
                return "ERR_SOFTSAM_RESP_EMV_MALFORMATTED_CERTIFICATE";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_RESP_EMV_HASH_ALG_NOT_SUPPORTED:
                return "ERR_SOFTSAM_RESP_EMV_HASH_ALG_NOT_SUPPORTED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_RESP_EMV_HASH_FN_FAILED:
                return "ERR_SOFTSAM_RESP_EMV_HASH_FN_FAILED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_RESP_EMV_CRYPT_ALG_NOT_SUPPORTED:
                return "ERR_SOFTSAM_RESP_EMV_CRYPT_ALG_NOT_SUPPORTED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_RESP_EMV_BAD_EXPONENT_LENGTH:
                return "ERR_SOFTSAM_RESP_EMV_BAD_EXPONENT_LENGTH";
                // UNKNOWN_ERROR is an ordinary case that returns its name. It is separate from the
                // "" fallback at the end of the method.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_SOFTSAM_ERR_SOFTSAM_UNKNOWN_ERROR:
                return "ERR_SOFTSAM_UNKNOWN_ERROR";
                // This group returns record-file sentences: a buffer too small for a record, a
                // file size that is not a multiple of the record size, an empty file, no record
                // matching a search, a record length mismatch, a short read, a duplicate record
                // and a partial write.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UF_ERR_UF_BUFFER_NOT_RECORD:
                return "Given buffer won't contain a record";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UF_ERR_UF_INVALID_FILE_SIZE:
                return "File size is not a multiple of record size";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UF_ERR_UF_FILE_HAS_NO_RECORDS:
                return "No records in file";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UF_ERR_UF_NO_RECORDS:
                return "No records matched the search criteria";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UF_ERR_UF_RECORD_SIZE_MISMATCH:
                return "Length of input record does not match record size";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UF_ERR_UF_NOT_ENOUGH_DATA:
                return "Failed to read expected record length";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UF_ERR_UF_RECORD_EXISTS:
                return "Record already exists";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UF_ERR_UF_PARTIAL_WRITE:
                return "Failed to write expected number of bytes";
                // These general codes carry no service prefix and cover failure, memory,
                // parameters, support, lookup, duplicates, bounds, authorisation, "Q error" as
                // written, timeouts, devices, files, cancellation, busy resources, directories and
                // file size. OUT_OF_MEMORY and NOT_ENOUGH_MEMORY are separate members with
                // different texts.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_GENERAL_FAILURE:
                return "General failure for the procedure";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_OUT_OF_MEMORY:
                return "Out of memory";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_BAD_PARAMETER:
                return "Bad parameter (s) supplied";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_NOT_SUPPORTED:
                return "Procedure is not supported";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_NOT_FOUND:
                return "Item was not found";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_ALREADY_EXISTS:
                return "Item already exists";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_OUT_OF_BOUNDS:
                return "Out of bounds error";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_NOT_AUTHORIZED:
                return "Not authorized";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_Q_ERROR:
                return "Q error";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_TIMEOUT:
                return "Timeout";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_DEVICE_NOT_FOUND:
                return "Device not found";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_FILE_OPEN_ERROR:
                return "File open error";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_FILE_OPERATION_ERROR:
                return "File operation error";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_CANCELED:
                return "Operation canceled";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_BUSY:
                return "Resource or device is busy";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_DIR_NOT_FOUND:
                return "Specified directory not found";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_FILE_TOO_BIG:
                return "Specified file is too big";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_NOT_ENOUGH_MEMORY:
                return "Not enough memory to complete command";
                // The ICCD group covers a wrong response, a slot or driver already in use, a card
                // that is absent or not ready, two level 1 errors that differ in whether the card
                // was deactivated, an unanswered APDU, ATR problems and out-of-sequence commands.
                // The NOT_DEACTIVATED text says the decision to deactivate is left to the client
                // application.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_ICCD_ERR_ICCD_RESPONSE:
                return "ICCD Response was Incorrect";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_ICCD_ERR_ICCD_SLOT_IN_USE:
                return "The slot is already in use for a complex command such as  polling or Card Removal";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_ICCD_ERR_ICCD_DRIVER_BUSY:
                return "The driver resources are dedicated for processing a command on another slot.";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_ICCD_ERR_ICCD_CARD_NOT_PRESENT:
                return "Error - Card was not present";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_ICCD_ERR_ICCD_CARD_NOT_READY:
                return "The card is not ready for application level transactions since  a TTL session has not been established with the card yet";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_ICCD_ERR_ICCD_L1_CARD_DEACTIVATED:
                return "Level 1 error occurred. Card was deactivated by the ICC Service  or the smart card driver";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_ICCD_ERR_ICCD_L1_CARD_NOT_DEACTIVATED:
                return "Level 1 error occurred. Card was not deactivated by the ICC Service or the smart card driver. Decision to deactivate card  left up to the client application";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_ICCD_ERR_ICCD_APDU_NO_RESPONSE:
                return "The card failed to respond to the APDU command";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_ICCD_ERR_ICCD_ATR_NOT_AVAILABLE:
                return "Card is present but ATR data not yet available. Wait until Card is Ready before calling this function.";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_ICCD_ERR_ICCD_ATR_MODE_UNKNOWN:
                return "ATR was returned but the Mode is not known. This condition will occur if a non-standard ATR is returned by the card.";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_ICCD_ERR_ICCD_OUT_OF_SEQUENCE:
                return "Command not allowed (Command used out of sequence)";
                // The PCI group opens with the same client, service and bad-response failures as
                // the other service groups, then moves to PIN and keypad conditions.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PCI_ERR_PCI_CREATING_CLIENT:
                return "Error creating PCI Client";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PCI_ERR_PCI_ACCESS_NO_SERVICE:
                return "PCI Service is not available";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PCI_ERR_PCI_ACCESS_BAD_RESPONSE:
                return "Received bad response from Daemon";
                // The PIN and key cases cover no key for the PIN request, an exhausted key
                // generation (whose text tells the operator to cease unit operation), a cancelled
                // PIN entry, a bad key format and a random number generator failure. They also
                // cover illegal number or currency characters, a cancel by signal, a keypad
                // intrusion, a keypad read outside secure display and no data.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PCI_ERR_PCI_NO_KEY:
                return "No key was found for PIN request";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PCI_ERR_PCI_KSN_EXHAUSTED:
                return "Key Generation (DUKPT) has reached its end of life. Cease unit operation.";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PCI_ERR_PCI_PIN_CANCELLED:
                return "PIN entry cancelled";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PCI_ERR_PCI_KEY_FORMAT:
                return "Key is incorrectly formatted";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PCI_ERR_PCI_RNG_FAILURE:
                return "Random number generator device failure";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PCI_ERR_PCI_ILLEGAL_CHAR:
                return "Illegal char passed in place of a number";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PCI_ERR_PCI_ILLEGAL_CURRENCY_CHAR:
                return "Illegal currency character given in command string";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PCI_ERR_PCI_CANCELLED_SIGNAL:
                return "Command was cancelled via signal";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PCI_ERR_PCI_INTRUSION:
                return " Intrusion was detected on the keypad";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PCI_ERR_PCI_NON_SECURE_DISPLAY:
                return "Attempt to read keypad while in non-secure display mode";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PCI_ERR_PCI_NO_DATA:
                return "No data to return";
                // In the PICC group the first four members return sentences. The rest return their
                // member names without the EXTENDED_STATUS_CODE_PICC_ prefix, for example
                // "ERR_PICC_COLLISION".
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_CREATING_CLIENT:
                return "Error creating PICC Client        ";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_ACCESS_NO_SERVICE:
                return "PICC Service is not available        ";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_ACCESS_BAD_RESPONSE:
                return "Received bad response from Daemon        ";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_CANCELLED:
                return "Command was cancelled via signal        ";
                // The name-valued PICC cases cover polling, card detection, collisions, frame
                // errors (CRC, parity, framing, bit and byte counts, transmission),
                // authentication, reads and writes, buffer overflows, protocol errors, retries and
                // card removal. The text reports the kind of fault but no further detail.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_POLL_TIMEOUT:
                return "ERR_PICC_POLL_TIMEOUT";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_CARD_NOT_FOUND:
                return "ERR_PICC_CARD_NOT_FOUND";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_COLLISION:
                return "ERR_PICC_COLLISION";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_TYPE_NOT_SUPPORTED:
                return "ERR_PICC_TYPE_NOT_SUPPORTED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_CRC_ERR:
                return "ERR_PICC_CRC_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_PARITY_ERR:
                return "ERR_PICC_PARITY_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_FRAMING_ERR:
                return "ERR_PICC_FRAMING_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_BIT_COUNT_ERR:
                return "ERR_PICC_BIT_COUNT_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_TRANSMISSION_ERR:
                return "ERR_PICC_TRANSMISSION_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_BYTE_COUNT_ERR:
                return "ERR_PICC_BYTE_COUNT_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_AUTHENTICATION_FAILED:
                return "ERR_PICC_AUTHENTICATION_FAILED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_ACCESS_TIMEOUT:
                return "ERR_PICC_ACCESS_TIMEOUT";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_READ_ERR:
                return "ERR_PICC_READ_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_WRITE_ERR:
                return "ERR_PICC_WRITE_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_NOT_AUTHORIZED:
                return "ERR_PICC_NOT_AUTHORIZED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_RETURN_CODE_ERR:
                return "ERR_PICC_RETURN_CODE_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_VALUE_ERR:
                return "ERR_PICC_VALUE_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_KEY_ERR:
                return "ERR_PICC_KEY_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_FIFO_OVERFLOW:
                return "ERR_PICC_FIFO_OVERFLOW";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_TX_BUFFER_OVERFLOW:
                return "ERR_PICC_TX_BUFFER_OVERFLOW";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_RX_BUFFER_OVERFLOW:
                return "ERR_PICC_RX_BUFFER_OVERFLOW";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_DATA_CODING_ERR:
                return "ERR_PICC_DATA_CODING_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_GEN_PROTOCOL_ERR:
                return "ERR_PICC_GEN_PROTOCOL_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_EXCEEDED_RETRIES:
                return "ERR_PICC_EXCEEDED_RETRIES";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_BLOCK_PROTOCOL_ERR:
                return "ERR_PICC_BLOCK_PROTOCOL_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_UNK_COMMAND:
                return "ERR_PICC_UNK_COMMAND";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_COLLISION_INTERPRETED:
                return "ERR_PICC_COLLISION_INTERPRETED";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_TIMEOUT_WITH_ERR:
                return "ERR_PICC_TIMEOUT_WITH_ERR";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_ALREADY_POLLING:
                return "ERR_PICC_ALREADY_POLLING";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_CARD_NOT_REMOVED:
                return "ERR_PICC_CARD_NOT_REMOVED";
                // CODE_END has a case and returns its name. Like any listed member, it never
                // reaches the "" fallback.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_PICC_ERR_PICC_CODE_END:
                return "ERR_PICC_CODE_END";
                // The TLV group covers a bad tag, a bad length, a tag under the wrong constructed
                // tag, leftover bytes, and a callback returning illegal lengths. The BAD_FORMAT
                // text adds a hint to check whether a status word was passed in with the data.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_TLV_ERR_TLV_BAD_TAG:
                return "TLV Tag provided was badly formatted";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_TLV_ERR_TLV_BAD_LENGTH:
                return "TLV Length was badly formatted";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_TLV_ERR_TLV_WRONG_CONSTRUCTED_TAG:
                return "TLV tag was found under an incorrect constructed tag.";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_TLV_ERR_TLV_BAD_FORMAT:
                return "TLV was badly formatted. This error is usually thrown  when some bytes are left in the end that did not get  processed. Check if SW word is also being passed in.";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_TLV_ERR_TLV_CALLBACK_BAD_LENGTH:
                return "Non-conforming tag callback has returned illegal value  for the tag lengths";
                // The UI group opens with client, service and bad-response failures, followed by
                // screen layout and input conditions.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_CREATING_CLIENT:
                return "Error creating UI Client";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_ACCESS_NO_SERVICE:
                return "UI Service is not available";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_ACCESS_BAD_RESPONSE:
                return "Received bad response from Daemon";
                // The layout cases are separate members: a signature buffer that is too small, an
                // unsupported font, no buttons or checkboxes defined, and overlaps between text,
                // buttons, line items, checkboxes, signature areas, input fields, areas,
                // rectangles and paragraphs.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_SIG_BUFFER_TOO_SMALL:
                return "Buffer isn't large enough to hold signature";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_FONT_NOT_SUPPORTED:
                return "Font not supported (either font size or the font)";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_NO_BUTTONS:
                return "No touchscreen buttons currently defined";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_CANCELLED:
                return "Command cancelled by signal";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_TEXT_OVERLAP:
                return "Text areas overlap on screen - not allowed";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_BUTTON_OVERLAP:
                return "Text areas overlap on screen - not allowed";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_LINE_ITEM_OVERLAP:
                return "Line item areas overlap on screen - not allowed";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_CHECKBOX_OVERLAP:
                return "Checkbox areas overlap on screen - not allowed";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_NO_CHECKBOXES:
                return "No touchscreen checkboxes currently defined";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_SIGNATURE_OVERLAP:
                return "Signature capture area overlaps";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_INPUT_FIELD_OVERLAP:
                return "New screen item overlaps existing input field";
                // NO_DATA's text ties it to a read with zero timeout and no data, and ITEM_LIMIT
                // reports too many items on the screen.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_NO_DATA:
                return "Request for read with zero timeout and no data";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_ITEM_LIMIT:
                return "Exceeded limit for allowed items on the screen";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_AREA_OVERLAP:
                return "Text areas overlap on screen - not allowed";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_NO_TOUCH_AREAS:
                return "No touch sensitive areas are defined";
                // The mode and hardware cases cover a command that needs custom mode, a slideshow
                // in progress, a missing touchscreen or graphic display, overlapping rectangles or
                // paragraphs, a word too wide for its rectangle and paragraph minimum dimensions.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_CUSTOM_MODE_REQUIRED:
                return "Command requires custom mode";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_SLIDESHOW_IN_PROGRESS:
                return "Slideshow is currently in progress";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_NO_TOUCHSCREEN:
                return "Touchscreen hardware not present";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_NO_GRAPHIC_DISPLAY:
                return "No graphic display hardware present";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_RECT_OVERLAP:
                return "Rectangle areas overlap on screen display";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_PARAGRAPH_OVERLAP:
                return "Paragraph areas overlap on screen - not allowed";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_WORD_TOO_WIDE:
                return "A word in a paragraph is too wide for the rectangle";
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_PARAGRAPH_MIN_DIMENSIONS:
                return "Paragraph areas violate the minimum dimensions";
                // GET_PAN_CANCELLED is the last listed member, and its text reports that getting
                // the PAN was cancelled.
                case EXTENDED_STATUS_CODES.EXTENDED_STATUS_CODE_UI_ERR_UI_GET_PAN_CANCELLED:
                return "Get PAN is cancelled";
            };
            // Fallback for unlisted EXTENDED_STATUS_CODES values. No case above returns an empty
            // literal, so "" always marks a value this switch does not list.
            return "";
        }

        /// <summary>
        /// Returns a sentence for each RF_STATE member naming the command or processing step in
        /// which an error occurred. For example, RF_STATE_GPO_FAILED gives "Error occurred during
        /// GET PROCESSING OPTIONS command". NONE maps to "RF State Code not available", not to "",
        /// so the empty string still means an unlisted value.
        /// </summary>
        public static String getRFState(RF_STATE code)
        {
            // Each case returns at once, so order is irrelevant and each member can appear only
            // once.
            switch(code)
            {
                case RF_STATE.RF_STATE_NONE:
                    return "RF State Code not available";
                // The texts end either in "command" or in "processing". A reader can therefore
                // tell a failed command exchange, such as READ RECORD, from a failed processing
                // phase, such as SDA or COMPLETION.
                case RF_STATE.RF_STATE_PPSE_FAILED:
                    return "Error occurred during PPSE command";
                case RF_STATE.RF_STATE_SELECT_FAILED:
                    return "Error occurred during SELECT command";
                case RF_STATE.RF_STATE_GPO_FAILED:
                    return "Error occurred during GET PROCESSING OPTIONS command";
                case RF_STATE.RF_STATE_RECORD_FAILED:
                    return "Error occurred during READ RECORD command";
                case RF_STATE.RF_STATE_GEN_AC_FAILED:
                    return "Error occurred during GEN AC command";
                case RF_STATE.RF_STATE_CCC_FAILED:
                    return "Error occurred during CCC command";
                case RF_STATE.RF_STATE_IA_FAILED:
                    return "Error occurred during IA command";
                case RF_STATE.RF_STATE_SDA_FAILED:
                    return "Error occurred during SDA processing";
                case RF_STATE.RF_STATE_DDA_FAILED:
                    return "Error occurred during DDA processing";
                case RF_STATE.RF_STATE_CDA_FAILED:
                    return "Error occurred during CDA processing";
                case RF_STATE.RF_STATE_TAA_FAILED:
                    return "Error occurred during TAA processing";
                // The later members (GET DATA, card read complete, processing restrictions, ODA,
                // cardholder verification, online processing, completion) follow the same sentence
                // pattern.
                case RF_STATE.RF_STATE_GET_DATA_FAILED:
                    return "Error occurred during GET DATA command";
                case RF_STATE.RF_STATE_CARD_READ_COMPLETE_FAILED:
                    return "Error occurred during CARD READ COMPLETE processing";
                case RF_STATE.RF_STATE_PROCESSING_RESTRICTIONS_FAILED:
                    return "Error occurred during PROCESSING RESTRICTIONS processing";
                case RF_STATE.RF_STATE_ODA_FAILED:
                    return "Error occurred during ODA processing";
                case RF_STATE.RF_STATE_CARDHOLDER_VERIFICATION_FAILED:
                    return "Error occurred during CARDHOLDER VERIFICATION processing";
                case RF_STATE.RF_STATE_ONLINE_PROCESSING_FAILED:
                    return "Error occurred during ONLINE PROCESSING processing";
                case RF_STATE.RF_STATE_COMPLETION_FAILED:
                    return "Error occurred during COMPLETION processing";
            };
            // Fallback for RF_STATE values without a case.
            return "";
        }

        /// <summary>
        /// Maps TRANS_ERROR_CODE members to short sentences. Unlike the other methods, no member
        /// named NONE or SUCCESS appears among the cases, so every listed value gets a descriptive
        /// text and anything else gets "".
        /// </summary>
        public static String getTransError(TRANS_ERROR_CODE code)
        {
            // Each case returns directly. A member added to the enum without a case here yields
            // "".
            switch (code)
            {
                // The first group covers sequence and interface redirection. OUT_OF_SEQUENCE is
                // followed by GO_CONTACT, GO_OTHER_INTERFACE, GO_NEARBY and GO_MAGSTRIPE, each
                // naming the interface to go to, with AMOUNT_ZERO listed between them.
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_OUT_OF_SEQUENCE:
                    return "Out of Sequence Command";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_GO_CONTACT:
                    return "Go to Contact Interface";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_AMOUNT_ZERO:
                    return "Transaction Amount is Zero";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_GO_OTHER_INTERFACE:
                    return "Go to Other Interface";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_GO_NEARBY:
                    return "Go to Nearby Contact Interface";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_GO_MAGSTRIPE:
                    return "Go to Magstripe Interface";
                // The card and amount outcomes cover an error status from the card, a collision,
                // an amount over the maximum, a request for online authorisation, a blocked,
                // expired or unsupported card, and a card that did not respond.
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_ERROR_STATUS:
                    return "Card returned Error Status";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_COLLISION:
                    return "Collision Error";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_AMOUNT_OVER_MAXIMUM:
                    return "Amount Over Maximum Limit";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_REQ_ONLINE_AUTH:
                    return "Request Online Authorization";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_CARD_BLOCKED:
                    return "Card Blocked";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_CARD_EXPIRED:
                    return "Card Expired";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_UNSUPPORTED_CARD:
                    return "Unsupported Card";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_CAN_NOT_READ_CARD:
                    return "Card did not respond";
                // DATA_ELEMENT_ERROR reads "Unknown Data Element" and MISSING_ELEMENTS reads
                // "Required Data Element(s) Missing". Their wording differs from the member names,
                // so a log search by name will not find these texts.
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_DATA_ELEMENT_ERROR:
                    return "Unknown Data Element";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_MISSING_ELEMENTS:
                    return "Required Data Element(s) Missing";
                // CARD_REQS_DECLINE reports "Card Generated AAC" and CARD_REQS_ONLINE reports
                // "Card Generated ARQC". They name the cryptogram instead of repeating the member
                // name.
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_CARD_REQS_DECLINE:
                    return "Card Generated AAC";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_CARD_REQS_ONLINE:
                    return "Card Generated ARQC";
                // The offline authentication failures are split by the stage that failed: support
                // by the card, CA public key, issuer public key, SSAD, ICC public key and dynamic
                // signature. Each text begins with the methods the stage applies to, such as
                // "SDA/DDA/CDDA".
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_SDA_DDA_FAILED:
                    return "SDA/DDA Failed (Not Supported by Card)";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_CA_PUB_KEY_FAILED:
                    return "SDA/DDA/CDDA Failed (CA Public Key)";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_ISS_PUB_KEY_FAILED:
                    return "SDA/DDA/CDDA Failed (Issuer Public Key)";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_SSAD_VERIFICATION_FAILED:
                    return "SDA Failed (SSAD)";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_ICC_KEY_VERIFICATION_FAILED:
                    return "DDA/CDDA Failed (ICC Public Key)";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_DDA_VERIFICATION_FAILED:
                    return "DDA/CDDA Failed (Dynamic Signature Verification)";
                // Processing restrictions, terminal risk management, cardholder verification and
                // terminal action analysis each have a failure text. Two of these texts include a
                // short form, TRM or TAA, in parentheses.
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_PROCESS_RESTRICTION_FAILED:
                    return "Processing Restrictions Failed";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_TERMINAL_RISK_FAILED:
                    return "Terminal Risk Management (TRM) Failed";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_CARDHOLDER_VERIFICATION_FAILED:
                    return "Cardholder Verification Failed";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_TERMINAL_ACTION_ANALYSIS_FAILED:
                    return "Terminal Action Analysis (TAA) Failed";
                // The remaining members are system-level: SD memory, contact EMV, no merchants,
                // TLV parsing, merchant data, system memory, and application skip or version
                // errors.
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_SD_MEMORY:
                    return "SD Memory Error";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_CONTACT_EMV:
                    return "Contact EMV Error";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_NO_MERCHANTS:
                    return "No Merchants";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_TLV_PARSING:
                    return "TLV Parse Error";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_MERCHANT_DATA:
                    return "Merchant Data Error";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_SYSTEM_MEMORY:
                    return "System Memory Error";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_APP_SKIP:
                    return "Application Skip Error";
                case TRANS_ERROR_CODE.TRANS_ERROR_CODE_APP_VERSION:
                    return "Application Version Error";
            };
            // Fallback for TRANS_ERROR_CODE values without a case.
            return "";
        }
        /// <summary>
        /// This is the largest lookup. RETURN_CODE covers SDK task states, firmware and
        /// configuration updates, remote server replies, device command errors, EMV kernel results,
        /// key injection steps, PKI and certificate errors. Not every member is an error: success,
        /// progress and request codes also return text. Callers must therefore decide failure from
        /// the enum value, not from whether any text came back.
        /// </summary>
        public static String getErrorString(RETURN_CODE code)
        {
            // Each case returns immediately, so case order carries no meaning and every member may
            // appear only once. With this many members, one added to the enum but not here returns
            // "" without any warning.
            switch(code)
            {
                // DO_SUCCESS returns "no error, beginning task", so the success code also produces
                // non-empty text.
                case RETURN_CODE.RETURN_CODE_DO_SUCCESS:
                    return "no error, beginning task";
                // These are SDK-side conditions: no response from the reader, invalid response
                // data, a timeout for a task or command, and a wrong parameter.
                case RETURN_CODE.RETURN_CODE_NO_RESPONSE_ERROR:
                    return "no response from reader";
                case RETURN_CODE.RETURN_CODE_BAD_RESPONSE_ERROR:
                    return "invalid response data";
                case RETURN_CODE.RETURN_CODE_TIME_OUT:
                    return "time out for task or CMD";
                case RETURN_CODE.RETURN_CODE_WRONG_PARAMETER:
                    return "wrong parameter";
                // Each busy code names the task that keeps the SDK occupied: MSR or ICC, PIN pad,
                // contactless or other. BUSY_TIMEOUT instead reports a timeout value returned by
                // firmware.
                case RETURN_CODE.RETURN_CODE_BUSY_MSRICC:
                    return "SDK is doing MSR or ICC task";
                case RETURN_CODE.RETURN_CODE_BUSY_PINPAD:
                    return "SDK is doing PINPad task";
                case RETURN_CODE.RETURN_CODE_BUSY_CTLS:
                    return "SDK is doing CTLS task";
                case RETURN_CODE.RETURN_CODE_BUSY_TIMEOUT:
                    return "Firmware return timeout value";
                case RETURN_CODE.RETURN_CODE_BUSY_OTHER:
                    return "SDK is doing Other task";
                // These connection and environment codes cover error responses, no reader
                // attached, mono audio enabled, a made connection, low audio volume and a
                // cancelled task or command.
                case RETURN_CODE.RETURN_CODE_GET_ERROR_RESPONSE:
                    return "err response or data";
                case RETURN_CODE.RETURN_CODE_GET_NOT_READER:
                    return "no reader attached";
                case RETURN_CODE.RETURN_CODE_MONO_AUDIOSTATE:
                    return "mono audio is enabled";
                case RETURN_CODE.RETURN_CODE_TASK_DID_CONNECTION:
                    return "did connection";
                case RETURN_CODE.RETURN_CODE_VOLTAGE:
                    return "audio volume is too low";
                case RETURN_CODE.RETURN_CODE_TASK_BE_CANCELED:
                    return "task or CMD be canceled";
                // Three file codes report a wrong string format, a file not found and a wrong file
                // format, each text starting with "UF" as written.
                case RETURN_CODE.RETURN_CODE_UF_WRONG_STRING_FORMAT:
                    return "UF wrong string format";
                case RETURN_CODE.RETURN_CODE_UF_FILE_NOT_FOUND:
                    return "UF file not found";
                case RETURN_CODE.RETURN_CODE_UF_WRONG_FILE_FORMAT:
                    return "UF wrong file format";
                // These codes report a failed attempt to contact the online host and a failed RKI.
                // They are followed by a missing DLL, whose text adds that the device cannot be
                // accessed.
                case RETURN_CODE.RETURN_CODE_CONTACT_HOST_FAILED:
                    return "Attempt to contact online host failed";
                case RETURN_CODE.RETURN_CODE_PERFORM_RKI_FAILED:
                    return "Attempt to perform RKI failed";
                case RETURN_CODE.RETURN_CODE_MISSING_DLL:
                    return "Missing DLL.  Cannot access device.";
                // The transfer progress codes cover a block transfer done, a firmware update busy
                // or applying, no data, a file transfer busy, applying or done, and too little
                // drive space. Several report success or progress.
                case RETURN_CODE.RETURN_CODE_FW_BLOCK_TRANSFER_OK:
                    return "Firmware Block Transfer Successful";
                case RETURN_CODE.RETURN_CODE_BUSY_FIRMWAREFILE:
                    return "SDK is doing Firmware Update task";
                case RETURN_CODE.RETURN_CODE_BUSY_FIRMWAREAPPLYING:
                    return "Applying the firmware update downloaded to memory";
                case RETURN_CODE.RETURN_CODE_DATA_NOT_AVAILABLE:
                    return "No Data Available";
                case RETURN_CODE.RETURN_CODE_BUSY_FILE_TRANSFERFILE:
                    return "SDK Busy doing file transfer task";
                case RETURN_CODE.RETURN_CODE_BUSY_FILE_TRANSFERAPPLYING:
                    return "Applying the file transfer";
                case RETURN_CODE.RETURN_CODE_FILE_TRANSFER_OK:
                    return "File Transfer Successful";
                case RETURN_CODE.RETURN_CODE_FILE_TRANSFER_NOT_ENOUGH_SPACE:
                    return "Not enough space available on drive";
                // The update stage and device state codes cover entering bootload mode, starting
                // an update, a PCI file mismatch, a wrong block size, finalising a transaction, a
                // busy RKI update, a bad swipe, a financial card not allowed, waiting for input
                // and an unsupported command.
                case RETURN_CODE.RETURN_CODE_FW_FW_DOWNLOAD_MODE:
                    return "Entering Bootload Mode";
                case RETURN_CODE.RETURN_CODE_FW_BEGINNING_FIRMWARE_UPDATE:
                    return "Starting Firmware Update";
                case RETURN_CODE.RETURN_CODE_PCI_UF_FILE_MISMATCH:
                    return "PCI File Mismatch";
                case RETURN_CODE.RETURN_CODE_PCI_UF_FILE_KEYBLOCK_SIZE_MISMATCH:
                    return "Incorrect FW File Block Size";
                case RETURN_CODE.RETURN_CODE_BUSY_PINPAD_FINISH:
                    return "Device is busy finalizing transaction.";
                case RETURN_CODE.RETURN_CODE_BUSY_RKIUPDATE:
                    return "The SDK Busy doing RKI update";
                case RETURN_CODE.RETURN_CODE_BAD_MSR_READ:
                    return "Bad MSR Swipe";
                case RETURN_CODE.RETURN_CODE_FINANCIALCARD_NOT_ALLOW:
                    return "Financial card not allowed";
                case RETURN_CODE.RETURN_CODE_BUSY_WAITING:
                    return "SDK Busy waiting for input event";
                case RETURN_CODE.RETURN_CODE_UNSUPPORTED_CMD:
                    return "Unsupported Command";
                // More busy codes name the running task, followed by configuration task lifecycle
                // codes: starting, finishing, failed, message, mode change failure, cancelled, and
                // verify success or failure.
                case RETURN_CODE.RETURN_CODE_BUSY_ERASING_SPI_VP8800:
                    return "Erasing SPI VP8800";
                case RETURN_CODE.RETURN_CODE_BUSY_EMV:
                    return "SDK is doing EMV task";
                case RETURN_CODE.RETURN_CODE_BUSY_CAMERA:
                    return "SDK is doing Camera task";
                case RETURN_CODE.RETURN_CODE_BUSY_VIVO_CONFIG:
                    return "SDK is doing ViVO Config task";
                case RETURN_CODE.RETURN_CODE_VIVO_CONFIG_STARTING:
                    return "SDK is starting VIVO Config task";
                case RETURN_CODE.RETURN_CODE_VIVO_CONFIG_FINISHING:
                    return "SDK is finishing ViVO Config task";
                case RETURN_CODE.RETURN_CODE_VIVO_CONFIG_BAD_UF:
                    return "ViVO Config task failed";
                case RETURN_CODE.RETURN_CODE_VIVO_CONFIG_MSG:
                    return "ViVO Config Message";
                case RETURN_CODE.RETURN_CODE_VIVO_CONFIG_FAIL_CHANGE_MODE:
                    return "Failed to change ViVO Config mode";
                case RETURN_CODE.RETURN_CODE_VIVO_CONFIG_VIVO_CONFIG_CANCELLED:
                    return "VivoConfig updated was cancelled";
                case RETURN_CODE.RETURN_CODE_VIVO_CONFIG_VIVO_VERIFY_SUCCESS:
                    return "ViVO Config Verify Success";
                case RETURN_CODE.RETURN_CODE_VIVO_CONFIG_VIVO_VERIFY_FAILURE:
                    return "ViVO Vonfig Verify failure";
                // The remote mode codes cover a command that is invalid in remote mode and three
                // remote execution failures: class not found, method not found and evaluation
                // failed.
                case RETURN_CODE.SCRA_COMMAND_REMOTE_MODE:
                    return "Command is invalid when accessing a device in remote mode";
                case RETURN_CODE.SCRA_COMMAND_REMOTE_CLASS_NOT_FOUND:
                    return "Remote command execution class not found";
                case RETURN_CODE.SCRA_COMMAND_REMOTE_METHOD_NOT_FOUND:
                    return "Remote command execution method not found";
                case RETURN_CODE.SCRA_COMMAND_REMOTE_EVAL_FAILED:
                    return "Remote command execution failed";
                // Finishing and verifying with a warning come first. Then come update outcomes by
                // hash state (correct, incorrect, failed, repaired) and failures for an
                // incompatible file version, an error reading or parsing the .json file, and a
                // firmware mismatch.
                case RETURN_CODE.RETURN_CODE_FW_FINISHING_W_WARNING:
                    return "SDK is finishing writing ViVO Config task with warning";
                case RETURN_CODE.RETURN_CODE_VIVO_CONFIG_VIVO_VERIFY_WARN:
                    return "ViVO Config Verify Success with warning";
                case RETURN_CODE.RETURN_CODE_VIVOCONFIG_UPDATE_STARTING:
                    return "ViVOconfig Started, Hash value correct";
                case RETURN_CODE.RETURN_CODE_VIVOCONFIG_UPDATE_BAD_HASH:
                    return "ViVOconfig Started, Hash value incorrect";
                case RETURN_CODE.RETURN_CODE_VIVOCONFIG_FAILED_BAD_HASH:
                    return "ViVOconfig failed, Hash value incorrect";
                case RETURN_CODE.RETURN_CODE_VIVOCONFIG_CHANGED_BAD_HASH:
                    return "ViVOconfig started, Hash value incorrect but was repaired";
                case RETURN_CODE.RETURN_CODE_VIVOCONFIG_FAILED_INVALID_VERSION:
                    return "ViVOconfig failed, file version not compatible with this SDK. Use newer SDK";
                case RETURN_CODE.RETURN_CODE_VIVOCONFIG_FAILED_ERROR_READING:
                    return "ViVOconfig failed, error reading or parsing .json format";
                case RETURN_CODE.RETURN_CODE_VIVOCONFIG_FAILED_FIRMWARE_MISMATCH:
                    return "ViVOconfig failed, firmware version does not match";
                // Each download failure member names one firmware image in its text (bootloaders A
                // and B, the main images, the contact kernel and each contactless kernel), so the
                // text tells which image failed.
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_BOOTLOADERA:
                    return "Failed downloading FW Bootloader A";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_BOOTLOADERB:
                    return "Failed downloading FW Bootloader B";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_K81:
                    return "Failed downloading FW K81";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_1050:
                    return "Failed downloading FW 1050";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_CONTACT_KERNEL:
                    return "Failed downloading FW Contact Kernel";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_CONTACTLESSKERNELAMEX:
                    return "Failed downloading FW Contactless Kernel AMEX";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_CONTACTLESSKERNELAPPLEPAYVAS:
                    return "Failed downloading FW Contactless Kernel Apple Pay VAS";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_CONTACTLESSKERNELCUP:
                    return "Failed downloading FW Contactless Kernel CUP";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_CONTACTLESSKERNELDPAS:
                    return "Failed downloading FW Contactless Kernel DPASS";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_CONTACTLESSKERNELINTERAC:
                    return "Failed downloading FW Contactless Kernel INTERAC";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_CONTACTLESSKERNELJCB:
                    return "Failed downloading FW Contactless Kernel JCB";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_CONTACTLESSKERNELMCHIP:
                    return "Failed downloading FW Contactless Kernel MCHIP";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_CONTACTLESSKERNELPPSE:
                    return "Failed downloading FW Contactless Kernel PPSE";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_CONTACTLESSKERNELSMARTTAP:
                    return "Failed downloading FW Contactless Kernel SmartTap";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_CONTACTLESSKERNELVCPS:
                    return "Failed downloading FW Contactless Kernel VCPS";
                // The multi-image update sequence codes report the sequence complete, the next
                // file starting, or the update unable to complete.
                case RETURN_CODE.RETURN_CODE_FW_MULTI_FW_UPDATE_COMPLETE:
                    return "Multiple FW Update Sequence Complete";
                case RETURN_CODE.RETURN_CODE_FW_MULTI_FW_UPDATE_FILE_COMPLETE_STARTING_NEW_FILE:
                    return "Multiple FW Update Sequence Starting Next Update";
                case RETURN_CODE.RETURN_CODE_FW_MULTI_FW_UPDATE_UNABLE_COMPLETE:
                    return "Unable to compelte multi-fw update";
                // The configuration file verification codes cover hash failure, hash repaired,
                // firmware mismatch, wrong file version and format error. They are followed by a
                // finished configuration read and a failed one.
                case RETURN_CODE.RETURN_CODE_VC_FILE_VERIFY_FAILURE:
                    return "VC File Verify Hash Failure";
                case RETURN_CODE.RETURN_CODE_VC_FILE_VERIFY_HASH_REPAIRED:
                    return "VC File Verify Hash Repaired";
                case RETURN_CODE.RETURN_CODE_VC_FILE_VERIFY_FIRMWARE_MISMATCH:
                    return "VC File Verify Firmware Mismatch";
                case RETURN_CODE.RETURN_CODE_VC_FILE_VERIFY_INVALID_VERSION:
                    return "VC File Verify File Version Incorrect";
                case RETURN_CODE.RETURN_CODE_VC_FILE_VERIFY_FORMAT_ERROR:
                    return "VC File Verify File Format Error";
                case RETURN_CODE.RETURN_CODE_VIVO_CONFIG_READING_FINISH:
                    return "SDK is finishing ViVO Config Reading Task";
                case RETURN_CODE.RETURN_CODE_VIVO_CONFIG_READ_BAD_CFG:
                    return "ViVO Config read config task failed";
                // DEVICE_WILL_REBOOT is a success code, and its text tells the caller to wait for
                // the device to reboot.
                case RETURN_CODE.RETURN_CODE_DEVICE_WILL_REBOOT:
                    return "Success, but wait for device to reboot";
                // These texts spell out the install order the device requires: Bootloader A before
                // Bootloader B, Bootloader B before other updates, and K81 FW before other
                // updates.
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_BOOTLOADERA_IS_NEEDED:
                    return "Bootloader A must be loaded before Bootloader B can be installed";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_MAIN_LAYERS_ARE_NEEDED:
                    return "Bootloader B must be loaded before other updates can be installed";
                case RETURN_CODE.RETURN_CODE_FAIL_DOWNLOAD_FW_KERNEL_LAYER_IS_NEEDED:
                    return "K81 FW must be loaded before other updates can be installed";
                // These device and reboot conditions cover a device that is not a PKI type, a
                // disabled LED, and a failure to reopen the stream or rediscover the device after
                // a reboot.
                case RETURN_CODE.RETURN_CODE_DEVICE_NOT_PKI_TYPE_DEVICE:
                    return "Device not PKI type device";
                case RETURN_CODE.RETURN_CODE_FW_AUGUSTA_LED_DISABLED:
                    return "Augusta LED Has Been Disabled";
                case RETURN_CODE.RETURN_CODE_AFTER_REBOOT_NEW_STREAM_ERROR:
                    return "After device reboot, unable to re-open stream";
                case RETURN_CODE.RETURN_CODE_AFTER_REBOOT_DISCOVERED_ERROR:
                    return "After device reboot, unable to discover device";
                // These codes cover refusals by device state: an update refused because a
                // self-check reboot is scheduled within the next 30 minutes according to the text,
                // and new transactions refused while stored ones remain. Three stored-transaction
                // failures follow: listing missing, file unreadable, and a wrong password for
                // decryption.
                case RETURN_CODE.RETURN_CODE_DEVICE_SELF_CHECK_SCHEDULED:
                    return "Update not allowed because a self-check reboot is schedule within the next 30 minutes.";
                case RETURN_CODE.RETURN_CODE_DEVICE_HAS_SAF_TRANSACTIONS:
                    return "Cannot execute new transactions until all stored transactions are processed.";
                case RETURN_CODE.RETURN_CODE_END_TRANSACTION_CANNOT_READ_LIST:
                    return "The directory listing of stored transactions does not exist.";
                case RETURN_CODE.RETURN_CODE_END_TRANSACTION_CANNOT_READ_FILE:
                    return "Unable to read the stored transaction data file.";
                case RETURN_CODE.RETURN_CODE_END_TRANSACTION_CANNOT_DECRYPT:
                    return "The password was incorrect for decrypting the stored transaction file.";
                // The Device Tree codes report which version, A through F, the device currently
                // has, or that the DT_PRJ file name could not be determined. Most describe a state
                // rather than a failure.
                case RETURN_CODE.RETURN_CODE_DEVICE_TREE_A:
                    return "The device currently has Version A of the Device Tree.";
                case RETURN_CODE.RETURN_CODE_DEVICE_TREE_B:
                    return "The device currently has Version B of the Device Tree.";
                case RETURN_CODE.RETURN_CODE_DEVICE_TREE_C:
                    return "The device currently has Version C of the Device Tree.";
                case RETURN_CODE.RETURN_CODE_DEVICE_TREE_D:
                    return "The device currently has Version D of the Device Tree.";
                case RETURN_CODE.RETURN_CODE_DEVICE_TREE_E:
                    return "The device currently has Version E of the Device Tree.";
                case RETURN_CODE.RETURN_CODE_DEVICE_TREE_F:
                    return "The device currently has Version F of the Device Tree.";
                case RETURN_CODE.RETURN_CODE_DEVICE_TREE_FILE_UNKNOWN:
                    return "The name of the DT_PRJ file could not be determined.";
                case RETURN_CODE.RC_SCRA_WORLDPAY_TRANSACTION_IN_PROGRESS:
                    return "WorldPay Transaction In Progress";
                // The remote server replies cover an unknown error, success, busy with a command,
                // workflow, firmware update, RKI or transaction, no response, a device not
                // specified or not available, and incorrect parameters. RMT_SERVER_SUCCESS gets
                // text in the same style as the errors.
                case RETURN_CODE.RMT_SERVER_UNKNOWN_ERROR:
                    return "Remote Server Unknown Error";
                case RETURN_CODE.RMT_SERVER_SUCCESS:
                    return "Remote Server Success";
                case RETURN_CODE.RMT_SERVER_BUSY_COMMAND:
                    return "Remote Server Busy With Command";
                case RETURN_CODE.RMT_SERVER_BUSY_WORKFLOW:
                    return "Remote Server Busy With Workflow";
                case RETURN_CODE.RMT_SERVER_BUSY_UPDATE_FW:
                    return "Remote Server Busy With FW Update";
                case RETURN_CODE.RMT_SERVER_BUSY_RKI:
                    return "Remote Server Busy With RKI";
                case RETURN_CODE.RMT_SERVER_BUSY_TRANS:
                    return " Remote Server Busy With Transaction";
                case RETURN_CODE.RMT_SERVER_NO_RESPONSE:
                    return "Remote Server No Response";
                case RETURN_CODE.RMT_SERVER_DEVICE_NOT_SELECTED:
                    return "Remote Server Device Not Specified";
                case RETURN_CODE.RMT_SERVER_DEVICE_UNAVAILABLE:
                    return "Remote Server Device Not Available";
                case RETURN_CODE.RMT_SERVER_INCORRECT_PAREMETERS:
                    return "Remote Server Incorrect Parameters";
                // The app registration replies cover an app not found, already existing, not
                // subscribed or not a client, no host, and setting an app to the state it already
                // has.
                case RETURN_CODE.RMT_SERVER_CANNOT_FIND_APP:
                    return "Remote Server App Not Found";
                case RETURN_CODE.RMT_SERVER_APP_ALREADY_EXISTS:
                    return "Remote Server App Already Exists";
                case RETURN_CODE.RMT_SERVER_APP_NOT_SUBSCRIBED:
                    return "Remote Server App Not Subscribed";
                case RETURN_CODE.RMT_SERVER_APP_NOT_CLIENT:
                    return "Remote Server App Not Client";
                case RETURN_CODE.RMT_SERVER_NO_HOST:
                    return "Remote Server No Host.";
                case RETURN_CODE.RMT_SERVER_APP_SAME_STATE:
                    return "Remote Server Setting App State to Existing App State.";
                // EXCLUSIVE_LOCK's text names the state that must be set before the app state can
                // change: APP_STATE_EXCLUSIVE_LOCK_OFF.
                case RETURN_CODE.RMT_SERVER_APP_EXCLUSIVE_LOCK:
                    return "Remote Server Changing App State While Exclusive Lock ON. Must set state APP_STATE_EXCLUSIVE_LOCK_OFF.";
                case RETURN_CODE.RMT_SERVER_BUSY_RECONFIG:
                    return "Remote Server Busy With  Configuration.";
                // The partial data packet codes cover a packet sent without valid data, with a
                // type other than String or Byte[], or with a wrong start position or total size.
                case RETURN_CODE.PDP_NO_MORE_DATA_EXPECTED:
                    return "Remote Server awaiting more data";
                case RETURN_CODE.PDP_NO_DATA:
                    return "Partial data packet send without valid data";
                case RETURN_CODE.PDP_MUST_USE_STRING_OR_BYTE:
                    return "Partial data packet must be either type String or Byte[]";
                case RETURN_CODE.PDP_WRONG_START_POSITION:
                    return "Partial data packet send with wrong start position";
                case RETURN_CODE.PDP_WRONG_TOTAL_SIZE:
                    return "Partial data packet send with wrong total size";
                // The CM1 key management codes cover a full log, a TDES session key type that
                // differs from its master key, a related key not loaded, manufacture and firmware
                // keys needed, a same key, an all-zero key, a TR-31 format error and several
                // pairing failures. RC_WARNING_CM1_NOT_PAIRING is a warning member rather than an
                // RC_ERR_ one.
                case RETURN_CODE.RC_ERR_CM1_PINPAD_LOG_FULL:
                    return "Log is full";
                case RETURN_CODE.RC_ERR_CM1_TDES_NO_MATCH:
                    return "Key Type(TDES) of Session Key is not same as the related Master Key.";
                case RETURN_CODE.RC_ERR_CM1_RELATED_KEY_NOT_LOAD:
                    return "Related Key was not loaded.";
                case RETURN_CODE.RC_ERR_CM1_MANUFACTOR_KEY_FW_KEY_LOAD:
                    return "Non-SRED Device need Load Manufacture Key and Firmware Key.";
                case RETURN_CODE.RC_ERR_CM1_KEY_SAME:
                    return "Key Same.";
                case RETURN_CODE.RC_ERR_CM1_KEY_ZERO:
                    return "Key is all zero";
                case RETURN_CODE.RC_ERR_CM1_TR31:
                    return "TR-31 format error";
                case RETURN_CODE.RC_ERR_CM1_NO_PAIRING_MSR_DUKPT:
                    return "No BDK of Pairing MSR Key.";
                case RETURN_CODE.RC_WARNING_CM1_NOT_PAIRING:
                    return "Have BDK of Pairing MSR Key, Not Pairing with MSR (No PAN Encryption Key)";
                case RETURN_CODE.RC_ERR_CM1_KEY_ERR_WITH_PAN:
                    return "PAN is Error Key.";
                case RETURN_CODE.RC_ERR_CM1_PAIRING_FAILURE:
                    return "Pairing Failed";
                case RETURN_CODE.RC_ERR_CM1_ERR_PAIRING_MSR_DUKPT:
                    return "MSR Pairing Key Other Error";
                case RETURN_CODE.RC_ERR_CM1_NO_INTERNAL_PAN:
                    return "No Internal MSR PAN (or Internal MSR PAN is erased timeout)";
                // The PIN pad input codes cover invalid PIN pad data, cancel by key or by external
                // command, invalid input parameters, a PAN error, an absent or exhausted PIN key,
                // and a display error message.
                case RETURN_CODE.RC_ERR_INVALID_PINPAD_KEY_OR_CONTROL:
                    return "Invalid Pinpad Data Received";
                case RETURN_CODE.RC_ERR_USER_CANCEL_KEY:
                    return "Key Pad Cancel";
                case RETURN_CODE.RC_ERR_USER_CANCEL_CMD:
                    return "External Command Cancel";
                case RETURN_CODE.RC_ERR_INVALID_INPUT_PARAMETERS:
                    return "Invalid Input Parameters";
                case RETURN_CODE.RC_ERR_INVALID_PAN:
                    return "PAN Error";
                case RETURN_CODE.RC_ERR_NO_KEY_FOR_PIN:
                    return "PIN DUKPT Key is absent";
                case RETURN_CODE.RC_ERR_PIN_KSN_EXAUSTED:
                    return "PIN DUKPT Key is exhausted";
                case RETURN_CODE.RC_ERR_PIN_DISPLAY:
                    return "Display Error Message";
                // These are frame and command codes: not allowed, an incorrect frame tag or type,
                // an unknown frame type, command or sub-command, and a CRC error. Generic failure,
                // timeout, incorrect or unsupported parameters, and unsupported or disallowed
                // sub-commands follow.
                case RETURN_CODE.RC_ERR_CM1_NOT_ALLOWED:
                    return "Not Allowed";
                case RETURN_CODE.RC_ERR_CM1_COM_HEADER_TAG:
                    return "Incorrect Frame Tag";
                case RETURN_CODE.RC_ERR_CM1_COM_REQUEST_TYPE:
                    return "Incorrect Frame Type";
                case RETURN_CODE.RC_ERR_CM1_COM_REQUEST_TYPE_UNKNOWN:
                    return "Unknown Frame Type";
                case RETURN_CODE.RC_ERR_CM1_COM_CMD_ID:
                    return "Unknown Command";
                case RETURN_CODE.RC_ERR_CM1_COM_SUB_CMD_ID:
                    return "Unknown Sub-Command";
                case RETURN_CODE.RC_ERR_CM1_COM_CRC:
                    return "CRC Error";
                case RETURN_CODE.RC_ERR_CM1_GEN_FAILURE:
                    return "Failed";
                case RETURN_CODE.RC_ERR_CM1_GEN_FAILURE_TIMEOUT:
                    return "Timeout";
                case RETURN_CODE.RC_ERR_CM1_GEN_INCORRECT_PARAMETER:
                    return "Incorrect Parameter";
                case RETURN_CODE.RC_ERR_CM1_GEN_NOT_SUPPORTED:
                    return "Command Not Supported";
                case RETURN_CODE.RC_ERR_CM1_GEN_SUB_CMD_ID_NOT_SUPPORT:
                    return "Sub-Command Not Supported";
                case RETURN_CODE.RC_ERR_CM1_GEN_PARAMETERS_NOT_SUPPORT:
                    return "Parameter Not Supported / Status Abort Command";
                case RETURN_CODE.RC_ERR_CM1_GEN_SUBCMD_NOT_ALLOW:
                    return "Sub-Command Not Allowed";
                // NO_PAYMENT's text says no payment occurred in a VAS transaction, so it reports
                // an outcome rather than a device fault.
                case RETURN_CODE.RC_SCRA_RESULT_NO_PAYMENT:
                    return "No Payment Occurred (VAS transaction)";
                // The contactless frame codes mirror the CM1 ones: header tag, unknown command and
                // sub-command, CRC, parameters, malformed data, timeout, NACK, and a disallowed
                // command (whose text says passthrough mode may be on). A disallowed sub-command
                // and a buffer overflow follow.
                case RETURN_CODE.RC_ERR_CTLS_COM_HEADER_TAG:
                    return "Incorrect Header Tag";
                case RETURN_CODE.RC_ERR_CTLS_CMD_ID:
                    return "Unknown Command";
                case RETURN_CODE.RC_ERR_CTLS_SUB_CMD_ID:
                    return "Unknown Sub-Command";
                case RETURN_CODE.RC_ERR_CTLS_COM_CRC:
                    return "CRC Error in Frame";
                case RETURN_CODE.RC_ERR_CTLS_GEN_INCORRECT_PARAMETER:
                    return "Incorrect Parameter";
                case RETURN_CODE.RC_ERR_CTLS_GEN_PARAMETERS_NOT_SUPPORT:
                    return "Parameter Not Supported";
                case RETURN_CODE.RC_ERR_CMTLS_GEN_MALFORMATED_DATA:
                    return "Mal-formatted Data";
                case RETURN_CODE.RC_ERR_CTLS_GEN_TIMEOUT:
                    return "Timeout";
                case RETURN_CODE.RC_ERR_CTLS_GEN_FAILD:
                    return "Failed / NACK";
                case RETURN_CODE.RC_ERR_CTLS_GEN_CMD_NOT_ALLOW:
                    return "Command not Allowed (Passthough Mode May Be On)";
                case RETURN_CODE.RC_ERR_CTLS_GEN_SUBCMD_NOT_ALLOW:
                    return "Sub-Command not Allowed";
                case RETURN_CODE.RC_ERR_CTLS_GEN_OVERFLOW:
                    return "Buffer Overflow (Data Length too large for reader buffer)";
                // EVENT_HAPPEN is an alert member whose text is "User Interface Event". The
                // secure-channel codes after it cover communication type, interface state, data
                // not mod 8, a missing 0x80 pad, key type, busy, hash, key storage into the SAM,
                // frame size, authentication state and SecCommInterface.
                case RETURN_CODE.RC_ALERT_CTLS_GEN_EVENT_HAPPEN:
                    return "User Interface Event";
                case RETURN_CODE.RC_ERR_CTLS_GEN_INVALID_RESPONSE:
                    return "Decryption Error";
                case RETURN_CODE.RC_ERR_CTLS_GEN_TRANSFER_ERROR:
                    return "Communication type not supported, VT-1, burst, etc.";
                case RETURN_CODE.RC_ERR_CTLS_GEN_INBUSINIT_STATE_ERROR:
                    return "Secure interface is not functional or is in an intermediate state.";
                case RETURN_CODE.RC_ERR_CTLS_GEN_DATA_LENGTH_NOT_MOD_8:
                    return "Data field is not mod 8";
                case RETURN_CODE.RC_ERR_CTLS_GEN_MISSING_0x80:
                    return "Pad 0x80 not found where expected";
                case RETURN_CODE.RC_ERR_CTLS_GEN_INVALID_KEY_TYPE:
                    return "Specified key type is invalid";
                case RETURN_CODE.RC_ERR_CTLS_GEN_BUSY:
                    return "Busy - device, resource or system is busy";
                case RETURN_CODE.RC_ERR_CTLS_GEN_HASH_ERROR:
                    return "Hash code problem";
                case RETURN_CODE.RC_ERR_CTLS_GEN_KEY_INJECT_ERROR:
                    return "Could not store the key into the SAM(InstallKey)";
                case RETURN_CODE.RC_ERR_CTLS_GEN_PACKET_OVERFLOW:
                    return "Frame is too large";
                case RETURN_CODE.RC_ERR_CTLS_GEN_AUTHENTICATION_FAILED:
                    return "Unit powered up in authentication state but POS must resend the InitSecureComm command";
                case RETURN_CODE.RC_ERR_CTLS_GEN_SECCOMM_INTERFACE_ERROR:
                    return "The EEPROM may not be initialized because SecCommInterface does not make sense";
                // These codes cover APDU encoding and SAM communication problems. Several texts
                // end with ILM or Key Mgr in parentheses to mark which part they concern.
                case RETURN_CODE.RC_ERR_CTLS_GEN_APDU_ERROR:
                    return "Problem encoding APDU";
                case RETURN_CODE.RC_ERR_CTLS_GEN_SAM_BITMAP:
                    return "Unsupported Index(ILM) SAM Transceiver error – problem communicating with the SAM(Key Mgr)";
                case RETURN_CODE.RC_ERR_CTLS_GEN_SAM_COUNTER:
                    return "Unexpected Sequence Counter in multiple frames for single bitmap(ILM) Length error in data returned from the SAM(Key Mgr)";
                case RETURN_CODE.RC_ERR_CTLS_GEN_SAM_GPODATA:
                    return "Improper bit map(ILM)";
                case RETURN_CODE.RC_ERR_CTLS_OVERFLOW:
                    return "Request Online Authorization (Contactless Only)";
                // VIVOCRAD3_Success reports a successful raw read, so an RC_ERR_ prefix does not
                // by itself mean failure. The ILM message codes that follow cover index, version,
                // order, timeout and languages, each tagged (ILM) in the text.
                case RETURN_CODE.RC_ERR_CTLS_APP_VIVOCRAD3_Success:
                    return "ViVOCard3 raw data read successful";
                case RETURN_CODE.RC_ERR_CTLS_APP_INDEXERROR:
                    return "Message index not available(ILM) ViVOcomm activate transaction card type(ViVOcomm)";
                case RETURN_CODE.RC_ERR_CTLS_APP_VERSIONERROR:
                    return "Version Information Mismatch(ILM)";
                case RETURN_CODE.RC_ERR_CTLS_APP_ORDERERROR:
                    return "Not sending commands in correct index message index(ILM)";
                case RETURN_CODE.RC_ERR_CTLS_APP_TIMEOUT:
                    return "Time out or next expected message not received(ILM)";
                case RETURN_CODE.RC_ERR_CTLS_APP_LANGUAGE:
                    return "ILM languages not available for viewing(ILM)";
                case RETURN_CODE.RC_ERR_CTLS_APP_LANGUAGE_NOTSUPPORTED:
                    return "Other language not supported(ILM)";
                // These three codes report that the device is not ready, and that the 8341
                // operation was exited either by the Cancel Transaction command or by the user
                // pressing the cancel key.
                case RETURN_CODE.RC_ERR_CTLS_8320_TRANSACTION:
                    return "Device Not Ready";
                case RETURN_CODE.RC_ERR_CTLS_8341_EXIT_BY_CMD:
                    return "The 8341 operation was exited by the Cancel Transaction command";
                case RETURN_CODE.RC_ERR_CTLS_8341_EXIT_BY_CANCEL:
                    return "The 8341 operation was exited by the user pressing the cancel key";
                // These are requests and outcomes after processing: online authorisation for
                // contact, online PIN, signature, advice, reversal, or both, and a decline with no
                // advice or reversal.
                case RETURN_CODE.RC_ERR_CTLS_APP_CONTACT_ONLINE_AUTH:
                    return "Request Online Authorization (Contact Only)";
                case RETURN_CODE.RC_ERR_CTLS_APP_RESP_ONLINE_PIN:
                    return "Request Online PIN (for Cardholder Verification Method -CVM)";
                case RETURN_CODE.RC_ERR_APP_RESP_SIGNATURE:
                    return "Request Signature (for Cardholder Verification Method - CVM)";
                case RETURN_CODE.RC_ERR_APP_RESP_ADVICE_REQUIRED:
                    return "Advice Required";
                case RETURN_CODE.RC_ERR_APP_RESP_REVERSAL_REQUIRED:
                    return "Reversal Required";
                case RETURN_CODE.RC_ERR_APP_RESP_ADVICE_AND_REVERSAL_REQUIRED:
                    return "Advice and Reversal Required";
                case RETURN_CODE.RC_ERR_APP_RESP_DECLINED:
                    return "No Advice or Reversal Required (Declined)";
                // FALLBACK_APP reads "Reserved". The other fallback members name the source and
                // target interface: contact to magstripe, and contactless to contact, magstripe or
                // other.
                case RETURN_CODE.RC_ERR_CTLS_FALLBACK_APP:
                    return "Reserved";
                case RETURN_CODE.RC_ERR_FALLBACK_CT_TO_MSR:
                    return "Fallback from Contact (ICC) to Magstripe";
                case RETURN_CODE.RC_ERR_FALLBACK_CTLS_TO_CT:
                    return "Fallback from Contactless to Contact";
                case RETURN_CODE.RC_ERR_FALLBACK_CTLS_TO_MSR:
                    return "Fallback from Contactless to Magstripe";
                case RETURN_CODE.RC_ERR_FALLBACK_CTLS_TO_OTHER:
                    return "Fallback from Contactless to Other Interface";
                // The SAM response codes cover an unknown error, bad or incomplete data, a
                // reserved value, invalid hash or encryption algorithm, modulus length and
                // exponent, an existing key, no space for a new RID, key not found, and crypto not
                // responding or failing. They also cover a device error, no free slots, a corrupt
                // key, keys out of sync between interfaces (the text advises one interface at a
                // time) and a duplicate data set.
                case RETURN_CODE.RC_SAM_ERROR_RES_UNKNOWN:
                    return "Unknown Error from SAM";
                case RETURN_CODE.RC_SAM_ERROR_RES_BAD_DATA:
                    return "Invalid data detected by SAM";
                case RETURN_CODE.RC_SAM_ERROR_RES_INCOMPLETE_DATA:
                    return "Incomplete data detected by SAM";
                case RETURN_CODE.RC_SAM_ERROR_RES_PKI_CERTIFICATE:
                    return "Reserved";
                case RETURN_CODE.RC_SAM_ERROR_RES_INVALID_HASH_ALGORITHM:
                    return "Invalid key hash algorithm";
                case RETURN_CODE.RC_SAM_ERROR_RES_INVALID_ENCRYPT_ALGORITHM:
                    return "Invalid key encryption algorithm";
                case RETURN_CODE.RC_SAM_ERROR_RES_INVALID_MODULUS_ENGTH:
                    return "Invalid modulus length";
                case RETURN_CODE.RC_SAM_ERROR_RES_INVALID_EXPONENT:
                    return "Invalid exponent";
                case RETURN_CODE.RC_SAM_ERROR_RES_KEY_EXIST:
                    return "Key already exists";
                case RETURN_CODE.RC_SAM_ERROR_RES_NEW_RID:
                    return "No space for new RID";
                case RETURN_CODE.RC_SAM_ERROR_RES_KEY_NOT_FOUND:
                    return "Key not found";
                case RETURN_CODE.RC_SAM_ERROR_RES_CRYTO_NORESPONSE:
                    return "Crypto not responding";
                case RETURN_CODE.RC_SAM_ERROR_RES_COMM_ERROR:
                    return "Crypto communication error";
                case RETURN_CODE.RC_SAM_ERROR_RES_DEVICE_ERROR:
                    return "Module-specific error for Key Manager";
                case RETURN_CODE.RC_SAM_ERROR_RES_NO_SLOTS:
                    return "All key slots are full (maximum number of keys has been installed)";
                case RETURN_CODE.RC_SAM_ERROR_RES_KEY_CORRUPT:
                    return "Key data is bad or corrupt";
                case RETURN_CODE.RC_SAM_ERROR_RES_INCOHERENT:
                    return "Keys out of sync between contactless and contact interfaces (use this command on one interface at a time)";
                case RETURN_CODE.RC_SAM_ERROR_RES_SAME_DATA_SET:
                    return "Illegal duplicate data set";
                // ONLINE_FALLBACK_TO_PT tells the caller to fail the transaction to Pass Through
                // Mode. The next two texts describe a loyalty-only response and a successful start
                // of a transaction awaiting authentication.
                case RETURN_CODE.RC_ERR_ONLINE_FALLBACK_TO_PT:
                    return "Indication to fail the transaction to Pass Through Mode";
                case RETURN_CODE.RC_ERR_CTLS_REVERSAL_WITHOUT_AUTH:
                    return "No payment transaction occurred. The response is loyalty only.";
                case RETURN_CODE.RC_LOYALTY_CTLS_START_TRANSACTION_SUCCESS:
                    return "Start Transaction successful. Perform Authentication..";
                // The kernel data results report data not found, data full and a flash write
                // error.
                case RETURN_CODE.SCRA_KERNEL_RESULT_RESPONSE_DATA_NOT_FOUND:
                    return "Data does not exist";
                case RETURN_CODE.SCRA_KERNEL_RESULT_RESPONSE_DATA_FULL:
                    return "Data Full";
                case RETURN_CODE.SCRA_KERNEL_RESULT_RESPONSE_WRITE_FLASH_ERROR:
                    return "Write Flash Error";
                // RC_KERNEL_RES_OK reads "OK and Have Next Command" and is a success code. The
                // remaining kernel results cover disabled kernels, an unexpected sequence or
                // index, a size mismatch, an antenna error and two user prompts: use another card,
                // and insert or swipe the card.
                case RETURN_CODE.RC_KERNEL_RES_OK:
                    return "OK and Have Next Command";
                case RETURN_CODE.RC_KERNEL_RES_ERROR_DISABLE:
                    return "One Kernel was or some Kernels were disabled for absent or self-test error";
                case RETURN_CODE.RC_KERNEL_RES_ERROR_SEQUENCE:
                    return "The Command Sequence was Unexpected";
                case RETURN_CODE.RC_KERNEL_RES_INDEX_ERROR:
                    return "The Index Was Unexpected";
                case RETURN_CODE.RC_KERNEL_RES_SIZE_ERROR:
                    return "The file size does not match";
                case RETURN_CODE.RC_KERNEL_RES_ANTENNA_ERROR:
                    return "Antenna Error";
                case RETURN_CODE.RC_KERNEL_RES_TRY_ANOTHER_CARD:
                    return "Use another card";
                case RETURN_CODE.RC_KERNEL_RES_TRANSACTION_TERMINAL:
                    return "Insert or swipe card";
                // The PIN-not-allowed codes name which key is absent or exhausted: the data
                // encryption key, the account key KSN, or the MAC key or its KSN. According to
                // their texts, the MAC ones apply only when MAC verification is enabled.
                case RETURN_CODE.ERROR_PIN_NOT_ALLOW_NO_KEY:
                    return "Data encryption Key does not exist";
                case RETURN_CODE.ERROR_PIN_NOT_ALLOW_KSN_EXHUASTED:
                    return "Account DUKPT Key KSN exausted";
                case RETURN_CODE.ERROR_PIN_NOT_ALLOW_MAC_NO_KEY:
                    return "MAC DUKPT Key does not exist (if enable MAC verification)";
                case RETURN_CODE.ERROR_PIN_NOT_ALLOW_MAC_KSN_EXHUASTED:
                    return "MAC DUKPT Key KSN exhausted (if enable MAC verification)";
                // These device condition codes cover no data key or certificate, the encryption
                // switch off, card insertion errors, no SD card, an existing screen or object, a
                // QR decoding error, and an LCD that is not in working state.
                case RETURN_CODE.RC_ERR_CM1_GEN_34_NO_KEY:
                    return "No DEK / Desjardins Data Key / TransArmor RSA Cert";
                case RETURN_CODE.RC_ERR_CM1_DATA_ENC_SWITCH_OFF:
                    return "Encryption Switch is Off";
                case RETURN_CODE.RC_ERR_CM1_GEN_INSERT_ICC:
                    return "Error code for card insertion";
                case RETURN_CODE.RC_ERR_CM1_GEN_SD_CARD_NO_EXSIT:
                    return "The SD card does NOT exist";
                case RETURN_CODE.CC_ERR_CM1_GEN_SREEN_EXIST:
                    return "The screen or object already exists";
                case RETURN_CODE.CC_ERR_CM1_GEN_SCAN_FAIL:
                    return "Error decoding QR code";
                case RETURN_CODE.RC_ERR_CM1_GEN_INSERT_ICC_NO_CARD:
                    return "Error code for card insertion before sending a transaction command (for products with motors)";
                case RETURN_CODE.RC_ERR_CM1_GEN_INVALID_STATE:
                    return "LCD control is rejected, due to LCD is not in working state";
                // These are warnings: a key already loaded, base time loaded, an encryption or
                // decryption failure, and low battery, which the text calls a high-priority
                // response.
                case RETURN_CODE.RC_ERR_CM1_WARN_KEY_EXIST:
                    return "This Key had been loaded.";
                case RETURN_CODE.RC_ERR_CM1_WARN_BASETIME_SET:
                    return "Base Time was loaded.";
                case RETURN_CODE.RC_ERR_CM1_WARN_ENC_DEC:
                    return "Encryption Or Decryption Failed.";
                case RETURN_CODE.RC_ERR_GEN_LOW_POWER_WARNING:
                    return "Battery Low Warning (It is High Priority Response while Battery is Low.)";
                // The two NO_CANCEL texts describe a cancel sent, or the cancel key pressed, after
                // PIN, numeric or amount prompts. The security chip states follow: not connected,
                // deactivated or activated while in removal-legal state, and master chip
                // activated.
                case RETURN_CODE.RC_ERR_CM1_NO_CANCEL_CMD:
                    return "Send “Cancel Command” after send “Get Encrypted PIN” &”Get Numeric “& “Get Amount”";
                case RETURN_CODE.RC_ERR_CM1_NO_CANCEL_KEY:
                    return "Press “Cancel” key after send “Get Encrypted PIN” &”Get Numeric “& “Get Amount”";
                case RETURN_CODE.RC_ERR_CM1_SC_NO_EXSIT:
                    return "Security Chip is not connect";
                case RETURN_CODE.RC_ERR_CM1_DEAVTIVATE_F_A_RL_STATE:
                    return "Security Chip is deactivation & Device is In Removal Legally State.";
                case RETURN_CODE.RC_ERR_CM1_WARN_MASTER_ACTIVE:
                    return "Master Chip was Activated.";
                case RETURN_CODE.RC_ERR_CM1_ACTIVE_F_A_RL_STATE:
                    return "Security Chip is activation &  Device is In Removal Legally State.";
                // The admin key and key loading codes cover no key, a stopped key, a bad KSN,
                // authentication code failures, encrypt or decrypt failure, key type, index, step,
                // KSN, MAC, usage, mode of use, number, block and length errors, an HMAC failure,
                // and a save or config failure.
                case RETURN_CODE.ERR_CM1_NO_ADMIN_DUKPT_KEY_0:
                    return "No Admin DUKPT Key.";
                case RETURN_CODE.ERR_CM1_ADMIN_DUKPT_STOP_1:
                    return "Admin  DUKPT Key STOP.";
                case RETURN_CODE.ERR_CM1_ADMIN_KSN_ERROR_2:
                    return "Admin DUKPT Key KSN is Error.";
                case RETURN_CODE.ERR_CM1_GET_OF_AC1_ERROR_4:
                    return "Get Authentication Code1 Failed.";
                case RETURN_CODE.ERR_CM1_VALIDATE_AC_ERROR_5:
                    return "Validate Authentication Code Error.";
                case RETURN_CODE.ERR_CM1_ENC_DEC_ERROR_6:
                    return "Encrypt or Decrypt data failed.";
                case RETURN_CODE.ERR_CM1_NEW_KEY_TYPE_ERROR_7:
                    return "Not Support the New Key Type.";
                case RETURN_CODE.ERR_CM1_NEW_KEY_INDEX_ERROR_8:
                    return "New Key Index is Error.";
                case RETURN_CODE.ERR_CM1_STEP_ERROR_9:
                    return "Step Error.";
                case RETURN_CODE.ERR_CM1_KSN_ERROR_10:
                    return "KSN Error";
                case RETURN_CODE.ERR_CM1_MAC_ERROR_11:
                    return "MAC Error.";
                case RETURN_CODE.ERR_CM1_KEY_USAGE_ERROR_12:
                    return "Key Usage Error.";
                case RETURN_CODE.ERR_CM1_KEY_MODE_OF_USE_ERROR_13:
                    return "Mode Of Use Error.";
                case RETURN_CODE.ERR_CM1_OTHER_ERROR_14:
                    return "Other Error.";
                case RETURN_CODE.ERR_CM1_KEY_NUMBER_ERROR_15:
                    return "Key Number Error";
                case RETURN_CODE.ERR_CM1_KEY_BLOCK_ERROR_16:
                    return "Key Block length error";
                case RETURN_CODE.ERR_CM1_KEY_LEN_ERROR_17:
                    return "Key Length Error";
                case RETURN_CODE.ERR_CM1_HMAC_CHECKING_ERROR_18:
                    return "HMAC checking error";
                case RETURN_CODE.ERR_CM1_SAVE_CFG_ERROR_255:
                    return "Save or Config Failed / Or Read Config Error.";
                // GET_UID_NO_SN reports that there is no serial number.
                case RETURN_CODE.RC_ERR_CM1_GET_UID_NO_SN:
                    return "No Serial Number.";
                // The command protocol codes run from an invalid task ID to a bad parameter
                // length. Each text states which parts of the request were right and which part
                // was wrong, for example protocol and task ID right but command invalid.
                case RETURN_CODE.ERR_CM1_INVALID_CMD_1:
                    return "Invalid Command - Protocol is right, but task ID is invalid.";
                case RETURN_CODE.ERR_CM1_UNSUPPORTED_CMD_2:
                    return "Unsupported Command - Protocol and task ID are right, but command is invalid.";
                case RETURN_CODE.ERR_CM1_UNSUPPORT_IN_E_STATE_3:
                    return "Unsupported Command – Protocol and task ID are right, but command is invalid – In this State";
                case RETURN_CODE.ERR_CM1_UNSUPPORTED_ANY_CMD_X_O_V_B00_4:
                    return "Unsupported Command - Protocol and task ID are right, but command is invalid - for disable";
                case RETURN_CODE.ERR_CM1_UNKNOWN_PARA_5:
                    return "Unknown parameter in command - Protocol task ID and command are right, but parameter is invalid.";
                case RETURN_CODE.ERR_CM1_PARA_LEN_6:
                    return "Unknown parameter in command – Protocol task ID and command are right, but length is out of the requirement.";
                // These hardware and mode codes cover beeper and LED control errors, ICC or MSR
                // reading disabled, a suspended device, a stopped PIN key, a busy device and
                // transparent transmission mode.
                case RETURN_CODE.ERR_CM1_SET_BUZZER:
                    return "Beeper Control Error.";
                case RETURN_CODE.ERR_CM1_SET_LED:
                    return "LED Control Error.";
                case RETURN_CODE.ERR_CM1_NO_ICC_READ_FUNC:
                    return "ICC Reading Function Disabled (Do Not Support ICC related reading characteristics commands).";
                case RETURN_CODE.ERR_CM1_NO_MSR_READ_FUNC:
                    return "MSR Reading Function Disabled (Do Not Support MSR related reading characteristics commands)";
                case RETURN_CODE.ERR_CM1_PINPAD_PWD_SUSPEND:
                    return "Device is suspend (MKSK suspend or press password suspend).";
                case RETURN_CODE.ERR_CM1_Pin_Stop:
                    return "PIN DUKPT is STOP (21 bit 1).";
                case RETURN_CODE.ERR_CM1_DEV_BUSY:
                    return "Device is Busy.";
                case RETURN_CODE.ERR_CM1_IN_PASS:
                    return "Device is in Transparent Transmission mode";
                // The card seating and support codes cover no microprocessor card seated, no card
                // to request an ATR from, a card not supported or wanting CRC, and a command
                // unavailable on a reader without ICC support.
                case RETURN_CODE.RC_SCRA_CCID_NO_MICRO_SEATED:
                    return "No Microprocessor ICC seated";
                case RETURN_CODE.RC_SCRA_CCID_NO_CARD:
                    return "no card seated to request ATR";
                case RETURN_CODE.RC_SCRA_ETX_ERROR_CODE_3:
                    return "Card Not Supported,";
                case RETURN_CODE.RC_SCRA_ETX_ERROR_CODE_WAIT_CRC:
                    return "Card Not Supported, wants CRC";
                case RETURN_CODE.RC_SCRA_ERROR_COMMAND_NOT_SUPPORT_CARDREADER:
                    return "Command not supported on reader without ICC support";
                // The basic EMV failures return upper-case names such as "SMARTCARD_ABSENT" rather
                // than sentences.
                case RETURN_CODE.RETURN_CODE_EMV_INVALID_ARG:
                    return "INVALID ARG";
                case RETURN_CODE.RC_EMV_FILE_OPEN_FAILED:
                    return "FILE_OPEN_FAILED";
                case RETURN_CODE.RC_EMV_FILE_OPERATION_FAILED:
                    return "FILE OPERATION_FAILED";
                case RETURN_CODE.RC_EMV_MEMORY_NOT_ENOUGH:
                    return "MEMORY_NOT_ENOUGH";
                case RETURN_CODE.RC_EMV_SMARTCARD_FAIL:
                    return "SMARTCARD_FAIL";
                case RETURN_CODE.RC_EMV_SMARTCARD_INIT_FAILED:
                    return "SMARTCARD_INIT_FAILED";
                case RETURN_CODE.RC_EMV_FALLBACK_SITUATION:
                    return "FALLBACK_SITUATION";
                case RETURN_CODE.RC_EMV_SMARTCARD_ABSENT:
                    return "SMARTCARD_ABSENT";
                case RETURN_CODE.RC_EMV_SMARTCARD_TIMEOUT:
                    return "SMARTCARD_TIMEOUT";
                // The EMV data and selection codes also return name-like texts, mostly the member
                // name without its RC_ERR_ prefix. For example, RC_ERR_EMV_CARD_BLOCKED gives
                // "EMV_CARD_BLOCKED".
                case RETURN_CODE.RC_ERR_EMV_PARSING_TAGS_FAILED:
                    return "EMV_PARSING_TAGS_FAILED";
                case RETURN_CODE.RC_ERR_EMV_DUPLICATE_CARD_DATA_ELEMENT:
                    return "EMV_DUPLICATE_CARD_DATA_ELEMENT";
                case RETURN_CODE.RC_ERR_EMV_DATA_FORMAT_INCORRECT:
                    return "EMV_DATA_FORMAT_INCORRECT";
                case RETURN_CODE.RC_ERR_EMV_NO_TERM_APP:
                    return "EMV_NO_TERM_APP";
                case RETURN_CODE.RC_ERR_EMV_NO_MATCHING_APP:
                    return "EMV_NO_MATCHING_APP";
                case RETURN_CODE.RC_ERR_EMV_MISSING_MANDATORY_OBJECT:
                    return "EMV_MISSING_MANDATORY_OBJECT";
                case RETURN_CODE.RC_ERR_EMV_APP_SELECTION_RETRY:
                    return "EMV_APP_SELECTION_RETRY";
                case RETURN_CODE.RC_ERR_EMV_GET_AMOUNT_ERROR:
                    return "EMV_GET_AMOUNT_ERROR";
                case RETURN_CODE.RC_ERR_EMV_CARD_REJECTED:
                    return "EMV_CARD_REJECTED";
                case RETURN_CODE.RC_ERR_EMV_AIP_NOT_RECEIVED:
                    return "EMV_AIP_NOT_RECEIVED";
                case RETURN_CODE.RC_ERR_EMV_AFL_NOT_RECEIVED:
                    return "EMV_AFL_NOT_RECEIVED";
                case RETURN_CODE.RC_ERR_EMV_AFL_LEN_OUT_OF_RANGE:
                    return "EMV_AFL_LEN_OUT_OF_RANGE";
                case RETURN_CODE.RC_ERR_EMV_SFI_OUT_OF_RANGE:
                    return "EMV_SFI_OUT_OF_RANGE";
                case RETURN_CODE.RC_ERR_EMV_AFL_INCORRECT:
                    return "EMV_AFL_INCORRECT";
                case RETURN_CODE.RC_ERR_EMV_EXP_DATE_INCORRECT:
                    return "EMV_EXP_DATE_INCORRECT";
                case RETURN_CODE.RC_ERR_EMV_EFF_DATE_INCORRECT:
                    return "EMV_EFF_DATE_INCORRECT";
                case RETURN_CODE.RC_ERR_EMV_ISS_COD_TBL_OUT_OF_RANGE:
                    return "EMV_ISS_COD_TBL_OUT_OF_RANGE";
                case RETURN_CODE.RC_ERR_EMV_CRYPTOGRAM_TYPE_INCORRECT:
                    return "EMV_CRYPTOGRAM_TYPE_INCORRECT";
                case RETURN_CODE.RC_ERR_EMV_PSE_NOT_SUPPORTED_BY_CARD:
                    return "EMV_PSE_NOT_SUPPORTED_BY_CARD";
                case RETURN_CODE.RC_ERR_EMV_USER_SELECTED_LANGUAGE:
                    return "EMV_USER_SELECTED_LANGUAGE";
                case RETURN_CODE.RC_ERR_EMV_SERVICE_NOT_ALLOWED:
                    return "EMV_SERVICE_NOT_ALLOWED";
                case RETURN_CODE.RC_ERR_EMV_NO_TAG_FOUND:
                    return "EMV_NO_TAG_FOUND";
                case RETURN_CODE.RC_ERR_EMV_CARD_BLOCKED:
                    return "EMV_CARD_BLOCKED";
                case RETURN_CODE.RC_ERR_EMV_LEN_INCORRECT:
                    return "EMV_LEN_INCORRECT";
                case RETURN_CODE.RC_ERR_EMV_CARD_COM_ERROR:
                    return "CARD_COM_ERROR";
                case RETURN_CODE.RC_ERR_EMV_TSC_NOT_INCREASED:
                    return "EMV_TSC_NOT_INCREASED";
                case RETURN_CODE.RC_ERR_EMV_HASH_INCORRECT:
                    return "EMV_HASH_INCORRECT";
                case RETURN_CODE.RC_ERR_EMV_NO_ARC:
                    return "EMV_NO_ARC";
                case RETURN_CODE.RC_ERR_EMV_INVALID_ARC:
                    return "EMV_INVALID_ARC";
                // Each of these six texts gives two readings: one for when an EMV transaction was
                // running, and a firmware error otherwise. This code cannot tell which applies, so
                // the caller must judge from what it was doing.
                case RETURN_CODE.RC_ERR_EMV_NO_ONLIN_COMMUNICATION:
                    return "If EMV transaction, terminated because no online comm. Otherwise Firmware error Timeout Workstate 1";
                case RETURN_CODE.RC_ERR_EMV_TRANS_TYPE_INCORRECT:
                    return "If EMV transaction, terminated because trans type incorrect. Otherwise Firmware error Timeout Workstate 2";
                case RETURN_CODE.RC_ERR_EMV_NO_APP_SUPPORT:
                    return "If EMV transaction, terminated because no app support. Otherwise Firmware Data Error";
                case RETURN_CODE.RC_ERR_EMV_LANG_NOT_SELECTED:
                    return "If EMV transaction, terminated because Language not selected. Otherwise Firmware error Application Version Error";
                case RETURN_CODE.RC_ERR_EMV_TERM_DATA_MISSING:
                    return "If EMV transaction, terminated because Terminal Data Missing. Otherwise Firmware Flash Error";
                case RETURN_CODE.RC_ERR_EMV_BLOCKED_AID:
                    return "IF EMV transaction, terminated because Blocked AID encountered. Otherwise Firmware Check value error";
                // The firmware file codes return RETURN_CODE_FW_ style names whose wording differs
                // from the member names. For example, RETURN_CODE_NO_FW_DEVICE_NAME gives
                // "RETURN_CODE_FW_DEVICE_NAME_ERROR", so a log search for the member name will not
                // find them.
                case RETURN_CODE.RETURN_CODE_NO_FW_DEVICE_NAME:
                    return "RETURN_CODE_FW_DEVICE_NAME_ERROR";
                case RETURN_CODE.RC_ERR_FW_ERROR_ENCRYPTION_NOT_SUPPORT:
                    return "RETURN_CODE_FW_ENCRYPTION_MODE_ERROR";
                case RETURN_CODE.RETURN_CODE_FW_FW_ADDRESS:
                    return "RETURN_CODE_FW_FIRMWARE_ADDRESS_ERROR";
                case RETURN_CODE.RETURN_CODE_FW_FW_PID_MISMATCH:
                    return "RETURN_CODE_FW_FIRMWARE_PID_MISMATCH_ERROR";
                case RETURN_CODE.RETURN_CODE_FW_FW_SCRIPT_UNKNOWN:
                    return "RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND";
                // The archive update progress and results cover in progress, started, completed
                // with success, failure or errors, device info not retrievable, message, file not
                // found and hash failure.
                case RETURN_CODE.RETURN_CODE_FW_FW_ARCHIVE_UPDATE_IN_PROGRESS:
                    return "RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_IN_PROGRESS";
                case RETURN_CODE.RETURN_CODE_FW_FW_ARCHIVE_UPDATE_STARTED:
                    return "RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_STARTED";
                case RETURN_CODE.RETURN_CODE_FW_FW_ARCHIVE_UPDATE_COMPLETE_SUCCESS:
                    return "RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS";
                case RETURN_CODE.RETURN_CODE_FW_FW_ARCHIVE_UPDATE_COMPLETE_FAILURE:
                    return "RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE";
                case RETURN_CODE.RETURN_CODE_FW_FW_ARCHIVE_CANNOT_RETRIEVE_DEVICE_INFO:
                    return "RETURN_CODE_FW_FIRMWARE_COULD_NOT_RETRIEVE_DEVICE_INFO";
                case RETURN_CODE.RETURN_CODE_FW_FW_ARCHIVE_UPDATE_MESSAGE:
                    return "RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE";
                case RETURN_CODE.RETURN_CODE_FW_FW_ARCHIVE_UPDATE_FILE_NOT_FOUND:
                    return "RETURN_CODE_FW_FIRMWARE_FILE_NOT_FOUND";
                case RETURN_CODE.RETURN_CODE_FW_FW_ARCHIVE_UPDATE_FILE_HASH_FAILED:
                    return "RETURN_CODE_FW_FIRMWARE_FILE_HASH_FAILED";
                case RETURN_CODE.RETURN_CODE_FW_FW_ARCHIVE_UPDATE_COMPLETE_WITH_ERRORS:
                    return "RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_ERRORS";
                // The kernel CVM and public key file codes return short upper-case names.
                case RETURN_CODE.RC_ERR_KERNEL_CVM_TYPE_ERROR:
                    return "CVM_TYPE_UNKNOWN";
                case RETURN_CODE.RC_ERR_KERNEL_CVM_TYPE_NOT_SUPPORTED:
                    return "CVM_AIP_NOT_SUPPORTED";
                case RETURN_CODE.RC_ERR_KERNEL_CVM_TAG_8E_MISSING:
                    return "CVM_TAG_8E_MISSING";
                case RETURN_CODE.RC_ERR_KERNEL_CVM_TAG_8E_FORMAT_ERROR:
                    return "CVM_TAG_8E_FORMAT_ERROR";
                case RETURN_CODE.RC_ERR_KERNEL_CHVM_CODE_NOT_SUPPORTED:
                    return "CVM_CODE_IS_NOT_SUPPORTED";
                case RETURN_CODE.RC_ERR_KERNEL_CVM_COND_CODE_NOT_SUPPORTED:
                    return "CVM_COND_CODE_IS_NOT_SUPPORTED";
                case RETURN_CODE.RC_ERR_KERNEL_CVM_NO_MORE_CVM:
                    return "NO_MORE_CVM";
                case RETURN_CODE.RC_ERR_KERNEL_CVM_PIN_BYPASSED_BEFORE:
                    return "PIN_BYPASSED_BEFORE";
                case RETURN_CODE.RC_ERR_KERNEL_PK_BUFFER_SIZE_TOO_BIG:
                    return "PK_BUFFER_SIZE_TOO_BIG";
                case RETURN_CODE.RC_ERR_KERNEL_PK_FILE_WRITE_ERROR:
                    return "PK_FILE_WRITE_ERROR";
                case RETURN_CODE.RC_ECR_KERNEL_PK_HASH_ERROR:
                    return "PK_HASH_ERROR";
                // The self-test codes cover keys, configuration data and check values. Several
                // texts add "De - active Device" in parentheses.
                case RETURN_CODE.RC_ERR_KERNEL_STP_ERROR_CODE_1:
                    return "FW Self-Test Failed(De - active Device)";
                case RETURN_CODE.RC_ERR_KERNEL_SELF_TEST_ERROR_MTK_KEY:
                    return "TTK Self -Test – No MTK Key or No Key";
                case RETURN_CODE.RC_ERR_KERNEL_SELF_TEST_ERROR_MTK_KEY_STOP:
                    return "TTK Self -Test – MTK Key Stop or Key Stop";
                case RETURN_CODE.RC_ERR_KERNEL_SELF_TEST_ERROR_L2_DATA:
                    return "TTK Self -Test – No EMV L2 Configuration Data";
                case RETURN_CODE.RC_ERR_KERNEL_SELF_TEST_ERROR_L2_CHECK_VALUE:
                    return "TTK Self -Test – EMV L2 Configuration Check Value Failed (De - active Device)";
                case RETURN_CODE.RC_ERR_KERNEL_SELF_TEST_ERROR_FUTURE_KEY_CHECK_VALUE:
                    return "TTK Self -Test – Future Key Check Value Failed(De - active Device)";
                case RETURN_CODE.RC_ERR_KERNEL_SELF_TEST_ERROR_MTK_KEY_HANDLE:
                    return "TTK Self -Test – MTK Key Update Error";
                case RETURN_CODE.RC_ERR_KERNEL_SELF_TEST_ERROR_MTK_KEY_HANDLE_2:
                    return "TTK Self-Test – MTK Key manage error";
                case RETURN_CODE.RC_ERR_KERNEL_SELF_TEST_ERROR_NO_L2DATA_TERMINAL_DATA:
                    return "TTK Self-Test – No EMV L2 Configuration Data – Terminal Data";
                case RETURN_CODE.RC_ERR_KERNEL_SELF_TEST_ERROR_NO_L2DATA_APPLICATION_DATA:
                    return "TTK Self-Test – No EMV L2 Configuration Data – Application Data";
                case RETURN_CODE.RC_ERR_KERNEL_SELF_TEST_ERROR_NO_L2DATA_CA_PUB_KEY:
                    return "TTK Self-Test – No EMV L2 Configuration Data – CA Public Key";
                case RETURN_CODE.RC_ERR_KERNEL_SELF_TEST_ERROR_NO_L2DATA_CRL:
                    return "TTK Self-Test – No EMV L2 Configuration Data – CRL";
                case RETURN_CODE.RC_ERR_KERNEL_SELF_TEST_ERROR_L2DATA_ERROR:
                    return "TTK Self-Test – Error EMV L2 Configuration Data";
                case RETURN_CODE.RC_ERR_KERNEL_SELF_TEST_ERROR_FUTURE_KEY_CHECK_VALUE_2:
                    return "TTK Self-Test – Future Key Check Value Failed(De - active Device)";
                // The kernel outcomes cover unable to go online, a technical issue, declines, a
                // referral, a request to go online, terminated, no application, not accepted,
                // fallback, cancelled, timeout, other, offline approval and decline, unmet
                // conditions and no matching application. Approvals and requests to go online are
                // results, not errors.
                case RETURN_CODE.RC_EMV_OFFLINE_ONLINE_TERMINATED:
                    return "Unable to go online";
                case RETURN_CODE.RC_EMV_OFFLINE_TECHNICAL_ISSUE:
                    return "Technical Issue";
                case RETURN_CODE.RC_EMV_OFFLINE_DECLINED:
                    return "Declined";
                case RETURN_CODE.RC_EMV_OFFLINE_REFERRAL:
                    return "Issuer Referral transaction";
                case RETURN_CODE.RC_EMV_PERFORM_DE_ONLINE_DECLINE:
                    return "Decline the online transaction";
                case RETURN_CODE.RC_EMV_PERFORM_GO_ONLINE:
                    return "Request to go online";
                case RETURN_CODE.RC_EMV_TERMINATED:
                    return "Transaction is terminated";
                case RETURN_CODE.RC_EMV_NO_APP:
                    return "Application was not selected by kernel or ICC format error or ICC missing data error";
                case RETURN_CODE.RC_EMV_ICC_NO_ACCEPT:
                    return "ICC didn't accept transaction";
                case RETURN_CODE.RC_EMV_FALLBACK_FROM_EMV_TO_MSR:
                    return "Application may fallback to magstripe technology";
                case RETURN_CODE.RC_EMV_TRANS_CANCELED:
                    return "Transaction was cancelled";
                case RETURN_CODE.RC_EMV_TIMEOUT:
                    return "Timeout";
                case RETURN_CODE.RC_EMV_OTHER_ERROR:
                    return "Other EMV Error";
                case RETURN_CODE.RC_EMV_OFFLINE_APPROVED:
                    return "Accept the offline transaction";
                case RETURN_CODE.RC_EMV_OFFLINE_DECLINED_2:
                    return "Decline the offline transaction";
                case RETURN_CODE.RC_EMV_CARD_ASK_DECLINED:
                    return "ICC detected tah the conditions of use are not satisfied";
                case RETURN_CODE.RC_EMV_NO_MATCHING_AP:
                    return "No app were found on card matching terminal configuration";
                // These three codes report missing data: no terminal file, no CAPK file, or no CRL
                // entry.
                case RETURN_CODE.RC_EMV_NO_TERMINAL_FILE:
                    return "Terminal file does not exist";
                case RETURN_CODE.RC_EMV_NO_CAPK_FILE:
                    return "CAPK file does not exist";
                case RETURN_CODE.RC_EMV_NO_CRL_ENTRY:
                    return "CRL Entry does not exist";
                // The BLOCKING_DISABLED and DEVICE_NOT_APPLICABLE texts describe when the code is
                // returned rather than addressing an end user.
                case RETURN_CODE.RETURN_CODE_BLOCKING_DISABLED:
                    return "Return code when blocking is disabled";
                case RETURN_CODE.RETURN_CODE_DEVICE_NOT_APPLICABLE:
                    return "Return code when command is not applicable on the selected device";
                // The RKI codes cover a missing serial number or firmware version, and failures at
                // steps 1 to 3, each step's text naming what that step does.
                case RETURN_CODE.RC_ERR_RKI_NO_SERIAL_NUMBER:
                    return "RKI could not retrieve device serial number";
                case RETURN_CODE.RC_ERR_RKI_NO_FIRMWARE_VERSION:
                    return "RKI could not retrieve device firmware version";
                case RETURN_CODE.RC_ERR_RKI_STEP_1:
                    return "RKI failed on Step 1: Authenticate a RKI with Server";
                case RETURN_CODE.RC_ERR_RKI_STEP_2:
                    return "RKI failed on Step 2: Initiate  RKI with Server";
                case RETURN_CODE.RC_ERR_RKI_STEP_3:
                    return "RKI failed on Step 3: Request Key Pair";
                // The RKI update process codes cover serial number, certificates, start, key
                // device group, PEDI, RSA signature, PEDK and PEDV failures, completion with or
                // without more keys, secure task errors, symmetric RKI steps, and auto RKI
                // results. Several RC_ERR_ members here report success.
                case RETURN_CODE.RC_ERR_RKI_UF_GET_SERIAL_NUMBER_FAILED:
                    return "Cannot retrieve device serial number in RKI update";
                case RETURN_CODE.RC_ERR_RKI_UF_GET_CERTIFICATES_FAILED:
                    return "Cannot retrieve device certificates in RKI update";
                case RETURN_CODE.RC_ERR_RKI_UF_STARTING:
                    return "Starting RKI Update Process";
                case RETURN_CODE.RC_ERR_RKI_UF_GET_KEY_DEVICE_GROUP_FAILED:
                    return "Cannot retrieve key device group in RKI update";
                case RETURN_CODE.RC_ERR_RKI_UF_PEDI_FAILED:
                    return "PEDI Command failed in RKI Update";
                case RETURN_CODE.RC_ERR_RKI_UF_INVALID_RSA_SIGNATURE:
                    return "Invalid RSA Signature in RKI Update";
                case RETURN_CODE.RC_ERR_RKI_UF_PEDK_FAILED:
                    return "PEDK Command failed in RKI Update";
                case RETURN_CODE.RC_ERR_RKI_UF_PEDK_SETTING_KEYS_FAILED:
                    return "PEDK Command failed setting keys in RKI Update";
                case RETURN_CODE.RC_ERR_RKI_UF_PEDV_FAILED:
                    return "PEDV Command failed in RKI Update";
                case RETURN_CODE.RC_ERR_RKI_UF_PEDV_VERIFYING_KEY_FAILED:
                    return "PEDV Command failed verifying keys in RKI Update";
                case RETURN_CODE.RC_ERR_RKI_UF_COMPLETE_SUCCESS:
                    return "Completed RKI Update Process";
                case RETURN_CODE.RC_ERR_RKI_UF_COMPLETE_SUCCESS_MORE_AVAILABLE:
                    return "Completed RKI Update Process. More keys available.";
                case RETURN_CODE.RC_ERR_RKI_UF_COMPLETE_FAILED_EK_K:
                    return "Error ending secure task.";
                case RETURN_CODE.RC_ERR_RKI_UF_UNKNOWN_FAILURE:
                    return "Unknown Failure.";
                case RETURN_CODE.RC_ERR_RKI_UF_SYM_REQ_KEY_PAIR:
                    return "Failed on device key request, symmetric RKI.";
                case RETURN_CODE.RC_ERR_RKI_UF_SYM_GET_UPDATE_KEYS:
                    return "Failed to get keys from the server, symmetric RKI.";
                case RETURN_CODE.RC_ERR_RKI_UF_SYM_SET_KEYS:
                    return "Failed on device to set key, symmetric RKI.";
                case RETURN_CODE.RC_ERR_RKI_UF_SYM_SET_SERVER_KEYS:
                    return "Failed to validate key with server, symmetric RKI.";
                case RETURN_CODE.RC_ERR_RKI_UF_COMPLETE_FAILED:
                    return "Error starting secure task.";
                case RETURN_CODE.RC_ERR_RKI_UF_COMPLETE_SUCCESS_AUTO:
                    return "Auto RKI succeeded";
                case RETURN_CODE.RC_ERR_RKI_UF_COMPLETE_FAILED_AUTO:
                    return "Auto RKI failed";
                // These device file and card codes cover sleep mode, a file existing or missing,
                // IO line low, open file, smart card, MSR data, command timeout, read or write, an
                // activation error, bootloader load, a protocol error and a missing picture.
                case RETURN_CODE.RC_ERR_CANNOT_ENTER_SLEEP_MODE:
                    return "Can not enter sleep mode";
                case RETURN_CODE.RC_ERR_FILE_EXISTED:
                    return "File has existed";
                case RETURN_CODE.RC_ERR_FILE_NOT_EXISTED:
                    return "File has not existed";
                case RETURN_CODE.RC_ERR_IO_LINE_LOW:
                    return "IO line low -- Card error after session start";
                case RETURN_CODE.RC_ERR_OPEN_FILE:
                    return "Open File Error";
                case RETURN_CODE.RC_ERR_SMARTCARD:
                    return "SmartCard Error";
                case RETURN_CODE.RC_ERR_GET_MSR_CARD_DATA:
                    return "Get MSR Card data is error";
                case RETURN_CODE.RC_ERR_COMMAND_TIMEOUT:
                    return "Command time out";
                case RETURN_CODE.RC_ERR_FILE_READ_WRITE:
                    return "File read or write is error";
                case RETURN_CODE.RC_ERR_ACTIVE_1850:
                    return "Active 1850 error!";
                case RETURN_CODE.RC_ERR_LOAD_BOOTLOADER:
                    return "Load bootloader error";
                case RETURN_CODE.RC_ERR_PROTOCOL:
                    return "Protocol Error- STX or ETX or check error.";
                case RETURN_CODE.RC_ERR_PICTURE_NOT_EXIST:
                    return "Picture is not exist";
                case RETURN_CODE.RC_ERR_TIMEOUT:
                    return "Timeout";
                // The ATR and power-up codes cover an invalid TS, an MSR decode error, no
                // response, no swipe, no financial card, unsupported F and D, protocol and power
                // problems, an ATR that is too long, and EMV checks on TA1, TB1, TC2, TA3, TB3,
                // TC1, TD2 and TCK. Some numbered pairs of members share one text.
                case RETURN_CODE.RC_ERR_INVALID_TS_CHARACTER:
                    return "invalid TS character received - Wrong operation step";
                case RETURN_CODE.RC_ERR_DECODE_MSR:
                    return "Decode MSR Error";
                case RETURN_CODE.RC_ERR_TRIMAGII_NO_RESPONSE:
                    return "TriMagII no Response";
                case RETURN_CODE.RC_ERR_NO_SWIPE_MSR_CARD:
                    return "No Swipe MSR Card";
                case RETURN_CODE.RC_ERR_NO_FINANCIAL_CARD:
                    return "No Financial Card";
                case RETURN_CODE.RC_ERR_UNSUPPORTED_F_D:
                    return "Unsupported F, D, or combination of F and D";
                case RETURN_CODE.RC_ERR_PROTOCOL_NOT_SUPPORTED_TD1:
                    return "protocol not supported EMV TD1 out of range";
                case RETURN_CODE.RC_ERR_POWER_LEVEL:
                    return "power not at proper level";
                case RETURN_CODE.RC_ERR_ATR_TOO_LONG:
                    return "ATR length too long";
                case RETURN_CODE.RC_ERR_EMV_INVALID_TA1:
                    return "EMV invalid TA1 byte value";
                case RETURN_CODE.RC_ERR_EMV_TB1_REQUIRED:
                    return "EMV TB1 required";
                case RETURN_CODE.RC_ERR_EMV_UNSUPPORTED_TB1:
                    return "EMV Unsupported TB1 only 00 allowed";
                case RETURN_CODE.RC_ERR_EMV_INVALID_BWI_CWI:
                    return "EMV Card Error, invalid BWI or CWI";
                case RETURN_CODE.RC_ERR_EMV_TB2_NOT_ALLOWED:
                    return "EMV TB2 not allowed in ATR";
                case RETURN_CODE.RC_ERR_EMV_TC2_OUT_OF_RANGE:
                    return "EMV TC2 out of range";
                case RETURN_CODE.RC_ERR_EMV_TC2_OUT_OF_RANGE_2:
                    return "EMV TC2 out of range";
                case RETURN_CODE.RC_ERR_EMV_TA3_INVALID:
                    return "per EMV96 TA3 must be > 0xF";
                case RETURN_CODE.RC_ERR_ICC_POWER_UP:
                    return "ICC error on power-up";
                case RETURN_CODE.RC_ERR_EMV_TB3_REQUIRED:
                    return "EMV T=1 then TB3 required";
                case RETURN_CODE.RC_ERR_INVALID_BWI_CWI:
                    return "Card Error, invalid BWI or CWI";
                case RETURN_CODE.RC_ERR_INVALID_BWI_CWI_2:
                    return "Card Error, invalid BWI or CWI";
                case RETURN_CODE.RC_ERR_EMV_TC1_TB3_CONFLICT:
                    return "EMV TC1/TB3 conflict*";
                case RETURN_CODE.RC_ERR_EMV_TD2_OUT_OF_RANGE:
                    return "EMV TD2 out of range must be T=1";
                case RETURN_CODE.RC_ERR_TCK:
                    return "TCK error";
                case RETURN_CODE.RC_ERR_CONNECTOR_NO_VOLTAGE:
                    return "connector has no voltage setting";
                case RETURN_CODE.RC_ERR_ICC_POWER_UP_SBLK:
                    return "ICC error on power-up invalid (SBLK(IFSD) exchange";
                case RETURN_CODE.RC_ERR_ICC_AFTER_SESSION_START:
                    return "ICC error after session start";
                // These EMV results are prefixed "EMV:" in their texts: go online, accept or
                // decline offline or online, fallback, conditions not satisfied, not accepted,
                // cancelled, not selected, terminated and other. Several repeat the wording of
                // RC_EMV_ members above but are separate values, each with its own case.
                case RETURN_CODE.RC_EMV_REQUEST_ONLINE:
                    return "Request to go online";
                case RETURN_CODE.RC_EMV_ACCEPT_OFFLINE:
                    return "EMV: Accept the offline transaction";
                case RETURN_CODE.RC_EMV_DECLINE_OFFLINE:
                    return "EMV: Decline the offline transaction";
                case RETURN_CODE.RC_EMV_ACCEPT_ONLINE:
                    return "EMV: Accept the online transaction";
                case RETURN_CODE.RC_EMV_DECLINE_ONLINE:
                    return "EMV: Decline the online transaction";
                case RETURN_CODE.RC_EMV_FALLBACK_TO_MSR:
                    return "EMV: Application may fallback to magstripe technology";
                case RETURN_CODE.RC_EMV_CONDITIONS_NOT_SATISFIED:
                    return "EMV: ICC detected tah the conditions of use are not satisfied";
                case RETURN_CODE.RC_EMV_ICC_NOT_ACCEPTED:
                    return "EMV: ICC didn't accept transaction";
                case RETURN_CODE.RC_EMV_CANCELLED:
                    return "EMV: Transaction was cancelled";
                case RETURN_CODE.RC_EMV_APP_NOT_SELECTED:
                    return "EMV: Application was not selected by kernel or ICC format error or ICC missing data error";
                case RETURN_CODE.RC_EMV_TRANSACTION_TERMINATED:
                    return "EMV: Transaction is terminated";
                case RETURN_CODE.RC_EMV_OTHER:
                    return "EMV: Other EMV Error";
                // The low-level ICC codes cover no response, communication timeout and error,
                // encrypted C-APDU length or format, a seated card taking priority over MSR, no
                // financial card, TLV length over its maximum, L2 not idle, transaction type, and
                // terminal data configuration.
                case RETURN_CODE.RC_NO_RESPONSE:
                    return "NO RESPONSE";
                case RETURN_CODE.RC_ERR_ICC_COMM_TIMEOUT:
                    return "ICC communication timeout";
                case RETURN_CODE.RC_ERR_ICC_COMM_ERROR:
                    return "ICC communication Error";
                case RETURN_CODE.RC_ERR_ICC_APDU_LENGTH:
                    return "ICC Encrypted C - APDU Data Structure Length Error Or Format Error.";
                case RETURN_CODE.RC_ERR_ICC_SEATED_PRIORITY:
                    return "ICC Card Seated and Highest Priority, disable MSR work request";
                case RETURN_CODE.RC_ERR_NO_FINANCIAL_CARD_2:
                    return "No Financial Card";
                case RETURN_CODE.RC_ERR_TLV_LENGTH_EXCEEDED:
                    return "In Encrypt Result state, TLV total Length is greater than Max Length";
                case RETURN_CODE.RC_ERR_ICC_L2_NOT_IDLE:
                    return "ICC L2 is not in idle state.";
                case RETURN_CODE.RC_ERR_TRANSACTION_TYPE:
                    return "Transaction Type Error.";
                case RETURN_CODE.RC_ERR_MAJOR_CONFIG:
                    return "Major Config Error for Set Terminal Data.";
                // The RKI server codes cover HTTP errors at authorisation and at each step.
                // Details per step follow: step 1 challenge and key issues, step 2 customer key,
                // slot, KSI and TR31 block issues, and step 3 record, injection and response form.
                // Each step also has its own firmware NAK code.
                case RETURN_CODE.RC_ERR_RKI_HTTP_AUTHORIZE:
                    return "Server returned a HTTP error condition on Authorize";
                case RETURN_CODE.RC_ERR_RKI_HTTP_STEP_1:
                    return "Server returned a HTTP error condition on Step 1";
                case RETURN_CODE.RC_ERR_RKI_HTTP_STEP_2:
                    return "Server returned a HTTP error condition on Step 2";
                case RETURN_CODE.RC_ERR_RKI_HTTP_STEP_3:
                    return "Server returned a HTTP error condition on Step 3";
                case RETURN_CODE.RC_ERR_RKI_AUTH_NO_KEY_INFO:
                    return "Authorization: Cannot initialize RKI; no customer/ key information found";
                case RETURN_CODE.RC_ERR_RKI_STEP1_NO_KEY_INJECTION:
                    return "Step 1: No key injection established";
                case RETURN_CODE.RC_ERR_RKI_STEP1_ENCRYPT_CHALLENGE:
                    return "Step 1: Failed to encrypt challenge";
                case RETURN_CODE.RC_ERR_RKI_STEP1_CHALLENGE_LENGTH:
                    return "Step 1: challenge length is incorrect";
                case RETURN_CODE.RC_ERR_RKI_STEP1_CHALLENGE_DATA:
                    return "Step 1: Incorrect challenge data";
                case RETURN_CODE.RC_ERR_RKI_STEP1_RESPONSE_LENGTH:
                    return "Step 1: Response length incorrect";
                case RETURN_CODE.RC_ERR_RKI_STEP1_NAK:
                    return "Step 1: Firmware responded NAK for Step 1";
                case RETURN_CODE.RC_ERR_RKI_STEP1_NO_ADMIN_KEY:
                    return "Step 1: Admin key not found fdor Step 1";
                case RETURN_CODE.RC_ERR_RKI_STEP2_NO_CUSTOMER_KEY:
                    return "Step 2: Customer key id could not be found in the DB";
                case RETURN_CODE.RC_ERR_RKI_STEP2_NO_KEY_SLOT:
                    return "Step 2: Key Slot does not exist";
                case RETURN_CODE.RC_ERR_RKI_STEP2_NO_FUTURE_KSI:
                    return "Step 2: Could not get the future KSI from the server";
                case RETURN_CODE.RC_ERR_RKI_STEP2_NO_TR31_BLOCK:
                    return "Step 2: Could not get TR31 data block";
                case RETURN_CODE.RC_ERR_RKI_STEP2_TR31_LENGTH:
                    return "Step 2: TR31 block length is incorrect";
                case RETURN_CODE.RC_ERR_RKI_STEP2_CHALLENGE_DATA:
                    return "Step 2: Incorrect challenge data";
                case RETURN_CODE.RC_ERR_RKI_STEP2_NAK:
                    return "Step 2: Firmware responded NAK for Step 2";
                case RETURN_CODE.RC_ERR_RKI_STEP3_NO_RECORD:
                    return "Step 3: No key injection record found";
                case RETURN_CODE.RC_ERR_RKI_STEP3_INJECTION_FAILED:
                    return "Step 3: Remote Key Injection failed(NAK)";
                case RETURN_CODE.RC_ERR_RKI_STEP3_RESPONSE_FORM:
                    return "Step 3: Incorrect response form";
                case RETURN_CODE.RC_ERR_RKI_STEP3_NAK:
                    return "Step 3: Firmware responded NAK for Step 3";
                // GET_ONLINE_PIN returns its name. The data and RID storage codes that follow
                // cover missing data, access, RID existing or not, index, maximum exceeded, hash
                // and a busy system.
                case RETURN_CODE.RC_GET_ONLINE_PIN:
                    return "GET_ONLINE_PIN";
                case RETURN_CODE.RC_ERR_DATA_NOT_EXIST:
                    return "Data not exist";
                case RETURN_CODE.RC_ERR_DATA_ACCESS:
                    return "Data access error";
                case RETURN_CODE.RC_ERR_RID_NOT_EXIST:
                    return "RID not exist";
                case RETURN_CODE.RC_ERR_RID_EXISTED:
                    return "RID existed";
                case RETURN_CODE.RC_ERR_INDEX_NOT_EXIST:
                    return "Index not exist";
                case RETURN_CODE.RC_ERR_MAXIMUM_EXCEEDED:
                    return "Maximum exceeded";
                case RETURN_CODE.RC_ERR_HASH:
                    return "Hash error";
                case RETURN_CODE.RC_ERR_SYSTEM_BUSY:
                    return "System Busy";
                // Every CM100 text starts with "CM100". The codes run from success through
                // parameter, output buffer, card detection, collision, saved data, CID and command
                // errors.
                case RETURN_CODE.RC_CM100_SUCCESS:
                    return "CM100 Success";
                case RETURN_CODE.RC_CM100_PARAMETER_ERROR:
                    return "CM100 Parameter Error";
                case RETURN_CODE.RC_CM100_LOW_OUTPUT_BUFFER:
                    return "CM100 Low Output Buffer";
                case RETURN_CODE.RC_CM100_CARD_NOT_FOUND:
                    return "CM100 Card Not Found";
                case RETURN_CODE.RC_CM100_COLLISION_CARD_EXISTS:
                    return "CM100 Collision Card Exists";
                case RETURN_CODE.RC_CM100_TOO_MANY_CARDS:
                    return "CM100 Too Many Cards Exist";
                case RETURN_CODE.RC_CM100_SAVED_DATA_NOT_EXIST:
                    return "CM100 Saved Data Does Not Exist";
                case RETURN_CODE.RC_CM100_NO_DATA:
                    return "CM100 No Data Available";
                case RETURN_CODE.RC_CM100_INVALID_CID:
                    return "CM100 Invalid CID Returned";
                case RETURN_CODE.RC_CM100_INVALID_CARD:
                    return "CM100 Invalid Card Exists";
                case RETURN_CODE.RC_CM100_COMMAND_UNSUPPORTED:
                    return "CM100 Command Unsupported";
                case RETURN_CODE.RC_CM100_COMMAND_PROCESS_ERROR:
                    return "CM100 Error In Command Process";
                case RETURN_CODE.RC_CM100_INVALID_COMMAND:
                    return "CM100 Invalid Command";
                // These generic reader command codes cover an unknown command, a wrong parameter
                // (the text gives command length as an example), a wait past BWT, busy with a
                // previous command, retries over the limit, and invalid manufacturing data.
                case RETURN_CODE.RC_ERR_UNKNOWN_COMMAND:
                    return "Unknown command";
                case RETURN_CODE.RC_ERR_WRONG_PARAMETER:
                    return "Wrong parameter (such as the length of the command is incorrect)";
                case RETURN_CODE.RC_ERR_WAIT:
                    return "Wait (the command couldn’t be finished in BWT)";
                case RETURN_CODE.RC_ERR_BUSY:
                    return "Busy (a previously command has not been finished)";
                case RETURN_CODE.RC_ERR_RETRIES_OVER_LIMIT:
                    return "Number of retries over limit";
                case RETURN_CODE.RC_ERR_INVALID_MFG_DATA:
                    return "Invalid Manufacturing system data";
                // These authentication and key codes cover not authenticated and invalid master,
                // MAC, data and pairing keys, with two reserved values among them. They also cover
                // no nonce, no GUID (the text says to call getVersion first), a failed MAC
                // calculation (the text advises checking the BDK value), not ready, and not MAC
                // data.
                case RETURN_CODE.RC_ERR_NOT_AUTHENTICATED:
                    return "Not authenticated";
                case RETURN_CODE.RC_ERR_INVALID_MASTER_DUKPT_KEY:
                    return "Invalid Master DUKPT Key";
                case RETURN_CODE.RC_ERR_INVALID_MAC_KEY:
                    return "Invalid MAC Key";
                case RETURN_CODE.RC_ERR_RESERVED_1:
                    return "Reserved for future use";
                case RETURN_CODE.RC_ERR_RESERVED_2:
                    return "Reserved for future use";
                case RETURN_CODE.RC_ERR_INVALID_DATA_DUKPT_KEY:
                    return "Invalid DATA DUKPT Key";
                case RETURN_CODE.RC_ERR_INVALID_PIN_PAIRING_DUKPT_KEY:
                    return "Invalid PIN Pairing DUKPT Key";
                case RETURN_CODE.RC_ERR_INVALID_DATA_PAIRING_DUKPT_KEY:
                    return "Invalid DATA Pairing DUKPT Key";
                case RETURN_CODE.RC_ERR_NO_NONCE:
                    return "No nonce generated";
                case RETURN_CODE.RC_ERR_NO_GUID:
                    return "No GUID available.  Perform getVersion first.";
                case RETURN_CODE.RC_ERR_MAC_CALCULATION:
                    return "MAC Calculation unsuccessful. Check BDK value.";
                case RETURN_CODE.RC_ERR_NOT_READY:
                    return "Not ready";
                case RETURN_CODE.RC_ERR_NOT_MAC_DATA:
                    return "not MAC Data";
                // The certificate and check codes cover an invalid certificate, a duplicate key,
                // AT, TR34, TR31 and MAC checks, firmware download, an existing KEK, a full log,
                // the removal sensor, and hardware problems.
                case RETURN_CODE.RC_ERR_INVALID_CERTIFICATE:
                    return "Invalid Certificate";
                case RETURN_CODE.RC_ERR_DUPLICATE_KEY:
                    return "Duplicate key detected";
                case RETURN_CODE.RC_ERR_AT_CHECKS:
                    return "AT checks failed";
                case RETURN_CODE.RC_ERR_TR34_CHECKS:
                    return "TR34 checks failed";
                case RETURN_CODE.RC_ERR_TR31_CHECKS:
                    return "TR31 checks failed";
                case RETURN_CODE.RC_ERR_MAC_CHECKS:
                    return "MAC checks failed";
                case RETURN_CODE.RC_ERR_FIRMWARE_DOWNLOAD:
                    return "Firmware download failed";
                case RETURN_CODE.RC_ERR_LCL_KEK_EXISTS:
                    return "LCL - KEK exists";
                case RETURN_CODE.RC_ERR_LOG_FULL:
                    return "Log is full";
                case RETURN_CODE.RC_ERR_REMOVAL_SENSOR:
                    return "Removal sensor unengaged";
                case RETURN_CODE.RC_ERR_HARDWARE:
                    return "Any hardware problems";
                // The ICC and configuration data codes cover an ICC timeout or data error, a card
                // not powered up, no AID or terminal data, and a wrong TLV format.
                case RETURN_CODE.RC_ERR_ICC_TIMEOUT:
                    return "ICC communication timeout";
                case RETURN_CODE.RC_ERR_ICC_DATA:
                    return "ICC data error (such check sum error)";
                case RETURN_CODE.RC_ERR_SMART_CARD_NOT_POWERED:
                    return "Smart Card not powered up";
                case RETURN_CODE.RC_ERR_NO_AID:
                    return "No AID or No Application Data";
                case RETURN_CODE.RC_ERR_NO_TERMINAL_DATA:
                    return "No Terminal Data";
                case RETURN_CODE.RC_ERR_WRONG_TLV_FORMAT:
                    return "Wrong TLV format";
                // These texts state list limits: at most 16 AIDs, 96 CA keys and 30 CRL entries.
                // The message therefore tells the reader which maximum was reached.
                case RETURN_CODE.RC_ERR_AID_LIST_FULL:
                    return "AID list is full, maxim is 16";
                case RETURN_CODE.RC_ERR_NO_CA_KEY:
                    return "No any CA Key";
                case RETURN_CODE.RC_ERR_NO_CA_KEY_RID:
                    return "No CA Key  RID";
                case RETURN_CODE.RC_ERR_NO_CA_KEY_INDEX:
                    return "No CA Key  Index";
                case RETURN_CODE.RC_ERR_CA_KEY_LIST_FULL:
                    return "CA Key  list is full, maxim is 96";
                case RETURN_CODE.RC_ERR_WRONG_CA_KEY_HASH:
                    return "Wrong CA Key hash";
                case RETURN_CODE.RC_ERR_WRONG_TRANSACTION_FORMAT:
                    return "Wrong Transaction Command Format";
                case RETURN_CODE.RC_ERR_UNEXPECTED_COMMAND:
                    return "Unexpected Command";
                case RETURN_CODE.RC_ERR_NO_CRL:
                    return "No CRL";
                case RETURN_CODE.RC_ERR_CRL_LIST_FULL:
                    return "CRL list is full, maxim is 30";
                case RETURN_CODE.RC_ERR_NO_AMOUNT:
                    return "No amount, other amount and transaction type in Transaction Command";
                case RETURN_CODE.RC_ERR_WRONG_CA_HASH_ALGORITHM:
                    return "Wrong CA Hash and Encryption algorithm";
                // These frame codes repeat the contactless set: header tag, command, sub-command,
                // CRC, parameters, malformed data, timeout, NACK, command and sub-command not
                // allowed, and outbound overflow.
                case RETURN_CODE.RC_ERR_CMD_HEADER_TAG:
                    return "Incorrect Header Tag";
                case RETURN_CODE.RC_ERR_CMD_UNKNOWN:
                    return "Unknown Command";
                case RETURN_CODE.RC_ERR_CMD_UNKNOWN_SUB:
                    return "Unknown Sub-Command";
                case RETURN_CODE.RC_ERR_CMD_CRC:
                    return "CRC Error in Frame";
                case RETURN_CODE.RC_ERR_CMD_INCORRECT_PARAMETER:
                    return "Incorrect Parameter";
                case RETURN_CODE.RC_ERR_CMD_PARAMETER_NOT_SUPPORTED:
                    return "Parameter Not Supported";
                case RETURN_CODE.RC_ERR_CMD_MALFORMATTED_DATA:
                    return "Mal-formatted Data";
                case RETURN_CODE.RC_ERR_CMD_TIMEOUT:
                    return "Timeout";
                case RETURN_CODE.RC_ERR_CMD_FAILED:
                    return "Failed / NACK";
                case RETURN_CODE.RC_ERR_CMD_NOT_ALLOWED:
                    return "Command not Allowed";
                case RETURN_CODE.RC_ERR_CMD_SUB_NOT_ALLOWED:
                    return "Sub-Command is not Allowed";
                case RETURN_CODE.RC_ERR_CMD_OUTBOUND_OVERFLOW:
                    return "Outbound Buffer Overflow";
                // Every PKI text starts with "PKI". The codes cover command and parameter errors,
                // key creation, file operations, the key box lock, certificate requests and
                // validation, TR31 and TR34 handling, nonces, TM4 communication and MSR keys,
                // passwords, UTC, logs and status updates.
                case RETURN_CODE.RC_ERR_PKI_COMMAND_FAILED:
                    return "PKI Command Failed";
                case RETURN_CODE.RC_ERR_PKI_COMMAND_NOT_ALLOWED:
                    return "PKI Command Not Allowed";
                case RETURN_CODE.RC_ERR_PKI_INCORRECT_PARAMETER:
                    return "PKI Incorrect Parameter";
                case RETURN_CODE.RC_ERR_PKI_PARAMETER_NOT_SUPPORTED:
                    return "PKI Parameter Not Supported";
                case RETURN_CODE.RC_ERR_PKI_KEY_ALREADY_CREATED:
                    return "PKI Key Already Created";
                case RETURN_CODE.RC_ERR_PKI_FILE_CREATE:
                    return "PKI File Create Fail";
                case RETURN_CODE.RC_ERR_PKI_FILE_WRITE:
                    return "PKI File Write Fail";
                case RETURN_CODE.RC_ERR_PKI_FILE_READ:
                    return "PKI File Read Fail";
                case RETURN_CODE.RC_ERR_PKI_FILE_OPEN:
                    return "PKI File Open Fail";
                case RETURN_CODE.RC_ERR_PKI_LOG_FILE_UPDATE:
                    return "PKI Log File Update Fail";
                case RETURN_CODE.RC_ERR_PKI_UMFG_KEY_BOX_LOCKED:
                    return "PKI UMFG Key Box is Locked";
                case RETURN_CODE.RC_ERR_PKI_DATA_KEY_CREATE:
                    return "PKI Data Key Create Fail";
                case RETURN_CODE.RC_ERR_PKI_SIGN_KEY_CREATE:
                    return "PKI Sign Key Create Fail";
                case RETURN_CODE.RC_ERR_PKI_CERT_REQUEST_CREATE:
                    return "PKI Certification Request Create Fail";
                case RETURN_CODE.RC_ERR_PKI_TAMPER_ACTIVATE:
                    return "PKI Tamper Activate Error";
                case RETURN_CODE.RC_ERR_PKI_FILE_EMPTY:
                    return "PKI File is Empty";
                case RETURN_CODE.RC_ERR_PKI_SMFG_SIGNING_VERIFICATION:
                    return "PKI SMFG Signing Verification Fail";
                case RETURN_CODE.RC_ERR_PKI_FIND_KEYID:
                    return "PKI Error Finding KeyID";
                case RETURN_CODE.RC_ERR_PKI_FIND_CERT_CA_KEYID:
                    return "PKI Error Finding Cert CA KeyID";
                case RETURN_CODE.RC_ERR_PKI_FILE_NAME:
                    return "PKI Error File Name";
                case RETURN_CODE.RC_ERR_PKI_DECODE_CERT:
                    return "PKI Error Decoding Certificate";
                case RETURN_CODE.RC_ERR_PKI_CERT_TREE_VALIDATION:
                    return "PKI Error Certification Tree Validation";
                case RETURN_CODE.RC_ERR_PKI_MEMORY_ALLOCATION:
                    return "PKI Memory Allocation Error";
                case RETURN_CODE.RC_ERR_PKI_INVALID_CERT:
                    return "PKI Invalid Certificate";
                case RETURN_CODE.RC_ERR_PKI_TR31_WRAP:
                    return "PKI TR31 Wrapping Error";
                case RETURN_CODE.RC_ERR_PKI_TR34_UNWRAP:
                    return "PKI TR34 Unwrap Error";
                case RETURN_CODE.RC_ERR_PKI_EXTRACT_KEYS:
                    return "PKI Extract Keys Error";
                case RETURN_CODE.RC_ERR_PKI_RSA_PSS_SIGNATURE:
                    return "PKI RSA PSS Signature Error";
                case RETURN_CODE.RC_ERR_PKI_CERT_REQUEST:
                    return "PKI Cert Request Error";
                case RETURN_CODE.RC_ERR_PKI_SIGN_CERT_REQUEST:
                    return "PKI Sign Cert Request Error";
                case RETURN_CODE.RC_ERR_PKI_EXTRACT_PRIVATE_KEY:
                    return "PKI Extract Private Key Error";
                case RETURN_CODE.RC_ERR_PKI_CREATE_NONCE:
                    return "PKI Create Nonce Error";
                case RETURN_CODE.RC_ERR_PKI_KDH_RANDOM_NONCE:
                    return "PKI KDH Random Nonce Error";
                case RETURN_CODE.RC_ERR_PKI_KEY_VERIFICATION_STRUCT:
                    return "PKI Construct Key Verification ANSN1 Struct Error";
                case RETURN_CODE.RC_ERR_PKI_GET_CERT:
                    return "PKI Get Certification Error";
                case RETURN_CODE.RC_ERR_PKI_GET_CERT_CA:
                    return "PKI Get Certification CA Error";
                case RETURN_CODE.RC_ERR_PKI_CERT_LOAD_STATE:
                    return "PKI Certificate Load State Error";
                case RETURN_CODE.RC_ERR_PKI_SERIAL_NUMBER_READ:
                    return "PKI Serial Number Read Error";
                case RETURN_CODE.RC_ERR_PKI_DEV_CERT_NOT_VALIDATED:
                    return "PKI Dev Certification Not Validated";
                case RETURN_CODE.RC_ERR_PKI_TM4_COMM:
                    return "PKI TM4 Comunication Error";
                case RETURN_CODE.RC_ERR_PKI_TM4_TAMPER:
                    return "PKI TM4 Tamper";
                case RETURN_CODE.RC_ERR_PKI_PVICARD:
                    return "PKI PVICard Error";
                case RETURN_CODE.RC_ERR_PKI_PASSWORD:
                    return "PKI Password Error";
                case RETURN_CODE.RC_ERR_PKI_SAFETY_ACCESS_NOT_ALLOWED:
                    return "PKI Safety Access Not Allowed";
                case RETURN_CODE.RC_ERR_PKI_CRL_DATA_NOT_EXIST:
                    return "PKI CRL Data Doesn’t Exist";
                case RETURN_CODE.RC_ERR_PKI_NO_KRD_NONCE:
                    return "PKI No KRD Nonce";
                case RETURN_CODE.RC_ERR_PKI_SET_UTC:
                    return "PKI Set UTC Fail";
                case RETURN_CODE.RC_ERR_PKI_UTC_VERIFY:
                    return "PKI UTC Verify Fail";
                case RETURN_CODE.RC_ERR_PKI_CERT_DELETE_NOT_ALLOWED:
                    return "PKI Cert Delete Not Allowed";
                case RETURN_CODE.RC_ERR_PKI_TM4_MSR_KEY_FILE_SAVE:
                    return "PKI TM4 MSR Key File Save Error";
                case RETURN_CODE.RC_ERR_PKI_TM4_MSR_KEY_LOAD_KSN:
                    return "PKI TM4 MSR Key Load KSN Error";
                case RETURN_CODE.RC_ERR_PKI_TM4_MSR_KEY_LOAD_IPEK:
                    return "PKI TM4 MSR Key Load IPEK Error";
                case RETURN_CODE.RC_ERR_PKI_SEM_TIMEOUT:
                    return "PKI SEM Timeout Error";
                case RETURN_CODE.RC_ERR_PKI_CERT_MIRROR_COPY:
                    return "PKI Cert Mirror Copy Error";
                case RETURN_CODE.RC_ERR_PKI_SAFETY_LOG_UPDATE:
                    return "PKI Safety Log Update Fail";
                case RETURN_CODE.RC_ERR_PKI_LOCK_STATUS_UPDATE:
                    return "PKI Lock Status Update Fail";
                case RETURN_CODE.RC_ERR_PKI_UMFG_STATUS_UPDATE:
                    return "PKI UMFG Status Update Fail";
                case RETURN_CODE.RC_ERR_PKI_UMFG_CREATE_PRIVATE_KEY:
                    return "PKI UMFG Create Private Key Error";
                // These codes report a sign date error and serial number states: already set, no
                // space, write-once, flash write and read-once errors.
                case RETURN_CODE.RC_ERR_SIGN_DATE:
                    return "Sign Date Error";
                case RETURN_CODE.RC_ERR_SERIAL_NUMBER_ALREADY_SET:
                    return "Serial Number already set";
                case RETURN_CODE.RC_ERR_SERIAL_NUMBER_NO_SPACE:
                    return "Serial Number Space Not Available";
                case RETURN_CODE.RC_ERR_SERIAL_NUMBER_WRITE_ONCE:
                    return "Serial Number Write Once Error";
                case RETURN_CODE.RC_ERR_SERIAL_NUMBER_WRITE_FLASH:
                    return "Serial Number Write Flash Error";
                case RETURN_CODE.RC_ERR_SERIAL_NUMBER_READ_ONCE:
                    return "Serial Number Read Once Error";
                case RETURN_CODE.RC_ERR_SERIAL_NUMBER_FLASH_WRITE:
                    return "Serial Number Flash Write Error";
                // These codes cover certificate validation at root CA, sub CA and certificate
                // level, a failed Ethernet Wi-Fi MAC address setting, config special, a
                // certificate change for FW auth, and expiry of the certificate, FW auth
                // certificate or MFG certificate.
                case RETURN_CODE.RC_ERR_ROOT_CA_CERT_VALIDATION:
                    return "Root CA Cert Validation Fail";
                case RETURN_CODE.RC_ERR_SUB_CA_CERT_VALIDATION:
                    return "SUB CA Cert Validation Fail";
                case RETURN_CODE.RC_ERR_CERT_VALIDATION:
                    return "Cert Validation Fail";
                case RETURN_CODE.RC_ERR_SET_BKE_MAC_ADDRESS:
                    return "Set BKE Ethernet Wi-Fi MAC Address Fail";
                case RETURN_CODE.RC_ERR_NOT_CONFIG_SPECIAL:
                    return "Not Config Special";
                case RETURN_CODE.RC_ERR_CERT_CHANGE_FW_AUTH:
                    return "Certificate Change FW Auth";
                case RETURN_CODE.RC_ERR_CERT_EXPIRED:
                    return "Certificate is Expired";
                case RETURN_CODE.RC_ERR_FW_AUTH_CERT_EXPIRED:
                    return "FW Auth Certificate is expired";
                case RETURN_CODE.RC_ERR_MFG_CERT_EXPIRED:
                    return "MFG Certificate is expired";
                // These codes cover a missing or invalid certificate, an unsupported key name
                // index or key slot, and a key that does not exist, the last listed member.
                case RETURN_CODE.RC_ERR_CERT_MISSING:
                    return "Certificate is missing";
                case RETURN_CODE.RC_ERR_CERT_INVALID:
                    return "Certificate is Invalid";
                case RETURN_CODE.RC_ERR_KEY_NAME_INDEX_NOT_SUPPORTED:
                    return "KeyNameIndex is not support";
                case RETURN_CODE.RC_ERR_KEY_SLOT_NOT_SUPPORTED:
                    return "KeySlot is not support";
                case RETURN_CODE.RC_ERR_KEY_NOT_EXIST:
                    return "Key does not exist";
            };
            // Fallback for RETURN_CODE values without a case. No listed case returns an empty
            // literal, so "" marks an unlisted value, and the method never returns null.
            return "";
        }

    }
    
}
