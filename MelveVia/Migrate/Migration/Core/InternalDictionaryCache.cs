/*
 * Keeps a string-to-string dictionary as one persisted record under the fixed Guid.Empty id. It
 * creates its database accessor lazily on the first Load or Save, and Clear reaches storage only
 * once one of those has run.
 */
using NLog;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalDictionaryCache : InternalBase
    {
        /// <summary>
        /// The name plus a trailing underscore fills the base's second argument, the slot
        /// InternalDocument uses for a user id.
        /// </summary>
        public InternalDictionaryCache(Configuration configuration, string name)
        : base(configuration, name + "_")
        {
            Id = Guid.Empty.ToString();
        }

        [LongText(true)]
        public Dictionary<string, string> Items { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Reads the single record stored under the Guid.Empty id into this instance and returns
        /// the accessor's result.
        /// </summary>
        public virtual bool Load()
        {
            if(_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }

            return this._dbAccess.Load(this, Guid.Empty.ToString());
        }

        public override bool Save()
        {
            if(_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }

            return this._dbAccess.Save(this, true);
        }

        /// <summary>
        /// Clear does nothing before Load or Save has created an accessor, and it does not empty
        /// Items in memory.
        /// </summary>
        public void Clear()
        {
            if(_dbAccess != null)
            {
                _dbAccess.Clear();
            }
        }
    }
}
