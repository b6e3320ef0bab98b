namespace MelveVia.Migrate.Migration.Oracle.Communications.Models.Wrappers
{

using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Generates json response with the whole list of uris and diplay names of
/// addressbook contacts.
/// </summary>
public class RestResponseWrapper {

	public static string GenerateResponseJSON(IEnumerable<string> uris)
	{
		// displayname is the element's zero-based position as text, so ["a","b"] gives "0" and
		// "1". Null uris leaves addressbook null.
		var wrapper = new AddressBookListResponse() {
			addressbook = uris?.Select((uri, displayname) => new AddressBookItem()
				{
					uri = uri,
					displayname = displayname.ToString()
				}).ToArray(),
		};
		return StringLookup.ResolveString(-633697129) + 
			JsonConvert.SerializeObject(wrapper);
	}
}
}
