/*
 * Value type holding three integer fields: type, address and size.
 */
namespace GardaTia
{
	public struct ADF_Info
	{
		public int type;
		public int address;
		public int size;
	}
}
