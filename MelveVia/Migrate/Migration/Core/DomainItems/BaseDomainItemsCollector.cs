using System;
using System.Runtime.CompilerServices;
using System.Threading;
using MelveVia.Migrate.Common.MigrationReadiness;

namespace MelveVia.Migrate.Migration.Core.DomainItems;

/// <summary>
/// Provides a base implementation for domain items collectors, centralizing common execution,
/// error handling, and event notification logic.
/// </summary>
/// <remarks>This class implements the template method pattern, defining the overall collection
/// workflow while delegating service-specific retrieval and formatting to derived classes. Event
/// subscription is made thread safe with lock-free compare-and-exchange updates, and the handler
/// is read with a volatile read before it is raised.</remarks>
public abstract class BaseDomainItemsCollector : IDomainItemsCollector
{
	protected readonly Configuration _configuration;
	protected readonly CancellationToken _token;
	protected const string SYSTEM = "SYSTEM";
	private EventHandler<ItemsObtainedEventArgs>? _itemsObtainedHandler;

	protected BaseDomainItemsCollector(
		Configuration configuration,
		CancellationToken token)
	{
		_configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
		_token = token;
	}

	public event EventHandler<ItemsObtainedEventArgs>? ItemsObtained
	{
		// The compare-exchange loop retries when another thread changed the handler between read
		// and write, so no subscription is lost.
		add
		{
			EventHandler<ItemsObtainedEventArgs>? currentHandler, newHandler;
			do
			{
				currentHandler = _itemsObtainedHandler;
				newHandler = (EventHandler<ItemsObtainedEventArgs>?)Delegate.Combine(
					currentHandler,
					value);
			}
			while (Interlocked.CompareExchange(ref _itemsObtainedHandler, newHandler, currentHandler) != currentHandler);
		}
		remove
		{
			EventHandler<ItemsObtainedEventArgs>? currentHandler, newHandler;
			do
			{
				currentHandler = _itemsObtainedHandler;
				newHandler = (EventHandler<ItemsObtainedEventArgs>?)Delegate.Remove(
					currentHandler,
					value);
			}
			while (Interlocked.CompareExchange(ref _itemsObtainedHandler, newHandler, currentHandler) != currentHandler);
		}
	}

	public DomainItemsResult GetDomainItems()
	{
		try
		{
			// Errors are logged by the derived collector and then rethrown unchanged to the
			// caller.
			return ObtainDomainItems();
		}
		catch (Exception ex)
		{
			LogError(ex, "Error getting domain items");
			throw;
		}
	}

	public Func<DomainItemsResult, string> FormatResultMessageFunc => FormatResultMessage;

	protected abstract DomainItemsResult ObtainDomainItems();

	protected abstract void LogError(Exception ex, string message);

	protected abstract string FormatResultMessage(DomainItemsResult domainItems);

	protected void FireItemsObtainedEvent(long usersCount)
	{
		FireItemsObtainedEvent(usersCount, 0, 0);
	}

	protected void FireItemsObtainedEvent(long usersCount, long groupsCount)
	{
		FireItemsObtainedEvent(usersCount, groupsCount, 0);
	}

	protected void FireItemsObtainedEvent(long usersCount, long groupsCount, long groupMembersCount)
	{
		var eventArgs = new ItemsObtainedEventArgs
		{
			UsersObtained = usersCount,
			GroupsObtained = groupsCount,
			GroupMembersObtained = groupMembersCount
		};

		FireEvent(eventArgs, this, ref _itemsObtainedHandler);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private void FireEvent<TEventArgs>(TEventArgs args, object? sender, ref EventHandler<TEventArgs>? eventField)
	{
		// Reading the handler once into a local keeps an unsubscribe on another thread from
		// turning it null between the check and the call.
		var handler = Volatile.Read(ref eventField);
		handler?.Invoke(sender, args);
	}
}

public class ItemsObtainedEventArgs
{
	public long UsersObtained { get; set; }
	public long GroupsObtained { get; set; }
	public long GroupMembersObtained { get; set; }
}
