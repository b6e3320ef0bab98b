/*
 * Fully releases COM objects through Marshal.FinalReleaseComObject, skipping null and logging any
 * failure as a warning before rethrowing it.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using ObbeNo.Localization;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.GroupWise
{
	[Obfuscation(Feature = "virtualization", Exclude = false)]
	static class ComObjectReleaseUtil
	{
		private static readonly Logger _logger = LogManager.GetLogger("GroupWiseItemExporter");

		public static void Release<T>(T obj) where T : class
		{
			try
			{
				if (obj != null)
				{
					Marshal.FinalReleaseComObject(obj);
				}
			}
			catch (Exception ex)
			{
				_logger.Warn(ex, "Error final release com object");
				// Rethrowing keeps the original stack trace for the caller.
				throw;
			}
		}

		public static void Release<T>(ref T obj) where T : class
		{
			try
			{
				if (obj != null)
				{
					Marshal.FinalReleaseComObject(obj);
					// Clearing the caller's variable stops later use of the released wrapper,
					// which would throw.
					obj = null;
				}
			}
			catch (Exception ex)
			{
				_logger.Warn(ex, "Error final release com object");
				throw;
			}
		}
	}
}
