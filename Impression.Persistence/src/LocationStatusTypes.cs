/*
 * Named text values for a location's status; Default is the empty string.
 */
namespace Impression.Persistence
{
	public class LocationStatusTypes
	{
		public const string Unknown = "unknown";
		public const string Complete = "complete";
		public const string Initialized = "initialized";
		public const string Default = "";
		public const string NotAvailable = "not available";
	}
}
