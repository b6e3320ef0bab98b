/*
 * Pairs an exception name with any value for retry errors; RetryErrorsData collects these in a
 * list that starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Common
{
	[Serializable]
	public class RetryErrorsData
	{
		public List<RetryErrorDetails> Errors { get; set; } = new List<RetryErrorDetails>();
	} // class


	[Serializable]
	public class RetryErrorDetails
	{
		public RetryErrorDetails(string exceptionName, object value)
		{
			ExceptionName = exceptionName;
			Value = value;
		}

		public string ExceptionName { get; set; }
		public object Value { get; set; }
	} // class
} // namespace
