using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation
{
    /// <summary> Interface for validating items that are used for environment scan.</summary>
    public interface IScanItemValidator
    {
        /// <summary>
        /// This untyped overload accepts any object; the generic interface adds a typed overload
        /// alongside it.
        /// </summary>
        List<LimitationData> Validate(object item);
    }

    /// <summary> Interface for validating scan items of type Mail/Drive/Site/etc.</summary>
    public interface IScanItemValidator<T>: IScanItemValidator
    {
        /// <summary>
        /// Returns a list of limitations for the item; the None state exists for items that have no
        /// limitation.
        /// </summary>
        List<LimitationData> Validate(T item);
    }

    /// <summary> Reasons why items are limited during scan.</summary>
    public enum LimitationState
    {
        /// <summary>
        /// Values are grouped in bands: 0 is none, 10 to 12 cover structural issues, 100 is
        /// permissions and 1000 is invalid. The EnumMember names fix the serialized text, so
        /// renaming a member does not change stored or wire values.
        /// </summary>
        [EnumMember(Value = "None")]
        None = 0,
        [EnumMember(Value = "Naming")]
        Naming = 10,
        [EnumMember(Value = "Parents")]
        Parents = 11,
        [EnumMember(Value = "UnknownSize")]
        UnknownSize = 12,
        [EnumMember(Value = "Permissions")]
        Permissions = 100,
        [EnumMember(Value = "Invalid")]
        Invalid = 1000,
    }
}
