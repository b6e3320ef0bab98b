/*
 * NLog value formatter that, for normal captures, writes strings and chars verbatim and writes
 * nothing for null, delegating every other value to a parent formatter. SetSafeAsSerialize turns
 * this shortcut off so that all values go to the parent. When no parent is given, the nested
 * ValueFormatter is used.
 */
using NLog;

#region namespaces

using MelveVia.Migrate.Common;
using NLog.MessageTemplates;
using NLog.Targets.Wrappers;
using System;
using System.Text;

#endregion

namespace MelveVia.Migrate.Migration.Core;

internal sealed class SafeValueFormatter(IValueFormatter parent = null) : IValueFormatter
{
    readonly IValueFormatter _parent = parent ?? new ValueFormatter();
    bool _safeAsSerialize = false;

    public bool FormatValue(
        object value,
        string format,
        CaptureType captureType,
        IFormatProvider formatProvider,
        StringBuilder builder)
    {
        // Convert.GetTypeCode returns Empty for null, so null appends nothing. Numbers, dates and
        // other types fall through to the parent, as do Serialize and Stringify captures.
        if (!IsSafeAsSerialize() && captureType == CaptureType.Normal)
        {
            var typeCode = Convert.GetTypeCode(value);

            switch (typeCode)
            {
                case TypeCode.Char:
                    builder.Append((char)value);
                    return true;
                case TypeCode.Empty:
                    return true;
                case TypeCode.String:
                    builder.Append((string)value);
                    return true;
            }
        }

        return _parent.FormatValue(value, format, captureType, formatProvider, builder);
    }

    public bool IsSafeAsSerialize()
    {
        return _safeAsSerialize;
    }

    public void SetSafeAsSerialize(bool safeAsSerialize)
    {
        _safeAsSerialize = safeAsSerialize;
    }

    sealed class ValueFormatter : IValueFormatter
    {
        public bool FormatValue(
            object value,
            string format,
            CaptureType captureType,
            IFormatProvider formatProvider,
            StringBuilder builder)
        {
            // Null appends nothing but still reports success.
            if (value == null)
            {
                return true;
            }

            // captureType is ignored. A format string is applied only to IFormattable values; for
            // example, 3.5 with "F2" gives "3.50". Other values use Convert.ToString with the
            // provider, and the method always returns true.
            if (!string.IsNullOrEmpty(format))
            {
                if (value is IFormattable formattable)
                {
                    builder.Append(formattable.ToString(format, formatProvider));
                    return true;
                }
            }

            builder.Append(Convert.ToString(value, formatProvider));

            return true;
        }
    }
}
