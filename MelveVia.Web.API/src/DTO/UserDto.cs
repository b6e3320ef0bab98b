/*
 * Carries one user entry: export and import names and types, paths, a boolean flag for each
 * workload and selection flags. Every string property except ObjectRef and ImportObjectRef goes
 * through SystemTextJsonSanitizeConverter under System.Text.Json. UserPreviewDto keeps the same
 * data and changes only how the two UserType values are serialized.
 */
using System.Text.Json.Serialization;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Json;

namespace MelveVia.Web.API.DTO;

public class UserDto
{
    /// <summary>
    /// Seven string properties start as empty strings. InternalId, DocumentsDestinationPath,
    /// ObjectRef and ImportObjectRef are not set here and stay null until assigned.
    /// </summary>
    public UserDto()
    {
        ExportName = string.Empty;
        ImportName = string.Empty;
        Password = string.Empty;
        DocumentsPath = string.Empty;
        ArchivePath = string.Empty;
        Description = string.Empty;
        Name = string.Empty;
    }

    /// <summary>
    /// This is virtual so that UserPreviewDto can attach a converter. On UserDto the enum uses the
    /// default numeric form unless the serializer options say otherwise.
    /// </summary>
    public virtual UserType ExportType { get; set; }

    public virtual UserType ImportType { get; set; }

    public bool Migrate { get; set; }

    public bool IsPriority { get; set; }

    public int Id { get; set; }

    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string InternalId { get; set; }

    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string ExportName { get; set; }

    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string Name { get; set; }

    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string Description { get; set; }

    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string ImportName { get; set; }

    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string Password { get; set; }

    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string DocumentsPath { get; set; }

    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string DocumentsDestinationPath { get; set; }

    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string ArchivePath { get; set; }

    public bool Mail { get; set; }

    public bool Contacts { get; set; }

    public bool Tasks { get; set; }

    public bool Drive { get; set; }

    public bool Calendar { get; set; }

    public bool Sites { get; set; }

    public bool Notes { get; set; }

    public bool Channels { get; set; }

    public bool LinksParser { get; set; }

    public string ObjectRef { get; set; }

    public string ImportObjectRef { get; set; }

    public bool IsSelected { get; set; }
}

/// <summary>
/// The overrides only forward to the base properties, so the values are stored in one place. The
/// only change is that ExportType and ImportType are serialized by enum name.
/// </summary>
public class UserPreviewDto : UserDto
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public override UserType ExportType
    {
        get => base.ExportType;
        set => base.ExportType = value;
    }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public override UserType ImportType
    {
        get => base.ImportType;
        set => base.ImportType = value;
    }
}
