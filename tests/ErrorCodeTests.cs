/*
 * Checks that errorCode.getErrorString gives the text of a defined RETURN_CODE and an empty string
 * for a value the enum does not define.
 */
using GardaTia;
using Xunit;

namespace Security.Tests
{
    public class ErrorCodeTests
    {
        [Fact]
        public void KnownCodeHasItsMessageAndUnknownCodeIsEmpty()
        {
            Assert.Equal("no reader attached", errorCode.getErrorString(RETURN_CODE.RETURN_CODE_NOT_ATTACHED));
            Assert.Equal("", errorCode.getErrorString((RETURN_CODE)0x7FFFFF));
        }
    }
}
