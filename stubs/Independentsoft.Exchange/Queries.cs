// Stand-in for the search and change model of Independentsoft.Exchange (an Exchange Web Services
// client), which no registry serves: restrictions, paged views, shapes and item or folder
// changes. The Service's local store evaluates the restrictions itself.
namespace Independentsoft.Exchange
{
    /// <summary>A condition an item or folder must meet to be found.</summary>
    public abstract class Restriction
    {
        internal abstract bool Matches(Func<PropertyPath, object> valueOf);

        internal static int Compare(object left, object right)
        {
            if (left == null || right == null)
            {
                return left == null && right == null ? 0 : left == null ? -1 : 1;
            }
            if (left is DateTime l && right is DateTime r)
            {
                return l.ToUniversalTime().CompareTo(r.ToUniversalTime());
            }
            if (left is IConvertible && right is IConvertible && !(left is string) && !(right is string) && !(left is Enum) && !(right is Enum))
            {
                return Convert.ToDouble(left, System.Globalization.CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(right, System.Globalization.CultureInfo.InvariantCulture));
            }
            return string.Compare(Property.Format(left), Property.Format(right), StringComparison.OrdinalIgnoreCase);
        }
    }

    public class And : Restriction
    {
        private readonly Restriction[] _restrictions;

        public And(params Restriction[] restrictions)
        {
            _restrictions = restrictions;
        }

        internal override bool Matches(Func<PropertyPath, object> valueOf) => _restrictions.All(r => r.Matches(valueOf));
    }

    public class Or : Restriction
    {
        private readonly Restriction[] _restrictions;

        public Or(params Restriction[] restrictions)
        {
            _restrictions = restrictions;
        }

        internal override bool Matches(Func<PropertyPath, object> valueOf) => _restrictions.Any(r => r.Matches(valueOf));
    }

    public class IsEqualTo : Restriction
    {
        private readonly PropertyPath _path;
        private readonly object _value;

        public IsEqualTo(PropertyPath path, string value)
        {
            _path = path;
            _value = value;
        }

        internal override bool Matches(Func<PropertyPath, object> valueOf)
        {
            var value = valueOf(_path);
            return value != null && Compare(value, _value) == 0;
        }
    }

    public class IsGreaterThanOrEqualTo : Restriction
    {
        private readonly PropertyPath _path;
        private readonly object _value;

        public IsGreaterThanOrEqualTo(PropertyPath path, DateTime value)
        {
            _path = path;
            _value = value;
        }

        internal override bool Matches(Func<PropertyPath, object> valueOf)
        {
            var value = valueOf(_path);
            return value != null && Compare(value, _value) >= 0;
        }
    }

    public class IsLessThanOrEqualTo : Restriction
    {
        private readonly PropertyPath _path;
        private readonly object _value;

        public IsLessThanOrEqualTo(PropertyPath path, DateTime value)
        {
            _path = path;
            _value = value;
        }

        internal override bool Matches(Func<PropertyPath, object> valueOf)
        {
            var value = valueOf(_path);
            return value != null && Compare(value, _value) <= 0;
        }
    }

    public class Exists : Restriction
    {
        private readonly PropertyPath _path;

        public Exists(PropertyPath path)
        {
            _path = path;
        }

        internal override bool Matches(Func<PropertyPath, object> valueOf) => valueOf(_path) != null;
    }

    /// <summary>A search string matched, word by word, against subjects and bodies.</summary>
    public class QueryString
    {
        public QueryString(string query)
        {
            Query = query;
        }

        public string Query { get; }
    }

    public class View
    {
        /// <summary>The most entries one page returns; 0 means no limit.</summary>
        public int MaxEntriesReturned { get; set; }
    }

    public class PageView : View
    {
        public int Offset { get; set; }
    }

    /// <summary>A page of results starting Offset entries from the beginning.</summary>
    public class IndexedPageView : PageView
    {
        public IndexedPageView()
        {
        }

        public IndexedPageView(int offset)
        {
            Offset = offset;
        }

        public IndexedPageView(int offset, IndexBasePoint basePoint)
        {
            Offset = offset;
            BasePoint = basePoint;
        }

        public IndexBasePoint BasePoint { get; set; }
    }

    /// <summary>Which folder properties to return.</summary>
    public class FolderShape
    {
        public FolderShape()
        {
        }

        public FolderShape(ShapeType type)
        {
            Type = type;
        }

        public FolderShape(IList<PropertyPath> propertyPaths)
        {
            PropertyPaths = propertyPaths;
        }

        public ShapeType Type { get; set; }

        public IList<PropertyPath> PropertyPaths { get; set; } = new List<PropertyPath>();
    }

    /// <summary>Which item properties to return.</summary>
    public class ItemShape
    {
        public ItemShape()
        {
        }

        public ItemShape(ShapeType type)
        {
            Type = type;
        }

        public ItemShape(IList<PropertyPath> propertyPaths)
        {
            PropertyPaths = propertyPaths;
        }

        public ShapeType Type { get; set; }

        public IList<PropertyPath> PropertyPaths { get; set; } = new List<PropertyPath>();
    }

    /// <summary>
    /// This stub's AttachmentShape has no members, while the AttachmentShape element it imitates in
    /// Exchange Web Services carries options such as IncludeMimeContent and BodyType.
    /// </summary>
    public class AttachmentShape
    {
    }

    /// <summary>
    /// This stub's PersonaShape has no members, while the PersonaShape element it imitates in
    /// Exchange Web Services carries a base shape and additional properties.
    /// </summary>
    public class PersonaShape
    {
    }

    /// <summary>The properties to set on one item.</summary>
    public class ItemChange
    {
        public ItemChange(ItemId itemId)
        {
            ItemId = itemId;
        }

        public ItemChange(ItemId itemId, IList<Property> propertiesToSet) : this(itemId)
        {
            PropertiesToSet = new List<Property>(propertiesToSet);
        }

        public ItemId ItemId { get; set; }

        public IList<Property> PropertiesToSet { get; set; } = new List<Property>();
    }

    /// <summary>The properties to set on one folder.</summary>
    public class FolderChange
    {
        public FolderChange(FolderId folderId, Property propertyToSet)
        {
            FolderId = folderId;
            PropertiesToSet.Add(propertyToSet);
        }

        public FolderId FolderId { get; set; }

        public IList<Property> PropertiesToSet { get; set; } = new List<Property>();
    }
}
