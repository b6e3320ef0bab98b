using System;

namespace MelveVia.Migrate.Migration.Amazon
{
	/// <summary>
	/// Thrown when a downloaded object's checksum does not match the one the bucket returned.
	/// </summary>
	[Serializable]
	public class ResourceException : Exception
	{
		public ResourceException(string message)
			: base(message)
		{
		}
	}
}
