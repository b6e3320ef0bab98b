using MelveVia.Migrate.Common;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core
{
	/// <summary>
	/// Micrsoft Graph Device Flow Only OAuth cache
	/// We only need to put some LongText info on to the record
	/// <see cref="MelveVia.Migrate.Common.Statics.Constants.MSGRAPH_DEVICE_OAUTH_CACHE_FILENAME"/>
	/// </summary>
	public class MicrosoftGraphDeviceFlowOAuthCache : InternalBase
	{
		/// <summary>
		/// Creates a new instance of the <see cref="MicrosoftGraphDeviceFlowOAuthCache"/> class.
		/// </summary>
		/// <param name="configuration">Configuration instance to use to get DatabaseAccess instances</param>
		public MicrosoftGraphDeviceFlowOAuthCache(Configuration configuration) : base(configuration, MelveVia.Migrate.Common.Statics.Constants.MSGRAPH_DEVICE_OAUTH_CACHE_FILENAME)
		{ }

		/// <summary>
		/// Parameterless constructor, for example for JSON deserialization. It passes no
		/// configuration to the base class.
		/// </summary>
		public MicrosoftGraphDeviceFlowOAuthCache()
		{ }

		/// <summary>
		/// Sets or gets the Device Code used internally by the device flow authentication
		/// </summary>
		[JsonProperty(PropertyName = "device_code")]
		[LongText(true)]
		public string? DeviceCode { get; set; }

		/// <summary>
		/// Sets or gets the Message used to authenticate with the MS Graph API
		/// </summary>
		public string? Message { get; set; }

		/// <summary>
		/// Sets or gets the User Code used internally by the device flow authentication
		/// </summary>
		[JsonProperty(PropertyName = "user_code")]
		public string? UserCode { get; set; }

		/// <summary>
		/// <see cref="InternalBase.Save()"/>
		/// </summary>
		public override bool Save() => base.Save(true);

		/// <summary>
		/// <see cref="InternalBase.Clear"/>
		/// </summary>
		public void Clear()
		{
			// Does nothing when no database access has been set up.
			_dbAccess?.Clear();
		}
	}
}
