/*
 * For each stored container suffix, deletes both the metadata and the data container, logging each
 * deletion or failure.
 */
using System;
using System.Linq;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
	/// <summary>
	/// The clean-up half: removes the metadata and data containers this manager created.
	/// </summary>
	public partial class AzureContainerHostedManager
	{
		private void DeleteContainersInt()
		{
			// Loops over a copy, so the collection can change meanwhile without breaking the
			// enumeration.
			foreach (var containerSuffix in _containerNames.ToList())
			{
				foreach (var nameFormat in new[] { Constants.Migration.Azure.CONTAINER_NAME_METADATA, Constants.Migration.Azure.CONTAINER_NAME_DATA })
				{
					var containerName = string.Format(nameFormat, containerSuffix);
					try
					{
						if (_azureServiceWrapper.CloudBlobClientWrapper.GetContainerReference(containerName).DeleteIfExists())
						{
							Logger.Debug("Container {0} deleted", containerName);
						}
					}
					catch (Exception ex)
					{
						// A failure is logged and the loop goes on, so one container cannot stop
						// the rest.
						Logger.Warn(ex, "Could not delete container {0}: {1}", containerName, ex.Message);
					}
				}
			}
		}
	}
}
