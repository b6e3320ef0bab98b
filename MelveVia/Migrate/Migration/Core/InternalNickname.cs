/*
 * A nickname value whose constructor gives each instance a new GUID string as its Id. Its
 * ExtraInfo is fixed: reading it returns an empty string, and any assignment throws
 * NotSupportedException.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalNickname : InternalValueBase, IBasicInternalItem
    {
        public InternalNickname(Configuration configuration) : base(configuration, null)
        {
            this.Id = System.Guid.NewGuid().ToString();
        }

        [NotPersistable]
        public string ExtraInfo
        {
            get
            {
                return string.Empty;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }
    }
}
