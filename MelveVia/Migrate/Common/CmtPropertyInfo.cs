using System;
using System.Data;
using System.Reflection;

using NpgsqlTypes;


namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Per-property metadata used when mapping an object's properties to SQLite and PostgreSQL
    /// columns. Setters do no checking, so flag combinations are stored exactly as given and
    /// consumers decide what they mean.
    /// </summary>
    public class CmtPropertyInfo
    {
        #region Constructor
        /// <summary>
        /// Leaves every member at its default: AllowNull true, every other flag false, references
        /// null and both database types at their enum's zero value.
        /// </summary>
        public CmtPropertyInfo()
        {
        }
        #endregion

        #region Generic Code for Parsing the Type and SerializeAsType
        /// <summary>
        /// The underlying property that has been declared in our object.
        /// </summary>
        private PropertyInfo _PropertyInfo;
        /// <summary>
        /// Null until assigned; nothing here fills it from the declaring type.
        /// </summary>
        public PropertyInfo PropertyInfo
        {
            get { return _PropertyInfo; }
            set { _PropertyInfo = value; }
        }

        /// <summary>
        /// Defines how all instances of the property's data type should serialize themselves
        /// based on how SerializeAsType is defined in the xml settings file.
        /// </summary>
        private Type _ResolvedType;
        /// <summary>
        /// Null until assigned; it is not derived from PropertyInfo here.
        /// </summary>
        public Type ResolvedType
        {
            get { return _ResolvedType; }
            set { _ResolvedType = value; }
        }

        /// <summary>
        /// Represents the type that each instance of the property should be serialized as.
        /// </summary>
        private SerializeAsType _SerializeAsType;
        public SerializeAsType SerializeAsType
        {
            get { return _SerializeAsType; }
            set { _SerializeAsType = value; }
        }
        #endregion

        #region Properties for Database-Specific Modifications

        // This is a value that indicates if the property is a primary key
        private bool _IsPrimaryKey = false;
        /// <summary>
        /// Nothing here clears AllowNull or IgnoreDuplicates when this is set; both keep their own
        /// values.
        /// </summary>
        public bool IsPrimaryKey
        {
            get { return _IsPrimaryKey; }
            set { _IsPrimaryKey = value; }
        }


        // This is a value that indicates if the property is a secondary key that needs a default index made
        // for it in the database.
        private bool _IsSecondaryKey = false;
        public bool IsSecondaryKey
        {
            get { return _IsSecondaryKey; }
            set { _IsSecondaryKey = value; }
        }


        // This value represents whether this string is or isn't a .NET string, which corresponds
        // to a LONG string, rather than a DB string.
        private bool _IsDbString = false;
        public bool IsDbString
        {
            get { return _IsDbString; }
            set { _IsDbString = value; }
        }

        // This value represents whether this byte list is a .net List<byte> object
        // which corresponds to a byte list, rather than a System.Byte[] array.
        private bool _IsByteList = false;
        public bool IsByteList
        {
            get { return _IsByteList; }
            set { _IsByteList = value; }
        }


        // This value represents whether this property is an arbitrary object. In this
        // case it will be serialized via a .NET serializer.
        private bool _IsObject = false;
        public bool IsObject
        {
            get { return _IsObject; }
            set { _IsObject = value; }
        }

        // This value represents whether this property is nullable in the database or not
        // The primary key is always non-nullable, regardless of what is set.
        private bool _AllowNull = true;
        /// <summary>
        /// Defaults to true, unlike every other flag here.
        /// </summary>
        public bool AllowNull
        {
            get { return _AllowNull; }
            set { _AllowNull = value; }
        }

        // This value represents if a primary key pair is allowed to have duplicates. If this is
        // the case, then we ignore the uniqueness and it is allowed to have non-unique entries. If this
        // is true, then "AllowNull" is also assumed to be true because we cannot have and empty value in
        // a primary key
        private bool _IgnoreDuplicates = false;
        public bool IgnoreDuplicates
        {
            get { return _IgnoreDuplicates; }
            set { _IgnoreDuplicates = value; }
        }

        // This value represents if a string field is case insensitive. If this is true,
        // then when writing to the DB we'll lower-case the string.
        private bool _IgnoreCase = false;
        public bool IgnoreCase
        {
            get { return _IgnoreCase; }
            set { _IgnoreCase = value; }
        }

        // This value represents whether a string value is actually a container to hold a very long piece
        // of text. This will force it to be a "TEXT" column type by default instead of "VARCHAR(2083)"
        private bool _IsLongString = false;
        /// <summary>
        /// Independent of IsDbString; both can be true at once.
        /// </summary>
        public bool IsLongString
        {
            get { return _IsLongString; }
            set { _IsLongString = value; }
        }

        // This value represents if the field has an explicit index.
        private bool _HasIndex = false;
        public bool HasIndex
        {
            get { return _HasIndex; }
            set { _HasIndex = value; }
        }

        // This value represents if the field has an multi-column index.
        private bool _HasMultiColumnIndex = false;
        public bool HasMultiColumnIndex
        {
            get { return _HasMultiColumnIndex; }
            set { _HasMultiColumnIndex = value; }
        }
        #endregion

        #region Properties for Database Types

        /// <summary>
        /// Represents the ADO.NET "member" data type to use when declaring parameters for SQLITE.
        /// Member types are those referenced by System.Data.DbType, such as Boolean, Int32, Float,
        /// Double, DateTime, etc.
        /// </summary>
        private DbType _SqliteType;
        /// <summary>
        /// Defaults to DbType.AnsiString, the zero value, until assigned.
        /// </summary>
        public DbType SqliteType
        {
            get { return _SqliteType; }
            set { _SqliteType = value; }
        }

        /// <summary>
        /// Represents the ADO.NET "member' data type to use when declaring parameters for POSTGRESQL.
        /// Member types are those referenced by NpgsqlTypes/NpgsqlDbType, such as Boolean, Integer, Double,
        /// Timestamp, etc.
        /// </summary>
        private NpgsqlDbType _PostgreType;
        /// <summary>
        /// Kept separately from SqliteType, so both must be set for a property to work against both
        /// databases.
        /// </summary>
        public NpgsqlDbType PostgreType
        {
            get { return _PostgreType; }
            set { _PostgreType = value; }
        }
        #endregion

    }
}
