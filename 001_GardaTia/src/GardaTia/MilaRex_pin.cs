/*
 * Builds PIN-pad commands for several card-reader families, sends them through a shared connection
 * object, and turns each device reply into a RETURN_CODE. Most public methods follow the same
 * path. They check their arguments, test the reader family through the private type properties,
 * and build a command only for the families they support. They then send it with
 * comm.processCommand and parse the reply. A one-byte placeholder array means no command was
 * built, so an unsupported reader gets RETURN_CODE_UNSUPPORTED_COMMAND before anything is sent.
 * Successful calls set flags such as pinpadEvent on the shared comm object, and the prompt methods
 * register callbacks on it, so this state lasts beyond a single call.
 */
using System;
using System.Text;

namespace GardaTia
{
    public partial class MilaRex_pin
    {

        /// <summary>
        /// Connection for this reader. The comm property fills it lazily, and its setter can
        /// replace it.
        /// </summary>
        MilaRexComm _comm;
        /// <summary>
        /// Key passed to Profile.getComm to find the connection. Only the constructor sets it.
        /// </summary>
        string _ident;

        public MilaRex_pin(string ident)
        {
            // No connection is looked up here. The first read of comm does that.
            _ident = ident;
        }
        
        /// <summary>
        /// Looks the connection up again whenever the cached one is null or still marked
        /// uninitialized, so a reader that becomes available later is picked up on a later access.
        /// If the lookup finds nothing, a new MilaRexComm marked uninitialized is cached. The
        /// getter therefore never returns null, and the next read retries the lookup.
        /// </summary>
        public MilaRexComm comm
        {
            get
            {
                if (_comm == null || _comm.uninitialized)
                    _comm = Profile.getComm(_ident);

                if (_comm == null)
                {
                    _comm = new MilaRexComm();
                    _comm.uninitialized = true;
                }

                return _comm;
            }
            // An assigned value lasts only until a read finds it null or marked uninitialized, at
            // which point the profile lookup replaces it.
            set
            {
                _comm = value;
            }
        }

        /// <summary>
        /// Each family check reads comm, which may trigger a profile lookup, and compares the
        /// current device type. Nothing is cached, so a method that tests a family twice sees any
        /// change made in between.
        /// </summary>
        private bool SPECTRUMPRO
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO);
            }
        }

        /// <summary>
        /// True for the AUGUSTA type, or for AUGUSTA_KB when comm.isKB is set and _isQCKB equals 1.
        /// In that second case, reading the property also sets comm.calcNextNGA to true, so the
        /// check changes the shared connection.
        /// </summary>
        private bool AUGUSTA
        {
            get
            {
                if (comm == null)
                    return false;

                bool augusta = (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA);

                if (!augusta)
                {
                    if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB)
                    {
                        augusta = (comm.isKB && comm._isQCKB == 1);

                        if (augusta)
                            comm.calcNextNGA = true;
                    }
                }

                return augusta;
            }
        }

        /// <summary>
        /// Needs only isKB on an AUGUSTA_KB reader. Such a reader with _isQCKB equal to 1 therefore
        /// satisfies both this check and AUGUSTA.
        /// </summary>
        private bool AUGUSTA_KB
        {
            get
            {
                if (comm == null)
                    return false;
                //-- Version 309 and above
                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB) && comm.isKB;
            }
        }

        private bool VP3300
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP3300);
            }
        }

        /// <summary>
        /// True only when neither passthrough is enabled. A NEO2 reader in L100 or L80 passthrough
        /// reports through L100 or L80 instead and takes those families' command paths, so NEO2
        /// never holds together with either of them.
        /// </summary>
        private bool NEO2
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && !comm.l100PassthroughEnabled("") && !comm.l80PassthroughEnabled(""));
            }
        }

        private bool VP8800
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP8800);
            }
        }

        private bool UNIPAYI_V
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYI_V);
            }
        }

        /// <summary>
        /// Also true whenever comm.isKiosk() reports a kiosk, whatever the device type.
        /// </summary>
        private bool KIOSKIII
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.isKiosk() || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII);
            }
        }

        private bool VENDIII
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDIII);
            }
        }

        private bool VENDI
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDI);
            }
        }

        private bool UNIPAY
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY);
            }
        }

        private bool MINISMARTII
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_MINISMARTII);
            }
        }

        /// <summary>
        /// Covers a native L100 and a NEO2 running L100 passthrough. L80 below does the same for
        /// L80 passthrough.
        /// </summary>
        private bool L100
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L100) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l100PassthroughEnabled(""));
            }
        }

        private bool L80
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L80) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l80PassthroughEnabled(""));
            }
        }

        private bool K100
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_K100);
            }
        }

        private bool CM100
        {
            get
            {
                if (comm == null)
                    return false;

				return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_CM100);
            }
        }

        /// <summary>
        /// Groups five device types, so a UNIMAG_PRO reader makes both this check and UNIMAG_PRO
        /// true.
        /// </summary>
        private bool SECUREMAG
        {
            get
            {
                if (comm == null)
                    return false;

                return ((comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IMAG) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG2SE) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAGIII) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO));
            }
        }

        private bool SECUREKEY
        {
            get
            {
                if (comm == null)
                    return false;

                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREKEY;
            }
        }

        private bool SREDKEY2
        {
            get
            {
                if (comm == null)
                    return false;

                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SREDKEY2;
            }
        }

        private bool BTPAY
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTPAY);
            }
        }

        private bool BTMAG
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG);
            }
        }

        private bool UNIMAG
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG);
            }
        }

        private bool UNIMAG_PRO
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO);
            }
        }

        private bool TMS
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_TMS);
            }
        }

        /// <summary>
        /// Only a SPECTRUMPRO reader gets a command. For any other reader, command stays the
        /// one-byte placeholder and the call returns RETURN_CODE_UNSUPPORTED_COMMAND without
        /// contacting the device. Branches are tried in order: mode 0 sends the clear-console
        /// command whatever PANSource is, then PANSource 1, then mode 3, then PANSource 0. For
        /// example, mode 3 with PANSource 1 takes the PANSource 1 branch, mode 3 with PANSource 0
        /// takes the raw branch, and mode 1 or 2 with PANSource 0 takes the ICC branch.
        /// </summary>
        public RETURN_CODE pin_getPIN ( int mode, 
                                        int PANSource,
                                        string iccPAN,
                                        int startTimeout,
                                        int entryTimeout, 
                                        string language )
        {
            // Both arrays start as one-byte placeholders. A command still shorter than two bytes
            // after the device checks means no branch built one.
            byte[] buffer = new byte[1];
            byte[] command = new byte[1];
            // Set by every building branch except clear-console. It is passed to processCommand as
            // the swapped flag and lets an empty reply count as success further down.
            bool swap = false;
            RETURN_CODE retVal;

            if ( SPECTRUMPRO )
            {
                // Accepted ranges are mode 0 to 3, PANSource 0 or 1, and both timeouts at least 0.
                // Only the low 16 bits of each timeout reach the command.
                if (mode < 0 || mode > 3)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                if ( PANSource < 0 || PANSource > 1 )
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                if ( startTimeout < 0 )
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                if ( entryTimeout < 0 )
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                //--- Process
                if ( mode == (int) MilaRex_pin_mode.PIN_MODE_CLEAR_CONSOLE )    //--- (mode == 0)
                {
                    // The clear-console command carries no timeouts, so comm._timeout keeps its
                    // previous value and swap stays false.
                    command = Common.getByteArray("7646AE010000");
                }
                else if ( PANSource == 1 )  //--- PIN_CADT_CV
                {
                    swap = true;
                    swap = true;
                    // The transport wait is ten more than the entry timeout, so the host keeps
                    // listening past the time the device is told to wait for entry.
                    comm._timeout = entryTimeout + 10;

                    // The language must be exactly two characters. It is appended last, and the
                    // byte count in the command assumes it adds two bytes.
                    if (language == null || language.Length != 2)
                        return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                    // After the fixed prefix, 0E 00 is a two-byte count, low byte first, of the 14
                    // bytes that follow. Those are mode, 01 02, 00, the start timeout, 02 00, the
                    // entry timeout, 02 00 and the language. Timeouts are written low byte first,
                    // so startTimeout 300 (0x012C) becomes 2C 01.
                    command = Common.getByteArray("7646AE0E00" +  mode.ToString("X2") +
                                                                        "0102" +
                                                                        "00" +
                                                                        (startTimeout & 0x00FF).ToString("X2") +
                                                                        ((startTimeout & 0xFF00) >> 8).ToString("X2") +
                                                                        "0200" +
                                                                        (entryTimeout & 0x00FF).ToString("X2") +
                                                                        ((entryTimeout & 0xFF00) >> 8).ToString("X2") +
                                                                        "0200" +
                                                                        Common.stringToHexString(language)
                                            );
                }
                else if ( mode == (int) MilaRex_pin_mode.PIN_MODE_RAW )  //--- (mode == 3)
                {
                    swap = true;
                    swap = true;
                    comm._timeout = entryTimeout + 10;

                    if (language == null || language.Length != 2)
                        return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                    // Same layout as the PANSource 1 command except that the 01 02 00 group
                    // becomes 02 00. The count therefore drops to 0D 00, that is 13 bytes.
                    command = Common.getByteArray("7646AE0D00" +
                                                                    mode.ToString("X2") +
                                                                    "0200" +
                                                                    (startTimeout & 0x00FF).ToString("X2") +
                                                                    ((startTimeout & 0xFF00) >> 8).ToString("X2") +
                                                                    "0200" +
                                                                    (entryTimeout & 0x00FF).ToString("X2") +
                                                                    ((entryTimeout & 0xFF00) >> 8).ToString("X2") +
                                                                    "0200" +
                                                                    Common.stringToHexString(language)
                                        );
                }
                else if ( PANSource == 0 ) //--- PIN_CADT_ICC_EXT
                {
                    swap = true;
                    swap = true;
                    comm._timeout = entryTimeout + 10;

                    if (language == null || language.Length != 2)
                        return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                    // The card PAN needs at least eight characters. Its length is written as one
                    // byte followed by 00, just before the PAN text.
                    if (iccPAN == null || iccPAN.Length < 8)
                    {
                        return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                    }

                    // The count covers everything after the two length bytes: 16 fixed bytes
                    // (mode, 00, the PAN length and 00, then three 02 00 groups with the two
                    // timeouts and the language) plus one byte per PAN character. A 16-character
                    // PAN gives 32, written as 20 00.
                    int cmdLen = 16 + iccPAN.Length;

                    command = Common.getByteArray("7646AE" + cmdLen.ToString("X2") +
                                                                    "00" +
                                                                    mode.ToString("X2") +
                                                                    "00" +
                                                                    iccPAN.Length.ToString("X2") +
                                                                    "00" +
                                                                    Common.stringToHexString(iccPAN) +
                                                                    "0200" +
                                                                    (startTimeout & 0x00FF).ToString("X2") +
                                                                    ((startTimeout & 0xFF00) >> 8).ToString("X2") +
                                                                    "0200" +
                                                                    (entryTimeout & 0x00FF).ToString("X2") +
                                                                    ((entryTimeout & 0xFF00) >> 8).ToString("X2") +
                                                                    "0200" +
                                                                    Common.stringToHexString(language)
                                        );
                }
            }

            // Reached with the placeholder when the reader is not SPECTRUMPRO, so nothing is sent.
            if (command.Length < 2)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

            // The reply comes back through buffer, and an unsuccessful transport code is returned
            // as it stands.
            retVal = comm.processCommand( command, 
                                          ref buffer, 
                                          true, // isPinBlock, 
                                          500, // idleTimeout, 
                                          swap, // swapped, 
                                          false, // checkSwap, 
                                          false, // usingCallbacks, 
                                          false, // useBTTimerForTimeout, 
                                          false, // useTimer, 
                                          false, // isTestingConn, 
                                          false, // isReader, 
                                          0, // responseType, 
                                          false // isRetrying
                                        );

            if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retVal;
            }

            // With a swapped exchange, an empty reply still counts as success and marks the pin
            // pad active.
            if ( retVal == RETURN_CODE.RETURN_CODE_DO_SUCCESS && swap )
            {
                if ( buffer == null || buffer.Length == 0 )
                {
                    comm.pinpadEvent = true;
                    return retVal;
                }
            }

            // pinpadEvent is raised before the reply is examined and cleared again only on the
            // error branches below.
            comm.pinpadEvent = true;

            // A reply of a single 00 byte is success.
            if (buffer.Length == 1 && buffer[0] == (byte)0x00)
            {
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else if (buffer[0] != (byte)0x06)
            {
                comm.pinpadEvent = false;

                // Error replies start with 0x15. With three or six bytes, bytes 1 and 2 form the
                // code high byte first, so 15 01 23 gives 0x0123. With two bytes, byte 1 is added
                // to 0xBB00, so 15 05 gives 0xBB05. Any other reply that does not start with 0x06
                // is a response error.
                if ((buffer.Length == 3 || buffer.Length == 6) && buffer[0] == (byte)0x15)
                {
                    return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                }
                else if (buffer.Length == 2 && buffer[0] == (byte)0x15)
                {
                    return (RETURN_CODE)(0xBB00 + buffer[1]);
                }
                else
                {
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else
            {
                // A reply starting with 0x06 keeps the success code and leaves pinpadEvent set.
                return retVal;
            }
        }

        /// <summary>
        /// Only a VP8800 reader builds a command, and every other reader returns
        /// RETURN_CODE_UNSUPPORTED_COMMAND. The currency symbol arrives as an object and is cast to
        /// string, so a non-string argument throws an InvalidCastException before any parameter
        /// check runs.
        /// </summary>
        public RETURN_CODE  pin_promptCreditDebit(  object currencySymbolObj,
                                                    string displayAmount,
                                                    int timeout )
        {
            string currencySymbol = (string) currencySymbolObj;
            int length = 3;     //-- Count the separators
            byte[] buffer = new byte[1];

            //-- Check parameters
            if (timeout > 20 || timeout < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            if (currencySymbol != null)
            {
                if (currencySymbol.Length > 1)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                length += currencySymbol.Length;
            }

            if (displayAmount != null)
            {
                if (displayAmount.Length > 50)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                length += displayAmount.Length;
            }

            //--- Show Credit/Debit
            byte[] _response = new byte[] { };
            bool swap = false;

            if (VP8800)
            {
                // The prompt's own timeout doubles as the transport wait.
                comm._timeout = timeout;

                byte[] currencySymbolBytes = new byte[] { };
                byte[] displayAmountBytes = new byte[] { };

                if (currencySymbol != null)
                {
                    if (currencySymbol.Length == 1)
                    {
                        currencySymbolBytes = Encoding.UTF8.GetBytes(currencySymbol);
                    }
                }

                if (displayAmount != null)
                {
                    if (displayAmount.Length > 0)
                    {
                        displayAmountBytes = Encoding.UTF8.GetBytes(displayAmount);
                    }
                }

                // The symbol is sent as one byte. A two- or three-byte UTF-8 encoding keeps only
                // its last byte, and a one-byte encoding is sent unchanged.
                if (currencySymbolBytes.Length == 2)
                {
                    currencySymbolBytes = new byte[] { currencySymbolBytes[1] };
                }
                if (currencySymbolBytes.Length == 3)
                {
                    currencySymbolBytes = new byte[] { currencySymbolBytes[2] };
                }

                // After the reduction above, a remaining byte of 0xAC is sent as 0xA4.
                if (currencySymbolBytes.Length > 0 && currencySymbolBytes[0] == 0xAC)
                {
                    currencySymbolBytes[0] = 0xA4;
                }

                // The payload is the timeout byte, the symbol byte, 00, the amount bytes and a
                // closing 00. With timeout 10, symbol "$" and amount "12.50" it is 0A 24 00 31 32
                // 2E 35 30 00, nine bytes. With no symbol and no amount it is just the timeout,
                // 00, 00.
                _response = new byte[3 + currencySymbolBytes.Length + displayAmountBytes.Length];
                int index = 0;
                _response[index++] = (byte)timeout;
                if ( currencySymbolBytes.Length != 0 )
                {
                    Array.Copy(currencySymbolBytes, 0, _response, index, currencySymbolBytes.Length);
                    index += currencySymbolBytes.Length;
                }
                _response[index++] = (byte)0x00;
                if ( displayAmountBytes.Length != 0 )
                {
                    Array.Copy(displayAmountBytes, 0, _response, index, displayAmountBytes.Length);
                    index += displayAmountBytes.Length;
                }
                _response[index++] = (byte)0x00;

                // Common.grsiP2Command wraps the payload with the bytes 0x83 and 0x42. _response
                // is then reused as the reply holder.
                buffer = Common.grsiP2Command((byte)0x83, (byte)0x42, _response, false);

                swap = true;
                swap = true;
            }

            if (buffer.Length < 2)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

            // The positional flags follow the labels in pin_getPIN: pin-block mode, a 500 idle
            // timeout and the swap flag, with all other options off.
            RETURN_CODE retVal = comm.processCommand(buffer, ref _response, true, 500, swap, false, false, false, false, false, false, 0, false);

            if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retVal;
            }

            if (retVal == RETURN_CODE.RETURN_CODE_DO_SUCCESS && swap)
            {
                if (_response == null || _response.Length == 0)
                {
                    comm.creditdebitEvent = true;
                    return retVal;
                }
            }

            // A VP8800 reply longer than one byte is scanned for a status. When byte 8 is 0x33 or
            // 0x34, the later fields sit one byte further on. A nonzero status at index 11 (or 12)
            // is mapped with byte 9 by Common.getIDGError and clears creditdebitEvent. A reply too
            // short to hold the status is accepted.
            if (VP8800 && _response != null && _response.Length != 1)
            {
                int incr = 0;

                if( _response != null && _response.Length > 8 )
                {
                    if (_response[8] == 0x33 || _response[8] == 0x34)
                        incr = 1;
                }

                if (_response != null && (_response.Length > (11 + incr)) && _response[11 + incr] != 0x00)
                {
                    comm.creditdebitEvent = false;
                    return Common.getIDGError(_response[9], _response[11 + incr], 0x00);
                }
            }

            // Every outcome not rejected above sets creditdebitEvent before returning the
            // transport code.
            comm.creditdebitEvent = true;
            return retVal;
        }
        /// <summary>
        /// Sends the 0x83 0x43 request to a VP8800 reader, and other readers are unsupported.
        /// keyType must be 0 to 4 and timeout 0 to 255, so each fits one payload byte.
        /// </summary>
        public RETURN_CODE pin_getEncryptedOnlinePIN(int keyType, int timeout)
        {
            byte[] buffer = new byte[1];

            //-- Check parameters
            if (timeout > 255 || timeout < 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            if (keyType > 0x04 || keyType < 0x00)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] _response = new byte[] { };
            bool swap = false;

            if (VP8800)
            {
                comm._timeout = timeout;

                // The payload is the timeout, the key type and a 00 terminator. Timeout 30 with
                // keyType 2 gives 1E 02 00.
                byte[] data = new byte[] { (byte)timeout, (byte)keyType, 0x00 };
                buffer = Common.grsiP2Command((byte)0x83, (byte)0x43, data, false);

                swap = true;
                swap = true;
            }

            if (buffer.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }

            // Same send flags as pin_promptCreditDebit. The reply arrives in _response.
            RETURN_CODE retVal = comm.processCommand(buffer, ref _response, true, 500, swap, false, false, false, false, false, false, 0, false);

            if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retVal;
            }

            if (retVal == RETURN_CODE.RETURN_CODE_DO_SUCCESS && swap)
            {
                if (_response == null || _response.Length == 0)
                {
                    comm.pinpadEvent = true;
                    return retVal;
                }
            }

            // Same status scan as pin_promptCreditDebit, but it drives pinpadEvent instead of
            // creditdebitEvent.
            if (VP8800 && _response != null && _response.Length != 1)
            {
                int incr = 0;

                if (_response != null && _response.Length > 8)
                {
                    if (_response[8] == 0x33 || _response[8] == 0x34)
                        incr = 1;
                }

                if (_response != null && (_response.Length > (11 + incr)) && _response[11 + incr] != 0x00)
                {
                    comm.pinpadEvent = false;
                    return Common.getIDGError(_response[9], _response[11 + incr], 0x00);
                }
            }

            comm.pinpadEvent = true;

            return retVal;
        }

        /// <summary>
        /// Two families are handled: L100, L80 and K100 take a hex-text command, and VP8800 takes a
        /// wrapped binary one. Everything else returns RETURN_CODE_UNSUPPORTED_COMMAND. PAN needs
        /// at least five characters and timeout may be at most 255; no lower bound is checked here.
        /// </summary>
        public RETURN_CODE  pin_getEncryptedPIN(int keyType,
                                                string PAN,
                                                string message,
                                                int timeout,
                                                bool isAES)
        {
            byte[] buffer = new byte[1];
            byte[] command = new byte[1];

            if (PAN == null || PAN.Length < 5)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            if (timeout > 255)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            bool swap = false;

            //--------------
            string aes = "";
            // For AES, the PAN length is inserted as two hex digits just before the PAN. A
            // 16-character PAN adds 10, and a 5-character PAN adds 05.
            if (isAES)
                aes = PAN.Length.ToString("X2");

            if (L100 || L80 || K100)
            {
                // This branch ignores the caller's timeout and always uses a fixed 1000 for the
                // transport wait.
                timeout = 1000;
                comm._timeout = timeout;

                // A null message becomes empty, so its length byte reads 00.
                if (message == null)
                    message = "";

                // The text is 7546, 07, the key type as two hex digits, the optional AES length,
                // the PAN, the message length as two hex digits and the message. With keyType 1,
                // isAES off and no message, it starts 75460701 and ends with 00 after the PAN.
                command = Common.getByteArray("7546" + "07" + keyType.ToString("X2") + aes +
                  Common.stringToHexString(PAN) +
                  message.Length.ToString("X2") + Common.stringToHexString(message));
            }
            else if (VP8800)
            {
                comm._timeout = timeout;

                // The VP8800 payload is the timeout's low byte, the PAN as ASCII and a 00
                // terminator, so a five-character PAN gives seven bytes. It is wrapped with 0x81
                // 0x01.
                byte[] panBytes = Encoding.ASCII.GetBytes(PAN);

                byte[] data = new byte[panBytes.Length + 2];
                data[0] = (byte)(timeout & 0xFF);
                Array.Copy(panBytes, 0, data, 1, panBytes.Length);
                data[data.Length - 1] = 0x00;

                command = Common.grsiP2Command((byte)0x81, (byte)0x01, data, false);

                swap = true;
                swap = true;
            }

            if (command.Length < 2)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

            RETURN_CODE retVal = comm.processCommand(command, ref buffer, true, 500, swap, false, false, false, false, false, false, 0, false);

            if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retVal;
            }

            // A swapped empty reply counts as a completed PIN block and raises both pinpadEvent
            // and pinblockEvent.
            if (retVal == RETURN_CODE.RETURN_CODE_DO_SUCCESS && swap)
            {
                if (buffer == null || buffer.Length == 0)
                {
                    comm.pinpadEvent = true;
                    comm.pinblockEvent = true;
                    return retVal;
                }
            }

            // L-family replies use the 06/15 scheme of pin_getPIN. A 0x15 error code is returned
            // without touching the flags, and only a malformed reply clears pinpadEvent.
            if (L100 || L80 || K100)
            {
                if (buffer[0] != 0x06)
                {
                    if ((buffer.Length == 3 || buffer.Length == 6) && buffer[0] == 0x15)
                        return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                    else if (buffer.Length == 2 && buffer[0] == 0x15)
                        return (RETURN_CODE)(0xBB00 + buffer[1]);
                    else
                    {
                        comm.pinpadEvent = false;
                        return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                    }
                }
            }
            else if (VP8800 && buffer != null && buffer.Length != 1)
            {
                // Same status scan as pin_promptCreditDebit. A nonzero status clears pinpadEvent
                // and returns the mapped error.
                int incr = 0;

                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                        incr = 1;
                }

                if (buffer != null && (buffer.Length > (11 + incr)) && buffer[11 + incr] != 0x00)
                {
                    comm.pinpadEvent = false;
                    return Common.getIDGError(buffer[9], buffer[11 + incr], 0x00);
                }
            }

            // Any reply not rejected above raises both pinpadEvent and pinblockEvent.
            comm.pinpadEvent = true;
            comm.pinblockEvent = true;
            return retVal;
        }

        /// <summary>
        /// Sends the 0x83 0x41 request to a VP8800 reader, and other readers return
        /// RETURN_CODE_UNSUPPORTED_COMMAND. Unlike the PIN methods it sets none of the event flags
        /// on comm, whatever the result.
        /// </summary>
        public RETURN_CODE pin_getPAN(bool getCSC, int timeout)
        {
            // data is first the four-byte payload and, after processCommand, the reply.
            byte[] data = new byte[4];
            byte[] buffer = new byte[1];

            if (timeout > 65535)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            bool swap = false;

            // Payload bytes 0 and 1 hold the timeout high byte first, byte 2 is 0x02 when getCSC
            // is set, and byte 3 stays 00. Timeout 300 with getCSC gives 01 2C 02 00 and a
            // transport wait of 305. A zero or negative timeout leaves the first two bytes 00 and
            // uses a wait of 120.
            if (VP8800)
            {
                if (getCSC)
                    data[2] = (byte)0x02;

                if (timeout > 0)
                {
                    data[0] = (byte)((timeout & 0xFF00) >> 8);
                    data[1] = (byte)(timeout & 0xFF);
                    timeout += 5;
                    comm._timeout = timeout;
                }
                else
                {
                    comm._timeout = 120;
                }

                buffer = Common.grsiP2Command((byte)0x83, (byte)0x41, data, false);

                swap = true;
                swap = true;
            }

            if (buffer.Length < 2)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

            RETURN_CODE retVal = comm.processCommand(buffer, ref data, true, 500, swap, false, false, false, false, false, false, 0, false);

            if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retVal;
            }

            if (retVal == RETURN_CODE.RETURN_CODE_DO_SUCCESS && swap)
            {
                if (data == null || data.Length == 0)
                {
                    return retVal;
                }
            }

            // Same status scan as the other VP8800 methods, but a device error leaves the comm
            // flags untouched.
            if (data != null && data.Length != 1)
            {
                int incr = 0;

                if (data != null && data.Length > 8)
                {
                    if (data[8] == 0x33 || data[8] == 0x34)
                        incr = 1;
                }

                if (data != null && (data.Length > (11 + incr)) && data[11 + incr] != 0x00)
                {
                    return Common.getIDGError(data[9], data[11 + incr], 0x00);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Only L100, L80 and K100 build a command. messageID must be 1 to 90, languageID 0 to 4,
        /// and the lengths must satisfy 1 ≤ minLen ≤ maxLen ≤ 16. The command text is 754622, then
        /// the mask flag, maxLen and minLen as two hex digits each, then whatever
        /// pin_getSecureMessage(messageID, languageID) returns. A masked prompt for 4 to 6 digits
        /// starts 754622010604.
        /// </summary>
        public RETURN_CODE pin_promptForKeyInput(int messageID, int languageID, bool maskInput, int minLen, int maxLen)
        {
            // A fixed transport wait is stored on comm before sending. The caller cannot change
            // it.
            int timeout = 1000;

            byte[] buffer = new byte[1];
            byte[] command = new byte[1];

            //-- Check parameters
            if (L100 || L80 || K100)
            {
                if (messageID < 1 || messageID > 90)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                if (languageID < 0 || languageID > 4)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                if (minLen > maxLen)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                if (maxLen > 16)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                if (minLen < 1)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                comm._timeout = timeout;

                int mask = maskInput ? 1 : 0;
                command = Common.getByteArray("754622" + mask.ToString("X2") + maxLen.ToString("X2") + minLen.ToString("X2") + pin_getSecureMessage(messageID, languageID));
            }
            if (command.Length < 2)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

            //---- Send command
            RETURN_CODE retVal = comm.processCommand(command, ref buffer, true, 3000, false, false, false, false, false, false, false, 0, false);

            if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retVal;
            }

            // Same reply check as pin_getPIN: a reply starting with 06 is success, 15 replies map
            // to codes, and anything else is a response error. pinpadEvent is set only on success.
            if (buffer[0] != (byte)0x06)
            {
                if ((buffer.Length == 3 || buffer.Length == 6) && buffer[0] == (byte)0x15)
                {
                    return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                }
                else if (buffer.Length == 2 && buffer[0] == (byte)0x15)
                {
                    return (RETURN_CODE)(0xBB00 + buffer[1]);
                }
                else
                {
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }

            comm.pinpadEvent = true;

            return retVal;
        }

        /// <summary>
        /// Builds the same 754622 command as the message-ID overload, but the prompt text and
        /// signature come from the caller. A null or empty message is sent as a 00 length byte.
        /// Otherwise its character count comes first as two hex digits, so "ZIP" is preceded by 03,
        /// and the signature follows last.
        /// </summary>
        public RETURN_CODE pin_promptForKeyInput(string message, byte[] signature, bool maskInput, int minLen, int maxLen)
        {
            int timeout = 1000;

            byte[] buffer = new byte[1];
            byte[] command = new byte[1];

            //-- Check parameters
            if (L100 || L80 || K100)
            {
                // A missing signature is rejected before any length checks. The length limits are
                // the same as in the message-ID overload.
                if (signature == null)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                if (minLen > maxLen)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                if (maxLen > 16)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                if (minLen < 1)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                comm._timeout = timeout;

                int mask = maskInput ? 1 : 0;
                if (message == null || message.Length == 0)
                    command = Common.getByteArray("754622" + mask.ToString("X2") + maxLen.ToString("X2") + minLen.ToString("X2") + "00" + Common.getHexStringFromBytes(signature));
                else command = Common.getByteArray("754622" + mask.ToString("X2") + maxLen.ToString("X2") + minLen.ToString("X2") + message.Length.ToString("X2") + Common.stringToHexString(message) + Common.getHexStringFromBytes(signature));
            }

            if (command.Length < 2)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

            //---- Send command
            RETURN_CODE retVal = comm.processCommand(command, ref buffer, true, 3000, false, false, false, false, false, false, false, 0, false);

            if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retVal;
            }

            // Reply handling matches the message-ID overload.
            if (buffer[0] != (byte)0x06)
            {
                if ((buffer.Length == 3 || buffer.Length == 6) && buffer[0] == (byte)0x15)
                {
                    return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                }
                else if (buffer.Length == 2 && buffer[0] == (byte)0x15)
                {
                    return (RETURN_CODE)(0xBB00 + buffer[1]);
                }
                else
                {
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }

            comm.pinpadEvent = true;

            return retVal;
        }

        /// <summary>
        /// Resolves messageID through pin_getSecureMessage and forwards its function byte, length
        /// limits, two display lines and signature to pin_promptForNumericKeyWithSwipe. An unknown
        /// ID (null result) or an empty signature returns RETURN_CODE_ERR_INVALID_PARAMETER before
        /// any callback is registered.
        /// </summary>
        public RETURN_CODE pin_promptForInput(  int messageID,
                                                short timeout,
                                                SwipeCallback inputCallback,
                                                SwipeCallback swipeCallback,
                                                FailureCallback failureCallback,
                                                TimeoutCallback timeoutCallback,
                                                CancelPromptCallback cancelPromptCallback)
        {
            MilaRex_pin.SecureMessage secureMessage = pin_getSecureMessage(messageID);

            if (secureMessage == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            if (secureMessage.signature == null || secureMessage.signature.Length == 0)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            return pin_promptForNumericKeyWithSwipe(timeout,
                                                    secureMessage.function,
                                                    secureMessage.minLen, secureMessage.maxLen, 
                                                    secureMessage.line1, secureMessage.line2,
                                                    secureMessage.signature,
                                                    inputCallback, swipeCallback, 
                                                    failureCallback, timeoutCallback, 
                                                    cancelPromptCallback);
        }

        /// <summary>
        /// Only a NEO2 reader without passthrough gets a command, wrapped with 0x62 0x05. Every
        /// other reader returns RETURN_CODE_UNSUPPORTED_COMMAND after the callbacks have been
        /// installed.
        /// </summary>
        public RETURN_CODE pin_promptForNumericKeyWithSwipe(    short timeout,
                                                                byte function,
                                                                int minLen, int maxLen, 
                                                                string line1, string line2,
                                                                byte[] signature,
                                                                SwipeCallback     inputCallback,
                                                                SwipeCallback     swipeCallback,
                                                                FailureCallback    failureCallback,
                                                                TimeoutCallback    timeoutCallback,
                                                                CancelPromptCallback      cancelPromptCallback)
        {
            byte[] buffer = new byte[1];

            // A timeout of 1 to 4, or any negative value, is raised to 5. A timeout of 0 passes
            // through unchanged.
            if (timeout < 5 && timeout != 0)
                timeout = 5;    //-- Minimum

            // Callbacks are replaced before any argument is checked. A call rejected for bad lines
            // or a bad signature has still cleared the earlier callbacks and reset
            // _lastTransCancelled.
            comm.clearAllCallbacks();
            comm.pinInputCallback = inputCallback;
            comm.pinSwipeCallback = swipeCallback;
            comm.pinFailureCallback = failureCallback;
            comm.pinTimeoutCallback = timeoutCallback;
            comm.pinCancelPromptCallback = cancelPromptCallback;
            comm._lastTransCancelled = false;

            if (line1 == null)
                line1 = "";

            if (line2 == null)
                line2 = "";

            // Each display line may hold at most 16 characters, and the signature must be exactly
            // 256 bytes.
            if (line1.Length > 16)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            if (line2.Length > 16)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            if (signature == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (signature.Length != 256)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            if (timeout < 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] line1Bytes = Encoding.ASCII.GetBytes(line1);
            byte[] line2Bytes = Encoding.ASCII.GetBytes(line2);

            // 262 covers the four header bytes, the 256-byte signature and the two timeout bytes.
            // A non-empty line2 adds its bytes plus a 00 separator. With line1 "ENTER" and line2
            // "ZIP" the payload is 262 + 5 + 4 = 271 bytes.
            int dataLen = 262 + line1Bytes.Length;
            if (line2Bytes.Length != 0)
                dataLen += (line2Bytes.Length + 1);

            byte[] command = new byte[dataLen];
            int index = 0;

            command[index++] = function;

            command[index++] = (byte)maxLen;

            command[index++] = (byte)minLen;

            // The text-length byte counts both lines and the separator, so "ENTER" and "ZIP" give
            // 9. With only line1 there is no separator, and with no text at all it is 0.
            int len = 0;
            if (line1Bytes != null && line1Bytes.Length != 0)
                len += line1Bytes.Length;

            if (line2Bytes != null && line2Bytes.Length != 0)
            {
                len++;
                len += line2Bytes.Length;
            }

            command[index++] = (byte)(len);

            if (line1Bytes.Length != 0)
            {
                Array.Copy(line1Bytes, 0, command, index, line1Bytes.Length);
                index += line1Bytes.Length;
            }

            if (line2Bytes.Length != 0)
            {
                command[index++] = 0x00;
                Array.Copy(line2Bytes, 0, command, index, line2Bytes.Length);
                index += line2Bytes.Length;
            }

            // The whole signature follows directly after the text.
            Array.Copy(signature, 0, command, index, 256);
            index += 256;

            // The timeout goes last, high byte first, so 30 becomes 00 1E.
            command[index++] = (byte)((timeout >> 8) & 0xFF);
            command[index++] = (byte)((timeout) & 0xFF);

            if (NEO2)
            {
                buffer = Common.grsiP2Command((byte)0x62, (byte)0x05, command, false);
            }

            if (buffer.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }

            // The command array is reused to receive the reply, and the pin-block flag is false
            // here. The status scan below runs even when processCommand failed, and a device
            // status error is returned in place of retVal.
            RETURN_CODE retVal = comm.processCommand(buffer, ref command, false, 3000, false, false, false, false, false, false, false, 0, false);

            if (command != null && command.Length != 1)
            {
                int incr = 0;

                if (command != null && command.Length > 8)
                {
                    if (command[8] == 0x33 || command[8] == 0x34)
                        incr = 1;
                }

                if (command != null && (command.Length > (11 + incr)) && command[11 + incr] != 0x00)
                {
                    return Common.getIDGError(command[9], command[11 + incr], 0x00);
                }
            }

            // Only success raises pinpadEvent. No host-side timer is started here, because the
            // timeout already travels in the payload.
            if (retVal == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                comm.pinpadEvent = true;

            return retVal;
        }

        /// <summary>
        /// Only a NEO2 reader without passthrough gets a command, wrapped with 0x62 0x03. Four
        /// callbacks are installed; no swipe callback is set and _lastTransCancelled is left as it
        /// was.
        /// </summary>
        public RETURN_CODE pin_promptForNumericKey(
                                                        int timeout,
                                                        bool maskInput,
                                                        int minLen, int maxLen,
                                                        string message,
                                                        byte[] signature,
                                                        SwipeCallback inputCallback,
                                                        FailureCallback failureCallback,
                                                        TimeoutCallback timeoutCallback,
                                                        CancelPromptCallback cancelPromptCallback)
        {
            byte[] buffer = new byte[1];

            // Timeout handling runs in stages. First, 1 to 4 and negatives become 5. Next,
            // anything outside 5 to 180 other than 0 is rejected. Last, values above 170 are
            // capped at 170. So 3 becomes 5, 175 becomes 170, 200 is invalid, and 0 means no
            // timer.
            if (timeout < 5 && timeout != 0)
                timeout = 5;    //-- Minimum

            // As in the swipe variant, the callbacks are installed before the signature and
            // timeout checks, so a rejected call still leaves them replaced.
            comm.clearAllCallbacks();
            comm.pinInputCallback = inputCallback;
            comm.pinFailureCallback = failureCallback;
            comm.pinTimeoutCallback = timeoutCallback;
            comm.pinCancelPromptCallback = cancelPromptCallback;

            if (message == null)
                message = "";

            if (signature == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (signature.Length != 256)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            if (timeout < 5 || timeout > 180)
            {
                if (timeout != 0)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            if (timeout > 170)
                timeout = 170;
            
            if (message == null)
                message = "";

            byte[] messageBytes = Encoding.ASCII.GetBytes(message);
            // The transport wait uses the timeout after it has been capped.
            comm._timeout = timeout;

            // The payload is the mask flag, maxLen, minLen, the message bytes and the 256-byte
            // signature. The message has no length byte and there are no timeout bytes, so a
            // five-character message gives 264 bytes.
            byte[] command = new byte[259 + messageBytes.Length];
            int index = 0;

            if (maskInput)
            {
                command[index++] = (byte)0x01;
            }
            else
            {
                command[index++] = (byte)0x00;
            }

            command[index++] = (byte)maxLen;

            command[index++] = (byte)minLen;

            if (messageBytes.Length != 0)
            {
                Array.Copy(messageBytes, 0, command, index, messageBytes.Length);
                index += messageBytes.Length;
            }

            Array.Copy(signature, 0, command, index, 256);

            if (NEO2)
            {
                buffer = Common.grsiP2Command((byte)0x62, (byte)0x03, command, false);
            }

            if (buffer.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }

            // The command array receives the reply. Device status errors are checked before
            // retVal, as in pin_promptForNumericKeyWithSwipe.
            RETURN_CODE retVal = comm.processCommand(buffer, ref command, false, 3000, false, false, false, false, false, false, false, 0, false);

            if (command != null && command.Length != 1)
            {
                int incr = 0;

                if (command != null && command.Length > 8)
                {
                    if (command[8] == 0x33 || command[8] == 0x34)
                        incr = 1;
                }

                if (command != null && (command.Length > (11 + incr)) && command[11 + incr] != 0x00)
                {
                    return Common.getIDGError(command[9], command[11 + incr], 0x00);
                }
            }

            // The timeout is not in the payload, so on success it is enforced on the host through
            // comm.startPINTimeout. A timeout of 0 starts no timer.
            if (retVal == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                comm.pinpadEvent = true;
                if (timeout > 0)
                    comm.startPINTimeout(timeout);
            }

            return retVal;
        }

        /// <summary>
        /// Same flow, limits and timer handling as pin_promptForNumericKey. The differences are
        /// that the first payload byte is always 00, with no mask option, and the NEO2 command is
        /// wrapped with 0x62 0x04.
        /// </summary>
        public RETURN_CODE pin_promptForAmount( int timeout,
                                                int minLen, int maxLen,
                                                string message,
                                                byte[] signature,
                                                SwipeCallback inputCallback,
                                                FailureCallback failureCallback,
                                                TimeoutCallback timeoutCallback,
                                                CancelPromptCallback cancelPromptCallback)
        {
            byte[] buffer = new byte[1];

            if (timeout < 5 && timeout != 0)
                timeout = 5;    //-- Minimum

            comm.clearAllCallbacks();
            comm.pinInputCallback = inputCallback;
            comm.pinFailureCallback = failureCallback;
            comm.pinTimeoutCallback = timeoutCallback;
            comm.pinCancelPromptCallback = cancelPromptCallback;

            if (message == null)
                message = "";

            if (signature == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (signature.Length != 256)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            if (timeout < 5 || timeout > 180)
            {
                if (timeout != 0)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            if (timeout > 170)
                timeout = 170;

            if (message == null)
                message = "";

            byte[] messageBytes = Encoding.ASCII.GetBytes(message);
            comm._timeout = timeout;

            byte[] command = new byte[259 + messageBytes.Length];
            int index = 0;

            command[index++] = (byte)0x00;
            command[index++] = (byte)maxLen;
            command[index++] = (byte)minLen;

            if (messageBytes.Length != 0)
            {
                Array.Copy(messageBytes, 0, command, index, messageBytes.Length);
                index += messageBytes.Length;
            }

            Array.Copy(signature, 0, command, index, 256);

            if (NEO2)
            {
                buffer = Common.grsiP2Command((byte)0x62, (byte)0x04, command, false);
            }

            if (buffer.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }

            RETURN_CODE retVal = comm.processCommand(buffer, ref command, false, 3000, false, false, false, false, false, false, false, 0, false);

            if (command != null && command.Length != 1)
            {
                int incr = 0;

                if (command != null && command.Length > 8)
                {
                    if (command[8] == 0x33 || command[8] == 0x34)
                        incr = 1;
                }

                if (command != null && (command.Length > (11 + incr)) && command[11 + incr] != 0x00)
                {
                    return Common.getIDGError(command[9], command[11 + incr], 0x00);
                }
            }

            if (retVal == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                comm.pinpadEvent = true;
                if (timeout > 0)
                    comm.startPINTimeout(timeout);
            }

            return retVal;
        }

        /// <summary>
        /// SPECTRUMPRO only. It sends one of two fixed commands that differ only in their last
        /// byte, 01 to enable and 00 to disable. Other readers return
        /// RETURN_CODE_UNSUPPORTED_COMMAND.
        /// </summary>
        public RETURN_CODE pin_passThoughMode(bool enable)
        {
            byte[] data = new byte[1];
            byte[] buffer = new byte[1];

            if (SPECTRUMPRO)
            {
                if (enable)
                {
                    buffer = Common.getByteArray("724620010001");
                }
                else
                {
                    buffer = Common.getByteArray("724620010000");
                }
            }

            if (buffer.Length < 2)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

            RETURN_CODE retVal = comm.processCommand(buffer, ref data, true, 3000, false, false, false, false, false, false, false, 0, false);

            if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retVal;
            }

            // A reply starting with 06 is success, and a three- or six-byte 15 reply maps to a
            // code from bytes 1 and 2. Unlike pin_getPIN, a two-byte 15 reply here is a plain
            // response error.
            if (data[0] != (byte)0x06)
            {
                if ((data.Length == 3 || data.Length == 6) && data[0] == (byte)0x15)
                {
                    return (RETURN_CODE)((data[1] << 8) + data[2]);
                }
                else
                {
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else
            {
                return retVal;
            }
        }

        /// <summary>
        /// Clears pinpadEvent and timeoutValid before sending anything. The host state is therefore
        /// reset even when the reader is unsupported or the cancel fails.
        /// </summary>
        public RETURN_CODE pin_cancelPINEntry()
        {
            if (comm != null)
            {
                comm.pinpadEvent = false;
                comm.timeoutValid = false;
            }

            byte[] buffer = new byte[1];
            byte[] cmd = new byte[1];

            // The cancel command depends on the family. NEO2 sends 0x62 0x00 with no payload,
            // L100, L80 and K100 send 754609, and SPECTRUMPRO reuses pin_getPIN's clear-console
            // command.
            if (NEO2)
                cmd = Common.grsiP2Command((byte)0x62, (byte)0x00, null, false);
            else if (L100 || L80 || K100)
                cmd = Common.getByteArray("754609");
            else if (SPECTRUMPRO)
                cmd = Common.getByteArray("7646AE010000");

            if (cmd.Length < 2)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

            RETURN_CODE retVal = comm.processCommand(cmd, ref buffer, true, 3000, false, false, false, false, false, false, false, 0, false);

            // For L100, L80 and K100, the reply and result are ignored. After Common.pause(1500)
            // the call always returns success.
            if (L100 || L80 || K100)
            {
                Common.pause(1500);
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // Other readers get exactly one retry, after Common.pause(1000), when the first send
            // fails.
            if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                Common.pause(1000);
                retVal = comm.processCommand(cmd, ref buffer, true, 3000, false, false, false, false, false, false, false, 0, false); ;
            }

            if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retVal;
            }

            if (NEO2)
            {
                if (buffer != null && buffer.Length != 1)
                {
                    int incr = 0;

                    if (buffer != null && buffer.Length > 8)
                    {
                        if (buffer[8] == 0x33 || buffer[8] == 0x34)
                            incr = 1;
                    }

                    // NEO2 status scan as in the prompt methods, except that a status of 0x0A is
                    // accepted as well as 00.
                    if (buffer != null && (buffer.Length > (11 + incr)) && buffer[11 + incr] != 0x00 && buffer[11 + incr] != 0x0A)
                    {
                        return Common.getIDGError(buffer[9], buffer[11 + incr], 0x00);
                    }
                }
            }
            else
            {
                // Only SPECTRUMPRO reaches this check. As in pin_passThoughMode, a two-byte 15
                // reply is a response error.
                if (buffer[0] != (byte)0x06)
                {
                    if ((buffer.Length == 3 || buffer.Length == 6) && buffer[0] == (byte)0x15)
                    {
                        return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                    }
                    else
                    {
                        return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                    }
                }
            }

            // A successful cancel waits through Common.pause(1500) before returning.
            Common.pause(1500);

            return retVal;
        }
    }
}
