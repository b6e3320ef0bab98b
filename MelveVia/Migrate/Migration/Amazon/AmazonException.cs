/*
 * Exception type for errors in the Amazon migration code, marked serializable, with the three
 * usual constructors.
 */
using System;

namespace MelveVia.Migrate.Migration.Amazon
{
	[Serializable]
	public class AmazonException : Exception
	{
		public AmazonException()
		{
		}

		public AmazonException(string message)
			: base(message)
		{
		}

		public AmazonException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
