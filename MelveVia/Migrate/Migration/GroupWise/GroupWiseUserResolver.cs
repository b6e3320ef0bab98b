/*
 * Resolves a GroupWise address to the address of a known user in the target domain. GetDelegate
 * looks the address up through LocateUserConfiguration, which tries
 * configuration.LocateUserFromObjectRef first and UserCache second. On a match it builds the
 * result from the user's ImportName and the configured ImportDomain.
 */
using System;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.GroupWise
{
    public class GroupWiseUserResolver
    {
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GroupWiseUserResolver");

        /// <summary>
        /// Returns true and sets resolvedAddress only when a user is found. For a null or empty
        /// address, no match or an exception, it returns false and leaves resolvedAddress as it was
        /// passed in.
        /// </summary>
        public static bool GetDelegate( Configuration configuration, string address, ref string resolvedAddress )
        {
            try
            {
                bool resolved = false;

                if( !string.IsNullOrEmpty( address ) )
                {
                    UserConfiguration userConfiguration = null;

                    // For an address that passes IsValidEmail, only the part returned by
                    // GetEmailNamePart is looked up. Any other text is looked up as given.
                    if( Common.StringUtil.IsValidEmail( address ) )
                    {
                        userConfiguration =
                            LocateUserConfiguration( configuration, Common.StringUtil.GetEmailNamePart( address ) );
                    }
                    else
                    {
                        userConfiguration = LocateUserConfiguration( configuration, address );
                    }
                    
                    if( userConfiguration != null )
                    {
                        resolved = true;
                        resolvedAddress = EmailAddressUtil.GetEmail( userConfiguration.ImportName, configuration.ImportDomain );
                    }
                }

                return resolved;
            }
            catch( Exception ex )
            {
                _logger.Warn( ex, "[System] Error resolving GroupWise user: {ExMessage}", ex.Message );
                return false;
            }
        }

        private static UserConfiguration LocateUserConfiguration( Migration.Core.Configuration configuration, string address )
        {
            // UserCache is consulted only when the configuration lookup returns null.
            var userConfiguration = configuration.LocateUserFromObjectRef(address, false);
            if (userConfiguration == null)
            {
                userConfiguration = UserCache.LocateUserFromObjectRef(address, false);
            }
            return userConfiguration;
        }
    }
}
