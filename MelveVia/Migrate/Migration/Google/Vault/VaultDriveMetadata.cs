/*
 * Represents per-document Drive metadata read from JSON whose short keys are mapped onto the
 * properties by JsonPropertyName. All values, dates included, are kept as strings.
 * DateCreatedAsDateTime and DateModifiedAsDateTime parse the date strings on first read and cache
 * the result. ToString writes the object back out as JSON with the same short keys.
 */
using MelveVia.Migrate.Common;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelveVia.Migrate.Migration.Google.Vault;

public class VaultDriveMetadata
{
    /// <summary>
    /// These are caches for the parsed dates; null means not yet parsed, so each parse runs at most
    /// once per property.
    /// </summary>
    private DateTime? dateCreatedAsDateTime;
    private DateTime? dateModifiedAsDateTime;
    private string? docId;
    private string? hash;
    private string? title;
    private string? author;
    private string? collaborators;
    private string? viewers;
    private string? dateCreated;
    private string? dateModified;
    private string? labels;

    public VaultDriveMetadata()
    {
    }

    [JsonPropertyName("d")]
    public string? DocId
    {
        get
        {
            return this.docId;
        }
        set
        {
            this.docId = value;
        }
    }

    [JsonPropertyName("h")]
    public string? Hash
    {
        get
        {
            return this.hash;
        }
        set
        {
            this.hash = value;
        }
    }

    [JsonPropertyName("t")]
    public string? Title
    {
        get
        {
            return this.title;
        }
        set
        {
            this.title = value;
        }
    }

    [JsonPropertyName("a")]
    public string? Author
    {
        get
        {
            return this.author;
        }
        set
        {
            this.author = value;
        }
    }

    [JsonPropertyName("c")]
    public string? Collaborators
    {
        get
        {
            return this.collaborators;
        }
        set
        {
            this.collaborators = value;
        }
    }

    [JsonPropertyName("v")]
    public string? Viewers
    {
        get
        {
            return this.viewers;
        }
        set
        {
            this.viewers = value;
        }
    }

    [JsonPropertyName("dc")]
    public string? DateCreated
    {
        get
        {
            return this.dateCreated;
        }
        set
        {
            this.dateCreated = value;
        }
    }

    [JsonPropertyName("dm")]
    public string? DateModified
    {
        get
        {
            return this.dateModified;
        }
        set
        {
            this.dateModified = value;
        }
    }

    [JsonPropertyName("l")]
    public string? Labels
    {
        get
        {
            return this.labels;
        }
        set
        {
            this.labels = value;
        }
    }

    [JsonIgnore]
    public DateTime DateCreatedAsDateTime
    {
        get
        {
            // Because the parsed value is cached, setting DateCreated after the first read of this
            // property does not change what it returns; the same holds for DateModified.
            if (!this.dateCreatedAsDateTime.HasValue)
            {
                this.dateCreatedAsDateTime = this.ConvertToDateTime(this.DateCreated);
            }
            return this.dateCreatedAsDateTime.Value;
        }
    }

    [JsonIgnore]
    public DateTime DateModifiedAsDateTime
    {
        get
        {
            if (!this.dateModifiedAsDateTime.HasValue)
            {
                this.dateModifiedAsDateTime = this.ConvertToDateTime(this.DateModified);
            }
            return this.dateModifiedAsDateTime.Value;
        }
    }

    public override string ToString()
    {
        // Null properties are omitted, and the JsonIgnore date properties are left out. For
        // example, an object with only DocId set to x gives {"d":"x"}.
        return JsonSerializer.Serialize(this, new JsonSerializerOptions()
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        });
    }

    private DateTime ConvertToDateTime(string? dateTimeInput)
    {
        DateTime outDateTime;

        // DateTime.TryParse uses the current culture. A null, empty or unreadable string fails and
        // yields DateTimeUtility.EpochTime instead of throwing.
        if (DateTime.TryParse(dateTimeInput, out outDateTime))
        {
            return outDateTime;
        }
        return DateTimeUtility.EpochTime;
    }
}
