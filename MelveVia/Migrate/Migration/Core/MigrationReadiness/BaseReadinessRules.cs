/*
 * Base for readiness rule classes. It holds the configuration and a required results folder, and
 * writes lists of records there as CSV files. The files use invariant-culture formatting and quote
 * every field.
 */
using CsvHelper;
using CsvHelper.Configuration;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.MigrationReadiness;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

public abstract class BaseReadinessRules
{
    protected readonly Configuration _configuration;

    private string _resultsPath;


    /// <summary>
    /// Both arguments are required; an empty results path counts as missing and raises
    /// ArgumentNullException like a null one.
    /// </summary>
    protected BaseReadinessRules(Configuration configuration, string resultsPath)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

        if (!string.IsNullOrEmpty(resultsPath))
        {
            ResultsPath = resultsPath;
        }
        else
        {
            throw new ArgumentNullException(nameof(resultsPath));
        }
    }

    protected string ResultsPath
    {
        get
        {
            return _resultsPath;
        }

        private set
        {
            _resultsPath = value;
        }
    }

    /// <summary>
    /// Creates the folder if needed and overwrites any existing file of that name. It writes a
    /// header row taken from T and then one row per entry, so an empty list gives a header-only
    /// file.
    /// </summary>
    protected void WriteResultsFile<T>(string fileName, List<T> entries)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentNullException(nameof(fileName));
        }

        if (!Directory.Exists(ResultsPath))
        {
            Directory.CreateDirectory(ResultsPath);
        }

        using var writer = new StreamWriter(Path.Combine(ResultsPath, fileName), false);
        using var csv = new CsvWriter(writer, _csvConfiguration);
        csv.WriteHeader<T>();
        csv.NextRecord();
        csv.WriteRecords(entries);
    }

    private readonly CsvConfiguration _csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
    {
        ShouldQuote = ((c) => true)
    };
}
