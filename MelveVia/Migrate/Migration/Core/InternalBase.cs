/*
 * Base of persisted records: it holds the configuration, the owning user id and the primary key,
 * and reaches the store through an IDbAccess accessor built from the configuration, the runtime
 * type and the user id. Every persistence method creates that accessor on first use if the
 * constructor did not. So with the parameterless constructor, SetConfiguration and UserId must be
 * set before the first Exists, Save, Load or Delete. ToString lists each public property with its
 * serialized value, and GetMetadataId strips a user-specific suffix from an id.
 */
using MelveVia.Migrate.Common;

using Newtonsoft.Json;

using System;
using System.Reflection;
using System.Text;

namespace MelveVia.Migrate.Migration.Core
{
    public partial class InternalBase : IPersistable
    {
        /// <summary>
        /// The user id that records shared by every user of a migration are stored under.
        /// </summary>
        public const string AdminId = "Admin";

        protected IDbAccess _dbAccess;
        string _userId;
        string _id;
        protected Configuration _configuration;

        public InternalBase() { }

        /// <summary>
        /// The accessor is built here only when userId is non-null and none was passed; otherwise
        /// it waits for the first persistence call.
        /// </summary>
        public InternalBase(Configuration configuration, string userId, IDbAccess dbAccess = null)
        {
            _configuration = configuration;
            _dbAccess = dbAccess;

            if (userId != null)
            {
                UserId = userId;
                if (dbAccess == null)
                {
                    CreateDbAccessors(userId);
                }
            }
        }

        [CreateIndex]
        public virtual string UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        [PrimaryKey(true)]
        public virtual string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        protected void CreateDbAccessors(string userId)
        {
            // Keyed to GetType(), so each subclass gets an accessor for its own type rather than
            // for InternalBase.
            _dbAccess = DbAccessFactory.Create(_configuration, GetType(), userId, true, false);
        }

        internal virtual string serializePropertyValueByName(string name)
        {
            // Reads a public instance property by name through reflection; an unknown name throws
            // rather than returning empty.
            var prop = GetType().InvokeMember(name, BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public, null, this, null);

            if (prop == null)
            {
                return string.Empty;
            }

            // A null value gives an empty string and byte arrays are decoded as UTF-8 text.
            // Anything else is JSON, so the string abc becomes "abc" with quotes and the int 5
            // becomes 5.
            if (prop.GetType() == typeof(byte[]))
            {
                return Encoding.UTF8.GetString((byte[])prop);
            }

            return JsonConvert.SerializeObject(prop);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            foreach (var prop in GetType().GetProperties(BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public))
            {
                // Each public instance property gives one line: its name, a class-level separator
                // constant, then the serialized value.
                sb.AppendWindowsEndOfLine(prop.Name + T8dd592349cc70fae2cfb + serializePropertyValueByName(prop.Name));
            }

            return sb.ToString();
        }
        public virtual bool Exists()
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }

            return _dbAccess.Exists(this);
        }
        public virtual bool Save()
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }

            return _dbAccess.Save(this);
        }
        public virtual bool Save(bool allowUpdate)
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }

            return _dbAccess.Save(this, allowUpdate);
        }
        public virtual bool Load(string id)
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }

            return _dbAccess.Load(this, id);
        }
        public virtual void Delete(string id)
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }

            _dbAccess.Delete(id);
        }
        public virtual void SetConfiguration(Configuration configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            // A null configuration is rejected. An accessor already created keeps the
            // configuration it was built with, because it is not rebuilt here.
            _configuration = configuration;
        }

        public string GetMetadataId()
        {
            return GetMetadataId(UserId, Id);
        }

        public static string GetMetadataId(string userId, string id)
        {
            // Removes every occurrence of the constant followed by userId. With the constant
            // written K, userId u1 and id abcKu1, the result is abc. An id without that text comes
            // back unchanged, and a null id returns null.
            if (id?.Contains(T8dd592349cc7389176f0 + userId) == true)
            {
                return id.Replace(T8dd592349cc7389176f0 + userId, string.Empty);
            }
            else
            {
                return id;
            }
        }
    }
}
