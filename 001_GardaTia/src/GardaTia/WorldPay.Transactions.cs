/*
 * Runs card payments either through a connected reader or straight to a payment host, and builds,
 * posts and reports the host messages. executeTransaction first hands the call to the WorldPay
 * instance owned by the matching connection, then takes one of three paths: a stored payment
 * account posted at once, a follow-up (completion, void, return, reversal, quick chip finish)
 * built from saved data and posted, or a new card read started on the device with MessageCallBack
 * registered to receive it. State shared across calls includes comm.WorldPayActive,
 * currentDataDict and currentDataLocal, ZALNORIA_Device.wpcallbackDict, the saved quick chip data
 * and the three callback fields. cancelTransaction undoes that registration and state. checkAlive
 * and postURL choose and probe endpoints, postToWorldPay sends a packet, worldPayCompletionXML
 * builds follow-up XML, and xmlToNVP flattens a response into name=value pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using NLog;


namespace GardaTia
{
    /// <summary>
    /// WorldPay
    /// </summary>
    public partial class WorldPay    //WP
    {
        #region public methods

        /// <summary>
        /// Processing credit card transactions through the swipe reader with Element Express their international partner WorldPay
        /// </summary>
        /// <param name="data">WorldPayData</param>
        /// <param name="callback">Receive Payment status response and result id.</param>
        /// <returns>0 if no errors</returns>
        public RETURN_CODE executeTransaction(WorldPayData data, WorldPayCallback callback, bool requestOnly, string ident = "")
        {
            // Unless multi-device handling is bypassed, a call on an instance not owned by a
            // connection (inComm false) is passed to the WorldPay instance of the connection found
            // by ident. That instance is created on first use. If no connection matches, the call
            // carries on here.
            if (!bypassMultiDevice)
            {
                if (!inComm)
                {
                    MilaRexComm tempComm = Profile.getComm(ident);
                    if (tempComm != null)
                    {
                        if (tempComm.worldPay == null)
                        {
                            tempComm.worldPay = new WorldPay(tempComm.ident);
                        }
                        // returnRequest and both extended callbacks are copied first so the
                        // delegate formats and reports results the same way this instance would.
                        // The recursive call passes the connection's own ident, so it runs the
                        // real work instead of forwarding again.
                        tempComm.worldPay.returnRequest = this.returnRequest;
                        tempComm.worldPay._myCallback = this._myCallback;
                        tempComm.worldPay.__myCallback = this.__myCallback;
                        return tempComm.worldPay.executeTransaction(data, callback, requestOnly, tempComm.ident);
                    }
                }
            }


            // onlySwipe marks follow-up types that work on an earlier authorization; they skip the
            // host reachability probe below. setOnline means no reader is needed, either because a
            // stored paymentAccountID is given or because a follow-up finds no device connections.
            // While setOnline is true, the comm checks and the device status, cancel and serial
            // number steps are skipped.
            bool onlySwipe = false;
            bool setOnline = false;
            if(data != null && !string.IsNullOrEmpty(data.paymentAccountID))
            {
                setOnline = true;
            }
            if (data != null && (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_COMPLETION ||
                data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_VOID ||
                data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_RETURN ||
                data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_FULL ||
                data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_PARTIAL ||
                data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_QUICK_CHIP_FINISH))
            {
                onlySwipe = true;
                // An empty connection list lets a follow-up go to the host with no reader
                // attached.
                lock (Profile.connectionDict)
                {
                    if(Profile.connectionDict == null || Profile.connectionDict.Count == 0)
                    {
                        setOnline = true;
                    }
                }
            }
            // A callback passed in replaces any extended callbacks left by an earlier call, so
            // only myCallback reports this transaction.
            if (callback != null)
            {
                _myCallback = null;
                __myCallback = null;
            }

            // At least one of the three callback kinds must be available, because results are
            // delivered only through them.
            if (data == null || (callback == null && _myCallback == null && __myCallback == null))
            {
                return RETURN_CODE.RETURN_CODE_P2_NO_PAYMENT_TRANSACTION;
            }

            // deviceID is filled in this order: the ident argument, then the first connection's
            // ident, read under the lock. With neither, it stays empty.
            if (!string.IsNullOrEmpty(ident) && string.IsNullOrEmpty(data.deviceID))
            {
                data.deviceID = ident;
            }
            lock (Profile.connectionDict)
            {
                if (string.IsNullOrEmpty(data.deviceID))
                {
                    if (Profile.connectionDict != null && Profile.connectionDict.Count > 0)
                    {
                        data.deviceID = Profile.connectionDict[0].ident;
                    }
                }
            }

            // A device transaction needs a live comm and a successful SDK status before anything
            // on the device is touched.
            if (setOnline == false)
            {
                if (comm == null)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
                }
            }
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            if (setOnline == false)
            {
                rt = comm.checkSDKStatus(false);
            }
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            // A transaction still marked active on this connection is cancelled on the device, and
            // the flag is then set for this one. From here on, each early return that leaves a
            // device transaction must clear WorldPayActive again.
            if(setOnline == false && comm.WorldPayActive == true)
            {
                ZALNORIA_Device.SharedController.emv_cancelTransaction(ident);
                comm.WorldPayActive = false;
            }

            if(setOnline == false)
            {
                comm.WorldPayActive = true;
            }
            myCallback = callback;

            // An existing per-ident entry is replaced. A new ident is never added here, so an
            // ident without an entry stores its data in currentDataLocal.
            if(!string.IsNullOrEmpty(ident) && currentDataDict.ContainsKey(ident))
            {
                currentDataDict.Remove(ident);
                currentDataDict.Add(ident, data);
            }
            else
            {
                currentDataLocal = data;
            }
            //Checking to see if the device has internet connection to the WorldPay server
            if (onlySwipe == false && bypassNetworkChecking == false &&
                data.storeOnHostNetworkError == false && data.storeTransaction == false &&
                !checkAlive(data))
            {
                // Reached only when the probe fails for a new transaction that may not be stored
                // for later submission, so nothing is sent.
                comm.WorldPayActive = false;
                return RETURN_CODE.RETURN_CODE_HOST_UNREACHABLE;
            }

            // A stored payment account needs no card read. The full request from worldPayXML is
            // posted with a 20000 ms timeout, and the outcome goes through endTransaction. Any
            // "ERROR:" text in the response counts as failure.
            if (!string.IsNullOrEmpty(data.paymentAccountID))
            {
                string sendPacket = worldPayXML(data, true);
                string result = "";
                result = postToWorldPay(data.isTest, sendPacket, 20000, false, data.worldNetURL, data.isWorldNet, data);
                if (result.Contains("ERROR:"))
                {
                    endTransaction(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, result, RETURN_CODE.RETURN_CODE_FAILED, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, ident);
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }
                if (returnRequest == true)
                {
                    // With returnRequest, the reported text is the pretty-printed request, a blank
                    // line, and then the response.
                    result = PrettyXml(sendPacket) + "\r\n\r\n" + result;
                }
                currentDataLocal = data;
                endTransaction(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, result, RETURN_CODE.RETURN_CODE_DO_SUCCESS, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, ident);
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            
            // The WorldNet branch only prepares data.worldNetURL and worldNetMethod and checks
            // that a token can be fetched; the card read still happens further down. It forces
            // contactless on and swipe-only off.
            if (data.isWorldNet)
            {
                string worldNetURL = postURL(data);
                data.msrOnly = false;
                data.enableCTLS = true;
                string token = "";

                // The generated reference joins two random numbers from 10000000 to 99999998
                // (Next's upper bound is exclusive). For example, 12345678 and 87654321 give
                // "1234567887654321".
                if(String.IsNullOrEmpty(data.referenceNumber))
                {
                    Random rd = new Random();
                    data.referenceNumber = rd.Next(10000000, 99999999).ToString() + rd.Next(10000000, 99999999).ToString();
                }
                if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_COMPLETION || 
                    data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_VOID || 
                    data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_FULL ||
                    data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_PARTIAL ||
                    data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_RETURN)
                {
                    // Follow-ups must carry transactionID because it becomes part of the URL path.
                    // Without it the call fails with the active flag cleared.
                    if (string.IsNullOrEmpty(data.transactionID))
                    {
                        comm.WorldPayActive = false;
                        return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                    }
                }                
                // Completion maps to PATCH .../capture. Void and both reversals map to PATCH
                // .../reverse, and return maps to POST .../refunds, all under the original
                // transaction. Sale and pre-auth POST to the payments collection, and any other
                // type is rejected.
                if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_COMPLETION)
                {
                    data.worldNetURL = worldNetURL + "api/v1/transaction/payments/" + data.transactionID + "/capture";
                    data.worldNetMethod = "PATCH";
                }
                else if(data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_VOID ||
                    data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_PARTIAL ||
                    data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_FULL)
                {
                    data.worldNetURL = worldNetURL + "api/v1/transaction/payments/" + data.transactionID + "/reverse";
                    data.worldNetMethod = "PATCH";
                }
                else if(data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_RETURN)
                {
                    data.worldNetURL = worldNetURL + "api/v1/transaction/payments/" + data.transactionID + "/refunds";
                    data.worldNetMethod = "POST";
                }
                else if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_SALE)
                {
                    data.worldNetURL = worldNetURL + "api/v1/transaction/payments";
                    data.worldNetMethod = "POST";
                }
                else if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_PRE_AUTH)
                {
                    data.worldNetURL = worldNetURL + "api/v1/transaction/payments";
                    data.worldNetMethod = "POST";
                }
                else
                {
                    comm.WorldPayActive = false;
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                // A null token, or one shorter than 100 characters, is treated as a failed token
                // fetch and reported as host unreachable.
                token = getToken(data.accountToken, data.isTest);
                if (token == null || token.Length < 100)
                {
                    comm.WorldPayActive = false;
                    return RETURN_CODE.RETURN_CODE_HOST_UNREACHABLE;
                }                
            }
            if (setOnline == false)
            {
                string sn = null;
                // The reader's serial number is read into data so that the built request can carry
                // it.
                ZALNORIA_Device.SharedController.config_getSerialNumber(ref sn, ident);
                data.serialNumber = sn;
            }
            // Cleared at the start of each transaction so no value from an earlier card read
            // carries over.
            firstACData = null;
            if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_QUICK_CHIP_FINISH)
            {
                // Quick chip finish depends on qcData kept from an earlier quick chip read. Its
                // card and EMV fields are copied into data, and without it there is nothing to
                // finish.
                if (qcData == null)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                data.cardData = qcData.cardData;
                data.emvData = qcData.emvData;
                data.emvDataKSN = qcData.emvDataKSN;
                data.emvDataTrack1 = qcData.emvDataTrack1;
                data.emvDataTrack2 = qcData.emvDataTrack2;
            }

            // Follow-up types never start a card read. They are built from stored data and posted,
            // and each path inside this block returns.
            if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_COMPLETION ||
                data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_VOID ||
                data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_RETURN ||
                data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_FULL ||
                data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_PARTIAL ||
                data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_QUICK_CHIP_FINISH)
            {
                // A parse failure is swallowed and leaves diffAmt at 0. If authAmount does not
                // parse, authAmt stays 0, which also turns off the adjustment below.
                double authAmt = 0.0;
                double amt = 0.0;
                double diffAmt = 0.0;
                try
                {
                    authAmt = Convert.ToDouble(data.authAmount);
                    amt = Convert.ToDouble(data.amount);
                    diffAmt = authAmt - amt;
                }
                catch
                {

                }
                // A non-WorldNet completion that will really be sent first matches the
                // authorization to the final amount. Example: auth 50.00 and amount 42.50 give
                // diffAmt 7.5, so a partial reversal for "7.5" is posted ("0.##" drops the
                // trailing zero). Type and amount are then restored, and the normal completion for
                // 42.50 follows. The reversal response is not checked.
                if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_COMPLETION && authAmt > 0 && requestOnly == false && !data.isWorldNet)
                {
                    TRANSACTION_SETUP_METHOD tempSetup = data.transactionSetup;
                    string tempAmt = data.amount;
                    if (diffAmt > 0)
                    {
                        data.transactionType = TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_PARTIAL;
                        data.amount = diffAmt.ToString("0.##");
                        string sendRevPacket = worldPayCompletionXML(data);
                        string resultRev = postToWorldPay(data.isTest, sendRevPacket, 20000, false, "", data.isWorldNet, data);
                        data.transactionType = TRANSACTION_TYPE.TRANSACTION_TYPE_COMPLETION;
                        data.amount = tempAmt;
                    }
                    else if (diffAmt < 0)
                    {
                        // When the amount is larger than the authorization (e.g. auth 40, amount
                        // 45), a payment account is created from the original transaction through
                        // hosted payments. A new sale for the full amount runs on that account.
                        // The temporary account is then deleted and the original authorization
                        // fully reversed. transactionSetup is restored after each hosted payments
                        // call.
                        data.transactionSetup = TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_TRANS_ID;
                        string savedIDResult = executeHostedPayments(data);
                        data.transactionSetup = tempSetup;

                        if (!string.IsNullOrEmpty(savedIDResult) && savedIDResult.Contains("<ExpressResponseCode>0</ExpressResponseCode>") && savedIDResult.Contains("<PaymentAccountID>"))
                        {
                            string paymentAccountID = Common.getXMLValue(savedIDResult, "PaymentAccountID");
                            if (!string.IsNullOrEmpty(paymentAccountID))
                            {
                                data.paymentAccountID = paymentAccountID;

                                data.transactionType = WorldPay.TRANSACTION_TYPE.TRANSACTION_TYPE_SALE;
                                string sendPacket = worldPayXML(data, true);
                                string result = "";
                                result = postToWorldPay(data.isTest, sendPacket, 20000, false, data.worldNetURL, data.isWorldNet, data);
                                if (!result.Contains("ERROR:"))
                                {
                                    if (returnRequest == true)
                                    {
                                        result = PrettyXml(sendPacket) + "\r\n\r\n" + result;
                                    }

                                    data.tokenSubstitute = data.amount;
                                    currentDataLocal = data;

                                    // The full reversal of the original authorization is sent only
                                    // when deleting the temporary account succeeded.
                                    data.transactionSetup = TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_DELETE;
                                    savedIDResult = executeHostedPayments(data);
                                    data.transactionSetup = tempSetup;
                                    if (!string.IsNullOrEmpty(savedIDResult) && savedIDResult.Contains("<ExpressResponseCode>0</ExpressResponseCode>"))
                                    {
                                        data.transactionType = TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_FULL;
                                        // The full reversal is sent for authAmount. Afterwards
                                        // amount and type are set back to the new sale, so the
                                        // reported data describes the sale rather than the
                                        // reversal.
                                        data.amount = data.authAmount;
                                        string sendRevPacket = worldPayCompletionXML(data);
                                        string resultRev = postToWorldPay(data.isTest, sendRevPacket, 20000, false, "", data.isWorldNet, data);
                                        data.amount = tempAmt;
                                        currentDataLocal.amount = tempAmt;
                                        data.transactionType = TRANSACTION_TYPE.TRANSACTION_TYPE_SALE;
                                        currentDataLocal.transactionType = TRANSACTION_TYPE.TRANSACTION_TYPE_SALE;
                                    }
                                    
                                    // The sale's response is reported as success even if the
                                    // delete or the reversal did not succeed, since only the sale
                                    // result is checked.
                                    endTransaction(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, result, RETURN_CODE.RETURN_CODE_DO_SUCCESS, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, ident);
                                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                                }
                                else
                                {
                                    // When the sale fails, the temporary account ID is dropped and
                                    // the type goes back to completion, so the ordinary completion
                                    // below is sent instead. The same fallthrough happens when the
                                    // account cannot be created.
                                    data.paymentAccountID = "";
                                    data.transactionType = TRANSACTION_TYPE.TRANSACTION_TYPE_COMPLETION;
                                }
                            }
                        }
                    }
                }

                string sendPacket1 = "";
                if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_QUICK_CHIP_FINISH)
                {
                    // Quick chip finish sends the full transaction request. The others use the
                    // follow-up builder, which returns JSON instead for WorldNet.
                    sendPacket1 = worldPayXML(data, true);
                }
                else
                {
                    sendPacket1 = worldPayCompletionXML(data);
                }

                // In request-only mode the built packet goes to the callback without being posted,
                // and success is reported. The callback is chosen in the order _myCallback,
                // __myCallback, myCallback.
                if (requestOnly == true)
                {
                    if (_myCallback != null)
                    {
                        _myCallback(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, sendPacket1, RETURN_CODE.RETURN_CODE_DO_SUCCESS, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, data.deviceID, null, null);
                    }
                    else if (__myCallback != null)
                    {
                        __myCallback(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, sendPacket1, RETURN_CODE.RETURN_CODE_DO_SUCCESS, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, data.deviceID, null);
                    }
                    else
                    {
                        myCallback(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, sendPacket1, RETURN_CODE.RETURN_CODE_DO_SUCCESS, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, data.deviceID);
                    }
                    if (comm != null)
                    {
                        comm.WorldPayActive = false;
                    }
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }

                // An empty setURL lets postToWorldPay choose the endpoint. A response containing
                // "ERROR:" sets FAILED but is still passed to the callback.
                string result1 = postToWorldPay(data.isTest, sendPacket1, 20000, false, "", data.isWorldNet, data);
                RETURN_CODE rc = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                if (result1.Contains("ERROR:"))
                {
                    rc = RETURN_CODE.RETURN_CODE_FAILED;
                }
                if (returnRequest == true)
                {
                    result1 = PrettyXml(sendPacket1) + "\r\n\r\n" + result1;
                }
                if (_myCallback != null)
                {
                    // Only the first callback kind gets receipt data, built from the saved quick
                    // chip card and the response.
                    ReceiptData rd = ReceiptCTLS(qcCard, result1, ident);
                    _myCallback(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, result1, rc, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, data.deviceID, null, rd);
                }
                else if (__myCallback != null)
                {
                    __myCallback(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, result1, rc, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, data.deviceID, null);
                }
                else
                {
                    myCallback(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, result1, rc, EMV_RESULT_CODE.EMV_RESULT_CODE_UNKNOWN, data.deviceID);
                }
                if (comm != null)
                {
                    comm.WorldPayActive = false;
                }
                return rc;
                
            }
            else
            {
                // For live device transactions, the license is checked once per connection and
                // remembered in comm.WPLicense. A failed check returns its code directly.
                if (setOnline == false && !data.isTest && comm.WPLicense == false)
                {
                    RETURN_CODE rc = validLicense(data);
                    if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        return rc;
                    }
                    comm.WPLicense = true;
                }
            }
            // Quick chip data, the swipe data and the request-only flag are reset or recorded on
            // the instance. The card read started below reports through MessageCallBack after this
            // method has returned.
            qcData = null;
            qcCard = null;
            ZALNORIA_DEVICE_Types type = comm.getDeviceType();
            _requestOnly = requestOnly;
            msrData = null;

            if (!string.IsNullOrEmpty(ident) && currentDataDict.ContainsKey(ident))
            {
                currentDataDict.Remove(ident);
                currentDataDict.Add(ident, data);
            }
            else
            {
                currentDataLocal = data;
            }

            if(ZALNORIA_Device.wpcallbackDict == null)
            {
                // The shared handler table is created on first use. Any earlier handler for this
                // ident is replaced, so each ident has at most one registered handler.
                ZALNORIA_Device.wpcallbackDict = new Dictionary<string, CallBackIP>();
            }
            if(ZALNORIA_Device.wpcallbackDict.ContainsKey(ident))
            {
                ZALNORIA_Device.wpcallbackDict.Remove(ident);
            }
            ZALNORIA_Device.wpcallbackDict.Add(ident, this.MessageCallBack);

            // goOnline and isEMV are reset for each transaction. cardType is 0x20 only for the
            // credit type and 0x00 otherwise.
            goOnline = false;
            isEMV = false;
            byte cardType = 0x00;
            if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_CREDIT)
            {
                cardType = 0x20;
            }
            RETURN_CODE rt1 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // For this device type or a combined interface, the caller's additional tags are kept.
            // A DFEF37 tag is added only when none is present; the check ignores case.
            if (type == ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA || comm.isCombinedInterface)
            {
                string extraTags;
                if(data.additionalTags != null)
                {
                    extraTags = data.additionalTags;
                }
                else
                {
                    extraTags = "";
                }
                if(!extraTags.ToUpper().Contains("DFEF37"))
                {
                    // A positive interfaceOverride is appended as its digit after "DFEF37010"
                    // (override 3 gives "DFEF370103"). Otherwise the value comes from msrOnly
                    // first, then enableCTLS, then the default.
                    if(data.interfaceOverride > 0)
                    {
                        extraTags += "DFEF37010" + data.interfaceOverride.ToString();
                    }
                    else
                    {
                        if (data.msrOnly == true)
                        {
                            extraTags += "DFEF370101";
                        }
                        else if (data.enableCTLS == true)
                        {
                            extraTags += "DFEF370107";
                        }
                        else
                        {
                            extraTags += "DFEF370105";
                        }
                    }
                }
                // The tag string is turned into bytes for the device call. An amount that does not
                // parse ends the call as an invalid parameter, with the active flag cleared.
                byte[] tags = Common.getByteArray(extraTags);
                double amount = 0.0;
                try
                {
                    amount = Convert.ToDouble(data.amount);
                }
                catch
                {
                    comm.WorldPayActive = false;
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                rt1 = ZALNORIA_Device.SharedController.device_startTransaction(amount, 0, 2, cardType, data.timeout, tags, null, false, 0, data.deviceID);
            }
            else
            {
                // Other devices read additionalTags as a byte source, so null is replaced by an
                // empty string first.
                if(data.additionalTags == null)
                {
                    data.additionalTags = "";
                }
                // Swipe-only starts a plain swipe and ignores the amount. Other requests parse the
                // amount first and end as an invalid parameter if it does not parse.
                if (data.msrOnly == true)
                {
                    rt1 = ZALNORIA_Device.SharedController.msr_startMSRSwipe(data.timeout, data.deviceID);
                }
                else
                {
                    if (data.isWorldNet)
                    {
                        ZALNORIA_Device.SharedController.emv_autoAuthenticateRC(false, ident);
                    }
                    double amount = 0.0;
                    try
                    {
                        amount = Convert.ToDouble(data.amount);
                    }
                    catch
                    {
                        comm.WorldPayActive = false;
                        return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                    }
                    // With contactless enabled, the combined start is used and message 84 is sent
                    // only after a successful start. Otherwise an EMV-only transaction is started.
                    if (data.enableCTLS == true)
                    {
                        rt1 = ZALNORIA_Device.SharedController.device_startTransaction(amount, 0, 2, cardType, data.timeout, Common.getByteArray(data.additionalTags), null, false, 0, data.deviceID);
                        if (rt1 == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            sendMessageID(84, ident);
                        }
                    }
                    else
                    {
                        rt1 = ZALNORIA_Device.SharedController.emv_startTransaction(amount, 0, 2, 0, data.timeout, Common.getByteArray(data.additionalTags), false, false, data.deviceID);
                    }
                }
            }
            if (rt1 == RETURN_CODE.RETURN_CODE_SDK_BUSY_MSR)
            {
                rt1 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            //MSR active is ok and we don't want error number to display
            if (rt1 != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // A failed start undoes the set-up: the active flag is cleared, the stored data
                // dropped, the handler unregistered and the callback cleared. This leaves nothing
                // to report a transaction that never began.
                comm.WorldPayActive = false;
                if (!string.IsNullOrEmpty(ident) && currentDataDict.ContainsKey(ident))
                {
                    currentDataDict.Remove(ident);
                }
                else
                {
                    currentDataLocal = null;
                }
                if (ZALNORIA_Device.wpcallbackDict != null && ZALNORIA_Device.wpcallbackDict.ContainsKey(ident))
                {
                    ZALNORIA_Device.wpcallbackDict.Remove(ident);
                }
                myCallback = null;
            }
            
            return rt1;
        }

        /// <summary>
        /// Cancels the transaction.
        /// </summary>
        /// <returns>0 if no errors</returns>
        public RETURN_CODE cancelTransaction(string ident = "")
        {
            // Passes the cancel to the connection's instance the same way executeTransaction does,
            // copying only returnRequest.
            if (!bypassMultiDevice)
            {
                if (!inComm)
                {
                    MilaRexComm tempComm = Profile.getComm(ident);
                    if (tempComm != null)
                    {
                        if (tempComm.worldPay == null)
                        {
                            tempComm.worldPay = new WorldPay(tempComm.ident);
                        }
                        tempComm.worldPay.returnRequest = this.returnRequest;
                        return tempComm.worldPay.cancelTransaction(tempComm.ident);
                    }
                }
            }

            // The handler is unregistered and all three callbacks are cleared before the device
            // cancel is sent, so this instance no longer holds a way to report the cancelled
            // transaction.
            if (!string.IsNullOrEmpty(ident) && ZALNORIA_Device.wpcallbackDict != null && ZALNORIA_Device.wpcallbackDict.ContainsKey(ident))
            {
                ZALNORIA_Device.wpcallbackDict.Remove(ident);
            }
            myCallback = null;
            this._myCallback = null;
            this.__myCallback = null;
            RETURN_CODE rc = ZALNORIA_Device.SharedController.device_cancelTransaction(ident);

            // The active flag is cleared on the connection found by ident whatever the cancel
            // returns. The device's cancel code is what the caller gets.
            MilaRexComm tempComm1 = Profile.getComm(ident);
            if (tempComm1 != null)
            {
                tempComm1.WorldPayActive = false;
            }

            // Stored data is dropped by the same rule as when it was saved: the ident's entry if
            // one exists, otherwise currentDataLocal.
            if(!string.IsNullOrEmpty(ident) && currentDataDict.ContainsKey(ident))
            {
                currentDataDict.Remove(ident);
            }
            else
            {
                currentDataLocal = null;
            }
            return rc;
        }

        /// <summary>
        /// Checks WorldPay server connection without sending any data.
        /// </summary>
        /// <returns>true if alive</returns>
        public bool checkAlive(WorldPayData data)
        {
            // Null data is reported as not alive, so executeTransaction never gets past its
            // reachability check without data.
            if (data == null)
            {
                return false;
            }

            bool isPASS = false;
            // Setup methods from PAYMENT_ACCOUNT_CREATE up to, but not including, TRANSARMOR_FINAL
            // use the services endpoint rather than the transaction endpoint.
            if (data.transactionSetup >= TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_CREATE && 
                data.transactionSetup < TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_TRANSARMOR_FINAL)
            {
                isPASS = true;
            }
            string url = postURL(data.isTest, isPASS, data.isWorldNet);
            return checkAlive(url, data.isWorldNet);

        }

        /// <summary>
        /// Checks WorldPay server connection without sending any data.
        /// </summary>
        /// <returns>true if alive</returns>
        public bool checkAlive(bool isTest, bool isPASS, bool isWorldNet = false)
        {
            // Lets a caller probe an endpoint by its flags without building a WorldPayData.
            string url = postURL(isTest, isPASS, isWorldNet);
            return checkAlive(url, isWorldNet);
        }

        
        /// <summary>
        /// Checks WorldPay server connection without sending any data specifying the url.
        /// </summary>
        /// <returns>true if alive</returns>
        public bool checkAlive(string url, bool isWorldNet = false)
        {
            // WorldNet is always reported alive without any probe.
            if(isWorldNet == true)
            {
                return true;
            }
            // Posts the literal body "CheckAlive" to the given URL with a 3000 ms timeout. A null,
            // empty, or "ERROR"-prefixed response counts as unreachable; any other reply counts as
            // alive.
            string result = postToWorldPay(false, "CheckAlive", 3000, false, url, false, null);
            if (result == null)
            {
                return false;
            }
            if (result.Length == 0 || result.StartsWith("ERROR"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Return url to use for a transaction
        /// </summary>
        /// <param name="data">WorldPayData</param>
        /// <returns>string url</returns>
        public string postURL(WorldPayData data)
        {
            // Uses the same setup-method range as checkAlive to pick the services endpoint for
            // this data.
            bool isPASS = false;
            if (data.transactionSetup >= TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_PAYMENT_ACCOUNT_CREATE &&
                data.transactionSetup < TRANSACTION_SETUP_METHOD.TRANSACTION_SETUP_METHOD_TRANSARMOR_FINAL)
            {
                isPASS = true;
            }
            return postURL(data.isTest, isPASS, data.isWorldNet);
        }

        /// <summary>
        /// WorldNet returns its test or live merchant base at once and ignores isPASS. Otherwise
        /// the transaction host is chosen, test swaps it for the cert host, and isPASS swaps either
        /// for the matching services host, giving four combinations.
        /// </summary>
        public string postURL(bool isTest, bool isPASS, bool isWorldNet = false)
        {
            string url = "https://transaction.elementexpress.com";
            if (isWorldNet)
            {
                if (isTest)
                {
                    return "https://testpayments.worldnettps.com/merchant/";
                }
                else
                {
                    return "https://payments.worldnettps.com/merchant/";
                }
            }
            if (isTest)
            {
                url = "https://certtransaction.elementexpress.com";
            }
            if (isPASS)
            {
                url = "https://services.elementexpress.com";
                if (isTest)
                {
                    url = "https://certservices.elementexpress.com";
                }
            }
            return url;
        }

        /// <summary>
        /// Post data to server to worldpay.
        /// </summary>
        /// <param name="isTest">if true use service that worldpay test servers</param>
        /// <param name="packet">packet to send</param>
        public string postToWorldPay(bool isTest, string packet, int timeout, bool isPASS, string setURL, bool isWorldNet, WorldPayData wp)
        {
            // A missing wp is replaced by default data so its flags can be read.
            if(wp == null)
            {
                wp = new WorldPayData();
            }

            // Simulated data gets a reply from wpSimulated and no network request is made.
            if (wp.isSimulated)
            {
                return wpSimulated(packet, wp);
            }

            // An explicit setURL wins. Otherwise the URL comes from postURL using wp.isWorldNet,
            // not the isWorldNet argument.
            string url = "";
            if (!string.IsNullOrEmpty(setURL))
            {
                url = setURL;
            }
            else
            {
                url = postURL(isTest, isPASS, wp.isWorldNet);
            }

            string sendPacket = "";
            // The isWorldNet argument decides the sender. The WorldNet sender takes only the
            // packet, the timeout and wp, so the URL chosen above is not passed to it. Either
            // reply is run through PrettyXml.
            if (isWorldNet)
            {
                sendPacket = postWorldNetData(packet, timeout, wp);
            }
            else
            {
                sendPacket = postXMLData(url, packet, timeout);
            }

            return PrettyXml(sendPacket);
        }

        /// <summary>
        /// Null data yields an empty string, and WorldNet data yields the JSON completion instead
        /// of XML.
        /// </summary>
        public string worldPayCompletionXML(WorldPayData data)
        {
            if(data == null)
            {
                return "";
            }
            if(data.isWorldNet == true)
            {
                return worldNetJSONCompletion(data);
            }
            // Null fields in the caller's data are filled in place with "" or "0.00", so the
            // caller's object is changed by this call.
            if (data.ticketNumber == null)
            {
                data.ticketNumber = "";
            }
            if (data.referenceNumber == null)
            {
                data.referenceNumber = "";
            }
            if (data.cardData == null)
            {
                data.cardData = "";
            }
            if (data.terminalID == null)
            {
                data.terminalID = "";
            }
            if (data.amount == null)
            {
                data.amount = "0.00";
            }
            if (data.accountID == null)
            {
                data.accountID = "";
            }
            if (data.accountToken == null)
            {
                data.accountToken = "";
            }
            if (data.acceptorID == null)
            {
                data.acceptorID = "";
            }
            if (data.transactionID == null)
            {
                data.transactionID = "";
            }
            if (data.originalAmount == null)
            {
                data.originalAmount = "0.00";
            }
            if (data.salesTax == null)
            {
                data.salesTax = "0.00";
            }
            if (data.tip == null)
            {
                data.tip = "0.00";
            }
            if (data.cashBack == null)
            {
                data.cashBack = "0.00";
            }
            try
            {
                // Only a parsable amount is reformatted to two decimals, e.g. "7.5" becomes
                // "7.50". Anything else is left as it is.
                data.amount = String.Format("{0:F2}", decimal.Parse(data.amount)); 
            }
            catch
            {

            }
            StringBuilder sb = new StringBuilder();
            // The root element follows the type: return, either reversal, and void each have their
            // own element, and every other type uses the completion element.
            string xmlNode = "CreditCardAuthorizationCompletion";
            if(data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_RETURN)
            {
                xmlNode = "CreditCardReturn";
            }
            if(data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_PARTIAL ||
                data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_FULL)
            {
                xmlNode = "CreditCardReversal";
            }

            if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_VOID)
            {
                xmlNode = "CreditCardVoid";
            }

            sb.Append('<');
            sb.Append(xmlNode);
            sb.AppendLine(" xmlns=\"https://transaction.elementexpress.com\">");
            sb.AppendLine("    <Credentials>");
            sb.Append("        <AccountID>");
            sb.Append(data.accountID);
            sb.AppendLine("</AccountID>");
            sb.Append("        <AccountToken>");
            sb.Append(data.accountToken);
            sb.AppendLine("</AccountToken>");
            sb.Append("        <AcceptorID>");
            sb.Append(data.acceptorID);
            sb.AppendLine("</AcceptorID>");
            sb.AppendLine("    </Credentials>");
            sb.AppendLine("    <Application>");
            sb.Append("        <ApplicationID>");
            sb.Append(applicationID);
            sb.AppendLine("</ApplicationID>");
            // The isCTLS field, not the data, decides the ApplicationName line.
            if (isCTLS)
            {
                sb.AppendLine("        <ApplicationName>MilaRex CTLS Certification</ApplicationName>");
            }
            else
            {
                sb.AppendLine("        <ApplicationName>MilaRex Common L2</ApplicationName>");
            }
            sb.AppendLine("        <ApplicationVersion>1.00</ApplicationVersion>");
            sb.AppendLine("    </Application>");
            sb.AppendLine("    <Transaction>");
            // ReversalType is 1 for a full reversal and 2 for a partial one, and is left out for
            // other types.
            if(data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_FULL)
            {
                sb.AppendLine("        <ReversalType>1</ReversalType>");
            }
            if (data.transactionType == TRANSACTION_TYPE.TRANSACTION_TYPE_REVERSAL_PARTIAL)
            {
                sb.AppendLine("        <ReversalType>2</ReversalType>");
            }
            sb.Append("        <TransactionID>");
            sb.Append(data.transactionID);
            sb.AppendLine("</TransactionID>");
            sb.Append("        <TransactionAmount>");
            sb.Append(amountWithPoint(data.amount));
            sb.AppendLine("</TransactionAmount>");
            sb.Append("        <OriginalAuthorizedAmount>");
            sb.Append(data.originalAmount);
            sb.AppendLine("</OriginalAuthorizedAmount>");
            sb.Append("        <SalesTaxAmount>");
            sb.Append(data.salesTax);
            sb.AppendLine("</SalesTaxAmount>");
            sb.Append("        <TipAmount>");
            sb.Append(data.tip);
            sb.AppendLine("</TipAmount>");
            sb.Append("        <CashBackAmount>");
            sb.Append(data.cashBack);
            sb.AppendLine("</CashBackAmount>");            
            sb.Append("        <ReferenceNumber>");
            // The reference number and ticket number are generated when empty and written back
            // into data, so a later message built from the same data reuses them. The ticket
            // number is a random 100000 to 999998.
            if (data.referenceNumber == null || data.referenceNumber.Length == 0)
            {
                Random rd = new Random();
                data.referenceNumber = rd.Next(10000000, 99999999).ToString() + rd.Next(10000000, 99999999).ToString();
            }
            sb.Append(data.referenceNumber);
            sb.AppendLine("</ReferenceNumber>");
            sb.Append("        <TicketNumber>");
            if (data.ticketNumber == null || data.ticketNumber.Length == 0)
            {
                Random rd = new Random();
                data.ticketNumber = rd.Next(100000, 999999).ToString();
            }
            sb.Append(data.ticketNumber);
            sb.AppendLine("</TicketNumber>");
            sb.Append("        <MarketCode>");
            sb.Append((int)data.marketCode);
            sb.AppendLine("</MarketCode>");
            // The flag is the reverse of declinePartial: true writes 0, false writes 1.
            if(data.declinePartial == true)
            {
                sb.AppendLine("        <PartialApprovedFlag>0</PartialApprovedFlag>");
            }
            else
            {
                sb.AppendLine("        <PartialApprovedFlag>1</PartialApprovedFlag>");
            }
            // Duplicate flags are written only when set; otherwise the element is left out
            // entirely.
            if(data.duplicateCheckDisable == true)
            {
                sb.AppendLine("        <DuplicateCheckDisableFlag>1</DuplicateCheckDisableFlag>");
            }
            if (data.duplicateOverride == true)
            {
                sb.AppendLine("        <DuplicateOverrideFlag>1</DuplicateOverrideFlag>");
            }
            sb.AppendLine("        <PaymentType>0</PaymentType>");
            sb.AppendLine("        <SubmissionType>0</SubmissionType>");
            sb.AppendLine("    </Transaction>");
            sb.AppendLine("    <Terminal>");
            sb.Append("        <TerminalID>");
            // An empty terminal ID becomes "0001". A null one was already turned into "" above.
            if (data.terminalID == null || data.terminalID.Length == 0)
            {
                data.terminalID = "0001";
            }
            sb.Append(data.terminalID);
            sb.AppendLine("</TerminalID>");
            sb.Append("        <TerminalType>");
            sb.Append((int)data.terminalType);
            sb.AppendLine("</TerminalType>");
            sb.Append("        <TerminalCapabilityCode>");
            sb.Append((int)data.terminalCapabilityCode);
            sb.AppendLine("</TerminalCapabilityCode>");
            sb.Append("        <TerminalEnvironmentCode>");
            // enableCTLS overrides the data's environment code with 2, and further down its card
            // input code with 7.
            if (data.enableCTLS == true)
            {
                sb.Append((int)2);
            }
            else
            {
                sb.Append((int)data.terminalEnvironmentCode);
            }
            sb.AppendLine("</TerminalEnvironmentCode>");
            sb.Append("        <CardPresentCode>");
            sb.Append((int)data.cardPresentCode);
            sb.AppendLine("</CardPresentCode>");
            sb.AppendLine("        <CVVPresenceCode>0</CVVPresenceCode>");
            sb.Append("        <CardInputCode>");
            if (data.enableCTLS == true)
            {
                sb.Append((int)7);
            }
            else
            {
                sb.Append((int)data.cardInputCode);
            }
            sb.AppendLine("</CardInputCode>");
            sb.Append("        <CardholderPresentCode>");
            sb.Append((int)data.cardHolderPresent);
            sb.AppendLine("</CardholderPresentCode>");
            sb.AppendLine("        <MotoECICode>1</MotoECICode>");
            sb.AppendLine("    </Terminal>");
            sb.Append("</");
            sb.Append(xmlNode);
            sb.AppendLine(">");
            return sb.ToString();
        }

        /// <summary>
        /// Converts xml reponse to name-value pair reponse. 
        /// </summary>
        /// <param name="xml">xml response</param>
        /// <returns></returns>
        public static string xmlToNVP(string xml)
        {
            // XDocument.Parse throws on text that is not well-formed XML, so callers must pass a
            // full document.
            XDocument doc = XDocument.Parse(xml);
            Dictionary<string, string> nvp = new Dictionary<string, string>();

            // Only leaf elements are kept, keyed by local name without namespace. For repeated
            // names the first non-empty value wins: <A/> then <A>5</A> gives A=5, while <A>1</A>
            // then <A>2</A> gives A=1.
            foreach (var element in doc.Descendants().Where(p => !p.HasElements))
            {
                string key = element.Name.LocalName;
                if (nvp.ContainsKey(key))
                {
                    if (string.IsNullOrEmpty(nvp[key]) && !string.IsNullOrEmpty(element.Value))
                    {
                        nvp.Remove(key);
                    }
                }
                if (!nvp.ContainsKey(key))
                {
                    nvp.Add(key, element.Value);
                }
            }
            
            StringBuilder result = new StringBuilder();

            // Keys and values are joined as given, with no escaping, so an '&' or '=' inside a
            // value ends up in the output as it is.
            foreach (var item in nvp)
            {
                result.Append(item.Key);
                result.Append('=');
                result.Append(item.Value);
                result.Append('&');
            }
            // The trailing '&' is removed, so pairs A=1 and B=2 give "A=1&B=2". No leaf elements
            // gives an empty string.
            if(result.Length > 1)
            {
                return result.ToString().Substring(0, result.ToString().Length - 1);
            }
            return "";
        }

        #endregion
    }
}
