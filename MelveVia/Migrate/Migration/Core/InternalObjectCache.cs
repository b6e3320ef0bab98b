/*
 * A persistable name/value entry built on InternalBase. The named constructor forwards the name to
 * the base as its second argument and gives the entry a new GUID string as its Id. The no-argument
 * constructor sets no Id.
 */
using MelveVia.Migrate.Common;
using NLog;
using System;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalObjectCache : InternalBase
    {
        private string value = string.Empty;

        public InternalObjectCache() : base()
        {
        }

        public InternalObjectCache(Configuration configuration, string name) : base(configuration, name, null)
        {
            this.Id = Guid.NewGuid().ToString();
        }

        [LongText(true)]
        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                // Here the parameter value shadows the field, so this.value is needed to store it.
                // In the getter, value can only mean the field.
                this.value = value;
            }
        }
    }
}
