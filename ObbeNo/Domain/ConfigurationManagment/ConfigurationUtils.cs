using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.ConfigurationManagment;

/// <summary>
/// A batch's configuration as the database keeps it: the engine's configuration file (XML, as
/// Configuration.Save writes it and Configuration.Load reads it), with the batch's id as its
/// application name, which is also the key of its encrypted passwords.
/// </summary>
public static class ConfigurationUtils
{
    public static string SerializeConfiguration(Configuration configuration, Guid configurationId)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        configuration.ApplicationName = configurationId.ToString();
        using var stream = new MemoryStream();
        configuration.SaveXml(stream);
        // The writer puts a byte order mark first; the reader drops it, so the stored text is
        // plain XML, whatever encoding a file of it is later written in.
        stream.Position = 0;
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    public static Configuration DeserializeConfiguration(string configuration, Guid configurationId, bool slaveSide)
    {
        ArgumentException.ThrowIfNullOrEmpty(configuration);

        var result = new Configuration();
        using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(configuration)))
        {
            result.LoadXml(stream, false, slaveSide);
        }

        result.ApplicationName = configurationId.ToString();
        return result;
    }

    /// <summary>
    /// The configuration of a batch copied from another: the copy's own id and name.
    /// </summary>
    public static string CopyConfigurationForNewBatch(string configuration, Guid sourceConfigurationId, Guid newConfigurationId, string newName)
    {
        var copy = DeserializeConfiguration(configuration, sourceConfigurationId, false);
        copy.ConfigurationName = newName;
        return SerializeConfiguration(copy, newConfigurationId);
    }

    /// <summary>
    /// Adds the first domain replacement: the source domain to the destination domain.
    /// </summary>
    public static void AutoFillFirstDomainReplacementItem(Configuration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        configuration.DomainReplacements ??= new List<NameValueStringPair>();
        configuration.DomainReplacements.Add(new NameValueStringPair
        {
            Name = configuration.ExportDomain ?? string.Empty,
            Value = configuration.ImportDomain ?? string.Empty
        });
    }
}
