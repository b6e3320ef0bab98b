/*
 * Describes a platform's group for display with a description, a product group name, a route
 * string and a list of platform ids. SortOrder turns the product group into a rank. Equality and
 * hashing use only the three strings, so comparing with Default, whose strings are all empty, lets
 * IsDefaultAttribute spot an attribute with no settings.
 */
namespace MelveVia.Migrate.Migration.Core.Attributes;

public class PlatformGroupAttribute : Attribute
{
    public const string CLOUD_PLATFORM = "Cloud Platforms";
    public const string ARCHIVE_PLATFORM = "Archives";
    public const string FILE_PLATFORM = "File Platforms";
    public const string LEGACY_PLATFORM = "Legacy Platforms";
    public const string TEST_PLATFORMS = "Test Platforms";

    /// <summary>
    /// Shared all-empty instance that IsDefaultAttribute compares against.
    /// </summary>
    public static readonly PlatformGroupAttribute Default = new();

    private int[] _platformIds;
    private string _description;
    private string _productGroup;
    private string _platformRoute;

    public PlatformGroupAttribute() : this(string.Empty, string.Empty, string.Empty, [])
    {
    }

    public PlatformGroupAttribute(string name, string category, string detailsAttributeId,
        params int[] sortids)
    {
        DescriptionValue = name;
        ProductGroupValue = category;
        PlatformRouteValue = detailsAttributeId;
        PlatformIds = sortids;
    }

    public virtual string Description => DescriptionValue;

    public int[] PlatformIds
    {
        get => _platformIds;
        set => _platformIds = value;
    }

    protected string DescriptionValue
    {
        get => _description;
        set => _description = value;
    }

    public virtual string ProductGroup => ProductGroupValue;

    protected string ProductGroupValue
    {
        get => _productGroup;
        set => _productGroup = value;
    }

    public virtual string PlatformRoute => PlatformRouteValue;

    protected string PlatformRouteValue
    {
        get => _platformRoute;
        set => _platformRoute = value;
    }

    /// <summary>
    /// Ranks the known groups 0 to 4 in the order of the constants. Any other group, including an
    /// empty one, also ranks 0 and so sorts with the cloud platforms.
    /// </summary>
    public int SortOrder
    {
        get
        {
            switch (ProductGroup)
            {
                case PlatformGroupAttribute.CLOUD_PLATFORM:
                    return 0;
                case PlatformGroupAttribute.ARCHIVE_PLATFORM:
                    return 1;
                case PlatformGroupAttribute.FILE_PLATFORM:
                    return 2;
                case PlatformGroupAttribute.LEGACY_PLATFORM:
                    return 3;
                case PlatformGroupAttribute.TEST_PLATFORMS:
                    return 4;
                default:
                    return 0;
            }
        }
    }


    /// <summary>
    /// PlatformIds is not compared, so two attributes with the same three strings but different ids
    /// are equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == this) return true;

        return obj is PlatformGroupAttribute other && other.Description.Equals(Description) &&
               other.ProductGroup.Equals(ProductGroup) && other.PlatformRoute.Equals(PlatformRoute);
    }

    /// <summary>
    /// Hashes the concatenated strings, which keeps equal attributes on the same hash. Splits such
    /// as "ab"+"c" and "a"+"bc" share a hash but still differ in Equals.
    /// </summary>
    public override int GetHashCode()
    {
        var result = (Description + ProductGroup + PlatformRoute).GetHashCode();

        return result;
    }

    /// <summary>
    /// True when all three strings are empty, whatever the ids are.
    /// </summary>
    public override bool IsDefaultAttribute()
    {
        return Equals(Default);
    }
}
