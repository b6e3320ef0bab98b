using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Box;

/// <summary>
///     An error returned by the Box API.
/// </summary>
public class BoxError
{
	/// <summary>
	///     A description of the error. This is a short, human-readable summary that can help developers identify which error
	///     occurred. Error descriptions are subject to change and should not be depended upon
	/// </summary>
	[JsonProperty(PropertyName = "error")]
	public string ErrorName { get; set; }

	/// <summary>
	///     A human-readable description of the error.
	/// </summary>
	[JsonProperty(PropertyName = "error_description")]
	public string Description { get; set; }

	/// <summary>
	///     Provides a more specific reason for the error. In many cases this is specific machine-readable error code that can
	///     be used to handle specific cases in you application.
	/// </summary>
	[JsonProperty(PropertyName = "code")]
	public string Code { get; set; }

	/// <summary>
	///     A description of the error. This is a short, human-readable summary that can help developers identify which error
	///     occurred. Error descriptions are subject to change and should not be depended upon
	/// </summary>
	[JsonProperty(PropertyName = "message")]
	public string Message { get; set; }

	/// <summary>
	/// The remaining properties carry no descriptions here; they are bound by name from the error
	/// body and stay null when the service omits them.
	/// </summary>
	[JsonProperty(PropertyName = "name")]
	public string Name { get; set; }

	[JsonProperty(PropertyName = "reason")]
	public string Reason { get; set; }

	[JsonProperty(PropertyName = "type")]
	public string Type { get; set; }

	[JsonProperty(PropertyName = "help_url")]
	public string HelpUrl { get; set; }

	/// <summary>
	/// Kept so a failed call can be matched to the service's own request record when it shows up in
	/// a log.
	/// </summary>
	[JsonProperty(PropertyName = "request_id")]
	public string RequestId { get; set; }

	/// <summary>
	///     Returns a JSON representation of the Box error.
	/// </summary>
	/// <returns>A JSON representation of the Box error.</returns>
	public override string ToString()
	{
		// Null properties are left out, so only the fields the service actually returned appear in
		// the logged text.
		return JsonConvert.SerializeObject(
			this,
			new JsonSerializerSettings
			{
				NullValueHandling = NullValueHandling.Ignore
			});
	}
}
