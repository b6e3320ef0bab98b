/*
 * Maps object-reference tokens, lowercased, to user configurations through static state. The map
 * is built from AllUsers on the first lookup and is never rebuilt after that.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
	public class UserCache
	{
		static List<UserConfiguration> _allUsers = new List<UserConfiguration>();
		public static List<UserConfiguration> AllUsers
		{
			get { return _allUsers; }
			// Assigning a new list after the first lookup does not change lookup results, because
			// the map has already been built.
			set { _allUsers = value; }
		}

		static Dictionary<string, UserConfiguration> _userCache = null;

		public static UserConfiguration LocateUserFromObjectRef(string userObjectRef, bool useEmailNamePart = false)
		{
			if (userObjectRef == null)
				return null;

			if (_userCache == null)
				CreateCache();

			userObjectRef = userObjectRef.ToLowerInvariant();
			if (_userCache.ContainsKey(userObjectRef))
				return _userCache[userObjectRef];
      else
      {
        if (useEmailNamePart)
        {
          // With user name part only!
          var userNamePart = StringUtil.GetEmailNamePart(userObjectRef);
          // The fallback key comes from the already lowercased ref. It matches only when some
          // user's ObjectRef contained that bare token.
          if (_userCache.ContainsKey(userNamePart))
            return _userCache[userNamePart];
        }
      }
			return null;
		}

		static void CreateCache()
		{
			var cache = new Dictionary<string, UserConfiguration>();
			if (_allUsers != null)
			{
				foreach (UserConfiguration user in _allUsers)
				{
					if (!string.IsNullOrEmpty(user.ObjectRef))
					{
						string[] splitted = user.ObjectRef.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
						foreach (string item in splitted)
						{
							// When two users share a token, the user that comes first in AllUsers
							// keeps it.
							if (!cache.ContainsKey(item.ToLowerInvariant()))
								cache.Add(item.ToLowerInvariant(), user);
						}
					}
				}
			}
			// The dictionary is published only after it is fully filled, so a reader never sees a
			// partly built map.
			System.Threading.Volatile.Write(ref _userCache, cache);
		}
	}
}
