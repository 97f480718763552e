/*
 * Private nested holder in MilaRex_pin: function byte, length bounds, two strings, signature.
 */
namespace GardaTia
{
	public partial class MilaRex_pin {
		private class SecureMessage {
			public byte function;
			public int minLen;
			public int maxLen;
			public string line1;
			public string line2;
			public byte[] signature;
		}
	}
}
