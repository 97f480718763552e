/*
 * Enum with two values: SDK as zero and APP as one.
 */
namespace GardaTia
{
	public enum ADF_TYPE
	{
		ADF_TYPE_SDK = 0x00,
		ADF_TYPE_APP = 0x01,
	}
}
