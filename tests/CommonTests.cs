/*
 * Checks frame building and status decoding in Common. grsiP2Command frames end with a CRC that
 * covers all the bytes before it; requests store it low byte first and responses high byte first.
 * makeCommand passes frames with the ViVOtech2 header through unchanged and wraps other bytes, and
 * getIDGError turns a non-zero status byte into a RETURN_CODE.
 */
using GardaTia;
using Xunit;

namespace Security.Tests
{
    public class CommonTests
    {
        [Fact]
        public void RequestFrameCarriesCrcLowByteFirst()
        {
            // the 29 00 request the comm layer sends as a hard-coded handshake
            byte[] frame = Common.grsiP2Command(0x29, 0x00);
            Assert.Equal("5669564f74656368320029000000dea0", Common.getHexStringFromBytes(frame));
        }

        [Fact]
        public void ResponseFrameCarriesCrcHighByteFirst()
        {
            byte[] frame = Common.grsiP2Command(0xF0, 0x00, null, true);
            Assert.Equal("5669564f746563683200f0000000fbaa", Common.getHexStringFromBytes(frame));
            // CalculateCRC is given every byte but the final two, so recomputing it here shows
            // that the last two bytes are the checksum of the rest of the frame.
            ushort crc = Common.CalculateCRC(frame, frame.Length - 2);
            Assert.Equal((byte)(crc >> 8), frame[frame.Length - 2]);
            Assert.Equal((byte)(crc & 0xFF), frame[frame.Length - 1]);
        }

        [Fact]
        public void MakeCommandPassesViVOtech2FramesAndWrapsOthersAsNGA()
        {
            byte[] vivo = Common.getByteArray("5669564f746563683200120100007b0d");
            Assert.Equal(vivo, Common.makeCommand(vivo));
            Assert.Equal("0204000657465047f303", Common.getHexStringFromBytes(Common.makeCommand(Common.getByteArray("06574650"))));
        }

        [Fact]
        public void NonZeroStatusMapsToP2ReturnCode()
        {
            Assert.Equal(RETURN_CODE.RETURN_CODE_P2_CRC_ERROR, Common.getIDGError(0x00, 0x04, 0x29));
            Assert.Equal(RETURN_CODE.RETURN_CODE_P2_DATA_DOES_NOT_EXIST, Common.getIDGError(0x00, 0x60));
        }
    }
}
