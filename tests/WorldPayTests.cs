/*
 * Checks two WorldPay rules without a card reader: how ReceiptCTLS turns an EMV result code and
 * host reply text into an approval, and how worldPayHostedXML writes the amount.
 */
using GardaTia;
using Xunit;

namespace Security.Tests
{
    /// <summary>WorldPay's own rules, with no reader: the receipt a card result gives, the amount the host is sent.</summary>
    public class WorldPayTests
    {
        [Fact]
        public void ReceiptKeepsAnOfflineApprovalWithoutHostReply_AndAnErrorTextDeclines()
        {
            // An offline approval needs no host reply, so empty reply text must still be approved.
            var offline = new IDTTransactionData { emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED_OFFLINE };
            WorldPay.ReceiptData receipt = new WorldPay("").ReceiptCTLS(offline, "", "");
            Assert.True(receipt.isApproved);
            Assert.Equal("REASON: APPROVED OFFLINE", receipt.result);

            var swipe = new IDTTransactionData { emv_resultCode = EMV_RESULT_CODE.EMV_RESULT_CODE_MSR_SWIPE_CAPTURED };
            // A swipe whose reply carries error text must decline.
            Assert.False(new WorldPay("").ReceiptCTLS(swipe, "ERROR: Unable to connect to the remote server", "").isApproved);
        }

        [Fact]
        public void HostAmountIsWrittenWithAPointOnACommaLocale()
        {
            // Input "12,5" must appear as "12.50", with a point and two decimals, inside
            // WithCommaDecimals.
            Neo2TransactionTests.WithCommaDecimals(() =>
                Assert.Contains("<TransactionAmount>12.50</TransactionAmount>", new WorldPay("").worldPayHostedXML(new WorldPay.WorldPayData { amount = "12,5" })));
        }
    }
}
