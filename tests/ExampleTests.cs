using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Security.Tests
{
    /// <summary>The README's library example against the stand-in reader.</summary>
    public class ExampleTests
    {
        [Fact]
        public async Task ExampleReadsTheReaderRunsATransactionAndEndsOnUnplug()
        {
            // The last bytes, 5A then length 08, carry the eight bytes that the tag 5A line must
            // show.
            const string card = "57134761739001010010D2212201114380440000005A084761739001010010";
            using (var reader = new StandIn("-fw:\"NEO2 Test v1.2.3\" -serial:5551234 -card:" + card))
            {
                // the customer taps 1.5 s after the transaction starts; then the reader is unplugged
                var unplug = Task.Run(() =>
                {
                    // The loop waits up to 300 × 100 ms for "card tapped" and unplugs either way.
                    for (var i = 0; i < 300 && !reader.Log.ToString().Contains("card tapped"); i++) Thread.Sleep(100);
                    Thread.Sleep(1000);
                    reader.Unplug();
                });
                var (code, output) = Run.Program(Run.Exe("examples/ReaderExample", "ReaderExample.exe"), "",
                    new Dictionary<string, string> { ["GARDATIA_COM0"] = reader.Tty }, timeoutMs: 60000);
                // Awaiting here brings any exception from the unplug task into the test.
                await unplug;

                Assert.True(code == 0, output);
                Assert.Contains("firmware version: NEO2 Test v1.2.3 (RETURN_CODE_DO_SUCCESS)", output);
                Assert.Contains("serial number: 5551234 (RETURN_CODE_DO_SUCCESS)", output);
                Assert.Contains("callback: TransactionData", output);
                // The card data is compared in lower case, as the output prints it.
                Assert.Contains("card data (status 00): " + card.ToLower(), output);
                Assert.Contains("tag 5A = 4761739001010010", output);
                Assert.Contains("callback: Disconnected", output);
            }
        }
    }
}
