/*
 * Creates a value item under a fresh GUID Id and exposes an ExtraInfo that reads as empty and
 * throws NotSupportedException on assignment.
 */
using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;
public class InternalPopSettings : InternalValueBase, IBasicInternalItem
{
    public InternalPopSettings(Configuration configuration)
        : base(configuration)
    {
        Id = Guid.NewGuid().ToString();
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
            throw new NotSupportedException("ExtraInfo");
        }
    }
}
