/*
 * Provides disk-backed key-value stores over an IDbAccess store. SqliteBackedDictionary and
 * SqliteBackedDictionaryStatic only choose the record type for GenericSqliteBackedDictionary.
 * SqliteBackedListDictionary keeps several children per key as InternalBinaryChildValue records,
 * each with an id that joins the parent key and the child id. A list store is chosen by a hash of
 * user id plus name, and disposing it calls DeleteBackingFile.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core;

public static class SqliteBackedDictionaryHelper
{
    private static readonly NLog.Logger _logger = NLog.LogManager
        .GetLogger(nameof(SqliteBackedDictionaryHelper));

    /// <summary>
    /// Disposes a backed dictionary (which deletes its backing file). A null dictionary is
    /// skipped, and a failure is logged with the dictionary's name instead of thrown, so a
    /// caller releasing several dictionaries releases them all.
    /// </summary>
    public static void DisposeSqliteBackedDictionary<TValue>(IGenericSqliteBackedDictionary<TValue> dictionary, string name)
    {
        if (dictionary == null)
        {
            return;
        }

        try
        {
            dictionary.Dispose();
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Could not dispose the backed dictionary {0}", name);
        }
    }
}

public class SqliteBackedDictionaryStatic<TValue> : GenericSqliteBackedDictionary<InternalBinaryValueStatic, TValue> 
{
    public SqliteBackedDictionaryStatic(Configuration config, string userId, string name,
        bool caseInsensitive = false) : base(config, userId, name, caseInsensitive) { }

    public SqliteBackedDictionaryStatic(Configuration config, string name,
        bool caseInsensitive = false) : base(config, name, caseInsensitive) { }
}

public class SqliteBackedDictionary<TValue> : GenericSqliteBackedDictionary<InternalBinaryValue, TValue>
{ 
    public SqliteBackedDictionary(Configuration config, string userId, string name,
        bool caseInsensitive = false, IDbAccessCreator? dbAccessCreator = null) : base(config, userId, name, caseInsensitive, dbAccessCreator) { }

    public SqliteBackedDictionary(Configuration config, string name,
        bool caseInsensitive = false) : this(config, null, name, caseInsensitive) { }

    /// <summary>
    /// With no name, a new Guid is used as the name, so each such instance gets its own store.
    /// </summary>
    public SqliteBackedDictionary(Configuration config,
        bool caseInsensitive = false) : this(config, null, Guid.NewGuid().ToString(), caseInsensitive) { }
}

/// <summary>
/// Maps a string key to a list of values. Each value is a separate child record addressed by key
/// and child id, so children are added, checked and deleted one at a time.
/// </summary>
public class SqliteBackedListDictionary<TValue> : IDisposable
{
    private readonly string _userIdHash;
    private readonly IDbAccess _dbAccess;

    public SqliteBackedListDictionary(Configuration config, string userId, string name,
        bool caseInsensitive = false, IDbAccessCreator? dbAccessCreator = null)
    {
        ThrowIf.Argument.IsNull(config, nameof(config));
        ThrowIf.Argument.IsEmpty(name, nameof(name));

        // A null userId concatenates as empty, so (null, "x") and ("", "x") hash the same text and
        // share a store.
        _userIdHash = StringUtil.SHA1(userId + name);
        // An injected creator, when given, replaces DbAccessFactory and receives the same
        // arguments.
        _dbAccess = (dbAccessCreator == null)
            ? DbAccessFactory.Create(config, typeof(InternalBinaryChildValue), _userIdHash, true, false, caseInsensitive)
            : dbAccessCreator.Create(config, typeof(InternalBinaryChildValue), _userIdHash, true, false, caseInsensitive);
    }

    public SqliteBackedListDictionary(Configuration config, string name,
        bool caseInsensitive = false) : this(config, null, name, caseInsensitive)
    { }

    public SqliteBackedListDictionary(Configuration config,
        bool caseInsensitive = false) : this(config, null, Guid.NewGuid().ToString(), caseInsensitive)
    { }

    /// <summary>
    /// A key with no children throws KeyNotFoundException instead of returning an empty list.
    /// </summary>
    public List<TValue> this[string key]
    {
        get
        {
            if (TryGetValue(key, out var value))
            {
                return value;
            }
            throw new KeyNotFoundException();
        }
    }

    /// <summary>
    /// Loads every child whose ParentId equals the key and casts each stored value to TValue. No
    /// rows means false with a null list, so a found key never yields an empty list.
    /// </summary>
    public bool TryGetValue(string key, out List<TValue>? items)
    {
        ThrowIf.Argument.IsNull(key, nameof(key));

        var internalObjects = _dbAccess.GetObjectsByCustomQuery<InternalBinaryChildValue>(
            $"SELECT * FROM {nameof(InternalBinaryChildValue)} WHERE {nameof(InternalBinaryChildValue.ParentId)} = @{nameof(InternalBinaryChildValue.ParentId)};",
            new Dictionary<string, object>()
            {
                { $"@{nameof(InternalBinaryChildValue.ParentId)}", key },
            });

        if (internalObjects.Count == 0)
        {
            items = null;
            return false;
        }

        items = internalObjects.Select(c => (TValue)c.Value).ToList();
        return true;
    }

    public bool ContainsKey(string key)
    {
        ThrowIf.Argument.IsNull(key, nameof(key));

        var result = _dbAccess.ExecuteSingleCustomQuery<long>(
            $"SELECT COUNT(*) FROM {nameof(InternalBinaryChildValue)} WHERE {nameof(InternalBinaryChildValue.ParentId)} = @{nameof(InternalBinaryChildValue.ParentId)};",
            new Dictionary<string, object>()
            {
                { $"@{nameof(InternalBinaryChildValue.ParentId)}", key },
            });

        // Any nonzero count means present, which matches when TryGetValue finds rows.
        return result != 0;
    }

    public void AddChild(string key, string childId, TValue value)
    {
        ThrowIf.Argument.IsNull(key, nameof(key));
        ThrowIf.Argument.IsEmpty(childId, nameof(childId));

        var newObject = new InternalBinaryChildValue()
        {
            UserId = _userIdHash,
            Id = CreateChildValueId(key, childId),
            ParentId = key,
            ChildId = childId,
            Value = value,
        };
        _dbAccess.Save(newObject);
    }

    public bool ContainsChild(string key, string childId)
    {
        ThrowIf.Argument.IsNull(key, nameof(key));
        ThrowIf.Argument.IsEmpty(childId, nameof(childId));

        return _dbAccess.Exists(new InternalBinaryChildValue { UserId = _userIdHash, Id = CreateChildValueId(key, childId) });
    }

    public bool DeleteChild(string key, string childId)
    {
        ThrowIf.Argument.IsNull(key, nameof(key));
        ThrowIf.Argument.IsEmpty(childId, nameof(childId));

        return _dbAccess.Delete(CreateChildValueId(key, childId));
    }

    /// <summary>
    /// The separator keeps ids unambiguous: ("ab","c") and ("a","bc") would both give "abc" if
    /// simply concatenated. For the same reason, a part that contains the separator is rejected.
    /// </summary>
    private static string CreateChildValueId(string key, string childId)
    {
        if (key.IndexOf('\x1F') >= 0 || childId.IndexOf('\x1F') >= 0)
        {
            throw new ArgumentException("SqliteBackedListDictionary keys must not contain US (\\x1F).");
        }
        return key + "\x1F" + childId;
    }

    public void Dispose()
    {
        _dbAccess.DeleteBackingFile();
    }
}
