/*
 * Two encoding choices for a stored value: none, or Base64.
 */
namespace Impression.Persistence
{
	public enum EncodingTypes
	{
		None,
		Base64
	}
}
