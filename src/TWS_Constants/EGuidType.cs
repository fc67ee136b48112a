/*
 * Kinds of object a guid names; they are stored as integers, so reordering members changes what
 * stored values mean.
 */
namespace TWS_Constants
{
	public enum EGuidType
	{
		PhoneQueue,
		Application,
		Directory,
		ContactsList,
	}
}
