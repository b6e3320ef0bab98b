/*
 * Declares a synchronous fetch of domain items, an ItemsObtained event, and a function that turns
 * a result into a message.
 */
using MelveVia.Migrate.Common.MigrationReadiness;
using System;

namespace MelveVia.Migrate.Migration.Core.DomainItems
{
	public interface IDomainItemsCollector
	{
		DomainItemsResult GetDomainItems();

		event EventHandler<ItemsObtainedEventArgs> ItemsObtained;

		Func<DomainItemsResult, string> FormatResultMessageFunc { get; }
	}
}
