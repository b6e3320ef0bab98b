/*
 * Attribute carrying one description string. Equality and hashing use only Description, and
 * IsDefaultAttribute is true when the instance equals Default.
 */
namespace MelveVia.Migrate.Migration.Core.Attributes;

public class UserTypeDescriptionAttribute : Attribute
{
    private string _description;

    public UserTypeDescriptionAttribute() : this(string.Empty)
    {
    }

    public UserTypeDescriptionAttribute(string description)
    {
        DescriptionValue = description;
    }

    /// <summary>
    /// Built with the parameterless constructor, so its description is the empty string.
    /// </summary>
    public static readonly UserTypeDescriptionAttribute Default = new();

    public virtual string Description => DescriptionValue;

    protected string DescriptionValue
    {
        get => _description;
        set => _description = value;
    }

    public override bool Equals(object obj)
    {
        if (obj == this) return true;

        UserTypeDescriptionAttribute other = obj as UserTypeDescriptionAttribute;

        return other != null && other.Description.Equals(Description);
    }

    public override int GetHashCode()
    {
        // A null description hashes the same as the empty string.
        return (Description ?? string.Empty).GetHashCode();
    }

    public override bool IsDefaultAttribute()
    {
        return Equals(Default);
    }
}
