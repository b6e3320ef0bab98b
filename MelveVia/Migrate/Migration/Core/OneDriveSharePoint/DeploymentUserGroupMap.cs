/*
 * Pairs a list of user results with a list of group results so both can be passed around together.
 * Both lists stay null until assigned.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public class DeploymentUserGroupMap
    {
        private List<OneDriveUserCollection.Result> m_userCollection;
        private List<OneDriveGroupCollection.Result> m_groupCollection;

        public List<OneDriveUserCollection.Result> UserCollection
        {
            get => m_userCollection;
            set => m_userCollection = value;
        }

        public List<OneDriveGroupCollection.Result> GroupCollection
        {
            get => m_groupCollection;
            set => m_groupCollection = value;
        }
    }
}
