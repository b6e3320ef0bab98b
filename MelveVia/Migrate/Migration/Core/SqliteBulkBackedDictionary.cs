/*
 * Stores key/value entries in a SQLite table keyed by UserId and Id. Entries are loaded in bulk,
 * and completion is tracked in a separate Metadata key/value table. PopulateOnce streams entries
 * through PopulateEntries, which writes them in batches. VerifyPopulated then records IsPopulated
 * = '1' together with the row count, the expected count and a timestamp. IsPopulated reads those
 * rows back and reports true only when the flag is set and both counts are present and equal.
 * Invalidate resets the flag to '0' and clears the entries, so IsPopulated returns false until
 * another population run.
 */
using System.Data;
using System.Data.Common;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Interfaces;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core {
  /// <summary>
  /// SqliteBackedDictionary variant for bulk population of large datasets.
  /// Entries are written in batches of 10,000 rows, and a metadata record keeps the
  /// inserted and expected row counts so callers can tell whether the dictionary
  /// has been fully populated.
  /// </summary>
  public sealed class SqliteBulkBackedDictionary<TValue> : SqliteBackedDictionary<TValue> {
    /// <summary>
    /// Taken by IsPopulated and Invalidate, so a metadata read and a reset on the same instance do
    /// not interleave.
    /// </summary>
    private readonly object _populateOnceLock = new object();

    /// <param name="config">Application configuration.</param>
    /// <param name="name">Dictionary name/purpose (e.g., "messageids").</param>
    /// <param name="caseInsensitive">If true, keys are stored lowercased.</param>
    public SqliteBulkBackedDictionary(Configuration config, string name, bool caseInsensitive = false)
      : base(config, null, name, caseInsensitive, CreateDbAccessCreatorStatic(name)) {
      ThrowIf.Argument.IsNull(config, nameof(config));
      ThrowIf.Argument.IsEmpty(name, nameof(name));
    }

    /// <summary>
    /// Key columns handed to the SQLite access creator: a row is identified by the owning user id
    /// plus the entry key.
    /// </summary>
    private static readonly IReadOnlyList<string> _keyColumns = new string[] { "UserId", "Id" };

    private static SqliteDbAccessCreator CreateDbAccessCreatorStatic(string name) {
      // The connection string is resolved from the configuration passed to the delegate when it is
      // called. It is chosen by the application name and this dictionary's name.
      return new SqliteDbAccessCreator(_keyColumns, config => config.StorageContext.Database.GetLinkMappingCacheConnectionString(config.ApplicationName, name), name);
    }

    /// <summary>
    /// Returns true when this dictionary has been fully pre-populated with the expected count.
    /// </summary>
    public bool IsPopulated {
      get {
        lock (_populateOnceLock) {
          // The Metadata table may not exist yet on a fresh database, and creating it first keeps
          // the SELECT in TryReadMetadata from failing.
          EnsureMetadataTable();
          int rowCount;
          int expectedCount;
          // Missing metadata reads as not populated. Mismatched counts also give false, e.g.
          // RowCount 9,500 against ExpectedCount 10,000.
          return TryReadMetadata(out rowCount, out expectedCount) && rowCount == expectedCount;
        }
      }
    }

    /// <summary>
    /// Populates the dictionary with entries, expecting exactly expectedCount rows.
    /// </summary>
    /// <param name="entries">Key-value pairs to insert.</param>
    /// <param name="expectedCount">Expected row count after insert (for coverage verification).</param>
    public void PopulateOnce(IEnumerable<KeyValuePair<string, TValue>> entries, int expectedCount) {
      var insertedCount = PopulateEntries(entries);
      VerifyPopulated(expectedCount, insertedCount);
    }

    /// <summary>
    /// Populates the dictionary and records the inserted count as the expected count.
    /// </summary>
    public void PopulateOnce(IEnumerable<KeyValuePair<string, TValue>> entries) {
      var insertedCount = PopulateEntries(entries);
      // Passing the inserted count for both values makes the stored counts equal. IsPopulated
      // therefore reports true once the metadata write commits, even for an empty sequence (0 and
      // 0).
      VerifyPopulated(insertedCount, insertedCount);
    }

    private int PopulateEntries(IEnumerable<KeyValuePair<string, TValue>> entries) {
      ThrowIf.Argument.IsNull(entries, nameof(entries));

      EnsureMetadataTable();

      const int BatchSize = 10000;
      var rows = new List<Dictionary<string, object>>(BatchSize);
      int insertedCount = 0;

      // The sequence is enumerated once. A null key throws mid-stream after any earlier full
      // batches have already been written, and no metadata is recorded.
      foreach (var entry in entries) {
        if (entry.Key == null) {
          throw new ArgumentException("Bulk cached entries cannot have null keys.", "entries");
        }

        var internalValue = new InternalBinaryValue {
          UserId = _userId,
          Id = entry.Key,
          Value = entry.Value
        };

        rows.Add(internalValue.AsDictionary());
        insertedCount++;

        // Example: 25,000 entries flush here at 10,000 and 20,000, the remaining 5,000 go out
        // after the loop, and the method returns 25,000.
        if (rows.Count >= BatchSize) {
          FlushPopulateBatch(rows);
          // Clearing keeps the list's capacity for the next batch.
          rows.Clear();
        }
      }

      if (rows.Count > 0) {
        FlushPopulateBatch(rows);
      }

      return insertedCount;
    }

    /// <summary>
    /// Resets the populated metadata and clears all entries.
    /// </summary>
    public void Invalidate() {
      lock (_populateOnceLock) {
        EnsureMetadataTable();
        // Only the flag is reset, and the RowCount and ExpectedCount rows stay. TryReadMetadata
        // requires the flag to be '1', so it finds no row after this.
        ExecuteMetadataCommand(
          "INSERT OR REPLACE INTO Metadata(Key, Value) VALUES ('IsPopulated', '0')"
        );
        // Entries are cleared after the flag is reset, so a failure here leaves the dictionary
        // reported as not populated rather than as populated with rows missing.
        Clear();
      }
    }

    private void FlushPopulateBatch(List<Dictionary<string, object>> rows) {
      _dbAccess.BulkInsert(rows);
    }

    private void EnsureMetadataTable() {
      ExecuteMetadataCommand(
        @"CREATE TABLE IF NOT EXISTS Metadata (
          Key TEXT PRIMARY KEY,
          Value TEXT NOT NULL
        )"
      );
    }

    private bool TryReadMetadata(out int rowCount, out int expectedCount) {
      rowCount = 0;
      expectedCount = 0;

      // Each metadata helper opens its own connection from _dbAccess and disposes it when done.
      using (IDbConnection conn = _dbAccess.GetConnection()) {
        using (IDbCommand cmd = conn.CreateCommand()) {
          // The self-join yields a row only when all three keys exist and IsPopulated is '1'.
          // Values are stored as TEXT and cast back to integers.
          cmd.CommandText =
            "SELECT CAST(r.Value AS INTEGER), CAST(e.Value AS INTEGER) FROM Metadata p " +
            "JOIN Metadata r ON r.Key = 'RowCount' JOIN Metadata e ON e.Key = 'ExpectedCount' " +
            "WHERE p.Key = :Key AND p.Value = '1'";
          AddMetadataParameter(cmd, ":Key", "IsPopulated");
          using (IDataReader reader = cmd.ExecuteReader()) {
            if (!reader.Read()) {
              return false;
            }
            rowCount = reader.GetInt32(0);
            expectedCount = reader.GetInt32(1);
            return true;
          }
        }
      }
    }

    private void VerifyPopulated(int rowCount, int expectedCount) {
      using (IDbConnection conn = _dbAccess.GetConnection()) {
        using (IDbTransaction txn = conn.BeginTransaction()) {
          using (IDbCommand cmd = conn.CreateCommand()) {
            cmd.Transaction = txn;
            // All four metadata rows are replaced in one statement inside a transaction, so the
            // flag and the counts change together. No comparison happens here; IsPopulated
            // compares the counts on read.
            cmd.CommandText =
              "INSERT OR REPLACE INTO Metadata (Key, Value) " +
              "VALUES (:Key, '1'), ('RowCount', :Rows), ('ExpectedCount', :Expected), ('LastPopulated', :LastPop)";
            AddMetadataParameter(cmd, ":Key", "IsPopulated");
            AddMetadataParameter(cmd, ":Rows", rowCount);
            AddMetadataParameter(cmd, ":Expected", expectedCount);
            // Round-trip ISO 8601 format, in UTC.
            AddMetadataParameter(cmd, ":LastPop", DateTime.UtcNow.ToString("O"));
            cmd.ExecuteNonQuery();
            txn.Commit();
          }
        }
      }
    }

    private void ExecuteMetadataCommand(string sql) {
      using (IDbConnection conn = _dbAccess.GetConnection()) {
        using (IDbCommand cmd = conn.CreateCommand()) {
          cmd.CommandText = sql;
          cmd.ExecuteNonQuery();
        }
      }
    }

    private static void AddMetadataParameter(IDbCommand cmd, string name, object value) {
      IDbDataParameter p = cmd.CreateParameter();
      p.ParameterName = name;
      // Null is mapped to DBNull.Value, the ADO.NET representation of SQL NULL.
      p.Value = value ?? DBNull.Value;
      cmd.Parameters.Add(p);
    }
  }
}
