/*
 * Turns id lists and property dictionaries into one-line text for log messages. The call, phone
 * and fax methods only forward to two shared formatters. Ids therefore always read as [a, b],
 * properties read as {key=value, ...}, and a null argument reads as null.
 */
using System.Collections.Generic;
using System.Linq;

namespace de.cyteren.integration.uci.net.v21.remoting.commons
{
	/// <summary>
	/// Formats ids and property dictionaries for log messages.
	/// </summary>
	public static class ToStringUtils
	{
		public static string CallIdsToString(IList<string> callIds)
		{
			return IdsToString(callIds);
		}

		public static string PhoneIdsToString(IList<string> phoneIds)
		{
			return IdsToString(phoneIds);
		}

		public static string CallPropertiesToString(IDictionary<string, object> callProperties)
		{
			return PropertiesToString(callProperties);
		}

		public static string FaxPropertiesToString(IDictionary<string, object> faxProperties)
		{
			return PropertiesToString(faxProperties);
		}

		public static string PropertiesToString(IDictionary<string, object> properties)
		{
			// Each value is joined to its key by string concatenation, so a null value prints as
			// nothing: a null state gives {id=7, state=}. An empty dictionary gives {}.
			return properties == null ? "null"
				: "{" + string.Join(", ", properties.Select(property => property.Key + "=" + property.Value)) + "}";
		}

		private static string IdsToString(IList<string> ids)
		{
			return ids == null ? "null" : "[" + string.Join(", ", ids) + "]";
		}
	}
}
