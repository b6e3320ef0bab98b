/*
 * Attribute with no members that AttributeUsage limits to properties only.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace MelveVia.Migrate.Migration.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ExcludeFromChangeCaptureAttribute : Attribute
    {
    }
}
