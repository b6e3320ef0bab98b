/*
 * Creates IInternalMailMessage instances of whatever concrete type DIProvider resolves for that
 * interface. It can also set up the message's database access for a configuration and user.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;

namespace MelveVia.Migrate.Migration.Core
{
	public static class MailMessageFactory
	{
		public static IInternalMailMessage Create()
		{
			var concreteType = GetConcreteType();

			// The "as" cast yields null when the resolved type does not implement the interface,
			// and that case throws with the type's name.
			var instance = Activator.CreateInstance(concreteType) as IInternalMailMessage;

			if (instance == null)
			{
				throw new InvalidOperationException($"{concreteType} is not a {nameof(IInternalMailMessage)}");
			}
			return instance;
		}
		public static IInternalMailMessage Create(Configuration configuration, string userId)
		{
			var msg = Create();
			// InitDbAccess runs on a freshly created instance, so callers get a message that
			// already has its database access set.
			msg.InitDbAccess(configuration, userId);
			return msg;
		}

		public static Type GetConcreteType()
		{
			return DIProvider.ResolveType<IInternalMailMessage>();
		}


	}
}
