/*
 * Pairs the Result lists from OneDriveUserCollection and OneDriveGroupCollection, so user and
 * group records travel together; both lists stay null until assigned.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint
{
    public class DeploymentUserGroupMap
    {
        #region properties

        public List<OneDriveUserCollection.Result> UserCollection { get; set; }
        public List<OneDriveGroupCollection.Result> GroupCollection { get; set; }

        #endregion
    }
}
