/*
 * One bit per ZigBee channel, where channel n is 1 shifted left by n; for example, ch11 is 0x800.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
	public enum eZigbeeChannelMasks
	{
		None				= 0,

		ch11				= 0x00000800,
		ch12				= 0x00001000,
		ch13				= 0x00002000,
		ch14				= 0x00004000,
		ch15				= 0x00008000,
		ch16				= 0x00010000,
		ch17				= 0x00020000,
		ch18				= 0x00040000,
		ch19				= 0x00080000,
		ch20				= 0x00100000,
		ch21				= 0x00200000,
		ch22				= 0x00400000,
		ch23				= 0x00800000,
		ch24				= 0x01000000,
		ch25				= 0x02000000,
		/// <summary>
		/// All is the OR of ch11 through ch25, meaning bits 11 to 25.
		/// </summary>
		All					= 0x03FFF800
	}
}
