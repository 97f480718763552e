using System;

namespace GardaTia
{
    public partial class MilaRex_pin
    {
        /// <summary>
        /// Sends a beep to the attached terminal.
        /// </summary>
        /// <param name="frequency">The beep frequency in Hz, range 200 - 20,000</param>
        /// <param name="duration">The duration of the beep in milliseconds, range 16 - 65,535</param>
        /// <returns>The return value is the same as the return value for the EMV Command.startTransaction() method, including a success value of RETURN_CODE.SUCCESS.</returns>
        public RETURN_CODE pin_sendBeep(int frequency, int duration)
        {
            byte[] @in = new byte[1];
            byte[] @out = new byte[1];

            if (L100 || L80 || K100)
            {
                if (frequency < 200 || frequency > 20000)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                if (duration < 16 || duration > 65535)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                byte[] FrequencyBytes = Common.getByteArray(Common.stringToHexString(frequency.ToString("X4")));
                byte[] DurationBytes = Common.getByteArray(Common.stringToHexString(duration.ToString("X4")));
                @out = new byte[] { 0x75, 0x46, 0x01, 0x02, FrequencyBytes[2], FrequencyBytes[3], FrequencyBytes[0], FrequencyBytes[1], DurationBytes[2], DurationBytes[3], DurationBytes[0], DurationBytes[1] };
            }
            else if (NEO2)
            {
                @out = Common.grsiP2Command((byte)0xF0, (byte)0xFE, null, false);
            }

            if (@out.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE cardStatus = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            if (L100 || L80 || K100)
            {
                byte[] openAudioChannel = { 0x75, 0x46, 0x01, 0x01, 0x01 };

                cardStatus = comm.processCommand(openAudioChannel, ref @in, true, 3000, false, false, false, false, false, false, false, 0, false);
                if (cardStatus != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return cardStatus;
                }
            }
            cardStatus = comm.processCommand(@out, ref @in, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (cardStatus != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return cardStatus;
            }

            if (NEO2)
            {
                return cardStatus;
            }
            if (@in[0] != (byte)0x06)
            {
                if (@in.Length == 3 || @in.Length == 6)
                {
                    if (@in[0] == (byte)0x15)
                    {
                        return (RETURN_CODE)((@in[1] << 8) + @in[2]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_INVALID_STR;
            }
            return cardStatus;
        }

        /// <summary>
        /// Enables the PIN pad to capture keypress information. This is required for both MSR only and combo products. To be used when in Augusta mode.
        /// </summary>
        /// <param name="csc">Flag (true/false) to include Card Security Code (cvv) in capture</param>
        /// <param name="expDate">Flag (true/false) to include Expiration Date in capture</param>
        /// <param name="ADR">Flag (true/false) to include Address in capture. Only supported on K100 readers.</param>
        /// <param name="ZIP">Flag (true/false) to include Zipcode in capture. Only supported on K100 readers.</param>
        /// <param name="mod10CK">Flag (true/false) to use mod 10 check </param>
        /// <param name="timeout">Uint representing the time in seconds that the device should prompt before timing out (maximum 180s)</param>
        /// <param name="encPANOnly">Return only encPAN</param>
        /// <param name="swipeCallback">Callback to invoke if card swipe event detected</param>
        /// <param name="timeoutCallback">Call back to invoke if swipe times out on device</param>
        /// <param name="cancelCallback">Callback to invoke if swipe has been cancelled</param>
        /// <returns>The return value is the same as the return value for the EMV Command.startTransaction() method, including a success value of RETURN_CODE.SUCCESS.</returns>
        public RETURN_CODE pin_getPanEntry(bool csc, bool expDate, bool ADR, bool ZIP, bool mod10CK, ushort timeout, bool encPANOnly, SwipeCallback cb, TimeoutCallback tcb, CancelPromptCallback cbc)
        {
            byte[] @in = new byte[1];
            byte[] @out = new byte[1];
            comm._timeout = timeout;
            if (comm != null) // always need to set the callbacks
            {
                comm.msrCallback = cb;
                comm.msrTimeoutCallback = tcb;
                comm.msrCancelPromptCallback = cbc;
            }
            byte infoOption1 = (byte)0x01;

            if (csc)
            {
                infoOption1 |= (byte)0x02;
            }
            if (expDate)
            {
                infoOption1 |= (byte)0x04;
            }
            if (ADR)
            {
                infoOption1 |= (byte)0x08;
            }
            if (ZIP)
            {
                infoOption1 |= (byte)0x10;
            }
            if (mod10CK)
            {
                infoOption1 |= (byte)0x20;
            }
            byte[] timeoutBytes = BitConverter.GetBytes(timeout);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(timeoutBytes);
            }

            bool isGetManualAsync = false;
            byte[] data = new byte[] { timeoutBytes[1], timeoutBytes[0], infoOption1, (byte)0x00 };

            if (encPANOnly)
            {
                data[3] = (byte)0x80;
            }

            if (NEO2)
            {
                isGetManualAsync = true;
                @out = Common.grsiP2Command((byte)0x83, (byte)0x41, data, false);
            }
            if (@out.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE cardStatus = comm.processCommand(@out, ref @in, false, 100, isGetManualAsync, false, false, false, false, false, false, 0, false);

            if (cardStatus == RETURN_CODE.RETURN_CODE_CANCELED)
            {
                cardStatus = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            if (cardStatus == RETURN_CODE.RETURN_CODE_DO_SUCCESS && isGetManualAsync)
            {
                if (@in == null || @in.Length == 0)
                {
                    if (cardStatus == RETURN_CODE.RETURN_CODE_DO_SUCCESS && comm != null)
                    {
                        comm.manual = true;
                        comm.emvEvent = true;
                        comm.startSwipeTimeout(timeout);
                    }
                    return cardStatus;
                }
            }

            int offset = 0;

            if (@in != null && @in.Length > 8)
            {
                byte cmd1 = @in[8];
                if (cmd1 == (byte)'3' || cmd1 == (byte)'4')
                {
                    offset = 1;
                }
            }
            if (@in != null && @in.Length > 11 + offset)
            {
                if (@in[11 + offset] != (byte)0x00)
                {
                    return Common.getIDGError(@in[9], @in[11 + offset], (byte)0);
                }
            }
            if (cardStatus == RETURN_CODE.RETURN_CODE_DO_SUCCESS && comm != null)
            {
                comm.manual = true;
                comm.emvEvent = true;
                comm.startSwipeTimeout(timeout);
            }
            return cardStatus;
        }

        /// <summary>
        /// Enables the PIN pad to capture alpha numeric keypress information to be returned as value of type byte[]. To be used when in Augusta mode.
        /// </summary>
        /// <param name="timeout">Uint representing the time in seconds that the device should prompt before timing out (maximum 180s)</param>
        /// <param name="type">Integer with supported values of [0x00, 0x01, 0x10, 0x11, 0x20, 0x21, 0x80, 0x81, 0x90, 0x91]</param>
        /// <param name="PAN">The PAN to use in the PIN calculation.</param>
        /// <param name="minPIN">Integer with minimum length of PIN (minimum 4, maximum 12)</param>
        /// <param name="maxPIN">Integer with maximum length of PIN  (minimum 4, maximum 12) </param>
        /// <param name="message1">Optional - String representing first message line in Ascii (maximum 16 characters)</param>
        /// <param name="message2">Optional - String representing second message line in Ascii (maximum 16 characters)</param>
        /// <param name="verify1">Optional - String containing first message line for PIN Verify in ASCII (maximum 16 characters)</param>
        /// <param name="verify2">Optional - String containing second message line for PIN Verify in ASCII (maximum 16 characters)</param>
        /// <returns>The return value is the same as the return value for the EMV Command.startTransaction() method, including a success value of RETURN_CODE.SUCCESS.</returns>
        public RETURN_CODE pin_capturePinExt(int timeout, int type, string PAN, int minPIN, int maxPIN, string message1, string message2, string verify1, string verify2)
        {
            if (!(
                   type == 0x00 || type == 0x01 || type == 0x10 || type == 0x11 || type == 0x20
                || type == 0x21 || type == 0x80 || type == 0x81 || type == 0x90 || type == 0x91))
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            bool pinVerify = (type == 0x80 || type == 0x81 || type == 0x90 || type == 0x91);

            //timeout must be between 5 and 180
            //honor '0' for infinite timeout
            if (timeout < 5 && timeout != 0)
            {
                timeout = 5;
            }
            int PinVerifyMaxTimeout = 0;
            if (pinVerify)
            {
                PinVerifyMaxTimeout = 180;
            }
            if (timeout < 5 || timeout > 180 + PinVerifyMaxTimeout)
            {
                if (timeout != 0)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
            }
            if (timeout > 170 + PinVerifyMaxTimeout)
            {
                timeout = 170 + PinVerifyMaxTimeout;
            }

            if (!(PAN == null || PAN.Length == 0))
            {
                if (PAN.Length < 12 || PAN.Length > 19)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
            }

            if (minPIN > maxPIN)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (minPIN < 4 || minPIN > 12 || maxPIN < 4 || maxPIN > 12)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] @out = new byte[1];
            if (PAN == null)
            {
                PAN = "";
            }
            byte[] PANBytes = System.Text.Encoding.ASCII.GetBytes(PAN);

            if (message1 == null)
            {
                message1 = "";
            }
            if (message2 == null)
            {
                message2 = "";
            }
            if (verify1 == null)
            {
                verify1 = "";
            }
            if (verify2 == null)
            {
                verify2 = "";
            }
            if (message1.Length > 16 || message2.Length > 16 || verify1.Length > 16 || verify2.Length > 16)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] msg1Bytes = System.Text.Encoding.ASCII.GetBytes(message1);
            byte[] msg2Bytes = System.Text.Encoding.ASCII.GetBytes(message2);
            byte[] verify1Bytes = System.Text.Encoding.ASCII.GetBytes(verify1);
            byte[] verify2Bytes = System.Text.Encoding.ASCII.GetBytes(verify2);

            int commandLength = 5 + PANBytes.Length + msg1Bytes.Length + msg2Bytes.Length;
            if (msg2Bytes.Length != 0)
            {
                commandLength++;
            }
            if (pinVerify)
            {
                commandLength += 1 + verify1Bytes.Length + verify2Bytes.Length;
                if (verify2Bytes.Length != 0)
                {
                    commandLength++;
                }
            }

            byte[] dataToDevice = new byte[commandLength];
            int x = 0;
            dataToDevice[x++] = (byte)type;
            dataToDevice[x++] = (byte)PANBytes.Length;
            if (PANBytes.Length != 0)
            {
                Array.Copy(PANBytes, 0, dataToDevice, x, PANBytes.Length);
                x += PANBytes.Length;
            }
            dataToDevice[x++] = (byte)maxPIN;
            dataToDevice[x++] = (byte)minPIN;

            int userPromtLength = msg1Bytes.Length + msg2Bytes.Length;
            if (msg2Bytes.Length != 0)
            {
                userPromtLength++;
            }
            if (userPromtLength > 33)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            dataToDevice[x++] = (byte)userPromtLength;
            if (msg1Bytes.Length != 0)
            {
                Array.Copy(msg1Bytes, 0, dataToDevice, x, msg1Bytes.Length);
                x += msg1Bytes.Length;
            }
            if (msg2Bytes.Length != 0)
            {
                dataToDevice[x++] = (byte)0;
                Array.Copy(msg2Bytes, 0, dataToDevice, x, msg2Bytes.Length);
                x += msg2Bytes.Length;
            }

            if (pinVerify)
            {
                int verifyPromptLength = verify1Bytes.Length + verify2Bytes.Length;
                if (verify2Bytes.Length != 0)
                {
                    verifyPromptLength++;
                }

                if (verifyPromptLength > 33)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                dataToDevice[x++] = (byte)verifyPromptLength;
                if (verify1Bytes.Length != 0)
                {
                    Array.Copy(verify1Bytes, 0, dataToDevice, x, verify1Bytes.Length);
                    x += verify1Bytes.Length;
                }

                if (verify2Bytes.Length != 0)
                {
                    dataToDevice[x++] = (byte)0;
                    Array.Copy(verify2Bytes, 0, dataToDevice, x, verify2Bytes.Length);
                    x += verify2Bytes.Length;
                }
            }

            if (NEO2)
            {
                @out = Common.grsiP2Command((byte)0x62, (byte)0x01, dataToDevice, false);
            }

            if (@out.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            // set timeout
            comm._timeout = timeout;

            //Output to the reader the command for pinpad entry

            RETURN_CODE cardStatus = comm.processCommand(@out, ref dataToDevice, false, 3000, false, false, false, false, false, false, false, 0, false);

            if (cardStatus == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                //set the pin pad flag so we know we should be expecting a pinpad return value
                comm.pinpadEvent = true;
                //once we're able to output to the reader the command
                //start the pin timeout
                if (timeout > 0)
                {
                    comm.startPINTimeout(timeout);
                }
            }
            return cardStatus;
        }

        /// <summary>
        /// Enables the PIN pad to capture PIN or name entry from the payment device. From the App requesting this API, pin_capturePin() or pin_capturePinExt(), or name is entered through the keypad on the device. It is returned as value of type byte[]. To be used when in Augusta mode.
        /// </summary>
        /// <param name="timeout">Uint representing the time in seconds that the device should prompt before timing out (maximum 180s)</param>
        /// <param name="type">Integer with supported values of [0x00, 0x01, 0x10, 0x11, 0x20, 0x21]</param>
        /// <param name="PAN">The PAN to use in the PIN calculation.</param>
        /// <param name="minPIN">Integer with minimum length of PIN (minimum 4, maximum 12)</param>
        /// <param name="maxPIN">Integer with maximum length of PIN  (minimum 4, maximum 12) </param>
        /// <param name="message">String representing message that is to be output by the pinpad (maximum 33 characters)</param>
        /// <param name="inputCallback">Callback to invoke if PIN or Name input event detected</param>
        /// <param name="failureCallback">Callback to invoke if PIN times out on device</param>
        /// <param name="timeoutCallback">Call back to invoke if PIN device connection fails</param> 
        /// <param name="cancelPromptCallback">Callback to invoke if PIN prompt has been cancelled</param>
        /// <returns>The return value is the same as the return value for the EMV Command.startTransaction() method, including a success value of RETURN_CODE.SUCCESS.</returns>
        public RETURN_CODE pin_capturePin(int timeout, int type, string PAN, int minPIN, int maxPIN, string message, SwipeCallback inputCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback)
        {

            //timeout must be between 5 and 180
            //honor '0' for infinite timeout
            if (timeout < 5 && timeout != 0)
            {
                timeout = 5;
            }
            if (timeout < 5 || timeout > 180)
            {
                if (timeout != 0)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
            }
            if (timeout > 170)
            {
                timeout = 170;
            }

            // clear out the current callbacks for PIN event (MSR event may have callback set)
            comm.clearAllCallbacks();

            // reset the callbacks to the caller specified callbacks
            comm.pinInputCallback = inputCallback;
            comm.pinFailureCallback = failureCallback;
            comm.pinTimeoutCallback = timeoutCallback;
            comm.pinCancelPromptCallback = cancelPromptCallback;

            byte[] @out = new byte[1];

            if (PAN == null)
            {
                PAN = "";
            }
            byte[] PANBytes = System.Text.Encoding.ASCII.GetBytes(PAN);

            if (message == null)
            {
                message = "";
            }
            byte[] msgBytes = System.Text.Encoding.ASCII.GetBytes(message);

            // set timeout
            comm._timeout = timeout;

            int index = 0;

            // build the data to send to device
            byte[] dataToDevice = new byte[5 + PANBytes.Length + msgBytes.Length];
            dataToDevice[index++] = (byte)type;
            dataToDevice[index++] = (byte)PANBytes.Length;
            if (PANBytes.Length != 0)
            {
                Array.Copy(PANBytes, 0, dataToDevice, index, PANBytes.Length);
                index += PANBytes.Length;
            }
            dataToDevice[index++] = (byte)maxPIN;
            dataToDevice[index++] = (byte)minPIN;
            dataToDevice[index++] = (byte)msgBytes.Length;
            if (msgBytes.Length != 0)
            {
                Array.Copy(msgBytes, 0, dataToDevice, index, msgBytes.Length);
                index += msgBytes.Length;
            }

            if (NEO2)
            {
                @out = Common.grsiP2Command((byte)0x62, (byte)0x01, dataToDevice, false);
            }

            if (@out.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            //Output to the reader the command for pinpad entry

            RETURN_CODE cardStatus = comm.processCommand(@out, ref dataToDevice, false, 3000, false, false, false, false, false, false, false, 0, false);

            if (cardStatus == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                //set the pin pad flag so we know we should be expecting a pinpad return value
                comm.pinpadEvent = true;
                //once we're able to output to the reader the command
                //start the pin timeout
                if (timeout > 0)
                {
                    comm.startPINTimeout(timeout);
                }
            }
            return cardStatus;
        }

        /// <summary>
        /// Enables the PIN pad keypad. Command must be issued prior to starting a swipe but after the start has been issued.
        /// </summary>
        public RETURN_CODE pin_enableKeypad()
        {
            byte[] @in = new byte[1];
            byte[] @out = new byte[1];
            if (K100)
            {
                @out = Common.getByteArray("754628");
            }
            if (@out.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (comm.processCommand(@out, ref @in, true, 3000, false, true, false, false, false, false, false, 0, false) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                comm.pinpadEvent = true;// to process the async reply
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Enables the PIN pad to capture function key presses.
        /// </summary>
        /// <param name="timeout">Integer value (milliseconds) of how long to wait for input timeout. Must be between 5 and 180 and '0' for unlimited</param>
        /// <param name="inputCallback">Callback to invoke if Function key input event detected</param>
        /// <param name="failureCallback">Callback to invoke if Function key device connection fails</param>
        /// <param name="timeoutCallback">Call back to invoke if Function key times out on device</param>
        /// <param name="cancelPromptCallback">Callback to invoke if Function key prompt has been cancelled</param>
        /// <returns>The return value is the same as the return value for the EMV Command.startTransaction() method, including a success value of RETURN_CODE.SUCCESS.</returns>
        public RETURN_CODE pin_getFunctionKey(int timeout, SwipeCallback inputCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback)
        {

            byte[] @in = new byte[1];
            byte[] @out = new byte[1];

            //timeout must be between 5 and 180
            //honor '0' for infinite timeout
            if (timeout < 5 && timeout != 0)
            {
                timeout = 5;
            }
            if (timeout < 5 || timeout > 180)
            {
                if (timeout != 0)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
            }
            if (timeout > 170)
            {
                timeout = 170;
            }

            if (L100 || L80 || K100)
            {
                timeout = 1000;
            }

            // clear out the current callbacks for PIN event (MSR event may have callback set)
            comm.clearAllCallbacks();

            // reset the callbacks to the caller specified callbacks
            comm.pinInputCallback = inputCallback;
            comm.pinFailureCallback = failureCallback;
            comm.pinTimeoutCallback = timeoutCallback;
            comm.pinCancelPromptCallback = cancelPromptCallback;

            // set timeout
            comm._timeout = timeout;

            //Output to the device the return function key command
            bool isGetFunctionKeyAsync = false;

            if (L100 || L80 || K100)
            {
                isGetFunctionKeyAsync = true;
                @out = Common.getByteArray("75460B");
            }
            else if (NEO2)
            {
                @out = Common.grsiP2Command((byte)0x62, (byte)0x02, null, false);
            }

            if (@out.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            RETURN_CODE cardStatus = comm.processCommand(@out, ref @in, true, 3000, false, isGetFunctionKeyAsync, false, false, false, false, false, 0, false);

            if (cardStatus == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                //set the pin pad flag so we know we should be expecting a pinpad return value
                comm.pinpadEvent = true;
                //once we're able to output to the reader the command
                //start the pin timeout
                if (timeout > 0)
                {
                    comm.startPINTimeout(timeout);
                }
            }
            if (NEO2)
            {
                return cardStatus;
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Obtains the current state (on/off) of the option to show the keypress values sent back.
        /// </summary>
        /// <param name="showKeyValue">A bool where true or false will indicate the status of the option to show keypress information when a key is pressed during entry of a key sequence (device wide setting). `true` if terminal displays the received value when a key is pressed during entry of a key sequence.</param>
        public RETURN_CODE pin_getKeypressCapture(ref bool showKeyValue)
        {
            byte[] @in = new byte[1];
            byte[] @out = new byte[1];

            if (NEO2)
            {
                @out = Common.grsiP2Command((byte)0x01, (byte)0x0F, null, false);
            }
            if (@out.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            RETURN_CODE cardStatus = comm.processCommand(@out, ref @in, true, 3000, false, false, false, false, false, false, false, 0, false);

            if (cardStatus != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return cardStatus;
            }

            int offset = 0;

            if (@in != null && @in.Length > 8)
            {
                byte cmd1 = @in[8];
                if (cmd1 == (byte)'3' || cmd1 == (byte)'4')
                {
                    offset = 1;
                }
            }
            if (@in != null && @in.Length > 11 + offset)
            {
                if (@in[11 + offset] != (byte)0x00)
                {
                    return Common.getIDGError(@in[9], @in[11 + offset], (byte)0);
                }
            }
            if (@in == null || @in.Length <= 14 + offset)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            showKeyValue = (@in[14 + offset] == (byte)0x01);
            return cardStatus;
        }

        /// <summary>
        /// Sets the option to show the keypress values sent when a key is pressed.
        /// </summary>
        /// <param name="showKeyValue">A bool to indicate the status of the option to show keypress info when a key is pressed during entry of a key sequence (device wide setting). true if terminal displays the received value when a key is pressed during entry of a key sequence</param>
        public RETURN_CODE pin_setKeypressCapture(bool showKeyValue)
        {
            byte[] @in = new byte[1];
            byte[] @out = new byte[1];
            if (showKeyValue)
            {
                @in[0] = (byte)0x01;
            }

            if (L100 || L80 || K100)
            {
                @out = Common.getByteArray("75462500");
                if (showKeyValue)
                {
                    @out[3] = (byte)0x01;
                }
            }
            else if (NEO2)
            {
                @out = Common.grsiP2Command((byte)0x01, (byte)0x0E, @in, false);
            }
            if (@out.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE cardStatus = comm.processCommand(@out, ref @in, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (cardStatus != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return cardStatus;
            }
            if (NEO2)
            {
                return cardStatus;
            }
            if (@in[0] != (byte)0x06)
            {

                if (@in.Length == 3 || @in.Length == 6)
                {
                    if (@in[0] == (byte)0x15)
                    {
                        return (RETURN_CODE)((@in[1] << 8) + @in[2]);
                    }
                }
                if (@in.Length == 2 && @in[0] == (byte)0x15)
                {
                    return (RETURN_CODE)(0xBB00 + @in[1]);
                }
                return RETURN_CODE.RETURN_CODE_INVALID_STR;
            }
            return cardStatus;
        }

        /// <summary>
        /// Queries for a MSR swipe (provides support for a MSR only device or for keyboard entered swipe)
        /// </summary>
        /// <param name="csc">bool to indicate cardholder's verification information (CVV2 or CVC2) is requested </param>
        /// <param name="ADR">bool to indicate cardholder's billing address is requested </param>
        /// <param name="ZIP">bool to indicate cardholder's billing zipcode is requested </param>
        public RETURN_CODE pin_getManualPanEntry(bool csc, bool ADR, bool ZIP)
        {
            byte[] @in = new byte[1];
            byte[] @out = new byte[1];
            if (L100 || L80 || K100)
            {
                @out = Common.getByteArray("75460600");
                if (csc)
                {
                    @out[3]++;
                }
                if (ADR)
                {
                    @out[3] += 2;
                }
                if (ZIP)
                {
                    @out[3] += 4;
                }
            }
            if (@out.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            RETURN_CODE cardStatus = comm.processCommand(@out, ref @in, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (cardStatus != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return cardStatus;
            }
            if (@in[0] != (byte)0x06)
            {

                if (@in.Length == 3 || @in.Length == 6)
                {
                    if (@in[0] == (byte)0x15)
                    {
                        return (RETURN_CODE)((@in[1] << 8) + @in[2]);
                    }
                }
                if (@in.Length == 2 && @in[0] == (byte)0x15)
                {
                    return (RETURN_CODE)(0xBB00 + @in[1]);
                }
                if (comm != null)
                {
                    comm.pinpadEvent = false;
                }
                return RETURN_CODE.RETURN_CODE_INVALID_STR;
            }
            else
            {
                if (comm != null)
                {
                    comm.pinpadEvent = true;
                    comm.cardSwiped = true; // allow the cancel worker to fire
                }
            }
            return cardStatus;
        }

        /// <summary>
        /// (L80/L100) Prompts for Amount input when the reader is not in EMV mode. To be used at card insert or before swipe. For L80:  the device will present with the configured message ID, language, and Tip % message.  If the Tip is disabled, it will prompt for the amount when the Tip options are requested.
        /// </summary>
        /// <param name="messageID">[ 1-90 ] Value that corresponds with the message ID to present before prompting for amount input</param>
        /// <param name="languageID">[ 0-4 ] Value that corresponds with the display language to present before prompting for amount input</param>
        /// <param name="minLen">[ 0-9, min not to be greater than max ] Integer that indicates the minimum input length</param>
        /// <param name="maxLen">[ 0-9, min not to be greater than max ] Integer that indicates the maximum input length</param>
        public RETURN_CODE pin_promptForAmountInput(int messageID, int languageID, int minLen, int maxLen)
        {
            byte[] @in = new byte[1];
            byte[] @out = new byte[1];

            int timeout = 1000; // Use a longer timeout since the amount input can take a bit to have user complete

            if (L100 || L80 || K100)
            {
                if (messageID < 1 || messageID > 90) // 1-90
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                if (languageID < 0 || languageID > 4) // 0-4
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                // min and max validation
                if (minLen > maxLen)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                else if (maxLen > 16)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                else if (minLen < 1)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                comm._timeout = timeout;

                @out = Common.getByteArray("75462300" + maxLen.ToString("X2") + minLen.ToString("X2") + this.pin_getSecureMessage(messageID, languageID));
            }

            if (@out.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            RETURN_CODE cardStatus = comm.processCommand(@out, ref @in, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (cardStatus != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return cardStatus;
            }
            if (@in[0] != (byte)0x06)
            {
                if (@in.Length == 3 || @in.Length == 6)
                {
                    if (@in[0] == (byte)0x15)
                    {
                        return (RETURN_CODE)((@in[1] << 8) + @in[2]);
                    }
                }
                if (@in.Length == 2 && @in[0] == (byte)0x15)
                {
                    return (RETURN_CODE)(0xBB00 + @in[1]);
                }
                return RETURN_CODE.RETURN_CODE_INVALID_STR;
            }
            else
            {
                if (comm != null)
                {
                    comm.pinpadEvent = true;
                }
            }
            return cardStatus;
        }

        /// <summary>
        /// (L80/L100) Prompts the customer to sign when the reader is not in EMV mode.
        /// To be used at card insert or before swipe.
        /// </summary>
        /// <param name="message">(text or code) is the message to present to the customer after the signature is accepted and before prompting for amount input</param>
        /// <param name="signature">byte[] output from SDK createSignatureRaster Api. (not including the header!) </param>
        /// <param name="maskInput">if true, the custom amount will be masked with credit card's first 6 characters</param>
        /// <param name="minLen">[ 0-9, min not to be greater than max ] Integer that indicates the minimum input length</param>
        /// <param name="maxLen">[ 0-9, min not to be greater than max ] Integer that indicates the maximum input length</param>
        /// <returns></returns>
        public RETURN_CODE pin_promptForAmountInput(string message, byte[] signature, bool maskInput, int minLen,
            int maxLen)
        {
            int timeout = 1000; // Use a longer timeout since the amount input can take a bit to have user complete

            byte[] @in = new byte[1];
            byte[] @out = new byte[1];
            if (L100 || L80 || K100)
            {
                if (signature == null)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                // min and max validation
                if (minLen > maxLen)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                else if (maxLen > 16)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                else if (minLen < 1)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                // set timeout
                comm._timeout = timeout;

                int maskInputValue = maskInput == true ? 1 : 0;

                if (message == null || message.Length == 0)
                {
                    @out = Common.getByteArray("754623" + maskInputValue.ToString("X2") + maxLen.ToString("X2") + minLen.ToString("X2") + "00" + Common.getHexStringFromBytes(signature));
                }
                else
                {
                    @out = Common.getByteArray("754623" + maskInputValue.ToString("X2") + maxLen.ToString("X2") + minLen.ToString("X2") + message.Length.ToString("X2") + Common.stringToHexString(message) + Common.getHexStringFromBytes(signature));
                }
            }

            if (@out.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            RETURN_CODE cardStatus = comm.processCommand(@out, ref @in, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (cardStatus != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return cardStatus;
            }
            if (@in[0] != (byte)0x06)
            {
                if (@in.Length == 3 || @in.Length == 6)
                {
                    if (@in[0] == (byte)0x15)
                    {
                        return (RETURN_CODE)((@in[1] << 8) + @in[2]);
                    }
                }
                if (@in.Length == 2 && @in[0] == (byte)0x15)
                {
                    return (RETURN_CODE)(0xBB00 + @in[1]);
                }
                return RETURN_CODE.RETURN_CODE_INVALID_STR;
            }
            else
            {
                if (comm != null)
                {
                    comm.pinpadEvent = true;
                }
            }
            return cardStatus;
        }
    }
}
