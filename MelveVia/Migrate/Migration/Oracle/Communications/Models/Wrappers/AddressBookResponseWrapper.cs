namespace MelveVia.Migrate.Migration.Oracle.Communications.Models.Wrappers
{

using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Generates json response with the whole list of uris and total amount of addressbook
/// contacts.
/// </summary>
public class AddressBookResponseWrapper {

	public static string GenerateResponseJSON(IEnumerable<string> uris, int totalResults)
	{
		// totalResults comes from the argument, not from uris; null uris gives null entry with the
		// count still set.
		var wrapper = new AddressBookResponse
		{
			entry = uris?.Select(uri => new AddressBookEntry()
			{
				uri = uri
			}).ToArray(),
			totalResults = totalResults.ToString()
		};
		return StringLookup.ResolveString(-633697129) +
			JsonConvert.SerializeObject(wrapper);
	}
}
}
