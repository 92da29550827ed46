/*
 * Pairs a phone number string with the numbering type that describes its format.
 */
namespace Microsoft.Wireless
{
	public enum AddressType
	{
		Unknown,
		International,
		National,
		NetworkSpecific,
		Subscriber,
		Alphanumeric,
		Abbreviated
	}

	public struct PhoneAddress
	{
		public AddressType AddressType;
		public string Address;
	}
}
