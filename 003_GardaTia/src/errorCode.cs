/*
 * Turns numeric codes from a card reader stack into readable text, with one static lookup for each
 * code family: EMV application error state, EMV application error function, extended module
 * status, RF state, transaction error and general return code. Each lookup is a single switch on
 * its enum parameter. The case labels are integer literals cast to that enum, so any numeric value
 * can be passed in. A listed value returns a fixed message or a constant name. Every other value
 * reaches the default and returns an empty string, not null and not an exception. The methods
 * share no state and need no call order.
 */
using System;
using System.Collections.Generic;

namespace GardaTia
{
    /// <summary>
    /// The class holds only static methods and no fields, so callers use it through the type name
    /// and an instance would carry nothing. To add a code, add a case to the matching switch. C#
    /// rejects two case labels with the same constant value in one switch, so a value already
    /// present cannot be given a second message by mistake; the compile fails instead.
    /// </summary>
    public class errorCode
    {
        /// <summary>
        /// Maps an error state value to the spelled-out name of that state. Values 0 through 7 are
        /// listed one by one, and 0xFF stands apart. Any value from 8 through 0xFE, or above 0xFF,
        /// returns an empty string. Example: a state of 4 returns the candidate-selection name,
        /// while 9 finds no case and returns "".
        /// </summary>
        public static string getEMVAppErrorState(CEMV_APP_ERROR_STATE code)
        {
            // The switch compares the numeric value of the enum argument against each constant
            // label. The order of the cases has no effect on which one matches; only the values
            // count.
            switch (code)
            {
                // Zero has its own NONE name here, so a zero state comes back as named text and
                // not as the empty default. A caller that tests for an empty result to detect "no
                // state" will not see that for zero.
                case (CEMV_APP_ERROR_STATE)(0x00000000): return "CEMV_APP_ERROR_STATE_NONE";
                case (CEMV_APP_ERROR_STATE)(0x00000001): return "CEMV_APP_ERROR_STATE_SERIAL_COMM";
                case (CEMV_APP_ERROR_STATE)(0x00000002): return "CEMV_APP_ERROR_STATE_VALIDATE_COMMAND";
                case (CEMV_APP_ERROR_STATE)(0x00000003): return "CEMV_APP_ERROR_STATE_TRANSACTION";
                case (CEMV_APP_ERROR_STATE)(0x00000004): return "CEMV_APP_ERROR_STATE_CANDIDATE_SELECTION";
                case (CEMV_APP_ERROR_STATE)(0x00000005): return "CEMV_APP_ERROR_STATE_DISPLAY_APP_MENU";
                case (CEMV_APP_ERROR_STATE)(0x00000006): return "CEMV_APP_ERROR_STATE_LOAD_CONFIG_GROUP";
                case (CEMV_APP_ERROR_STATE)(0x00000007): return "CEMV_APP_ERROR_STATE_CARD_REMOVAL";
                // 0xFF is the only listed value outside the run from 0 to 7. Written as a
                // two-digit literal, it is the same number as 0x000000FF, because leading zeros do
                // not change the value of a hex literal.
                case (CEMV_APP_ERROR_STATE)(0xFF): return "CEMV_APP_ERROR_STATE_UNKNOWN";
                // Any state without a case lands here. An empty string comes back, not null, so
                // the result can be logged or concatenated without a null check. To tell an
                // unknown value from a known one, a caller must test the length.
                default: return "";
            }
        }

        /// <summary>
        /// Maps a function code to the text of its constant name. The codes form three runs: 0x00
        /// to 0x13, 0x20 to 0x26, and the single value 0x30. Values in the gaps, such as 0x14 to
        /// 0x1F or 0x27 to 0x2F, and anything above 0x30, return an empty string. Example: 0x0A,
        /// ten in decimal, returns the cardholder-verification-continue name.
        /// </summary>
        public static string getEMVAppErrorFn(CEMV_APP_ERROR_FN code)
        {
            // The numbers of the cases are all distinct, so each function code matches at most one
            // label. An unmatched code goes straight to the default.
            switch (code)
            {
                // As in the state lookup, a zero function code has its own NONE name, so it never
                // falls to the empty default.
                case (CEMV_APP_ERROR_FN)(0x00000000): return "CEMV_APP_ERROR_FN_NONE";
                case (CEMV_APP_ERROR_FN)(0x00000001): return "CEMV_APP_ERROR_FN_CEMV_INITIALIZE";
                case (CEMV_APP_ERROR_FN)(0x00000002): return "CEMV_APP_ERROR_FN_CEMV_INITIATE_TRANSACTION";
                case (CEMV_APP_ERROR_FN)(0x00000003): return "CEMV_APP_ERROR_FN_CEMV_BUILD_CANDIDATE_LIST";
                case (CEMV_APP_ERROR_FN)(0x00000004): return "CEMV_APP_ERROR_FN_CEMV_FINAL_APPLICATION_SELECTION";
                case (CEMV_APP_ERROR_FN)(0x00000005): return "CEMV_APP_ERROR_FN_CEMV_INITIATE_APPLICATION";
                case (CEMV_APP_ERROR_FN)(0x00000006): return "CEMV_APP_ERROR_FN_CEMV_READ_APPLICATION_DATA";
                case (CEMV_APP_ERROR_FN)(0x00000007): return "CEMV_APP_ERROR_FN_CEMV_OFFLINE_DATA_AUTHENTICATION";
                case (CEMV_APP_ERROR_FN)(0x00000008): return "CEMV_APP_ERROR_FN_CEMV_PROCESS_RESTRICTIONS";
                case (CEMV_APP_ERROR_FN)(0x00000009): return "CEMV_APP_ERROR_FN_CEMV_CARDHOLDER_VERIFICATION";
                case (CEMV_APP_ERROR_FN)(0x0000000A): return "CEMV_APP_ERROR_FN_CEMV_CARDHOLDER_VERIFICATION_CONTINUE";
                case (CEMV_APP_ERROR_FN)(0x0000000B): return "CEMV_APP_ERROR_FN_CEMV_TERMINAL_RISK_MANAGEMENT";
                case (CEMV_APP_ERROR_FN)(0x0000000C): return "CEMV_APP_ERROR_FN_CEMV_TERMINAL_ACTION_ANALYSIS";
                case (CEMV_APP_ERROR_FN)(0x0000000D): return "CEMV_APP_ERROR_FN_CEMV_CARD_ACTION_ANALYSIS";
                case (CEMV_APP_ERROR_FN)(0x0000000E): return "CEMV_APP_ERROR_FN_CEMV_COMPLETION";
                case (CEMV_APP_ERROR_FN)(0x0000000F): return "CEMV_APP_ERROR_FN_CEMV_TRANSACTION_MODE";
                case (CEMV_APP_ERROR_FN)(0x00000010): return "CEMV_APP_ERROR_FN_CEMV_GET_APPLICATION_NAME";
                case (CEMV_APP_ERROR_FN)(0x00000011): return "CEMV_APP_ERROR_FN_CEMV_SET_DATA_ELEMENTS";
                case (CEMV_APP_ERROR_FN)(0x00000012): return "CEMV_APP_ERROR_FN_CEMV_GET_DATA_ELEMENTS";
                // 0x13 ends the first run. The next listed code jumps to 0x20, so 0x14 through
                // 0x1F, sixteen values, have no case and return the empty default.
                case (CEMV_APP_ERROR_FN)(0x00000013): return "CEMV_APP_ERROR_FN_CEMV_UPDATE_EMV_KERNEL_CONFIG_FILE";
                // Codes from 0x20 to 0x26 form a second run. Their names carry a UI prefix, which
                // sets them apart from the kernel-call names in the first run.
                case (CEMV_APP_ERROR_FN)(0x00000020): return " CEMV_APP_ERROR_FN_UI_DISPLAY_CLEAR";
                case (CEMV_APP_ERROR_FN)(0x00000021): return "CEMV_APP_ERROR_FN_UI_DISLAY_TEXT";
                case (CEMV_APP_ERROR_FN)(0x00000022): return "CEMV_APP_ERROR_FN_UI_DISPLAY_BUTTON";
                case (CEMV_APP_ERROR_FN)(0x00000023): return "CEMV_APP_ERROR_FN_UI_LIST_CREATE";
                case (CEMV_APP_ERROR_FN)(0x00000024): return "CEMV_APP_ERROR_FN_UI_LIST_ADD_ITEM";
                case (CEMV_APP_ERROR_FN)(0x00000025): return "CEMV_APP_ERROR_FN_UI_LIST_READ_BUTTON";
                case (CEMV_APP_ERROR_FN)(0x00000026): return "CEMV_APP_ERROR_FN_UI_LIST_GET_SELECTED_ITEM";
                // 0x30 is listed alone. Values 0x27 through 0x2F and everything above 0x30 return
                // the empty default.
                case (CEMV_APP_ERROR_FN)(0x00000030): return "CEMV_APP_ERROR_FN_PCI_START_CUSTOM_DISPLAY_MODE";
                // A function code that is not listed comes back as an empty string, which a caller
                // can tell apart from a listed code only by its length.
                default: return "";
            }
        }

        /// <summary>
        /// Maps an extended status value to a message. The values are grouped by their upper 16
        /// bits, and these groups match the section headers: 0x000A app manager, 0x0006 EMV, 0x0007
        /// CFG, 0x0005 ICC, 0x0009 MSR, 0x0001 PCI, 0x0004 PICC, 0x000B SoftSAM, 0x0002 TLV, 0x0003
        /// UI and 0x0008 UF. The lower 16 bits number the codes inside each group. Example:
        /// 0x00060005 has upper half 0x0006 and lower half 5, and returns the card-timeout message.
        /// </summary>
        public static string getExtendedStatusCode(EXTENDED_STATUS_CODES code)
        {
            // No case covers 0, so a zero extended status returns the empty default. In the
            // general return-code lookup, by contrast, zero has a message.
            switch (code)
            {
/**************************************************************
                                APP MANAGER
***************************************************************/ 
                // Return codes from APP Manager
                case (EXTENDED_STATUS_CODES)(0x000A0000): return "Error creating AppMgr Client";
                // App manager codes count up by one from 0x000A0000. The comments inside this run
                // split consecutive values by the component that reports them; the lookup itself
                // does not use these splits.
                case (EXTENDED_STATUS_CODES)(0x000A0001): return "Invalid client type for this operation";
                case (EXTENDED_STATUS_CODES)(0x000A0002): return "Service is not available";
                case (EXTENDED_STATUS_CODES)(0x000A0003): return "Received bad response from Daemon";
                case (EXTENDED_STATUS_CODES)(0x000A0004): return "Command was canceled";
                case (EXTENDED_STATUS_CODES)(0x000A0005): return "Command was Deferred";
                case (EXTENDED_STATUS_CODES)(0x000A0006): return "Module failed to load";
                case (EXTENDED_STATUS_CODES)(0x000A0007): return "Module missing Init interface";
                case (EXTENDED_STATUS_CODES)(0x000A0008): return "Module missing Exit interface";
                case (EXTENDED_STATUS_CODES)(0x000A0009): return "Module missing Install interface";
                case (EXTENDED_STATUS_CODES)(0x000A000A): return "Module missing Process interface";
                case (EXTENDED_STATUS_CODES)(0x000A000B): return "Failed to install module";
                case (EXTENDED_STATUS_CODES)(0x000A000C): return "Protocol violation";
                case (EXTENDED_STATUS_CODES)(0x000A000D): return "Bad number of AIDs for the module";
                case (EXTENDED_STATUS_CODES)(0x000A000E): return "No EPS module for the CL card";

 /* Return Codes that come from the CL Card Manager */

                case (EXTENDED_STATUS_CODES)(0x000A000F): return "No AID module for the application selected";
                // From 0x000A000F on, the codes relate to the contactless card manager, as the
                // comment above says. They still share the 0x000A upper half with the rest of the
                // app manager codes.
                case (EXTENDED_STATUS_CODES)(0x000A0010): return "No MIFARE module for the CL card";
                case (EXTENDED_STATUS_CODES)(0x000A0011): return "Failed to authenticate MIFARE sector";
                case (EXTENDED_STATUS_CODES)(0x000A0012): return "Failed to read MIFARE block";
                // 0x000A0013 to 0x000A0016 report a fallback from contactless to magstripe,
                // contact, another interface, or a MIFARE module. The caller tells these apart
                // only by the numeric code, or by matching the text.
                case (EXTENDED_STATUS_CODES)(0x000A0013): return "Fallback from contactless interface to magstripe";
                case (EXTENDED_STATUS_CODES)(0x000A0014): return "Fallback from contactless interface to contact";
                case (EXTENDED_STATUS_CODES)(0x000A0015): return "Fallback from contactless interface to other";
                case (EXTENDED_STATUS_CODES)(0x000A0016): return "Fallback from contactless interface to Mifare";
                // The run skips one value. It goes from 0x000A0016 straight to 0x000A0018, so
                // 0x000A0017 returns the empty default.
                case (EXTENDED_STATUS_CODES)(0x000A0018): return "Fallback from AID Module to Mifare to process specified MIDs";
                // From 0x000A0019 on, several messages are the constant name itself and not a
                // sentence. Display code therefore gets identifier-style text for these values,
                // some of them ending in SUCCESS.
                case (EXTENDED_STATUS_CODES)(0x000A0019): return "ERR_APPMGR_CL_DESFIRE_RAW_DATA_SUCCESS";
                case (EXTENDED_STATUS_CODES)(0x000A001A): return "ERR_APPMGR_CL_VIVOCOMM_RAW_DATA_SUCCESS";
                case (EXTENDED_STATUS_CODES)(0x000A001B): return "ERR_APPMGR_CL_VIVOCOMM_RAW_WRITE_SUCCESS";
/* Return Codes that come from the CT Card Manager */
                case (EXTENDED_STATUS_CODES)(0x000A001C): return "Bad number of AIDs for the module";
                // The contact card manager codes run from 0x000A001C to 0x000A001F. The last of
                // them is the contact-to-magstripe fallback.
                case (EXTENDED_STATUS_CODES)(0x000A001D): return "No module for the CT Application Selection";
                case (EXTENDED_STATUS_CODES)(0x000A001E): return "No AID Module to handle selected AID";
                case (EXTENDED_STATUS_CODES)(0x000A001F): return "Fallback from contact interface to magstripe";
/*          Return Codes that come from the MSR Card Manager            */
                case (EXTENDED_STATUS_CODES)(0x000A0020): return "No module registered for MSR cards";
/*          Return Codes that come from the APP Manager                 */
                case (EXTENDED_STATUS_CODES)(0x000A0021): return "Module platform and system platform mismatch";
                // Codes 0x000A0022 to 0x000A002B return constant-style names for outcomes such as
                // decline, advice, reversal, application selection retry, online authorization,
                // online PIN and signature. 0x000A002B is the highest app manager value listed, so
                // 0x000A002C and above return "".
                case (EXTENDED_STATUS_CODES)(0x000A0022): return "ERR_APPMGR_DECLINE";
                case (EXTENDED_STATUS_CODES)(0x000A0023): return "ERR_APPMGR_NO_ADVICE_OR_REVERSAL_REQUIRED";
                case (EXTENDED_STATUS_CODES)(0x000A0024): return "ERR_APPMGR_ADVICE_REQUIRED";
                case (EXTENDED_STATUS_CODES)(0x000A0025): return "ERR_APPMGR_REVERSAL_REQUIRED";
                case (EXTENDED_STATUS_CODES)(0x000A0026): return "ERR_APPMGR_ADVICE_AND_REVERSAL_REQUIRED";
                case (EXTENDED_STATUS_CODES)(0x000A0027): return "ERR_APPMGR_APP_SELECTION_RETRY";
                case (EXTENDED_STATUS_CODES)(0x000A0028): return "ERR_APPMGR_REQUEST_ONLINE_AUTH";
                case (EXTENDED_STATUS_CODES)(0x000A0029): return "ERR_APPMGR_CL_REQUEST_ONLINE_AUTH";
                case (EXTENDED_STATUS_CODES)(0x000A002A): return "ERR_APPMGR_REQUEST_ONLINE_PIN";
                case (EXTENDED_STATUS_CODES)(0x000A002B): return "ERR_APPMGR_REQUEST_SIGNATURE";



/**************************************************************
                                EMV
***************************************************************/ 

                // Return codes from the EMV Application
                // CEMV_STATUS_GENERAL_ERROR maps to any one of the general EMV_APP_ERROR_CODES

                case (EXTENDED_STATUS_CODES)(0x00060000): return "An EMV Level 1 Error Occurred while accessing the Card";

                // The EMV codes start at 0x00060000 and run without a gap up to 0x0006003A. Any
                // lower half from 0 to 0x3A under upper half 0x0006 returns a message, and higher
                // ones return the empty default.
                case (EXTENDED_STATUS_CODES)(0x00060001): return "There is no card inserted in the reader";
                case (EXTENDED_STATUS_CODES)(0x00060002): return "EMVD Response was incorrect";
                // The message is built from two string literals joined with +. C# folds them into
                // one constant at compile time, so this case still returns a single fixed string.
                case (EXTENDED_STATUS_CODES)(0x00060003): return "EMV Kernel Returned an unknown Error (or an error that has not " +
                                                                 " been mapped to a CEMV Error yet)";
                case (EXTENDED_STATUS_CODES)(0x00060004): return "Card rejected due to application level error";
                case (EXTENDED_STATUS_CODES)(0x00060005): return "Card Failed to respond in given time";
                case (EXTENDED_STATUS_CODES)(0x00060006): return "The card is blocked";
                case (EXTENDED_STATUS_CODES)(0x00060007): return "Service not allowed by Card";
                case (EXTENDED_STATUS_CODES)(0x00060008): return "Smartcard transaction failed but application can fallback to " + 
                                                                 " MagStripe";
                case (EXTENDED_STATUS_CODES)(0x00060009): return "Mal-formatted TLV Data";
                case (EXTENDED_STATUS_CODES)(0x0006000A): return "Length of one or more Tags requested via the CEMV_GetDataElements";
                case (EXTENDED_STATUS_CODES)(0x0006000B): return "Data read from card is not formatted correctly";
                case (EXTENDED_STATUS_CODES)(0x0006000C): return "Data read from card is missing one or more mandatory data items";
                case (EXTENDED_STATUS_CODES)(0x0006000D): return "Duplicate Data Element(s) read from Card";
                // 0x0006000E returns the constant name, not a sentence. So do several later EMV
                // codes, such as 0x0006002B, 0x0006002C, 0x0006002D, 0x0006002F and 0x00060033
                // onward.
                case (EXTENDED_STATUS_CODES)(0x0006000E): return "CEMV_STATUS_PSE_NOT_SUPPORTED_BY_CARD";
                case (EXTENDED_STATUS_CODES)(0x0006000F): return "There are no applications on the card";
                case (EXTENDED_STATUS_CODES)(0x00060010): return "No matching application between terminal and card";
                case (EXTENDED_STATUS_CODES)(0x00060011): return "Application list returned in the selection of application has " + 
                                                                 " a wrong data format";
                case (EXTENDED_STATUS_CODES)(0x00060012): return "Application Name was not Found";
                case (EXTENDED_STATUS_CODES)(0x00060013): return "Issuer code table index received from card is not EMV compliant";
                // This message contains a typographic apostrophe (U+2019), not the ASCII one. Code
                // that compares or searches these strings must use the same character. The message
                // for 0x00060015 below has the same form.
                case (EXTENDED_STATUS_CODES)(0x00060014): return "Card didn’t return AIP parameter, which is mandatory in Initiate " + 
                                                                 " Application Processing step";
                case (EXTENDED_STATUS_CODES)(0x00060015): return "Card didn’t return AFL parameter, which is mandatory in Initiate " + 
                                                                 " Application Processing step";
                case (EXTENDED_STATUS_CODES)(0x00060016): return "AFL parameter length is wrong";
                case (EXTENDED_STATUS_CODES)(0x00060017): return "AFL parameter is wrong";
                case (EXTENDED_STATUS_CODES)(0x00060018): return "Expiry date format read from the card is incorrect";
                case (EXTENDED_STATUS_CODES)(0x00060019): return "Effective date format read from the card is incorrect";
                case (EXTENDED_STATUS_CODES)(0x0006001A): return "SFI (Short File Identifier) returned by card has a wrong value";
                // Everything after the first sentence, the note included, lies inside the
                // concatenated string literal. Callers therefore receive and display the whole
                // note as part of the message for 0x0006001B.
                case (EXTENDED_STATUS_CODES)(0x0006001B): return "Short file identifier of the record which is read is not correct" +
                                                                 " Note: This seems very similar to the CEMV_STATUS_SFI_NOT_CORRECT error" +
                                                                 " code and it seems that it is spurious. It is being included for now" +
                                                                 " since the EMV Kernel Specs define them are two separate error codes.";
                case (EXTENDED_STATUS_CODES)(0x0006001C): return "SFI Out of Range";
                case (EXTENDED_STATUS_CODES)(0x0006001D): return "CA Public Key not found for Data Authentication";
                // 0x0006001D to 0x00060025 cover CA public key problems: not found, a failed hash
                // check, bad algorithm indicators, modulus length or exponent, an existing key, no
                // storage space, or corrupt data.
                case (EXTENDED_STATUS_CODES)(0x0006001E): return "CA Public Key failed hash check. Key data is not valid.";
                case (EXTENDED_STATUS_CODES)(0x0006001F): return "CA Public Key Hash Algorithm Indicator has an invalid value.";
                case (EXTENDED_STATUS_CODES)(0x00060020): return "CA Public Key Algorithm Indicator has an invalid value.";
                case (EXTENDED_STATUS_CODES)(0x00060021): return "CA Public Key Modulus length is invalid.";
                case (EXTENDED_STATUS_CODES)(0x00060022): return "CA Public Key Exponent has an invalid value.";
                case (EXTENDED_STATUS_CODES)(0x00060023): return "CA Public Key already exists.";
                case (EXTENDED_STATUS_CODES)(0x00060024): return "There is no more space to store the CA Public Key.";
                case (EXTENDED_STATUS_CODES)(0x00060025): return "CA Public Key data is bad or corrupt.";
                // 0x00060026 reports a missing terminal parameter, and 0x00060027 a CVM list of
                // the wrong length. Both are configuration or card-data conditions, not reader
                // failures.
                case (EXTENDED_STATUS_CODES)(0x00060026): return "A required terminal parameter is missing";
                case (EXTENDED_STATUS_CODES)(0x00060027): return "Length of CVM List is not correct";
                case (EXTENDED_STATUS_CODES)(0x00060028): return "Cryptogram types requested by terminal and returned by card in "+
                                                                 "EMV_CardActionAnalysis and EMV_Completion functions are "+
                                                                 "inconsistent";
                case (EXTENDED_STATUS_CODES)(0x00060029): return "One or More Tags were not found";
                // 0x0006002A is the last EMV code before the group that the surrounding comments
                // describe as not true errors. The lookup treats both groups the same way: it
                // returns text and marks neither as an error or a non-error.
                case (EXTENDED_STATUS_CODES)(0x0006002A): return " Amount parameter format is wrong";

/*              The following statuses are not truly error conditions.  Instead, the CTLS Reader has mapped
                specific kernel events, that need special processing by the POS, to statuses that can easily be
                caught.       */

        /*          Not an Error condition.  This status is used to allow the POS to query the user for the 
                    langauge preference if needed. 
                    It occurs after the card was read by the HCT Lib and the "AID List" was created. 
                    The POS App should react by executing the commands to set the languages, if the card is 
                    NOT going to be removed, then retry the command that set the status.  */
                case (EXTENDED_STATUS_CODES)(0x0006002B): return "CEMV_STATUS_USER_SELECTED_LANGUAGE";
        /*
                    Not an Error condition.  This status is used to allow the POS to handle the signatures and PINs
                    that are used for the CVM processing.  It occurs during CVM processing after "Cardholder
                    Verification" and "CHV continue", if needed.  The 
                    POS App should react by executing the commands to handle the PIN processing. Currently this
                    is not utilized, but may used with future EMV Support 
                */
                case (EXTENDED_STATUS_CODES)(0x0006002C): return "CEMV_STATUS_REQUEST_ONLINE_PIN";
                // 0x0006002D follows the online PIN status, and both return constant-style names.
                // Neither the lookup nor its return value marks them as requests rather than
                // failures, so a caller must compare the numeric code to act on them.
                case (EXTENDED_STATUS_CODES)(0x0006002D): return "CEMV_STATUS_REQUEST_SIGNATURE";
                // The status word in this message is only example text. Nothing here reads or
                // checks a status word; the case matches on the value 0x0006002E alone.
                case (EXTENDED_STATUS_CODES)(0x0006002E): return "Application Selection Retry (for example if GPO returns SW=6985)";
                case (EXTENDED_STATUS_CODES)(0x0006002F): return "CEMV_STATUS_TSC_NOT_INCREASED";

/*              The following statuses are mapped from the Issuer Authentication Fields and are not truly error */
/*                  conditions.                 */
                case (EXTENDED_STATUS_CODES)(0x00060030): return "Authorization Response Code is missing";
                // The issuer authentication statuses 0x00060030 and 0x00060031 return prose
                // messages. The CVM statuses that come right after them return constant names.
                case (EXTENDED_STATUS_CODES)(0x00060031): return "Authorization Response Code is invalid";

    /*              The following three return codes are from the EMV Kernel - the 5th one was defined in the CEMV_App */
                case (EXTENDED_STATUS_CODES)(0x00060032): return "EMV Kernel returned No Online Comm Error";
                // 0x00060033 to 0x0006003A cover CVM outcomes in the same order as the general
                // return codes 0x6001 to 0x6008 further down. Both lists run from type unknown to
                // PIN bypassed before.
                case (EXTENDED_STATUS_CODES)(0x00060033): return "CEMV_STATUS_CVM_TYPE_UNKNOWN";
                case (EXTENDED_STATUS_CODES)(0x00060034): return "CEMV_STATUS_CVM_AIP_NOT_SUPPORTED";
                case (EXTENDED_STATUS_CODES)(0x00060035): return "CEMV_STATUS_CVM_LIST_MISSING";
                case (EXTENDED_STATUS_CODES)(0x00060036): return "CEMV_STATUS_CVM_LIST_FORMAT_ERROR";
                case (EXTENDED_STATUS_CODES)(0x00060037): return "CEMV_STATUS_CVM_CODE_NOT_SUPPORTED";
                case (EXTENDED_STATUS_CODES)(0x00060038): return "CEMV_STATUS_CVM_COND_CODE_NOT_SUPPORTED";
                case (EXTENDED_STATUS_CODES)(0x00060039): return "CEMV_STATUS_CVM_NO_MORE_CVM";
                case (EXTENDED_STATUS_CODES)(0x0006003A): return "CEMV_STATUS_CVM_PIN_BYPASSED_BEFOFRE";



/**************************************************************
                                CFG
***************************************************************/ 

                // Return codes from CFG
                // Error creating a CFG Client
                case (EXTENDED_STATUS_CODES)(0x00070000): return "Error creating CFG Client";
                // The CFG codes use the 0x0007 upper half and stop at 0x00070002. Their client,
                // service and daemon messages are also used for the same conditions in other
                // groups, so only the numeric value shows which module reported the code.
                case (EXTENDED_STATUS_CODES)(0x00070001): return "CFG Service is not available";
                // The same bad-daemon-response text is also returned for 0x000A0003, 0x00010002
                // and 0x00030002. The general codes right after this case, 0x00000001 to
                // 0x00000012, have upper half zero and no module prefix. Any small value from 1 to
                // 0x12 therefore lands on them, whatever its source. They sit under the CFG header
                // only by their place in the code.
                case (EXTENDED_STATUS_CODES)(0x00070002): return "Received bad response from Daemon";

                // General failure for the procedure
                case (EXTENDED_STATUS_CODES)(0x00000001): return "General failure for the procedure";
                // Out of Memory Error
                case (EXTENDED_STATUS_CODES)(0x00000002): return "Out of memory";
                // Bad parameter passed to the procedure
                case (EXTENDED_STATUS_CODES)(0x00000003): return "Bad parameter (s) supplied";
                // Procedure is not supported
                case (EXTENDED_STATUS_CODES)(0x00000004): return "Procedure is not supported";
                // Item was not found in the lookup call
                case (EXTENDED_STATUS_CODES)(0x00000005): return "Item was not found";
                // Item already exists
                case (EXTENDED_STATUS_CODES)(0x00000006): return "Item already exists";
                // Out of bounds error
                case (EXTENDED_STATUS_CODES)(0x00000007): return "Out of bounds error";
                // Not authorized to make the procedure call
                case (EXTENDED_STATUS_CODES)(0x00000008): return "Not authorized";
                // Q error due to bad timing or queuing
                case (EXTENDED_STATUS_CODES)(0x00000009): return "Q error";
                // Operation took too long and timed out
                case (EXTENDED_STATUS_CODES)(0x0000000A): return "Timeout";
                // Device not found on specified port
                case (EXTENDED_STATUS_CODES)(0x0000000B): return "Device not found";
                // File open error
                case (EXTENDED_STATUS_CODES)(0x0000000C): return "File open error";
                // Problem with file operation, i.e. write, read, etc.
                case (EXTENDED_STATUS_CODES)(0x0000000D): return "File operation error";
                // Operation was canceled via cmdCancel()
                case (EXTENDED_STATUS_CODES)(0x0000000E): return "Operation canceled";
                // Resource or device is busy
                case (EXTENDED_STATUS_CODES)(0x0000000F): return "Resource or device is busy";
                // In file services, specified directory not found
                case (EXTENDED_STATUS_CODES)(0x00000010): return "Specified directory not found";
                // In file services, specified file is too big
                case (EXTENDED_STATUS_CODES)(0x00000011): return "Specified file is too big";
                // Not enough memory to complete command
                case (EXTENDED_STATUS_CODES)(0x00000012): return "Not enough memory to complete command";



/**************************************************************
                                ICC
***************************************************************/ 

                // Return codes from Smart Card 
                case (EXTENDED_STATUS_CODES)(0x00050000): return "ICCD Response was Incorrect";
                // The ICC codes use upper half 0x0005 and run from 0x00050000 to 0x0005000A
                // without a gap. Example: 0x00050003 returns the card-not-present message, and
                // 0x0005000B has no case and returns "".
                case (EXTENDED_STATUS_CODES)(0x00050001): return "The slot is already in use for a complex command such as " +
                                                                 " polling or Card Removal";
                case (EXTENDED_STATUS_CODES)(0x00050002): return "The driver resources are dedicated for processing a command " +
                                                                 "on another slot.";
                case (EXTENDED_STATUS_CODES)(0x00050003): return "Error - Card was not present";
                case (EXTENDED_STATUS_CODES)(0x00050004): return "The card is not ready for application level transactions since " +
                                                                 " a TTL session has not been established with the card yet";
                case (EXTENDED_STATUS_CODES)(0x00050005): return "Level 1 error occurred. Card was deactivated by the ICC Service " +
                                                                 " or the smart card driver";
                // The level 1 error is split by outcome. 0x00050005 means the card was
                // deactivated. 0x00050006 means it was not, and the message leaves that decision
                // to the client application.
                case (EXTENDED_STATUS_CODES)(0x00050006): return "Level 1 error occurred. Card was not deactivated by the ICC Service " +
                                                                 "or the smart card driver. Decision to deactivate card " +
                                                                 " left up to the client application";
                case (EXTENDED_STATUS_CODES)(0x00050007): return "The card failed to respond to the APDU command";
                case (EXTENDED_STATUS_CODES)(0x00050008): return "Card is present but ATR data not yet available. Wait until Card " + 
                                                                 "is Ready before calling this function.";
                case (EXTENDED_STATUS_CODES)(0x00050009): return "ATR was returned but the Mode is not known. This condition will " +
                                                                 "occur if a non-standard ATR is returned by the card.";
                // This returns the same out-of-sequence text as MSR code 0x00090002. Only the
                // numeric value separates the contact card source from the magstripe source.
                case (EXTENDED_STATUS_CODES)(0x0005000A): return "Command not allowed (Command used out of sequence)";

/**************************************************************
                                MSR
***************************************************************/ 

                // Return codes from MSR
                case (EXTENDED_STATUS_CODES)(0x00090000): return "MSRD Response was Incorrect";
                // The MSR codes use upper half 0x0009 and stop at 0x00090002. A value such as
                // 0x00090003 returns the empty default.
                case (EXTENDED_STATUS_CODES)(0x00090001): return "A card was swiped but an error occurred";
                // This is the last MSR case. The PCI block that follows uses upper half 0x0001 and
                // runs from 0x00010000 to 0x0001000D without a gap. The PICC block after it uses
                // 0x0004 and runs from 0x00040000 to 0x00040022, also without a gap. In the PICC
                // block, most values from 0x00040004 on return their constant names.
                case (EXTENDED_STATUS_CODES)(0x00090002): return "Command not allowed (Command used out of sequence)";

/**************************************************************
                                PCI
***************************************************************/ 

                // Return codes from PCI
                // Signals an error in creating a PCI Client
                case (EXTENDED_STATUS_CODES)(0x00010000): return "Error creating PCI Client";
                // Signals that the PCI Service is unavailable
                case (EXTENDED_STATUS_CODES)(0x00010001): return "PCI Service is not available";
                // Signals that an error ocurred reading from the Daemon
                case (EXTENDED_STATUS_CODES)(0x00010002): return "Received bad response from Daemon";
                // Signals no keys are available for the PIN request
                case (EXTENDED_STATUS_CODES)(0x00010003): return "No key was found for PIN request";
                // Signals the KSN counter has reach it's max count and can
                // process no more PIN encryption requests
                case (EXTENDED_STATUS_CODES)(0x00010004): return "Key Generation (DUKPT) has reached its end of life. Cease unit operation.";
                // Signals the user pressed cancel while entering a PIN
                case (EXTENDED_STATUS_CODES)(0x00010005): return "PIN entry cancelled";
                // Signals that the key was not formatted correctly
                case (EXTENDED_STATUS_CODES)(0x00010006): return "Key is incorrectly formatted";
                // Signals the Random Number Generator on the device is not functioning
                // If this happens, the unit has detected a physical error and should be sent back
                // as defective
                case (EXTENDED_STATUS_CODES)(0x00010007): return "Random number generator device failure";
                // Signals an illegal char was passed in the PIN or ENTER DATA commands
                case (EXTENDED_STATUS_CODES)(0x00010008): return "Illegal char passed in place of a number";
                // Signals an illegal currency character was part of the command string
                case (EXTENDED_STATUS_CODES)(0x00010009): return "Illegal currency character given in command string";
                // Signals that the command processing was cancelled, via a customer 
                // created signal handler. This is to be used to implement a timeout.
                case (EXTENDED_STATUS_CODES)(0x0001000A): return "Command was cancelled via signal";
                // This signals that intrustion occurred on the keypad
                case (EXTENDED_STATUS_CODES)(0x0001000B): return " Intrusion was detected on the keypad";
                // Signals an attempt to read the keypad while in non-secure display mode
                case (EXTENDED_STATUS_CODES)(0x0001000C): return "Attempt to read keypad while in non-secure display mode";
                // Signals that ENTER DATA command is still in process
                case (EXTENDED_STATUS_CODES)(0x0001000D): return "No data to return";

/**************************************************************
                                PICC
***************************************************************/ 

                // Return codes from PICC
                // Signals an error in creating a PICC Client        
                case (EXTENDED_STATUS_CODES)(0x00040000): return "Error creating PICC Client        ";
                // Signals that the PICC Service is unavailable        
                case (EXTENDED_STATUS_CODES)(0x00040001): return "PICC Service is not available        ";
                // Signals that an error ocurred reading from the Daemon        
                case (EXTENDED_STATUS_CODES)(0x00040002): return "Received bad response from Daemon        ";
                // Signals the user pressed cancel in the middle of an operation        
                case (EXTENDED_STATUS_CODES)(0x00040003): return "Command was cancelled via signal        ";
                // Signals there was a timeout waiting to find a card        
                case (EXTENDED_STATUS_CODES)(0x00040004): return "ERR_PICC_POLL_TIMEOUT";
                // Signals that it was in card finding mode and found a card        
                case (EXTENDED_STATUS_CODES)(0x00040005): return "ERR_PICC_CARD_NOT_FOUND";
                // Signals that there was a collison as multiple cards are present        
                case (EXTENDED_STATUS_CODES)(0x00040006): return "ERR_PICC_COLLISION";
                // Signals that the card type is not supported.  Remove card and        
                case (EXTENDED_STATUS_CODES)(0x00040007): return "ERR_PICC_TYPE_NOT_SUPPORTED";
                // Signals that the PCD (RC500) detected a CRC error while        
                case (EXTENDED_STATUS_CODES)(0x00040008): return "ERR_PICC_CRC_ERR";
                // Signals that the PCD (RC500) detected a parity error during        
                case (EXTENDED_STATUS_CODES)(0x00040009): return "ERR_PICC_PARITY_ERR";
                // Signals that the PCD detected a CRC error while receiving a        
                case (EXTENDED_STATUS_CODES)(0x0004000A): return "ERR_PICC_FRAMING_ERR";
                // Signals that the PCD received more than the given wait        
                case (EXTENDED_STATUS_CODES)(0x0004000B): return "ERR_PICC_BIT_COUNT_ERR";
                // Signals that the PCD received a timeout on the T=CL serial        
                case (EXTENDED_STATUS_CODES)(0x0004000C): return "ERR_PICC_TRANSMISSION_ERR";
                // Signals that the PCD received more than the given byte        
                case (EXTENDED_STATUS_CODES)(0x0004000D): return "ERR_PICC_BYTE_COUNT_ERR";
                // This error occurs when sending the load key command when        
                case (EXTENDED_STATUS_CODES)(0x0004000E): return "ERR_PICC_AUTHENTICATION_FAILED";
                // Signals that the Card received a timeout        
                case (EXTENDED_STATUS_CODES)(0x0004000F): return "ERR_PICC_ACCESS_TIMEOUT";
                // Signals that the PCD received a read error from the PICC        
                case (EXTENDED_STATUS_CODES)(0x00040010): return "ERR_PICC_READ_ERR";
                // Signals that the PCD received a write error from the PICC        
                case (EXTENDED_STATUS_CODES)(0x00040011): return "ERR_PICC_WRITE_ERR";
                // Signals that the card was not authorized for the operation.        
                case (EXTENDED_STATUS_CODES)(0x00040012): return "ERR_PICC_NOT_AUTHORIZED";
                // Signals that an return code error occurred while        
                case (EXTENDED_STATUS_CODES)(0x00040013): return "ERR_PICC_RETURN_CODE_ERR";
                // Signals that there was a value error. Could not increment        
                case (EXTENDED_STATUS_CODES)(0x00040014): return "ERR_PICC_VALUE_ERR";
                // Signals that the key was not in the right format or was bad.        
                case (EXTENDED_STATUS_CODES)(0x00040015): return "ERR_PICC_KEY_ERR";
                // Signals that the PCD received a buffer overflow        
                case (EXTENDED_STATUS_CODES)(0x00040016): return "ERR_PICC_FIFO_OVERFLOW";
                // Signals that there was a buffer overflow while transmitting        
                case (EXTENDED_STATUS_CODES)(0x00040017): return "ERR_PICC_TX_BUFFER_OVERFLOW";
                // Signals that there is a receive buffer overflow while        
                case (EXTENDED_STATUS_CODES)(0x00040018): return "ERR_PICC_RX_BUFFER_OVERFLOW";
                // Signals that the data was not coded correctly        
                case (EXTENDED_STATUS_CODES)(0x00040019): return "ERR_PICC_DATA_CODING_ERR";
                // Signals that the received data from the PICC did not        
                case (EXTENDED_STATUS_CODES)(0x0004001A): return "ERR_PICC_GEN_PROTOCOL_ERR";
                // Signals that an operation has been retried a number of        
                case (EXTENDED_STATUS_CODES)(0x0004001B): return "ERR_PICC_EXCEEDED_RETRIES";
                // Signals that the data was not processed correctly.  The block        
                case (EXTENDED_STATUS_CODES)(0x0004001C): return "ERR_PICC_BLOCK_PROTOCOL_ERR";
                // Signals that the command has value that is not recognized.        
                case (EXTENDED_STATUS_CODES)(0x0004001D): return "ERR_PICC_UNK_COMMAND";
                // Signals that a collision occurred during card detect        
                case (EXTENDED_STATUS_CODES)(0x0004001E): return "ERR_PICC_COLLISION_INTERPRETED";
                // Signals that there was a timeout with an error        
                case (EXTENDED_STATUS_CODES)(0x0004001F): return "ERR_PICC_TIMEOUT_WITH_ERR";
                // Signals that the firmware is already polling        
                case (EXTENDED_STATUS_CODES)(0x00040020): return "ERR_PICC_ALREADY_POLLING";
                // Signals that the Card is still in the field        
                case (EXTENDED_STATUS_CODES)(0x00040021): return "ERR_PICC_CARD_NOT_REMOVED";
                // Signals the end of the Error codes        
                case (EXTENDED_STATUS_CODES)(0x00040022): return "ERR_PICC_CODE_END";

/**************************************************************
                                SOFTSAM
***************************************************************/ 

                // Return codes from SoftSAM 
                case (EXTENDED_STATUS_CODES)(0x000B0000): return "SoftSAM Response was Incorrect";
                // The SoftSAM codes use upper half 0x000B. After the prose message for 0x000B0000,
                // every value from 0x000B0001 to 0x000B0020 returns its constant name.
                case (EXTENDED_STATUS_CODES)(0x000B0001): return "ERR_SOFTSAM_CA_KEY_NOT_FOUND";
                case (EXTENDED_STATUS_CODES)(0x000B0002): return "ERR_SOFTSAM_BAD_MODULUS_LENGTH";
                case (EXTENDED_STATUS_CODES)(0x000B0003): return "ERR_SOFTSAM_BAD_EXPONENT_LENGTH";
                case (EXTENDED_STATUS_CODES)(0x000B0004): return "ERR_SOFTSAM_BAD_CERTIFICATE_LENGTH";
                case (EXTENDED_STATUS_CODES)(0x000B0005): return "ERR_SOFTSAM_MALFORMATTED_CERTIFICATE";
                case (EXTENDED_STATUS_CODES)(0x000B0006): return "ERR_SOFTSAM_RECOVERY_FN_FAILED";
                case (EXTENDED_STATUS_CODES)(0x000B0007): return "ERR_SOFTSAM_BUFFER_OVF";
                case (EXTENDED_STATUS_CODES)(0x000B0008): return "ERR_SOFTSAM_ALG_NOT_SUPPORTED";
                case (EXTENDED_STATUS_CODES)(0x000B0009): return "ERR_SOFTSAM_HASH_ALG_NOT_SUPPORTED";
                case (EXTENDED_STATUS_CODES)(0x000B000A): return "ERR_SOFTSAM_CRYPT_ALG_NOT_SUPPORTED";
                case (EXTENDED_STATUS_CODES)(0x000B000B): return "ERR_SOFTSAM_HASH_FN_FAILED";
                case (EXTENDED_STATUS_CODES)(0x000B000C): return "ERR_SOFTSAM_RID_KEY_SLOTS_FULL";
                case (EXTENDED_STATUS_CODES)(0x000B000D): return "ERR_SOFTSAM_KEY_ALREADY_EXISTS";
                case (EXTENDED_STATUS_CODES)(0x000B000E): return "ERR_SOFTSAM_NO_SPACE_FOR_NEW_RID";
                case (EXTENDED_STATUS_CODES)(0x000B000F): return "ERR_SOFTSAM_NO_FREE_KEY_SLOTS";
                case (EXTENDED_STATUS_CODES)(0x000B0010): return "ERR_SOFTSAM_BAD_PKT_DATA_LEN";
                case (EXTENDED_STATUS_CODES)(0x000B0011): return "ERR_SOFTSAM_BAD_PACKET_NUMBERING";
                case (EXTENDED_STATUS_CODES)(0x000B0012): return "ERR_SOFTSAM_INVALID_CRYPTO_ALGORITHM";
                case (EXTENDED_STATUS_CODES)(0x000B0013): return "ERR_SOFTSAM_INVALID_CRYPTO_CMD";
                case (EXTENDED_STATUS_CODES)(0x000B0014): return "ERR_SOFTSAM_INVALID_CRYPTO_KEYTYPE";
                case (EXTENDED_STATUS_CODES)(0x000B0015): return "ERR_SOFTSAM_INVALID_CRYPTO_DATA_LENGTH";
                // 0x000B0016 to 0x000B001F have names with RESP_EMV in them. Many of these
                // conditions resemble codes in 0x000B0001 to 0x000B000A, but each is a distinct
                // value with its own case.
                case (EXTENDED_STATUS_CODES)(0x000B0016): return "ERR_SOFTSAM_RESP_EMV_FAILURE";
                case (EXTENDED_STATUS_CODES)(0x000B0017): return "ERR_SOFTSAM_RESP_EMV_BAD_PKT_DATA_LEN";
                case (EXTENDED_STATUS_CODES)(0x000B0018): return "ERR_SOFTSAM_RESP_EMV_CA_KEY_NOT_FOUND";
                case (EXTENDED_STATUS_CODES)(0x000B0019): return "ERR_SOFTSAM_RESP_EMV_BAD_CERTIFICATE_LENGTH";
                case (EXTENDED_STATUS_CODES)(0x000B001A): return "ERR_SOFTSAM_RESP_EMV_RECOVERY_FN_FAILED";
                case (EXTENDED_STATUS_CODES)(0x000B001B): return "ERR_SOFTSAM_RESP_EMV_MALFORMATTED_CERTIFICATE";
                case (EXTENDED_STATUS_CODES)(0x000B001C): return "ERR_SOFTSAM_RESP_EMV_HASH_ALG_NOT_SUPPORTED";
                case (EXTENDED_STATUS_CODES)(0x000B001D): return "ERR_SOFTSAM_RESP_EMV_HASH_FN_FAILED";
                case (EXTENDED_STATUS_CODES)(0x000B001E): return "ERR_SOFTSAM_RESP_EMV_CRYPT_ALG_NOT_SUPPORTED";
                case (EXTENDED_STATUS_CODES)(0x000B001F): return "ERR_SOFTSAM_RESP_EMV_BAD_EXPONENT_LENGTH";
                // 0x000B0020 is the highest SoftSAM value listed. Higher values in the 0x000B
                // group return the empty default.
                case (EXTENDED_STATUS_CODES)(0x000B0020): return "ERR_SOFTSAM_UNKNOWN_ERROR";

/**************************************************************
                                TLVLIB
***************************************************************/ 

                // Return codes from TLV
                case (EXTENDED_STATUS_CODES)(0x00020000): return "TLV Tag provided was badly formatted";
                // The TLV codes use upper half 0x0002 and run from 0x00020000 to 0x00020004. They
                // describe tag, length or structure errors found while parsing TLV data.
                case (EXTENDED_STATUS_CODES)(0x00020001): return "TLV Length was badly formatted";
                case (EXTENDED_STATUS_CODES)(0x00020002): return "TLV tag was found under an incorrect constructed tag.";
                // This error is usually thrown when some bytes are left in the end
                // that did not get processed. Check if SW word is also being passed in.
                case (EXTENDED_STATUS_CODES)(0x00020003): return "TLV was badly formatted. This error is usually thrown " +
                                                                 " when some bytes are left in the end that did not get " +
                                                                 " processed. Check if SW word is also being passed in.";
                // 0x00020004 is the last TLV code. The UI block that follows uses upper half
                // 0x0003 and runs from 0x00030000 to 0x0003001A without a gap. In that block,
                // 0x00030007 and 0x00030010 return the same text, so the numeric code is needed to
                // tell them apart.
                case (EXTENDED_STATUS_CODES)(0x00020004): return "Non-conforming tag callback has returned illegal value " +
                                                                 " for the tag lengths";

/**************************************************************
                                UI
***************************************************************/ 

                // Return codes from UI
                // General error ocurring on communication        
                case (EXTENDED_STATUS_CODES)(0x00030000): return "Error creating UI Client";
                // The UI Service is not available        
                case (EXTENDED_STATUS_CODES)(0x00030001): return "UI Service is not available";
                // Error returned from Daemon for Client        
                case (EXTENDED_STATUS_CODES)(0x00030002): return "Received bad response from Daemon";
                // Given buffer is too small for signature        
                case (EXTENDED_STATUS_CODES)(0x00030003): return "Buffer isn't large enough to hold signature";
                // Specified font size or font is not supported        
                case (EXTENDED_STATUS_CODES)(0x00030004): return "Font not supported (either font size or the font)";
                // No buttons have been defined to input        
                case (EXTENDED_STATUS_CODES)(0x00030005): return "No touchscreen buttons currently defined";
                // Command was cancelled via signal        
                case (EXTENDED_STATUS_CODES)(0x00030006): return "Command cancelled by signal";
                // The text areas overlap on the screen        
                case (EXTENDED_STATUS_CODES)(0x00030007): return "Text areas overlap on screen - not allowed";
                // The graphic areas overlap on the screen        
                case (EXTENDED_STATUS_CODES)(0x00030008): return "Graphic areas overlap on screen - not allowed";
                // The line items overlap on the screen        
                case (EXTENDED_STATUS_CODES)(0x00030009): return "Line item areas overlap on screen - not allowed";
                // The checkboxes overals on screen        
                case (EXTENDED_STATUS_CODES)(0x0003000A): return "Checkbox areas overlap on screen - not allowed";
                // No checkboxes where available on the screen        
                case (EXTENDED_STATUS_CODES)(0x0003000B): return "No touchscreen checkboxes currently defined";
                // The signature capture area overlaps        
                case (EXTENDED_STATUS_CODES)(0x0003000C): return "Signature capture area overlaps";
                // New input field overlaps the existing items on the screen        
                case (EXTENDED_STATUS_CODES)(0x0003000D): return "New screen item overlaps existing input field";
                // Read call when in non-block mode, but no data to return        
                case (EXTENDED_STATUS_CODES)(0x0003000E): return "Request for read with zero timeout and no data";
                // Too many objects on the screen at once        
                case (EXTENDED_STATUS_CODES)(0x0003000F): return "Exceeded limit for allowed items on the screen";
                // An overlap of text on the terminal display        
                case (EXTENDED_STATUS_CODES)(0x00030010): return "Text areas overlap on screen - not allowed";
                // If there are no touchscreen areas defined        
                case (EXTENDED_STATUS_CODES)(0x00030011): return "No touch sensitive areas are defined";
                // If the device is not in custom mode        
                case (EXTENDED_STATUS_CODES)(0x00030012): return "Command requires custom mode";
                // When a command is sent and the slide show is still runnin        
                case (EXTENDED_STATUS_CODES)(0x00030013): return "Slideshow is currently in progress";
                // if the command targets a touchscreen and there is no        
                case (EXTENDED_STATUS_CODES)(0x00030014): return "Touchscreen hardware not present";
                // If the command targets a graphic display and there is no        
                case (EXTENDED_STATUS_CODES)(0x00030015): return "No graphic display hardware present";
                // If the rectangle items overlap on the screen        
                case (EXTENDED_STATUS_CODES)(0x00030016): return "Rectangle areas overlap on screen display";
                // Text areas overlap on screen - not allowed        
                case (EXTENDED_STATUS_CODES)(0x00030017): return "Paragraph areas overlap on screen - not allowed";
                // A word in the paragraph is too wide to be displayed in the rectangle        
                case (EXTENDED_STATUS_CODES)(0x00030018): return "A word in a paragraph is too wide for the rectangle";
                // if the parameters of the paragraph give a rectangle area with dimensions below the minimum        
                case (EXTENDED_STATUS_CODES)(0x00030019): return "Paragraph areas violate the minimum dimensions";
                // Signals that the getPan operation was cancelled        
                case (EXTENDED_STATUS_CODES)(0x0003001A): return "Get PAN is cancelled";

/**************************************************************
                                UF
***************************************************************/ 

                // Return codes from UF
                case (EXTENDED_STATUS_CODES)(0x00080000): return "Given buffer won't contain a record";
                // The UF codes use upper half 0x0008 and run from 0x00080000 to 0x00080007. They
                // deal with files of fixed-size records. For example, 0x00080001 reports a file
                // whose length is not a whole number of records.
                case (EXTENDED_STATUS_CODES)(0x00080001): return "File size is not a multiple of record size";
                case (EXTENDED_STATUS_CODES)(0x00080002): return "No records in file";
                case (EXTENDED_STATUS_CODES)(0x00080003): return "No records matched the search criteria";
                case (EXTENDED_STATUS_CODES)(0x00080004): return "Length of input record does not match record size";
                case (EXTENDED_STATUS_CODES)(0x00080005): return "Failed to read expected record length";
                case (EXTENDED_STATUS_CODES)(0x00080006): return "Record already exists";
                case (EXTENDED_STATUS_CODES)(0x00080007): return "Failed to write expected number of bytes";
                // Any extended status without a case returns an empty string. This covers zero,
                // gaps such as 0x000A0017, and values in no group at all, such as 0x000C0000.
                default: return "";
            }
        }

        /// <summary>
        /// Maps an RF state value to the step during which an error occurred. The listed values are
        /// 0x00 to 0x0C and 0x21 to 0x26. Values 0x0D to 0x20 and anything above 0x26 return an
        /// empty string. Example: 0x23 returns the ODA processing message.
        /// </summary>
        public static string getRFState(RF_STATE code)
        {
            switch (code)
            {
                // Zero returns a not-available message and not the empty default, so callers get
                // text even when no state was recorded.
                case (RF_STATE)0x00: return "RF State Code not available";
                case (RF_STATE)0x01: return "Error occurred during PPSE command";
                case (RF_STATE)0x02: return "Error occurred during SELECT command";
                case (RF_STATE)0x03: return "Error occurred during GET PROCESSING OPTIONS command";
                case (RF_STATE)0x04: return "Error occurred during READ RECORD command";
                case (RF_STATE)0x05: return "Error occurred during GEN AC command";
                case (RF_STATE)0x06: return "Error occurred during CCC command";
                case (RF_STATE)0x07: return "Error occurred during IA command";
                case (RF_STATE)0x08: return "Error occurred during SDA processing";
                case (RF_STATE)0x09: return "Error occurred during DDA processing";
                case (RF_STATE)0x0A: return "Error occurred during CDA processing";
                case (RF_STATE)0x0B: return "Error occurred during TAA processing";
                // 0x0C ends the low run, whose messages name card commands or authentication
                // steps. The next case jumps to 0x21.
                case (RF_STATE)0x0C: return "Error occurred during GET DATA command";
                // The values from 0x21 to 0x26 name processing phases, not single card commands,
                // as their messages show.
                case (RF_STATE)0x21: return "Error occurred during CARD READ COMPLETE processing";
                case (RF_STATE)0x22: return "Error occurred during PROCESSING RESTRICTIONS processing";
                case (RF_STATE)0x23: return "Error occurred during ODA processing";
                case (RF_STATE)0x24: return "Error occurred during CARDHOLDER VERIFICATION processing";
                case (RF_STATE)0x25: return "Error occurred during ONLINE PROCESSING processing";
                case (RF_STATE)0x26: return "Error occurred during COMPLETION processing";
                // An RF state outside the two listed runs returns the empty string.
                default: return "";
            }
        }

        /// <summary>
        /// Maps a transaction error value to a message. No case covers 0, so a zero value returns
        /// an empty string. The listed values are sparse: 0x01 to 0x06, 0x20 to 0x23, 0x25 to 0x27,
        /// 0x30, 0x40 to 0x44, 0x50 to 0x58, 0x61, 0x70 and 0x80 to 0x85. Example: 0x24 falls
        /// between 0x23 and 0x25, matches nothing, and returns "".
        /// </summary>
        public static string getTransError(TRANS_ERROR_CODE code)
        {
            switch (code)
            {
                // The first run, 0x01 to 0x06, includes several results whose messages send the
                // transaction to another interface, such as contact, a nearby contact reader or
                // magstripe.
                case (TRANS_ERROR_CODE)0x01: return "Out of Sequence Command";
                case (TRANS_ERROR_CODE)0x02: return "Go to Contact Interface";
                case (TRANS_ERROR_CODE)0x03: return "Transaction Amount is Zero";
                case (TRANS_ERROR_CODE)0x04: return "Go to Other Interface";
                case (TRANS_ERROR_CODE)0x05: return "Go to Nearby Contact Interface";
                case (TRANS_ERROR_CODE)0x06: return "Go to Magstripe Interface";
                // 0x20 starts a second run after a gap. Values 0x07 to 0x1F have no case.
                case (TRANS_ERROR_CODE)0x20: return "Card returned Error Status";
                case (TRANS_ERROR_CODE)0x21: return "Collision Error";
                case (TRANS_ERROR_CODE)0x22: return "Amount Over Maximum Limit";
                case (TRANS_ERROR_CODE)0x23: return "Request Online Authorization";
                // 0x24 has no case, so this run breaks between the online authorization request at
                // 0x23 and the blocked card at 0x25.
                case (TRANS_ERROR_CODE)0x25: return "Card Blocked";
                case (TRANS_ERROR_CODE)0x26: return "Card Expired";
                case (TRANS_ERROR_CODE)0x27: return "Unsupported Card";
                case (TRANS_ERROR_CODE)0x30: return "Card did not respond";
                case (TRANS_ERROR_CODE)0x40: return "Unknown Data Element";
                case (TRANS_ERROR_CODE)0x41: return "Required Data Element(s) Missing";
                // 0x42 and 0x43 report which cryptogram the card generated, an AAC or an ARQC,
                // both EMV terms. The lookup returns them as text, like any other value.
                case (TRANS_ERROR_CODE)0x42: return "Card Generated AAC";
                case (TRANS_ERROR_CODE)0x43: return "Card Generated ARQC";
                case (TRANS_ERROR_CODE)0x44: return "SDA/DDA Failed (Not Supported by Card)";
                // 0x50 to 0x54 split offline data authentication failures by the key or signature
                // stage that failed. For example, 0x53 points to the ICC public key and 0x54 to
                // the dynamic signature.
                case (TRANS_ERROR_CODE)0x50: return "SDA/DDA/CDDA Failed (CA Public Key)";
                case (TRANS_ERROR_CODE)0x51: return "SDA/DDA/CDDA Failed (Issuer Public Key)";
                case (TRANS_ERROR_CODE)0x52: return "SDA Failed (SSAD)";
                case (TRANS_ERROR_CODE)0x53: return "DDA/CDDA Failed (ICC Public Key)";
                case (TRANS_ERROR_CODE)0x54: return "DDA/CDDA Failed (Dynamic Signature Verification)";
                case (TRANS_ERROR_CODE)0x55: return "Processing Restrictions Failed";
                case (TRANS_ERROR_CODE)0x56: return "Terminal Risk Management (TRM) Failed";
                case (TRANS_ERROR_CODE)0x57: return "Cardholder Verification Failed";
                case (TRANS_ERROR_CODE)0x58: return "Terminal Action Analysis (TAA) Failed";
                // 0x61 and 0x70 stand alone between the runs. Their neighbors, such as 0x60, 0x62
                // or 0x71, return the empty default.
                case (TRANS_ERROR_CODE)0x61: return "SD Memory Error";
                case (TRANS_ERROR_CODE)0x70: return "Contact EMV Error";
                // 0x80 to 0x85 is the last run, and 0x85 is the highest value listed. Anything
                // above it returns "".
                case (TRANS_ERROR_CODE)0x80: return "No Merchants";
                case (TRANS_ERROR_CODE)0x81: return "TLV Parse Error";
                case (TRANS_ERROR_CODE)0x82: return "Merchant Data Error";
                case (TRANS_ERROR_CODE)0x83: return "System Memory Error";
                case (TRANS_ERROR_CODE)0x84: return "Application Skip Error";
                case (TRANS_ERROR_CODE)0x85: return "Application Version Error";
                // A transaction error value without a case, zero included, returns the empty
                // string.
                default: return "";
            }
        }

        /// <summary>
        /// Maps a general return code to a message. This is the largest lookup: its values range
        /// from 0x00000000 up to 0x0000FFFF. The comments group them into SDK codes, remote server
        /// codes, key and PIN management, firmware frame codes, chip and reader codes, key
        /// injection, PKI and messaging statuses. The literals are written with four or eight hex
        /// digits and in either letter case. So 0x1001 and 0x00001001, or 0xdd2A and 0xDD2A, are
        /// the same value; width and case never separate two codes.
        /// </summary>
        public static string getErrorString(RETURN_CODE code)
        {
            // Zero returns a message and not the empty default, unlike in the extended status
            // lookup.
            switch (code)
            {
                /* Common return codes between FW and SDK*/

                case (RETURN_CODE)(0x00000000):     return "no error, beginning task";
                // Codes 0x01 to 0x75 run without a gap. They cover SDK-side conditions such as
                // busy states, firmware and file transfer steps, configuration tasks, stored
                // transactions and license checks.
                case (RETURN_CODE)(0x00000001):     return "no response from reader";
                case (RETURN_CODE)(0x00000002):     return "invalid response data";
                case (RETURN_CODE)(0x00000003):     return "time out for task or CMD";
                case (RETURN_CODE)(0x00000004):     return "wrong parameter";
                // 0x05 to 0x09, and several later codes, say that the SDK is already busy with
                // another kind of task. Their messages describe a busy state, not a failure in the
                // data of the current request.
                case (RETURN_CODE)(0x00000005):     return "SDK is doing MSR or ICC task";
                case (RETURN_CODE)(0x00000006):     return "SDK is doing PINPad task";
                case (RETURN_CODE)(0x00000007):     return "SDK is doing CTLS task";
                case (RETURN_CODE)(0x00000008):     return "Firmware return timeout value";
                case (RETURN_CODE)(0x00000009):     return "SDK is doing Other task";
                case (RETURN_CODE)(0x0000000A):     return "err response or data";
                case (RETURN_CODE)(0x0000000B):     return "no reader attached";
                case (RETURN_CODE)(0x0000000C):     return "mono audio is enabled";
                case (RETURN_CODE)(0x0000000D):     return "did connection";
                case (RETURN_CODE)(0x0000000E):     return "audio volume is too low";
                case (RETURN_CODE)(0x0000000F):     return "task or CMD be canceled";
                case (RETURN_CODE)(0x00000010):     return "UF wrong string format";
                case (RETURN_CODE)(0x00000011):     return "UF file not found";
                case (RETURN_CODE)(0x00000012):     return "UF wrong file format";
                case (RETURN_CODE)(0x00000013):     return "Attempt to contact online host failed";
                case (RETURN_CODE)(0x00000014):     return "Attempt to perform RKI failed";
                case (RETURN_CODE)(0x00000015):     return "Missing DLL.  Cannot access device.";
                // Some values in this run report success or progress, such as 0x16, firmware block
                // transfer successful, and 0x1C, file transfer successful. A nonempty result here
                // does not by itself mean failure.
                case (RETURN_CODE)(0x00000016):     return "Firmware Block Transfer Successful";
                case (RETURN_CODE)(0x00000017):     return "SDK is doing Firmware Update task";
                case (RETURN_CODE)(0x00000018):     return "Applying the firmware update downloaded to memory";
                case (RETURN_CODE)(0x00000019):     return "No Data Available";
                case (RETURN_CODE)(0x0000001A):     return "SDK Busy doing file transfer task";
                case (RETURN_CODE)(0x0000001B):     return "Applying the file transfer";
                case (RETURN_CODE)(0x0000001C):     return "File Transfer Successful";
                case (RETURN_CODE)(0x0000001D):     return "Not enough space available on drive";
                case (RETURN_CODE)(0x0000001E):     return "Entering Bootload Mode";
                case (RETURN_CODE)(0x0000001F):     return "Starting Firmware Update";
                case (RETURN_CODE)(0x00000020):     return "PCI File Mismatch";
                case (RETURN_CODE)(0x00000021):     return "Incorrect FW File Block Size";
                case (RETURN_CODE)(0x00000022):     return "Device is busy finalizing transaction.";
                case (RETURN_CODE)(0x00000023):     return "The SDK Busy doing RKI update";
                case (RETURN_CODE)(0x00000024):     return "Bad MSR Swipe";
                case (RETURN_CODE)(0x00000025):     return "Financial card not allowed";
                case (RETURN_CODE)(0x00000026):     return "SDK Busy waiting for input event";
                case (RETURN_CODE)(0x00000027):     return "Unsupported Command";
                case (RETURN_CODE)(0x00000028):     return "Erasing SPI VP8800";
                case (RETURN_CODE)(0x00000029):     return "SDK is doing EMV task";
                case (RETURN_CODE)(0x0000002A):     return "SDK is doing Camera task";
                case (RETURN_CODE)(0x0000002B):     return "SDK is doing ViVO Config task";
                case (RETURN_CODE)(0x0000002C):     return "SDK is starting VIVO Config task";
                case (RETURN_CODE)(0x0000002D):     return "SDK is finishing ViVO Config task";
                case (RETURN_CODE)(0x0000002E):     return "ViVO Config task failed";
                case (RETURN_CODE)(0x0000002F):     return "ViVO Config Message";
                case (RETURN_CODE)(0x00000030):     return "Failed to change ViVO Config mode";
                case (RETURN_CODE)(0x00000031):     return "VivoConfig updated was cancelled";
                case (RETURN_CODE)(0x00000032):     return "ViVO Config Verify Success";
                case (RETURN_CODE)(0x00000033):     return "ViVO Vonfig Verify failure";
                case (RETURN_CODE)(0x00000034):     return "Command is invalid when accessing a device in remote mode";
                case (RETURN_CODE)(0x00000035):     return "Remote command execution class not found";
                case (RETURN_CODE)(0x00000036):     return "Remote command execution method not found";
                case (RETURN_CODE)(0x00000037):     return "Remote command execution failed";
                case (RETURN_CODE)(0x00000038):     return "SDK is finishing writing ViVO Config task with warning";
                case (RETURN_CODE)(0x00000039):     return "ViVO Config Verify Success with warning";
                // 0x3A to 0x3D report how a configuration start handled a hash check: correct,
                // incorrect, failed, or incorrect but repaired. Only 0x3C reports that the task
                // failed.
                case (RETURN_CODE)(0x0000003A):     return "ViVOconfig Started, Hash value correct";
                case (RETURN_CODE)(0x0000003B):     return "ViVOconfig Started, Hash value incorrect";
                case (RETURN_CODE)(0x0000003C):     return "ViVOconfig failed, Hash value incorrect";
                case (RETURN_CODE)(0x0000003D):     return "ViVOconfig started, Hash value incorrect but was repaired";
                case (RETURN_CODE)(0x0000003E):     return "ViVOconfig failed, file version not compatible with this SDK. Use newer SDK";
                case (RETURN_CODE)(0x0000003F):     return "ViVOconfig failed, error reading or parsing .json format";
                case (RETURN_CODE)(0x00000040):     return "ViVOconfig failed, firmware version does not match";
                case (RETURN_CODE)(0x00000041):     return "Failed downloading FW Bootloader A";
                case (RETURN_CODE)(0x00000042):     return "Failed downloading FW Bootloader B";
                case (RETURN_CODE)(0x00000043):     return "Failed downloading FW K81";
                case (RETURN_CODE)(0x00000044):     return "Failed downloading FW 1050";
                case (RETURN_CODE)(0x00000045):     return "Failed downloading FW Contact Kernel";
                case (RETURN_CODE)(0x00000046):     return "Failed downloading FW Contactless Kernel AMEX";
                case (RETURN_CODE)(0x00000047):     return "Failed downloading FW Contactless Kernel Apple Pay VAS";
                case (RETURN_CODE)(0x00000048):     return "Failed downloading FW Contactless Kernel CUP";
                case (RETURN_CODE)(0x00000049):     return "Failed downloading FW Contactless Kernel DPASS";
                case (RETURN_CODE)(0x0000004A):     return "Failed downloading FW Contactless Kernel INTERAC";
                case (RETURN_CODE)(0x0000004B):     return "Failed downloading FW Contactless Kernel JCB";
                case (RETURN_CODE)(0x0000004C):     return "Failed downloading FW Contactless Kernel MCHIP";
                case (RETURN_CODE)(0x0000004D):     return "Failed downloading FW Contactless Kernel PPSE";
                case (RETURN_CODE)(0x0000004E):     return "Failed downloading FW Contactless Kernel SmartTap";
                case (RETURN_CODE)(0x0000004F):     return "Failed downloading FW Contactless Kernel VCPS";
                // 0x50 and 0x51 report progress through a firmware update made of several images.
                // The codes 0x41 to 0x4F above name the image whose download failed.
                case (RETURN_CODE)(0x00000050):     return "Multiple FW Update Sequence Complete";
                case (RETURN_CODE)(0x00000051):     return "Multiple FW Update Sequence Starting Next Update";
                case (RETURN_CODE)(0x00000052):     return "Unable to compelte multi-fw update";
                case (RETURN_CODE)(0x00000053):     return "VC File Verify Hash Failure";
                case (RETURN_CODE)(0x00000054):     return "VC File Verify Hash Repaired";
                case (RETURN_CODE)(0x00000055):     return "VC File Verify Firmware Mismatch";
                case (RETURN_CODE)(0x00000056):     return "VC File Verify File Version Incorrect";
                case (RETURN_CODE)(0x00000057):     return "VC File Verify File Format Error";
                case (RETURN_CODE)(0x00000058):     return "SDK is finishing ViVO Config Reading Task";
                case (RETURN_CODE)(0x00000059):     return "ViVO Config read config task failed";
                case (RETURN_CODE)(0x0000005A):     return "Success, but wait for device to reboot";
                // 0x5B to 0x5D state an install order: bootloader A before B, B before other
                // updates, and one named image before the rest. The lookup only reports these
                // rules; it does not enforce them.
                case (RETURN_CODE)(0x0000005B):     return "Bootloader A must be loaded before Bootloader B can be installed";
                case (RETURN_CODE)(0x0000005C):     return "Bootloader B must be loaded before other updates can be installed";
                case (RETURN_CODE)(0x0000005D):     return "K81 FW must be loaded before other updates can be installed";
                case (RETURN_CODE)(0x0000005E):     return "Device not PKI type device";
                case (RETURN_CODE)(0x0000005F):     return "Augusta LED Has Been Disabled";
                case (RETURN_CODE)(0x00000060):     return "After device reboot, unable to re-open stream";
                case (RETURN_CODE)(0x00000061):     return "After device reboot, unable to discover device";
                // The message names a fixed 30-minute window as plain text. Nothing here computes
                // or checks that window.
                case (RETURN_CODE)(0x00000062):     return "Update not allowed because a self-check reboot is schedule within the next 30 minutes.";
                case (RETURN_CODE)(0x00000063):     return "Cannot execute new transactions until all stored transactions are processed.";
                case (RETURN_CODE)(0x00000064):     return "The directory listing of stored transactions does not exist.";
                case (RETURN_CODE)(0x00000065):     return "Unable to read the stored transaction data file.";
                case (RETURN_CODE)(0x00000066):     return "The password was incorrect for decrypting the stored transaction file.";
                // 0x67 to 0x6C report which device tree version, A through F, the device currently
                // has. They are informational values within the same run.
                case (RETURN_CODE)(0x00000067):     return "The device currently has Version A of the Device Tree.";
                case (RETURN_CODE)(0x00000068):     return "The device currently has Version B of the Device Tree.";
                case (RETURN_CODE)(0x00000069):     return "The device currently has Version C of the Device Tree.";
                case (RETURN_CODE)(0x0000006A):     return "The device currently has Version D of the Device Tree.";
                case (RETURN_CODE)(0x0000006B):     return "The device currently has Version E of the Device Tree.";
                case (RETURN_CODE)(0x0000006C):     return "The device currently has Version F of the Device Tree.";
                case (RETURN_CODE)(0x0000006D):     return "The name of the DT_PRJ file could not be determined.";
                case (RETURN_CODE)(0x0000006E):     return "WorldPay Transaction In Progress";
                case (RETURN_CODE)(0x0000006F):     return "The device requires Non SRED Production Version FW";
                case (RETURN_CODE)(0x00000070):     return "The device requires SRED Production Version FW";
                case (RETURN_CODE)(0x00000071):     return "The device requires Non SRED Demo Version FW";
                case (RETURN_CODE)(0x00000072):     return "The device requires SRED Demo Version FW";
                case (RETURN_CODE)(0x00000073):     return "The license customer id is invalid";
                case (RETURN_CODE)(0x00000074):     return "The license device serial number is invalid";
                // 0x75 is the last value of the low run. The next listed block begins at 0x2100,
                // so values from 0x76 upward in between return the empty default, unless a later
                // block lists them.
                case (RETURN_CODE)(0x00000075):     return "The license has expired";

// Remote Server Commands
                case (RETURN_CODE)(0x00002100):     return "Remote Server Unknown Error";
                // The remote server codes run from 0x2100 to 0x2117 without a gap. 0x2101 reports
                // success, so this block mixes results with failures.
                case (RETURN_CODE)(0x00002101):     return "Remote Server Success";
                case (RETURN_CODE)(0x00002102):     return "Remote Server Busy With Command";
                case (RETURN_CODE)(0x00002103):     return "Remote Server Busy With Workflow";
                case (RETURN_CODE)(0x00002104):     return "Remote Server Busy With FW Update";
                case (RETURN_CODE)(0x00002105):     return "Remote Server Busy With RKI";
                case (RETURN_CODE)(0x00002106):     return " Remote Server Busy With Transaction";
                case (RETURN_CODE)(0x00002107):     return "Remote Server No Response";
                case (RETURN_CODE)(0x00002108):     return "Remote Server Device Not Specified";
                case (RETURN_CODE)(0x00002109):     return "Remote Server Device Not Available";
                case (RETURN_CODE)(0x0000210A):     return "Remote Server Incorrect Parameters";
                case (RETURN_CODE)(0x0000210B):     return "Remote Server App Not Found";
                case (RETURN_CODE)(0x0000210C):     return "Remote Server App Already Exists";
                case (RETURN_CODE)(0x0000210D):     return "Remote Server App Not Subscribed";
                case (RETURN_CODE)(0x0000210E):     return "Remote Server App Not Client";
                case (RETURN_CODE)(0x0000210F):     return "Remote Server No Host.";
                case (RETURN_CODE)(0x00002110):     return "Remote Server Setting App State to Existing App State.";
                // The message names the state a caller must set before changing the app state. The
                // lookup only returns this text; it changes no state.
                case (RETURN_CODE)(0x00002111):     return "Remote Server Changing App State While Exclusive Lock ON. Must set state APP_STATE_EXCLUSIVE_LOCK_OFF.";
                case (RETURN_CODE)(0x00002112):     return "Remote Server Busy With  Configuration.";
                case (RETURN_CODE)(0x00002113):     return "Remote Server awaiting more data";
                // 0x2113 to 0x2117 deal with data sent in partial packets. The first means more
                // data is awaited; the other four reject a packet for missing data, the wrong
                // type, a wrong start position or a wrong total size.
                case (RETURN_CODE)(0x00002114):     return "Partial data packet send without valid data";
                case (RETURN_CODE)(0x00002115):     return "Partial data packet must be either type String or Byte[]";
                case (RETURN_CODE)(0x00002116):     return "Partial data packet send with wrong start position";
                case (RETURN_CODE)(0x00002117):     return "Partial data packet send with wrong total size";



                /* Common return codes between AugustaEMV Mode FW and SDK Mode FW commands*/

                // Key Management Commands
                case (RETURN_CODE)(0x00000100):     return "Log is full";
                // The key management codes sit at multiples of 0x100 or at small offsets from
                // them: 0x100, 0x300, 0x400, 0x410, and 0x500 to 0x502. Nearby values such as
                // 0x200 or 0x503 return the empty default.
                case (RETURN_CODE)(0x00000300):     return "Key Type(TDES) of Session Key is not same as the related Master Key.";
                case (RETURN_CODE)(0x00000400):     return "Related Key was not loaded.";
                case (RETURN_CODE)(0x00000410):     return "Non-SRED Device need Load Manufacture Key and Firmware Key.";
                case (RETURN_CODE)(0x00000500):     return "Key Same.";
                case (RETURN_CODE)(0x00000501):     return "Key is all zero";
                case (RETURN_CODE)(0x00000502):     return "TR-31 format error";
                
                // Key Management Commands - MSR Pairing
                case (RETURN_CODE)(0x00000700):     return "No BDK of Pairing MSR Key.";
                // 0x700 to 0x705 cover pairing keys between the magstripe reader and the device,
                // from a missing base key to a missing or expired internal PAN.
                case (RETURN_CODE)(0x00000701):     return "Have BDK of Pairing MSR Key, Not Pairing with MSR (No PAN Encryption Key)";
                case (RETURN_CODE)(0x00000702):     return "PAN is Error Key.";
                case (RETURN_CODE)(0x00000703):     return "Pairing Failed";
                case (RETURN_CODE)(0x00000704):     return "MSR Pairing Key Other Error";
                case (RETURN_CODE)(0x00000705):     return "No Internal MSR PAN (or Internal MSR PAN is erased timeout)";
                
                // PIN Management Commands
                case (RETURN_CODE)(0x00000800):     return "Invalid Pinpad Data Received";
                // The PIN management codes are 0x800 to 0x807 and 0x80C. Values 0x808 to 0x80B
                // have no case and return "".
                case (RETURN_CODE)(0x00000801):     return "Key Pad Cancel";
                case (RETURN_CODE)(0x00000802):     return "External Command Cancel";
                case (RETURN_CODE)(0x00000803):     return "Invalid Input Parameters";
                case (RETURN_CODE)(0x00000804):     return "PAN Error";
                case (RETURN_CODE)(0x00000805):     return "PIN DUKPT Key is absent";
                case (RETURN_CODE)(0x00000806):     return "PIN DUKPT Key is exhausted";
                case (RETURN_CODE)(0x00000807):     return "Display Error Message";
                case (RETURN_CODE)(0x0000080C):     return "Not Allowed";
        
        
                /* EMV Mode Firmware Error Codes */
                // ctlsCommunications.h
                // CTLS Kernel Send and Receive Data errors (i.e. "ctlsSendData" and "ctlsReceiveData" functions)
                case (RETURN_CODE)(0x00000C01):     return "Incorrect Frame Tag";
                // The frame-level codes 0xC01 to 0xC0F skip 0xC09 and 0xC0E, and 0xC57 stands
                // alone for a no-payment case. Some texts match the 0xD01 block; for example, both
                // 0xC08 and 0xD08 return Timeout.
                case (RETURN_CODE)(0x00000C02):     return "Incorrect Frame Type";
                case (RETURN_CODE)(0x00000C03):     return "Unknown Frame Type";
                case (RETURN_CODE)(0x00000C04):     return "Unknown Command";
                case (RETURN_CODE)(0x00000C05):     return "Unknown Sub-Command";
                case (RETURN_CODE)(0x00000C06):     return "CRC Error";
                case (RETURN_CODE)(0x00000C07):     return "Failed";
                case (RETURN_CODE)(0x00000C08):     return "Timeout";
                case (RETURN_CODE)(0x00000C0A):     return "Incorrect Parameter";
                case (RETURN_CODE)(0x00000C0B):     return "Command Not Supported";
                case (RETURN_CODE)(0x00000C0C):     return "Sub-Command Not Supported";
                case (RETURN_CODE)(0x00000C0D):     return "Parameter Not Supported / Status Abort Command";
                case (RETURN_CODE)(0x00000C0F):     return "Sub-Command Not Allowed";
                case (RETURN_CODE)(0x00000C57):     return "No Payment Occurred (VAS transaction)";


                // For several values this block uses the same wording as the 0xDD01 block near the
                // end, such as Incorrect Header Tag for both 0xD01 and 0xDD01. These are different
                // numbers, 0x0D01 and 0xDD01, so each has its own case.
                case (RETURN_CODE)(0x00000D01):     return "Incorrect Header Tag";
                case (RETURN_CODE)(0x00000D02):     return "Unknown Command";
                case (RETURN_CODE)(0x00000D03):     return "Unknown Sub-Command";
                case (RETURN_CODE)(0x00000D04):     return "CRC Error in Frame";
                case (RETURN_CODE)(0x00000D05):     return "Incorrect Parameter";
                case (RETURN_CODE)(0x00000D06):     return "Parameter Not Supported";
                case (RETURN_CODE)(0x00000D07):     return "Mal-formatted Data";
                case (RETURN_CODE)(0x00000D08):     return "Timeout";
                // 0xD09 and 0xD10 have no case. The block skips from 0xD08 to 0xD0A, and from
                // 0xD0F to 0xD11.
                case (RETURN_CODE)(0x00000D0A):     return "Failed / NACK";
                case (RETURN_CODE)(0x00000D0B):     return "Command not Allowed (Passthough Mode May Be On)";
                case (RETURN_CODE)(0x00000D0C):     return "Sub-Command not Allowed";
                case (RETURN_CODE)(0x00000D0D):     return "Buffer Overflow (Data Length too large for reader buffer)";
                case (RETURN_CODE)(0x00000D0E):     return "User Interface Event";
                case (RETURN_CODE)(0x00000D0F):     return "Decryption Error";
                case (RETURN_CODE)(0x00000D11):     return "Communication type not supported, VT-1, burst, etc.";
                case (RETURN_CODE)(0x00000D12):     return "Secure interface is not functional or is in an intermediate state.";
                case (RETURN_CODE)(0x00000D13):     return "Data field is not mod 8";
                case (RETURN_CODE)(0x00000D14):     return "Pad 0x80 not found where expected";
                case (RETURN_CODE)(0x00000D15):     return "Specified key type is invalid";
                case (RETURN_CODE)(0x00000D16):     return "Busy - device, resource or system is busy";
                case (RETURN_CODE)(0x00000D17):     return "Hash code problem";
                case (RETURN_CODE)(0x00000D18):     return "Could not store the key into the SAM(InstallKey)";
                case (RETURN_CODE)(0x00000D19):     return "Frame is too large";
                case (RETURN_CODE)(0x00000D1A):     return "Unit powered up in authentication state but POS must resend the InitSecureComm command";
                case (RETURN_CODE)(0x00000D1B):     return "The EEPROM may not be initialized because SecCommInterface does not make sense";
                case (RETURN_CODE)(0x00000D1C):     return "Problem encoding APDU";
                // From 0xD20 on, several messages hold two meanings in one string, each marked by
                // its tag in parentheses. The whole combined text is returned, since the lookup
                // cannot tell which meaning applies.
                case (RETURN_CODE)(0x00000D20):     return "Unsupported Index(ILM) SAM Transceiver error – problem communicating with the SAM(Key Mgr)";
                case (RETURN_CODE)(0x00000D21):     return "Unexpected Sequence Counter in multiple frames for single bitmap(ILM) Length error in data returned from the SAM(Key Mgr)";
                case (RETURN_CODE)(0x00000D22):     return "Improper bit map(ILM)";
                // 0xD23 and 0xD30 both request online authorization, split into contactless and
                // contact by their texts. 0xD31 and 0xD32 request an online PIN and a signature
                // for cardholder verification.
                case (RETURN_CODE)(0x00000D23):     return "Request Online Authorization (Contactless Only)";
                case (RETURN_CODE)(0x00000D24):     return "ViVOCard3 raw data read successful";
                case (RETURN_CODE)(0x00000D25):     return "Message index not available(ILM) ViVOcomm activate transaction card type(ViVOcomm)";
                case (RETURN_CODE)(0x00000D26):     return "Version Information Mismatch(ILM)";
                case (RETURN_CODE)(0x00000D27):     return "Not sending commands in correct index message index(ILM)";
                case (RETURN_CODE)(0x00000D28):     return "Time out or next expected message not received(ILM)";
                case (RETURN_CODE)(0x00000D29):     return "ILM languages not available for viewing(ILM)";
                case (RETURN_CODE)(0x00000D2A):     return "Other language not supported(ILM)";
                case (RETURN_CODE)(0x00000D2B):     return "Device Not Ready";
                case (RETURN_CODE)(0x00000D2C):     return "The 8341 operation was exited by the Cancel Transaction command";
                case (RETURN_CODE)(0x00000D2D):     return "The 8341 operation was exited by the user pressing the cancel key";
                case (RETURN_CODE)(0x00000D30):     return "Request Online Authorization (Contact Only)";
                case (RETURN_CODE)(0x00000D31):     return "Request Online PIN (for Cardholder Verification Method -CVM)";
                case (RETURN_CODE)(0x00000D32):     return "Request Signature (for Cardholder Verification Method - CVM)";
                // 0xD33 to 0xD35 report that an advice, a reversal, or both are required. 0xD36
                // reports that neither is required, and its text marks it as declined.
                case (RETURN_CODE)(0x00000D33):     return "Advice Required";
                case (RETURN_CODE)(0x00000D34):     return "Reversal Required";
                case (RETURN_CODE)(0x00000D35):     return "Advice and Reversal Required";
                case (RETURN_CODE)(0x00000D36):     return "No Advice or Reversal Required (Declined)";
                // 0xD39 and 0xD44 both return Reserved. These values yield nonempty text that
                // describes no condition.
                case (RETURN_CODE)(0x00000D39):     return "Reserved";
                // 0xD3A to 0xD3D are fallback outcomes. Each one names the interface to move to
                // after the current one could not finish.
                case (RETURN_CODE)(0x00000D3A):     return "Fallback from Contact (ICC) to Magstripe";
                case (RETURN_CODE)(0x00000D3B):     return "Fallback from Contactless to Contact";
                case (RETURN_CODE)(0x00000D3C):     return "Fallback from Contactless to Magstripe";
                case (RETURN_CODE)(0x00000D3D):     return "Fallback from Contactless to Other Interface";
                

                case (RETURN_CODE)(0x00000D41):     return "Unknown Error from SAM";
                case (RETURN_CODE)(0x00000D42):     return "Invalid data detected by SAM";
                case (RETURN_CODE)(0x00000D43):     return "Incomplete data detected by SAM";
                case (RETURN_CODE)(0x00000D44):     return "Reserved";
                case (RETURN_CODE)(0x00000D45):     return "Invalid key hash algorithm";
                case (RETURN_CODE)(0x00000D46):     return "Invalid key encryption algorithm";
                case (RETURN_CODE)(0x00000D47):     return "Invalid modulus length";
                case (RETURN_CODE)(0x00000D48):     return "Invalid exponent";
                case (RETURN_CODE)(0x00000D49):     return "Key already exists";
                case (RETURN_CODE)(0x00000D4A):     return "No space for new RID";
                case (RETURN_CODE)(0x00000D4B):     return "Key not found";
                case (RETURN_CODE)(0x00000D4C):     return "Crypto not responding";
                case (RETURN_CODE)(0x00000D4D):     return "Crypto communication error";
                case (RETURN_CODE)(0x00000D4E):     return "Module-specific error for Key Manager";
                case (RETURN_CODE)(0x00000D4F):     return "All key slots are full (maximum number of keys has been installed)";
                case (RETURN_CODE)(0x00000D50):     return "Key data is bad or corrupt";
                case (RETURN_CODE)(0x00000D51):     return "Keys out of sync between contactless and contact interfaces (use this command on one interface at a time)";
                // 0xD52 to 0xD54 have no case, so the block resumes at 0xD55. Later in this block,
                // 0xD58 and 0xD5A to 0xD5F also have no case.
                case (RETURN_CODE)(0x00000D55):     return "Illegal duplicate data set";
                case (RETURN_CODE)(0x00000D56):     return "Indication to fail the transaction to Pass Through Mode";
                case (RETURN_CODE)(0x00000D57):     return "No payment transaction occurred. The response is loyalty only.";
                case (RETURN_CODE)(0x00000D59):     return "Start Transaction successful. Perform Authentication..";
                case (RETURN_CODE)(0x00000D60):     return "Data does not exist";
                case (RETURN_CODE)(0x00000D61):     return "Data Full";
                case (RETURN_CODE)(0x00000D62):     return "Write Flash Error";
                // 0xD63 reports success with a further command still pending. It should not be
                // treated as a failure just because the lookup returns text for it.
                case (RETURN_CODE)(0x00000D63):     return "OK and Have Next Command";
                case (RETURN_CODE)(0x00000D64):     return "One Kernel was or some Kernels were disabled for absent or self-test error";
                case (RETURN_CODE)(0x00000D65):     return "The Command Sequence was Unexpected";
                case (RETURN_CODE)(0x00000D66):     return "The Index Was Unexpected";
                case (RETURN_CODE)(0x00000D67):     return "The file size does not match";
                case (RETURN_CODE)(0x00000D70):     return "Antenna Error";
                case (RETURN_CODE)(0x00000D80):     return "Use another card";
                case (RETURN_CODE)(0x00000D81):     return "Insert or swipe card";
                case (RETURN_CODE)(0x00000D90):     return "Data encryption Key does not exist";
                case (RETURN_CODE)(0x00000D91):     return "Account DUKPT Key KSN exausted";
                case (RETURN_CODE)(0x00000D92):     return "MAC DUKPT Key does not exist (if enable MAC verification)";
                case (RETURN_CODE)(0x00000D93):     return "MAC DUKPT Key KSN exhausted (if enable MAC verification)";
                case (RETURN_CODE)(0x00000D94):     return "No DEK / Desjardins Data Key / TransArmor RSA Cert";
                case (RETURN_CODE)(0x00000D95):     return "Encryption Switch is Off";
                // The cases 0xDA0 to 0xDA5 are not in numeric order here; 0xDA3 comes before 0xDA1
                // and 0xDA0. A switch on constants matches by value, so this order changes
                // nothing, and each value still has exactly one case.
                case (RETURN_CODE)(0x00000DA3):     return "Error code for card insertion";
                case (RETURN_CODE)(0x00000DA1):     return "The SD card does NOT exist";
                case (RETURN_CODE)(0x00000DA0):     return "The screen or object already exists";
                case (RETURN_CODE)(0x00000DA2):     return "Error decoding QR code";
                case (RETURN_CODE)(0x00000DA4):     return "Error code for card insertion before sending a transaction command (for products with motors)";
                case (RETURN_CODE)(0x00000DA5):     return "LCD control is rejected, due to LCD is not in working state";

                // 0xD00 is a different value from 0xD000 further down. The first is 0x0D00 and
                // returns the key-loaded message; the second returns the data-not-exist message.
                case (RETURN_CODE)(0x00000D00):     return "This Key had been loaded.";
                // 0xE00, 0xF00, 0x1000, 0x1800 and 0x1900 are standalone codes at multiples of
                // 0x100. 0x1000 is next to 0x1001, which belongs to the initialization block
                // further down.
                case (RETURN_CODE)(0x00000E00):     return "Base Time was loaded.";
                case (RETURN_CODE)(0x00000F00):     return "Encryption Or Decryption Failed.";
                case (RETURN_CODE)(0x00001000):     return "Battery Low Warning (It is High Priority Response while Battery is Low.)";
                // This message and the next one contain typographic quotes (U+201C and U+201D),
                // not ASCII quotes. Any exact comparison against them must use the same
                // characters.
                case (RETURN_CODE)(0x00001800):     return "Send “Cancel Command” after send “Get Encrypted PIN” &”Get Numeric “& “Get Amount”";
                case (RETURN_CODE)(0x00001900):     return "Press “Cancel” key after send “Get Encrypted PIN” &”Get Numeric “& “Get Amount”";


                // ctLibErrors.h - chipSig error returns  
                case (RETURN_CODE)(0x000030FF):     return "Security Chip is not connect";
                case (RETURN_CODE)(0x00003000):     return "Security Chip is deactivation & Device is In Removal Legally State.";
                case (RETURN_CODE)(0x00003010):     return "Master Chip was Activated.";
                case (RETURN_CODE)(0x00003101):     return "Security Chip is activation &  Device is In Removal Legally State.";

                // 0x5500 to 0x550F cover admin keys and authentication steps. 0x550D and 0x550E
                // have no case. 0x550a to 0x550c use lowercase hex digits, which C# reads the same
                // as uppercase.
                case (RETURN_CODE)(0x00005500):     return "No Admin DUKPT Key.";
                case (RETURN_CODE)(0x00005501):     return "Admin  DUKPT Key STOP.";
                case (RETURN_CODE)(0x00005502):     return "Admin DUKPT Key KSN is Error.";
                case (RETURN_CODE)(0x00005503):     return "Get Authentication Code1 Failed.";
                case (RETURN_CODE)(0x00005504):     return "Validate Authentication Code Error.";
                case (RETURN_CODE)(0x00005505):     return "Encrypt or Decrypt data failed.";
                case (RETURN_CODE)(0x00005506):     return "Not Support the New Key Type.";
                case (RETURN_CODE)(0x00005507):     return "New Key Index is Error.";
                case (RETURN_CODE)(0x00005508):     return "Step Error.";
                case (RETURN_CODE)(0x00005509):     return "KSN Error";
                case (RETURN_CODE)(0x0000550a):     return "MAC Error.";
                case (RETURN_CODE)(0x0000550b):     return "Key Usage Error.";
                case (RETURN_CODE)(0x0000550c):     return "Mode Of Use Error.";
                case (RETURN_CODE)(0x0000550f):     return "Other Error.";

                // 0x5530 to 0x5533 come after a gap: values 0x5510 to 0x552F return the empty
                // default.
                case (RETURN_CODE)(0x00005530):     return "Key Number Error";
                case (RETURN_CODE)(0x00005531):     return "Key Block length error";
                case (RETURN_CODE)(0x00005532):     return "Key Length Error";
                case (RETURN_CODE)(0x00005533):     return "HMAC checking error";
                // 0x6000 is a single configuration failure. The CVM codes 0x6001 to 0x6008 further
                // down are the numbers right after it, but they form their own block.
                case (RETURN_CODE)(0x00006000):     return "Save or Config Failed / Or Read Config Error.";
                case (RETURN_CODE)(0x00006200):     return "No Serial Number.";
                // 0x6900 to 0x6C00 grade an invalid command by what was wrong: the task ID, the
                // command, the command in this state or while disabled, a parameter, or a length.
                // 0x690D sits further down in the chip block.
                case (RETURN_CODE)(0x00006900):     return "Invalid Command - Protocol is right, but task ID is invalid.";
                // The space inside the parentheses does not change the value, so 0x00006A00 still
                // matches as 0x6A00. The same holds for the cases below that are written this way.
                case (RETURN_CODE)(0x00006A00 ):    return "Unsupported Command - Protocol and task ID are right, but command is invalid.";
                case (RETURN_CODE)(0x00006A01 ):    return "Unsupported Command – Protocol and task ID are right, but command is invalid – In this State";
                case (RETURN_CODE)(0x00006A02 ):    return "Unsupported Command - Protocol and task ID are right, but command is invalid - for disable";
                case (RETURN_CODE)(0x00006B00 ):    return "Unknown parameter in command - Protocol task ID and command are right, but parameter is invalid.";
                case (RETURN_CODE)(0x00006C00 ):    return "Unknown parameter in command – Protocol task ID and command are right, but length is out of the requirement.";
                // 0x6D00 and 0x6D01 report beeper and LED control errors. 0x6D10 and 0x6D11 report
                // that ICC or MSR reading is disabled.
                case (RETURN_CODE)(0x00006D00):     return "Beeper Control Error.";
                case (RETURN_CODE)(0x00006D01):     return "LED Control Error.";
                case (RETURN_CODE)(0x00006D10):     return "ICC Reading Function Disabled (Do Not Support ICC related reading characteristics commands).";
                case (RETURN_CODE)(0x00006D11):     return "MSR Reading Function Disabled (Do Not Support MSR related reading characteristics commands)";
                // 0x7200, 0x7300, 0x7400 and 0x7600 are single device-state codes. 0x7500 is not
                // among them; it belongs to the self-test block further down.
                case (RETURN_CODE)(0x00007200):     return "Device is suspend (MKSK suspend or press password suspend).";
                case (RETURN_CODE)(0x00007300):     return "PIN DUKPT is STOP (21 bit 1).";
                case (RETURN_CODE)(0x00007400 ) :   return "Device is Busy.";
                case (RETURN_CODE)(0x00007600 ) :   return "Device is in Transparent Transmission mode";


                // AppResources.h
                case (RETURN_CODE)(0x0000E100):     return "Can not enter sleep mode";
                // The codes from 0xE100 to 0xEF00 mostly step by 0x100, with 0xE313 as an extra.
                // 0xE301, in the power-up block below, and 0xE313 here are distinct from 0xE300.
                case (RETURN_CODE)(0x0000E200):     return "File has existed";
                case (RETURN_CODE)(0x0000E300):     return "File has not existed";
                case (RETURN_CODE)(0x0000E313):     return "IO line low -- Card error after session start";
                case (RETURN_CODE)(0x0000E400):     return "Open File Error";
                case (RETURN_CODE)(0x0000E500):     return "SmartCard Error";
                case (RETURN_CODE)(0x0000E600):     return "Get MSR Card data is error";
                case (RETURN_CODE)(0x0000E700):     return "Command time out";
                case (RETURN_CODE)(0x0000E800):     return "File read or write is error";
                case (RETURN_CODE)(0x0000E900):     return "Active 1850 error!";
                case (RETURN_CODE)(0x0000EA00):     return "Load bootloader error";
                case (RETURN_CODE)(0x0000EF00):     return "Protocol Error- STX or ETX or check error.";
                // 0xEB00 is listed after 0xEF00, which does not affect matching. 0xEC00 to 0xEE00
                // have no case and return the empty default.
                case (RETURN_CODE)(0x0000EB00):     return "Picture is not exist";


                
                /* ICC Smart Card Error Codes from SynAck 1823B or Baracuda C/F EMVL2 TYPE TESTING ONLY*/
                case (RETURN_CODE)(0x00002C02):     return "No Microprocessor ICC seated";
                // 0x2C02, 0x2C06, 0x2D01 and 0x2D03 are isolated values. Nearby numbers such as
                // 0x2C03 or 0x2D02 return the empty default.
                case (RETURN_CODE)(0x00002C06):     return "no card seated to request ATR";
                case (RETURN_CODE)(0x00002D01):     return "Card Not Supported,";
                case (RETURN_CODE)(0x00002D03):     return "Card Not Supported, wants CRC";
                // 0x690D is close in number to 0x6900 in the invalid-command block but is listed
                // here. A switch does not depend on placement, so it still matches.
                case (RETURN_CODE)(0x0000690D):     return "Command not supported on reader without ICC support";
                
                /* T=0, T=1 and T=CL Error Codes */
                case (RETURN_CODE)(0x00008100):     return "Timeout";
                // 0x8100 to 0x8900 mostly step by 0x100, with 0x8510 as an extra. Values in
                // between, and 0x8A00, return the empty default.
                case (RETURN_CODE)(0x00008200):     return "invalid TS character received - Wrong operation step";
                case (RETURN_CODE)(0x00008300):     return "Decode MSR Error";
                case (RETURN_CODE)(0x00008400):     return "TriMagII no Response";
                case (RETURN_CODE)(0x00008500):     return "No Swipe MSR Card";
                case (RETURN_CODE)(0x00008510):     return "No Financial Card";
                case (RETURN_CODE)(0x00008600):     return "Unsupported F, D, or combination of F and D";
                case (RETURN_CODE)(0x00008700):     return "protocol not supported EMV TD1 out of range";
                case (RETURN_CODE)(0x00008800):     return "power not at proper level";
                case (RETURN_CODE)(0x00008900):     return "ATR length too long";
                
                /* ICC Smart Card Error Codes from SmartChip ATR Analysis per EMV Protocol Parameter Selection Section */
                case (RETURN_CODE)(0x00008B01):     return "EMV invalid TA1 byte value";
                // The ATR analysis codes share the 0x8B prefix, and the low byte numbers the
                // check. The low bytes look decimal but are hex: 0x8B10 is seven values past
                // 0x8B09. So 0x8B05, 0x8B0A to 0x8B0F, 0x8B14 to 0x8B16 and 0x8B18 to 0x8B1F have
                // no case.
                case (RETURN_CODE)(0x00008B02):     return "EMV TB1 required";
                case (RETURN_CODE)(0x00008B03):     return "EMV Unsupported TB1 only 00 allowed";
                case (RETURN_CODE)(0x00008B04):     return "EMV Card Error, invalid BWI or CWI";
                case (RETURN_CODE)(0x00008B06):     return "EMV TB2 not allowed in ATR";
                case (RETURN_CODE)(0x00008B07):     return "EMV TC2 out of range";
                case (RETURN_CODE)(0x00008B08):     return "EMV TC2 out of range";     // duplicate above - use Testing Info
                case (RETURN_CODE)(0x00008B09):     return "per EMV96 TA3 must be > 0xF";
                case (RETURN_CODE)(0x00008B10):     return "ICC error on power-up";
                case (RETURN_CODE)(0x00008B11):     return "EMV T=1 then TB3 required";
                // 0x8B12 and 0x8B13 return the same text, which differs from 0x8B04 only by its
                // leading prefix. Only the numeric code separates these three.
                case (RETURN_CODE)(0x00008B12):     return "Card Error, invalid BWI or CWI";
                case (RETURN_CODE)(0x00008B13):     return "Card Error, invalid BWI or CWI";
                case (RETURN_CODE)(0x00008B17):     return "EMV TC1/TB3 conflict*";
                case (RETURN_CODE)(0x00008B20):     return "EMV TD2 out of range must be T=1";
                
                /* ICC Smart Card Error Codes from SmartChip Initialization and ATR - dummy ATR3F(Cat) and ATR40(CAT)   */
                case (RETURN_CODE)(0x00008C00):     return "TCK error";
                // 0xA304 and 0xA305 are the only values in the 0xA300 range. Every other value
                // there returns the empty default.
                case (RETURN_CODE)(0x0000A304):     return "connector has no voltage setting";
                case (RETURN_CODE)(0x0000A305):     return "ICC error on power-up invalid (SBLK(IFSD) exchange";
                case (RETURN_CODE)(0x0000E301):     return "ICC error after session start";

                // EMV Failure Codes Returned from Smart Card
                case (RETURN_CODE)(0x0000FF00):     return "Request to go online";
                // 0xFF00 to 0xFF0B give EMV outcomes, including the accept results at 0xFF01 and
                // 0xFF03, so a nonempty message here is not always a failure. A closely matching
                // set of texts appears again at 0xF01 to 0xF21 further down, under different
                // numbers.
                case (RETURN_CODE)(0x0000FF01):     return "EMV: Accept the offline transaction";
                case (RETURN_CODE)(0x0000FF02):     return "EMV: Decline the offline transaction";
                case (RETURN_CODE)(0x0000FF03):     return "EMV: Accept the online transaction";
                case (RETURN_CODE)(0x0000FF04):     return "EMV: Decline the online transaction";
                case (RETURN_CODE)(0x0000FF05):     return "EMV: Application may fallback to magstripe technology";
                case (RETURN_CODE)(0x0000FF06):     return "EMV: ICC detected tah the conditions of use are not satisfied";
                case (RETURN_CODE)(0x0000FF07):     return "EMV: ICC didn't accept transaction";
                case (RETURN_CODE)(0x0000FF08):     return "EMV: Transaction was cancelled";
                case (RETURN_CODE)(0x0000FF09):     return "EMV: Application was not selected by kernel or ICC format error or ICC missing data error";
                case (RETURN_CODE)(0x0000FF0A):     return "EMV: Transaction is terminated";
                case (RETURN_CODE)(0x0000FF0B):     return "EMV: Other EMV Error";
                // 0xFFFF is the highest value in this lookup. 0xFF0C to 0xFFFE have no case.
                case (RETURN_CODE)(0x0000FFFF):     return "NO RESPONSE";
                
                /*  ICC Smart Card Error Codes using Augusta C/F TO MATCH SYNERGY 1823B TESTING   */
                case (RETURN_CODE)(0x0000F002):     return "ICC communication timeout";
                // 0xF002 to 0xF00F are chip card communication codes. 0xF00F reports that a seated
                // card takes priority and that magstripe work is disabled.
                case (RETURN_CODE)(0x0000F003):     return "ICC communication Error";
                case (RETURN_CODE)(0x0000F005):     return "ICC Encrypted C - APDU Data Structure Length Error Or Format Error.";
                case (RETURN_CODE)(0x0000F00F):     return "ICC Card Seated and Highest Priority, disable MSR work request";

                /* ICC Smart Card Error Codes for Ingenico Comm handling */
                case (RETURN_CODE)(0x0000F20F):     return "No Financial Card";
                // 0xF20F to 0xF213 follow straight after 0xF200 to 0xF20E, which are listed
                // further down with the AID and key list messages. Together they make one unbroken
                // run from 0xF200 to 0xF213, even though the cases are far apart in the source.
                case (RETURN_CODE)(0x0000F210):     return "In Encrypt Result state, TLV total Length is greater than Max Length";
                case (RETURN_CODE)(0x0000F211):     return "ICC L2 is not in idle state.";
                case (RETURN_CODE)(0x0000F212):     return "Transaction Type Error.";
                case (RETURN_CODE)(0x0000F213):     return "Major Config Error for Set Terminal Data.";

/**************************************************************
                                SYNERGY
***************************************************************/ 
                // Error Code from Synergy SDK Initialization
                case (RETURN_CODE)(0x1001):         return "INVALID ARG";
                // The initialization codes are grouped by their first hex digit: 0x1001 to 0x1003
                // for arguments and files, 0x2001 for memory, and 0x3002 to 0x3006 for the smart
                // card. 0x3001 has no case.
                case (RETURN_CODE)(0x1002):         return "FILE_OPEN_FAILED";
                case (RETURN_CODE)(0x1003):         return "FILE OPERATION_FAILED";
                case (RETURN_CODE)(0x2001):         return "MEMORY_NOT_ENOUGH";
                case (RETURN_CODE)(0x3002):         return "SMARTCARD_FAIL";
                case (RETURN_CODE)(0x3003):         return "SMARTCARD_INIT_FAILED";
                case (RETURN_CODE)(0x3004):         return "FALLBACK_SITUATION";
                case (RETURN_CODE)(0x3005):         return "SMARTCARD_ABSENT";
                case (RETURN_CODE)(0x3006):         return "SMARTCARD_TIMEOUT";

                /* ICC Smart Card Error Codes from Synergy SDK */
                case (RETURN_CODE)(0x5001):         return "EMV_PARSING_TAGS_FAILED";
                // These codes look decimal but are hex. After 0x5009 comes 0x5010, so the six
                // values 0x500A to 0x500F have no case, and neither do 0x501A to 0x501F or 0x502A
                // to 0x502F. 0x5033 is also missing.
                case (RETURN_CODE)(0x5002):         return "EMV_DUPLICATE_CARD_DATA_ELEMENT";
                case (RETURN_CODE)(0x5003):         return "EMV_DATA_FORMAT_INCORRECT";
                case (RETURN_CODE)(0x5004):         return "EMV_NO_TERM_APP";
                case (RETURN_CODE)(0x5005):         return "EMV_NO_MATCHING_APP";
                case (RETURN_CODE)(0x5006):         return "EMV_MISSING_MANDATORY_OBJECT";
                case (RETURN_CODE)(0x5007):         return "EMV_APP_SELECTION_RETRY";
                case (RETURN_CODE)(0x5008):         return "EMV_GET_AMOUNT_ERROR";
                case (RETURN_CODE)(0x5009):         return "EMV_CARD_REJECTED";
                case (RETURN_CODE)(0x5010):         return "EMV_AIP_NOT_RECEIVED";
                case (RETURN_CODE)(0x5011):         return "EMV_AFL_NOT_RECEIVED";
                case (RETURN_CODE)(0x5012):         return "EMV_AFL_LEN_OUT_OF_RANGE";
                case (RETURN_CODE)(0x5013):         return "EMV_SFI_OUT_OF_RANGE";
                case (RETURN_CODE)(0x5014):         return "EMV_AFL_INCORRECT";
                case (RETURN_CODE)(0x5015):         return "EMV_EXP_DATE_INCORRECT";
                case (RETURN_CODE)(0x5016):         return "EMV_EFF_DATE_INCORRECT";
                case (RETURN_CODE)(0x5017):         return "EMV_ISS_COD_TBL_OUT_OF_RANGE";
                case (RETURN_CODE)(0x5018):         return "EMV_CRYPTOGRAM_TYPE_INCORRECT";
                case (RETURN_CODE)(0x5019):         return "EMV_PSE_NOT_SUPPORTED_BY_CARD";
                case (RETURN_CODE)(0x5020):         return "EMV_USER_SELECTED_LANGUAGE";
                case (RETURN_CODE)(0x5021):         return "EMV_SERVICE_NOT_ALLOWED";
                case (RETURN_CODE)(0x5022):         return "EMV_NO_TAG_FOUND";
                case (RETURN_CODE)(0x5023):         return "EMV_CARD_BLOCKED";
                case (RETURN_CODE)(0x5024):         return "EMV_LEN_INCORRECT";
                case (RETURN_CODE)(0x5025):         return "CARD_COM_ERROR";
                case (RETURN_CODE)(0x5026):         return "EMV_TSC_NOT_INCREASED";
                case (RETURN_CODE)(0x5027):         return "EMV_HASH_INCORRECT";
                case (RETURN_CODE)(0x5028):         return "EMV_NO_ARC";
                case (RETURN_CODE)(0x5029):         return "EMV_INVALID_ARC";
                // 0x5030 to 0x5036 each carry two meanings in one message, depending on whether an
                // EMV transaction was running. The lookup cannot know which one applies, so it
                // returns both readings and leaves the choice to the reader.
                case (RETURN_CODE)(0x5030):         return "If EMV transaction, terminated because no online comm. Otherwise Firmware error Timeout Workstate 1";
                case (RETURN_CODE)(0x5031):         return "If EMV transaction, terminated because trans type incorrect. Otherwise Firmware error Timeout Workstate 2";
                case (RETURN_CODE)(0x5032):         return "If EMV transaction, terminated because no app support. Otherwise Firmware Data Error";
                case (RETURN_CODE)(0x5034):         return "If EMV transaction, terminated because Language not selected. Otherwise Firmware error Application Version Error";
                case (RETURN_CODE)(0x5035):         return "If EMV transaction, terminated because Terminal Data Missing. Otherwise Firmware Flash Error";
                case (RETURN_CODE)(0x5036):         return "IF EMV transaction, terminated because Blocked AID encountered. Otherwise Firmware Check value error";
                // From 0x5037 on, the messages are constant names for firmware and archive update
                // results. They include the started value at 0x503D and the success value at
                // 0x503E.
                case (RETURN_CODE)(0x5037):         return "RETURN_CODE_FW_DEVICE_NAME_ERROR";
                case (RETURN_CODE)(0x5038):         return "RETURN_CODE_FW_ENCRYPTION_MODE_ERROR";
                case (RETURN_CODE)(0x5039):         return "RETURN_CODE_FW_FIRMWARE_ADDRESS_ERROR";
                case (RETURN_CODE)(0x503A):         return "RETURN_CODE_FW_FIRMWARE_PID_MISMATCH_ERROR";
                case (RETURN_CODE)(0x503B):         return "RETURN_CODE_FW_FIRMWARE_SCRIPT_NOT_FOUND";
                case (RETURN_CODE)(0x503C):         return "RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_IN_PROGRESS";
                case (RETURN_CODE)(0x503D):         return "RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_STARTED";
                case (RETURN_CODE)(0x503E):         return "RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_SUCCESS";
                case (RETURN_CODE)(0x503F):         return "RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_FAILURE";
                case (RETURN_CODE)(0x5040):         return "RETURN_CODE_FW_FIRMWARE_COULD_NOT_RETRIEVE_DEVICE_INFO";
                case (RETURN_CODE)(0x5041):         return "RETURN_CODE_FW_FIRMWARE_ARCHIVE_MESSAGE";
                case (RETURN_CODE)(0x5042):         return "RETURN_CODE_FW_FIRMWARE_FILE_NOT_FOUND";
                case (RETURN_CODE)(0x5043):         return "RETURN_CODE_FW_FIRMWARE_FILE_HASH_FAILED";
                case (RETURN_CODE)(0x5044):         return "RETURN_CODE_FW_FIRMWARE_ARCHIVE_UPDATE_COMPLETED_WITH_ERRORS";

                /*CVM ERROR CODES */
                case (RETURN_CODE)(0x6001):         return "CVM_TYPE_UNKNOWN";
                // The CVM codes 0x6001 to 0x6008 match, in the same order, the CVM statuses at
                // 0x00060033 to 0x0006003A in the extended status lookup. Here the two CVM list
                // codes name the list by its EMV tag, 8E.
                case (RETURN_CODE)(0x6002):         return "CVM_AIP_NOT_SUPPORTED";
                case (RETURN_CODE)(0x6003):         return "CVM_TAG_8E_MISSING";
                case (RETURN_CODE)(0x6004):         return "CVM_TAG_8E_FORMAT_ERROR";
                case (RETURN_CODE)(0x6005):         return "CVM_CODE_IS_NOT_SUPPORTED";
                case (RETURN_CODE)(0x6006):         return "CVM_COND_CODE_IS_NOT_SUPPORTED";
                case (RETURN_CODE)(0x6007):         return "NO_MORE_CVM";
                case (RETURN_CODE)(0x6008):         return "PIN_BYPASSED_BEFORE";

                /*PUBLIC KEY CODES */
                case (RETURN_CODE)(0x7001):         return "PK_BUFFER_SIZE_TOO_BIG";
                // 0x7001 to 0x7003 cover public key storage: a buffer too big, a failed file
                // write, or a bad hash.
                case (RETURN_CODE)(0x7002):         return "PK_FILE_WRITE_ERROR";
                case (RETURN_CODE)(0x7003):         return "PK_HASH_ERROR";

                /**************************************************************
                                Firmware Generated Errors
                ***************************************************************/ 

                case (RETURN_CODE)(0x7500):         return "FW Self-Test Failed(De - active Device)";
                // 0x7500 to 0x7506 and 0x7510 to 0x7516 are self-test results, and several say in
                // their text that the device is deactivated. 0x7505 and 0x7516 return the same
                // message, so only the code separates them.
                case (RETURN_CODE)(0x7501):         return "TTK Self -Test – No MTK Key or No Key";
                case (RETURN_CODE)(0x7502):         return "TTK Self -Test – MTK Key Stop or Key Stop";
                case (RETURN_CODE)(0x7503):         return "TTK Self -Test – No EMV L2 Configuration Data";
                case (RETURN_CODE)(0x7504):         return "TTK Self -Test – EMV L2 Configuration Check Value Failed (De - active Device)";
                case (RETURN_CODE)(0x7505):         return "TTK Self -Test – Future Key Check Value Failed(De - active Device)";
                case (RETURN_CODE)(0x7506):         return "TTK Self -Test – MTK Key Update Error";

                case (RETURN_CODE)(0x7510):         return "TTK Self-Test – MTK Key manage error";
                case (RETURN_CODE)(0x7511):         return "TTK Self-Test – No EMV L2 Configuration Data – Terminal Data";
                case (RETURN_CODE)(0x7512):         return "TTK Self-Test – No EMV L2 Configuration Data – Application Data";
                case (RETURN_CODE)(0x7513):         return "TTK Self-Test – No EMV L2 Configuration Data – CA Public Key";
                case (RETURN_CODE)(0x7514):         return "TTK Self-Test – No EMV L2 Configuration Data – CRL";
                case (RETURN_CODE)(0x7515):         return "TTK Self-Test – Error EMV L2 Configuration Data";
                case (RETURN_CODE)(0x7516):         return "TTK Self-Test – Future Key Check Value Failed(De - active Device)";

                case (RETURN_CODE)(0x7FF0):         return "Server returned a HTTP error condition on Authorize";
                // 0x7FF0 to 0x7FF3 report a server HTTP error during the authorize step or one of
                // three further steps. This numbering matches the blocks below: 0x8001 is
                // authorization, and in 0x81xx, 0x82xx and 0x83xx the second hex digit gives the
                // step.
                case (RETURN_CODE)(0x7FF1):         return "Server returned a HTTP error condition on Step 1";
                case (RETURN_CODE)(0x7FF2):         return "Server returned a HTTP error condition on Step 2";
                case (RETURN_CODE)(0x7FF3):         return "Server returned a HTTP error condition on Step 3";

                case (RETURN_CODE)(0x8001):         return "Authorization: Cannot initialize RKI; no customer/ key information found";

                // Example: 0x8106 has step digit 1 and returns the Step 1 NAK message, while
                // 0x8206 has step digit 2 and returns the Step 2 incorrect challenge message. Step
                // 1 ends at 0x8107 and Step 2 at 0x8207.
                case (RETURN_CODE)(0x8101):         return "Step 1: No key injection established";
                case (RETURN_CODE)(0x8102):         return "Step 1: Failed to encrypt challenge";
                case (RETURN_CODE)(0x8103):         return "Step 1: challenge length is incorrect";
                case (RETURN_CODE)(0x8104):         return "Step 1: Incorrect challenge data";
                case (RETURN_CODE)(0x8105):         return "Step 1: Response length incorrect";
                case (RETURN_CODE)(0x8106):         return "Step 1: Firmware responded NAK for Step 1";
                case (RETURN_CODE)(0x8107):         return "Step 1: Admin key not found fdor Step 1";

                case (RETURN_CODE)(0x8201):         return "Step 2: Customer key id could not be found in the DB";
                case (RETURN_CODE)(0x8202):         return "Step 2: Key Slot does not exist";
                case (RETURN_CODE)(0x8203):         return "Step 2: Could not get the future KSI from the server";
                case (RETURN_CODE)(0x8204):         return "Step 2: Could not get TR31 data block";
                case (RETURN_CODE)(0x8205):         return "Step 2: TR31 block length is incorrect";
                case (RETURN_CODE)(0x8206):         return "Step 2: Incorrect challenge data";
                case (RETURN_CODE)(0x8207):         return "Step 2: Firmware responded NAK for Step 2";

                // Step 3 has four codes, 0x8301 to 0x8304. 0x8305 and the values above it return
                // the empty default.
                case (RETURN_CODE)(0x8301):         return "Step 3: No key injection record found";
                case (RETURN_CODE)(0x8302):         return "Step 3: Remote Key Injection failed(NAK)";
                case (RETURN_CODE)(0x8303):         return "Step 3: Incorrect response form";
                case (RETURN_CODE)(0x8304):         return "Step 3: Firmware responded NAK for Step 3";

                // 0x8002 lies numerically between 0x8001 and the Step 1 codes, but by its text it
                // is an online PIN status, not a key injection step.
                case (RETURN_CODE)(0x00008002):     return "GET_ONLINE_PIN";
                // 0xD000 to 0xD205 cover stored data, RID and index codes. They differ from the
                // 0x0D00 range above: 0xD000 has four hex digits starting with D, while 0xD00 has
                // only three.
                case (RETURN_CODE)(0x0000D000):     return "Data not exist";
                case (RETURN_CODE)(0x0000D001):     return "Data access error";
                case (RETURN_CODE)(0x0000D100):     return "RID not exist";
                case (RETURN_CODE)(0x0000D101):     return "RID existed";
                case (RETURN_CODE)(0x0000D102):     return "Index not exist";
                case (RETURN_CODE)(0x0000D200):     return "Maximum exceeded";
                case (RETURN_CODE)(0x0000D201):     return "Hash error";
                case (RETURN_CODE)(0x0000D205):     return "System Busy";

                // 0xE01 to 0xE04 sit just above 0xE00, which is the base-time-loaded code, and are
                // written with lowercase digits. They report online and decline outcomes.
                case (RETURN_CODE)(0x00000e01):     return "Unable to go online";
                case (RETURN_CODE)(0x00000e02):     return "Technical Issue";
                case (RETURN_CODE)(0x00000e03):     return "Declined";
                case (RETURN_CODE)(0x00000e04):     return "Issuer Referral transaction";
                // 0xF01 to 0xF21 repeat most of the 0xFF00 to 0xFF0B outcomes under different
                // numbers. For example, both 0xF10 and 0xFF01 accept the offline transaction, and
                // both 0xF02 and 0xFF00 request to go online.
                case (RETURN_CODE)(0x00000F01):     return "Decline the online transaction";
                case (RETURN_CODE)(0x00000F02):     return "Request to go online";
                case (RETURN_CODE)(0x00000F03):     return "Transaction is terminated";
                case (RETURN_CODE)(0x00000F05):     return "Application was not selected by kernel or ICC format error or ICC missing data error";
                case (RETURN_CODE)(0x00000F07):     return "ICC didn't accept transaction";
                case (RETURN_CODE)(0x00000F0A):     return "Application may fallback to magstripe technology";
                case (RETURN_CODE)(0x00000F0C):     return "Transaction was cancelled";
                case (RETURN_CODE)(0x00000F0D):     return "Timeout";
                case (RETURN_CODE)(0x00000F0F):     return "Other EMV Error";
                case (RETURN_CODE)(0x00000F10):     return "Accept the offline transaction";
                case (RETURN_CODE)(0x00000F11):     return "Decline the offline transaction";
                case (RETURN_CODE)(0x00000F21):     return "ICC detected tah the conditions of use are not satisfied";
                // 0xF22 to 0xF25 add outcomes for a missing configuration: no matching app, or no
                // terminal, CAPK or CRL entry. These have no counterpart in the 0xFF00 set.
                case (RETURN_CODE)(0x00000F22):     return "No app were found on card matching terminal configuration";
                case (RETURN_CODE)(0x00000F23):     return "Terminal file does not exist";
                case (RETURN_CODE)(0x00000F24):     return "CAPK file does not exist";
                case (RETURN_CODE)(0x00000F25):     return "CRL Entry does not exist";

                // 0xFFE and 0xFFF report that blocking is disabled and that the command does not
                // apply to the selected device. They describe call conditions, not card or reader
                // failures.
                case (RETURN_CODE)(0x00000FFE):     return "Return code when blocking is disabled";
                case (RETURN_CODE)(0x00000FFF):     return "Return code when command is not applicable on the selected device";


                // CM100 return codes
                case (RETURN_CODE)(0xBBE0):         return "CM100 Success";
                // The 0xBBE0 to 0xBBEE block starts with a success value at 0xBBE0. 0xBBE7 and
                // 0xBBEB have no case and return "".
                case (RETURN_CODE)(0xBBE1):         return "CM100 Parameter Error";
                case (RETURN_CODE)(0xBBE2):         return "CM100 Low Output Buffer";
                case (RETURN_CODE)(0xBBE3):         return "CM100 Card Not Found";
                case (RETURN_CODE)(0xBBE4):         return "CM100 Collision Card Exists";
                case (RETURN_CODE)(0xBBE5):         return "CM100 Too Many Cards Exist";
                case (RETURN_CODE)(0xBBE6):         return "CM100 Saved Data Does Not Exist";
                case (RETURN_CODE)(0xBBE8):         return "CM100 No Data Available";
                case (RETURN_CODE)(0xBBE9):         return "CM100 Invalid CID Returned";
                case (RETURN_CODE)(0xBBEA):         return "CM100 Invalid Card Exists";
                case (RETURN_CODE)(0xBBEC):         return "CM100 Command Unsupported";
                case (RETURN_CODE)(0xBBED):         return "CM100 Error In Command Process";
                case (RETURN_CODE)(0xBBEE):         return "CM100 Invalid Command";

                // HID return codes
                case (RETURN_CODE)(0x9031):         return "Unknown command";
                // 0x9031 to 0x9049 cover command and key validation results, and 0x9044 and 0x9045
                // return a reserved text. 0x9949 and 0x9950 stand apart and give instructions,
                // such as calling getVersion first or checking the BDK value.
                case (RETURN_CODE)(0x9032):         return "Wrong parameter (such as the length of the command is incorrect)";
                case (RETURN_CODE)(0x9038):         return "Wait (the command couldn’t be finished in BWT)";
                case (RETURN_CODE)(0x9039):         return "Busy (a previously command has not been finished)";
                case (RETURN_CODE)(0x903A):         return "Number of retries over limit";
                case (RETURN_CODE)(0x9040):         return "Invalid Manufacturing system data";
                case (RETURN_CODE)(0x9041):         return "Not authenticated";
                case (RETURN_CODE)(0x9042):         return "Invalid Master DUKPT Key";
                case (RETURN_CODE)(0x9043):         return "Invalid MAC Key";
                case (RETURN_CODE)(0x9044):         return "Reserved for future use";
                case (RETURN_CODE)(0x9045):         return "Reserved for future use";
                case (RETURN_CODE)(0x9046):         return "Invalid DATA DUKPT Key";
                case (RETURN_CODE)(0x9047):         return "Invalid PIN Pairing DUKPT Key";
                case (RETURN_CODE)(0x9048):         return "Invalid DATA Pairing DUKPT Key";
                case (RETURN_CODE)(0x9049):         return "No nonce generated";
                case (RETURN_CODE)(0x9949):         return "No GUID available.  Perform getVersion first.";
                case (RETURN_CODE)(0x9950):         return "MAC Calculation unsuccessful. Check BDK value.";
                

                // UniPayCore return codes
                case (RETURN_CODE)(0x904A):         return "Not ready";
                // 0x904A and 0x904B follow directly after 0x9049 from the block above, and then
                // the numbers jump to 0x9050. The section comment between them does not change the
                // numeric sequence.
                case (RETURN_CODE)(0x904B):         return "not MAC Data";
                case (RETURN_CODE)(0x9050):         return "Invalid Certificate";
                case (RETURN_CODE)(0x9051):         return "Duplicate key detected";
                case (RETURN_CODE)(0x9052):         return "AT checks failed";
                case (RETURN_CODE)(0x9053):         return "TR34 checks failed";
                case (RETURN_CODE)(0x9054):         return "TR31 checks failed";
                case (RETURN_CODE)(0x9055):         return "MAC checks failed";
                case (RETURN_CODE)(0x9056):         return "Firmware download failed";
                // After 0x9057, the values 0x9058 to 0x905F have no case. Later, 0x9063 to 0x906F
                // are also missing, between the hardware and ICC codes.
                case (RETURN_CODE)(0x9057):         return "LCL - KEK exists";
                // 0x9060 returns the same Log is full text as 0x100 in the key management block.
                // Only the numeric value tells the two sources apart.
                case (RETURN_CODE)(0x9060):         return "Log is full";
                case (RETURN_CODE)(0x9061):         return "Removal sensor unengaged";
                case (RETURN_CODE)(0x9062):         return "Any hardware problems";
                case (RETURN_CODE)(0x9070):         return "ICC communication timeout";
                case (RETURN_CODE)(0x9071):         return "ICC data error (such check sum error)";
                case (RETURN_CODE)(0x9072):         return "Smart Card not powered up";

                case (RETURN_CODE)(0xF200):         return "No AID or No Application Data";
                // 0xF200 to 0xF20E cover the terminal configuration lists. Their messages state
                // limits of 16 AIDs, 96 CA keys and 30 CRL entries as text only; nothing here
                // counts or enforces them.
                case (RETURN_CODE)(0xF201):         return "No Terminal Data";
                case (RETURN_CODE)(0xF202):         return "Wrong TLV format";
                case (RETURN_CODE)(0xF203):         return "AID list is full, maxim is 16";
                case (RETURN_CODE)(0xF204):         return "No any CA Key";
                case (RETURN_CODE)(0xF205):         return "No CA Key  RID";
                case (RETURN_CODE)(0xF206):         return "No CA Key  Index";
                case (RETURN_CODE)(0xF207):         return "CA Key  list is full, maxim is 96";
                case (RETURN_CODE)(0xF208):         return "Wrong CA Key hash";
                case (RETURN_CODE)(0xF209):         return "Wrong Transaction Command Format";
                case (RETURN_CODE)(0xF20A):         return "Unexpected Command";
                case (RETURN_CODE)(0xF20B):         return "No CRL";
                case (RETURN_CODE)(0xF20C):         return "CRL list is full, maxim is 30";
                case (RETURN_CODE)(0xF20D):         return "No amount, other amount and transaction type in Transaction Command";
                case (RETURN_CODE)(0xF20E):         return "Wrong CA Hash and Encryption algorithm";

                /* Error code from RKI */
                case (RETURN_CODE)(0x1C01):         return "RKI could not retrieve device serial number";
                // 0x1C01 to 0x1C05 report where remote key injection stopped: at the serial
                // number, at the firmware version, or at one of the three server steps.
                case (RETURN_CODE)(0x1C02):         return "RKI could not retrieve device firmware version";
                case (RETURN_CODE)(0x1C03):         return "RKI failed on Step 1: Authenticate a RKI with Server";
                case (RETURN_CODE)(0x1C04):         return "RKI failed on Step 2: Initiate  RKI with Server";
                case (RETURN_CODE)(0x1C05):         return "RKI failed on Step 3: Request Key Pair";

                // Return code from the RKIupdate API.
                case (RETURN_CODE)(0x2400):         return "Cannot retrieve device serial number in RKI update";
                case (RETURN_CODE)(0x2401):         return "Cannot retrieve device certificates in RKI update";
                // 0x2400 to 0x2414 mix progress, success and failure for the key update flow.
                // 0x2402 marks the start, 0x240A and 0x240B mark completion, and 0x2413 marks
                // success; the rest report a failure.
                case (RETURN_CODE)(0x2402):         return "Starting RKI Update Process";
                case (RETURN_CODE)(0x2403):         return "Cannot retrieve key device group in RKI update";
                case (RETURN_CODE)(0x2404):         return "PEDI Command failed in RKI Update";
                case (RETURN_CODE)(0x2405):         return "Invalid RSA Signature in RKI Update";
                case (RETURN_CODE)(0x2406):         return "PEDK Command failed in RKI Update";
                case (RETURN_CODE)(0x2407):         return "PEDK Command failed setting keys in RKI Update";
                case (RETURN_CODE)(0x2408):         return "PEDV Command failed in RKI Update";
                case (RETURN_CODE)(0x2409):         return "PEDV Command failed verifying keys in RKI Update";
                case (RETURN_CODE)(0x240A):         return "Completed RKI Update Process";
                // 0x240B reports completion with more keys still available. The lookup returns
                // only the text; any caller action on this code has to test the numeric value.
                case (RETURN_CODE)(0x240B):         return "Completed RKI Update Process. More keys available.";
                case (RETURN_CODE)(0x240C):         return "Error ending secure task.";
                case (RETURN_CODE)(0x240D):         return "Unknown Failure.";
                case (RETURN_CODE)(0x240E):         return "Failed on device key request, symmetric RKI.";
                case (RETURN_CODE)(0x240F):         return "Failed to get keys from the server, symmetric RKI.";
                case (RETURN_CODE)(0x2410):         return "Failed on device to set key, symmetric RKI.";
                case (RETURN_CODE)(0x2411):         return "Failed to validate key with server, symmetric RKI.";
                case (RETURN_CODE)(0x2412):         return "Error starting secure task.";
                // Return codes for autoRKI
                case (RETURN_CODE)(0x2413):         return "Auto RKI succeeded";
                case (RETURN_CODE)(0x2414):         return "Auto RKI failed";


                // The 0xDD01 to 0xDD0D run reuses the wording of 0xD01 to 0xD0D for many values. A
                // lowercase dd literal equals its uppercase form, so 0x0000dd01 is 0xDD01. 0xDD09
                // has no case.
                case (RETURN_CODE)(0x0000dd01):     return "Incorrect Header Tag";
                case (RETURN_CODE)(0x0000dd02):     return "Unknown Command";
                case (RETURN_CODE)(0x0000dd03):     return "Unknown Sub-Command";
                case (RETURN_CODE)(0x0000dd04):     return "CRC Error in Frame";
                case (RETURN_CODE)(0x0000dd05):     return "Incorrect Parameter";
                case (RETURN_CODE)(0x0000dd06):     return "Parameter Not Supported";
                case (RETURN_CODE)(0x0000dd07):     return "Mal-formatted Data";
                case (RETURN_CODE)(0x0000dd08):     return "Timeout";
                case (RETURN_CODE)(0x0000dd0a):     return "Failed / NACK";
                case (RETURN_CODE)(0x0000dd0b):     return "Command not Allowed";
                case (RETURN_CODE)(0x0000dd0c):     return "Sub-Command is not Allowed";
                case (RETURN_CODE)(0x0000dd0d):     return "Outbound Buffer Overflow";
                // The PKI codes run from 0xDD20 to 0xDD65 without a gap, then 0xDD70 to 0xDD75,
                // then 0xDD80 to 0xDD82. The values 0xDD0E to 0xDD1F, 0xDD66 to 0xDD6F and 0xDD76
                // to 0xDD7F return the empty default.
                case (RETURN_CODE)(0x0000dd20):     return "PKI Command Failed";
                case (RETURN_CODE)(0x0000dd21):     return "PKI Command Not Allowed";
                case (RETURN_CODE)(0x0000dd22):     return "PKI Incorrect Parameter";
                case (RETURN_CODE)(0x0000dd23):     return "PKI Parameter Not Supported";
                case (RETURN_CODE)(0x0000dd24):     return "PKI Key Already Created";
                case (RETURN_CODE)(0x0000dd25):     return "PKI File Create Fail";
                case (RETURN_CODE)(0x0000dd26):     return "PKI File Write Fail";
                case (RETURN_CODE)(0x0000dd27):     return "PKI File Read Fail";
                case (RETURN_CODE)(0x0000dd28):     return "PKI File Open Fail";
                case (RETURN_CODE)(0x0000dd29):     return "PKI Log File Update Fail";
                case (RETURN_CODE)(0x0000dd2A):     return "PKI UMFG Key Box is Locked";
                case (RETURN_CODE)(0x0000dd2B):     return "PKI Data Key Create Fail";
                case (RETURN_CODE)(0x0000dd2C):     return "PKI Sign Key Create Fail";
                case (RETURN_CODE)(0x0000dd2D):     return "PKI Certification Request Create Fail";
                case (RETURN_CODE)(0x0000dd2E):     return "PKI Tamper Activate Error";
                case (RETURN_CODE)(0x0000dd2F):     return "PKI File is Empty";
                case (RETURN_CODE)(0x0000dd30):     return "PKI SMFG Signing Verification Fail";
                case (RETURN_CODE)(0x0000dd31):     return "PKI Error Finding KeyID";
                case (RETURN_CODE)(0x0000dd32):     return "PKI Error Finding Cert CA KeyID";
                case (RETURN_CODE)(0x0000dd33):     return "PKI Error File Name";
                case (RETURN_CODE)(0x0000dd34):     return "PKI Error Decoding Certificate";
                case (RETURN_CODE)(0x0000dd35):     return "PKI Error Certification Tree Validation";
                case (RETURN_CODE)(0x0000dd36):     return "PKI Memory Allocation Error";
                case (RETURN_CODE)(0x0000dd37):     return "PKI Invalid Certificate";
                case (RETURN_CODE)(0x0000dd38):     return "PKI TR31 Wrapping Error";
                case (RETURN_CODE)(0x0000dd39):     return "PKI TR34 Unwrap Error";
                case (RETURN_CODE)(0x0000dd3a):     return "PKI Extract Keys Error";
                case (RETURN_CODE)(0x0000dd3b):     return "PKI RSA PSS Signature Error";
                case (RETURN_CODE)(0x0000dd3c):     return "PKI Cert Request Error";
                case (RETURN_CODE)(0x0000dd3d):     return "PKI Sign Cert Request Error";
                case (RETURN_CODE)(0x0000dd3e):     return "PKI Extract Private Key Error";
                case (RETURN_CODE)(0x0000dd3f):     return "PKI Create Nonce Error";
                case (RETURN_CODE)(0x0000dd40):     return "PKI KDH Random Nonce Error";
                // From 0xDD41 on, the literals switch to uppercase hex. 0x0000dd40 and 0x0000DD41
                // are still consecutive values in the same run.
                case (RETURN_CODE)(0x0000DD41):     return "PKI Construct Key Verification ANSN1 Struct Error";
                case (RETURN_CODE)(0x0000DD42):     return "PKI Get Certification Error";
                case (RETURN_CODE)(0x0000DD43):     return "PKI Get Certification CA Error";
                case (RETURN_CODE)(0x0000DD44):     return "PKI Certificate Load State Error";
                case (RETURN_CODE)(0x0000DD45):     return "PKI Serial Number Read Error";
                case (RETURN_CODE)(0x0000DD46):     return "PKI Dev Certification Not Validated";
                case (RETURN_CODE)(0x0000DD47):     return "PKI TM4 Comunication Error";
                case (RETURN_CODE)(0x0000DD48):     return "PKI TM4 Tamper";
                case (RETURN_CODE)(0x0000DD49):     return "PKI PVICard Error";
                case (RETURN_CODE)(0x0000DD4A):     return "PKI Password Error";
                case (RETURN_CODE)(0x0000DD4B):     return "PKI Safety Access Not Allowed";
                case (RETURN_CODE)(0x0000DD4C):     return "PKI CRL Data Doesn’t Exist";
                case (RETURN_CODE)(0x0000DD4D):     return "PKI No KRD Nonce";
                case (RETURN_CODE)(0x0000DD4E):     return "PKI Set UTC Fail";
                case (RETURN_CODE)(0x0000DD4F):     return "PKI UTC Verify Fail";

                case (RETURN_CODE)(0x0000DD50):     return "PKI Cert Delete Not Allowed";
                case (RETURN_CODE)(0x0000DD51):     return "PKI TM4 MSR Key File Save Error";
                case (RETURN_CODE)(0x0000DD52):     return "PKI TM4 MSR Key Load KSN Error";
                case (RETURN_CODE)(0x0000DD53):     return "PKI TM4 MSR Key Load IPEK Error";
                case (RETURN_CODE)(0x0000DD54):     return "PKI SEM Timeout Error";
                case (RETURN_CODE)(0x0000DD55):     return "PKI Cert Mirror Copy Error";
                case (RETURN_CODE)(0x0000DD56):     return "PKI Safety Log Update Fail";
                case (RETURN_CODE)(0x0000DD57):     return "PKI Lock Status Update Fail";
                case (RETURN_CODE)(0x0000DD58):     return "PKI UMFG Status Update Fail";
                case (RETURN_CODE)(0x0000DD59):     return "PKI UMFG Create Private Key Error";
                case (RETURN_CODE)(0x0000DD5A):     return "Sign Date Error";
                case (RETURN_CODE)(0x0000DD5B):     return "Serial Number already set";
                case (RETURN_CODE)(0x0000DD5C):     return "Serial Number Space Not Available";
                case (RETURN_CODE)(0x0000DD5D):     return "Serial Number Write Once Error";
                case (RETURN_CODE)(0x0000DD5E):     return "Serial Number Write Flash Error";
                case (RETURN_CODE)(0x0000DD5F):     return "Serial Number Read Once Error";
                case (RETURN_CODE)(0x0000DD60):     return "Serial Number Flash Write Error";
                // 0xDD61 to 0xDD63 report failed certificate validation for the root CA, the sub
                // CA, or the certificate itself.
                case (RETURN_CODE)(0x0000DD61):     return "Root CA Cert Validation Fail";
                case (RETURN_CODE)(0x0000DD62):     return "SUB CA Cert Validation Fail";
                case (RETURN_CODE)(0x0000DD63):     return "Cert Validation Fail";
                case (RETURN_CODE)(0x0000DD64):     return "Set BKE Ethernet Wi-Fi MAC Address Fail";
                case (RETURN_CODE)(0x0000DD65):     return "Not Config Special";

                // 0xDD70 to 0xDD75 report certificate states such as expired, missing or invalid.
                // 0xDD72 and 0xDD73 name which certificate has expired.
                case (RETURN_CODE)(0x0000DD70):     return "Certificate Change FW Auth";
                case (RETURN_CODE)(0x0000DD71):     return "Certificate is Expired";
                case (RETURN_CODE)(0x0000DD72):     return "FW Auth Certificate is expired";
                case (RETURN_CODE)(0x0000DD73):     return "MFG Certificate is expired";
                case (RETURN_CODE)(0x0000DD74):     return "Certificate is missing";
                case (RETURN_CODE)(0x0000DD75):     return "Certificate is Invalid";
                case (RETURN_CODE)(0x0000DD80):     return "KeyNameIndex is not support";
                case (RETURN_CODE)(0x0000DD81):     return "KeySlot is not support";
                case (RETURN_CODE)(0x0000DD82):     return "Key does not exist: return";

//ZSDK         
                case (RETURN_CODE)(0x0000DE00):     return "ZMQ Response Status Unknown";
                // 0xDE00 to 0xDE0A are response statuses, and most report progress or success,
                // such as pending, sent, started, executing and OK. By their text, 0xDE03, 0xDE07
                // and 0xDE09 are final responses.
                case (RETURN_CODE)(0x0000DE01):     return "ZMQ Response Status Pending";
                case (RETURN_CODE)(0x0000DE02):     return "ZMQ Response Status Sent";
                case (RETURN_CODE)(0x0000DE03):     return "ZMQ Response Status OK. Final Response";
                case (RETURN_CODE)(0x0000DE04):     return "ZMQ Response Status Started";
                case (RETURN_CODE)(0x0000DE05):     return "ZMQ Response Status executing right now";
                case (RETURN_CODE)(0x0000DE06):     return "ZMQ Response Status finished with failure. See failure to read exact error reason.";
                case (RETURN_CODE)(0x0000DE07):     return "ZMQ Response Status not supported by ZSDK server, see error info. final response";
                case (RETURN_CODE)(0x0000DE08):     return "ZMQ Response Status received a cancelation request and executing canceling actions right now";
                case (RETURN_CODE)(0x0000DE09):     return "ZMQ Response Status canceled. final response";
                case (RETURN_CODE)(0x0000DE0A):     return "ZMQ Response Status Timeout";

                // Any return code without a case returns an empty string. This includes gaps
                // inside the blocks above, such as 0xC09, 0x5033 or 0xBBE7.
                default: return "";
            }
        }
    }
}
