using System;
using System.Data;
using System.Globalization;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Opening connections and reading rows back into objects.
    /// </summary>
    public partial class DbBase
    {
        /// <summary>
        /// Opens a connection and applies the encryption pragmas. An encrypted SQLite cache is
        /// keyed per process, so a file left by another process reads as "not a database": it is
        /// deleted and the connection opened again on a fresh file.
        /// </summary>
        protected IDbConnection GetConnectionInternal()
        {
            IDbConnection connection = OpenConnection();
            try
            {
                ApplyPragmaChanges(connection);
                return connection;
            }
            catch (Exception ex) when (this._dbType == CmtDbType.Sqlite && IsNotADatabaseException(ex))
            {
                connection.Dispose();
                _logger.Warn("The database of table {TableName} cannot be read and is recreated", this._tableName);
                this.DeleteBackingFile();

                connection = OpenConnection();
                ApplyPragmaChanges(connection);
                return connection;
            }
        }

        private IDbConnection OpenConnection()
        {
            IDbConnection connection = _typeHelper.GetConnection(this._connectionString);
            try
            {
                connection.Open();
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Copies the columns of the reader's current row into the properties of the same name;
        /// columns without a property are skipped, and NULL leaves a non-nullable property as it is.
        /// </summary>
        protected void SetRowValues(object obj, IDataReader reader)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (!_propertyInfoMap.TryGetValue(reader.GetName(i), out var propInfo))
                {
                    continue;
                }

                object value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                if (propInfo.IsObject)
                {
                    value = DeserializeProperty(propInfo, value);
                }
                else if (propInfo.IsByteList)
                {
                    value = value == null ? null : ConfigurationHelper.DeserializeFromBytes((byte[])value);
                }
                else
                {
                    value = ConvertColumnValue(value, propInfo.PropertyInfo.ResolveType());
                }

                if (value == null && propInfo.PropertyInfo.PropertyType.IsValueType &&
                    Nullable.GetUnderlyingType(propInfo.PropertyInfo.PropertyType) == null)
                {
                    continue;
                }

                SetReflectedPropertyValue(propInfo.PropertyInfo.Name, value, obj);
            }
        }

        private static object ConvertColumnValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }

            if (type.IsEnum)
            {
                return value is string name ? Enum.Parse(type, name, true) : Enum.ToObject(type, value);
            }

            if (type == typeof(Guid))
            {
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            }

            if (type == typeof(DateTimeOffset))
            {
                return value is DateTime dateTime ? new DateTimeOffset(dateTime) : DateTimeOffset.Parse(value.ToString(), CultureInfo.InvariantCulture);
            }

            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
            }

            if (type == typeof(char))
            {
                return value.ToString()[0];
            }

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
