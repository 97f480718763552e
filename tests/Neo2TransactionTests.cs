using System;
using System.Globalization;
using System.Threading;
using GardaTia;
using Xunit;

namespace Security.Tests
{
    /// <summary>Transactions on a reader opened on a serial port (NEO2, VP8800): the stand-in with a card the customer presents.</summary>
    public class Neo2TransactionTests
    {
        private const string Card = "57134761739001010010D2212201114380440000005A084761739001010010";
        private const string Amount = "9f0206000000000115"; // 1.15 in minor units, as the reader is sent it

        /// <summary>Opens the reader as <paramref name="type"/>, runs the test, and checks the transaction start went to the reader.</summary>
        private static void OnSerial(StandIn reader, IDT_DEVICE_Types type, string start, Action test)
        {
            Environment.SetEnvironmentVariable("GARDATIA_COM61", reader.Tty);
            try
            {
                Assert.True(IDT_Device.useSerialPort(type, 61, 115200));
                test();
                // The expected line is the received marker, a fixed hex prefix and the start
                // command code passed by the caller.
                lock (reader.Log) Assert.Contains("<- 5669564f746563683200" + start, reader.Log.ToString());
            }
            finally
            {
                // Runs even on failure, so no device stays open for later tests.
                Profile.closeAllDevices();
            }
        }

        /// <summary>Runs the test with a comma as the decimal mark, as on a German system.</summary>
        internal static void WithCommaDecimals(Action test)
        {
            CultureInfo was = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 1.15 prints as "1,15". The tests still expect the bytes for 115 minor
            // units, so the amount encoding must not depend on culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { test(); }
            finally { Thread.CurrentThread.CurrentCulture = was; }
        }

        [Fact]
        public void EmvTransactionIsSentAndItsResultReachesTheCallback()
        {
            using (var reader = new StandIn("-card:" + Card))
            {
                var result = new ManualResetEventSlim();
                // Reacts only to transaction data reported for the NEO2 type; other states are
                // ignored.
                IDT_Device.setCallbackIP((type, state, data, card, emv, rc, ident) => { if (state == DeviceState.TransactionData && type == IDT_DEVICE_Types.IDT_DEVICE_NEO2) result.Set(); }, "");
                OnSerial(reader, IDT_DEVICE_Types.IDT_DEVICE_NEO2, "6010", () => WithCommaDecimals(() => // the EMV start
                {
                    Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, IDT_Device.SharedController.emv_startTransaction(1.15, 0, 2, 0, 30, null, false));
                    Assert.True(result.Wait(10000), "no transaction result");
                }));
                lock (reader.Log) Assert.Contains(Amount, reader.Log.ToString());
            }
        }

        [Fact]
        public void Vp8800TapReachesTheCallbackDecoded()
        {
            using (var reader = new StandIn("-card:C1" + Card)) // attribute byte, then the card's TLV
            {
                IDTTransactionData tap = null;
                string tags = null; // read in the callback: the SDK clears the data after it
                var result = new ManualResetEventSlim();
                // tap keeps the object, but its tags are copied to a hex string here, before the
                // callback returns.
                IDT_Device.setCallbackIP((type, state, data, card, emv, rc, ident) => { if (state == DeviceState.TransactionData) { tap = card; tags = Common.getHexStringFromBytes(card.emv_unencryptedTags); result.Set(); } }, "");
                OnSerial(reader, IDT_DEVICE_Types.IDT_DEVICE_VP8800, "0205", () => WithCommaDecimals(() =>
                {
                    Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, IDT_Device.SharedController.ctls_startTransaction(1.15, 0, 2, 0, 30, null, false));
                    Assert.True(result.Wait(10000), "no transaction result");
                }));
                lock (reader.Log) Assert.Contains(Amount, reader.Log.ToString());
                Assert.Equal(EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA, tap.Event);
                Assert.Equal(1, tap.isCTLS);
                // ToUpper makes the comparison independent of the case used by the hex helper.
                Assert.Equal(Card, tags.ToUpper());
            }
        }

        [Fact]
        public void WorldPaySimulatedSaleReportsToTheCallerCallback()
        {
            using (var reader = new StandIn("-card:" + Card))
            {
                var done = new ManualResetEventSlim();
                string response = null;
                IDT_Device.setCallbackIP((type, state, data, card, emv, rc, ident) => { }, "");
                // A static flag, so it is reset in finally to keep later tests on the default.
                WorldPay.bypassNetworkChecking = true;
                try
                {
                    OnSerial(reader, IDT_DEVICE_Types.IDT_DEVICE_NEO2, "6010", () => // the EMV start
                    {
                        // A simulated test sale. Unlike the others, it does not run under the
                        // comma-decimal culture.
                        var sale = new WorldPay.WorldPayData { isTest = true, isSimulated = true, amount = "1.00", timeout = 30 };
                        WorldPay.WorldPayCallback callback = (type, xml, rc, emv, ident) => { response = xml; done.Set(); };
                        Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, new WorldPay().executeTransaction(sale, callback, false));
                        Assert.True(done.Wait(10000), "no sale result");
                        Assert.NotNull(response);
                    });
                }
                finally
                {
                    WorldPay.bypassNetworkChecking = false;
                }
            }
        }
    }
}
