// Stand-in for the mailbox settings of Independentsoft.Exchange (an Exchange Web Services client),
// which no registry serves: user configurations (folder-associated settings objects), automatic
// replies and delegates. Written from the calls this product's code makes.
namespace Independentsoft.Exchange
{
    /// <summary>A settings object named Name, stored with the folder FolderId.</summary>
    public class UserConfigurationName
    {
        public UserConfigurationName()
        {
        }

        public UserConfigurationName(string name, FolderId folderId)
        {
            Name = name;
            FolderId = folderId;
        }

        public string Name { get; set; }

        public FolderId FolderId { get; set; }
    }

    public class UserConfiguration
    {
        public UserConfiguration()
        {
        }

        public UserConfiguration(UserConfigurationName name)
        {
            Name = name;
        }

        public UserConfigurationName Name { get; set; }

        /// <summary>The XML data, Base64 encoded.</summary>
        public string XmlData { get; set; }

        public IList<UserConfigurationDictionaryEntry> Entries { get; set; } = new List<UserConfigurationDictionaryEntry>();
    }

    public class UserConfigurationDictionaryEntry
    {
        public UserConfigurationDictionaryEntry()
        {
        }

        public UserConfigurationDictionaryEntry(UserConfigurationDictionaryKey key, UserConfigurationDictionaryValue value)
        {
            Key = key;
            Value = value;
        }

        public UserConfigurationDictionaryKey Key { get; set; }

        public UserConfigurationDictionaryValue Value { get; set; }
    }

    public class UserConfigurationDictionaryKey
    {
        public UserConfigurationDictionaryKey()
        {
        }

        public UserConfigurationDictionaryKey(UserConfigurationDictionaryObjectType type, IList<string> values)
        {
            Type = type;
            Values = new List<string>(values);
        }

        public UserConfigurationDictionaryObjectType Type { get; set; }

        public IList<string> Values { get; set; } = new List<string>();
    }

    public class UserConfigurationDictionaryValue
    {
        public UserConfigurationDictionaryValue()
        {
        }

        public UserConfigurationDictionaryValue(UserConfigurationDictionaryObjectType type, IList<string> values)
        {
            Type = type;
            Values = new List<string>(values);
        }

        public UserConfigurationDictionaryObjectType Type { get; set; }

        public IList<string> Values { get; set; } = new List<string>();
    }

    /// <summary>Automatic-reply settings of a mailbox.</summary>
    public class OutOfOffice
    {
        public ReplyBody InternalReply { get; set; } = new ReplyBody();

        public ReplyBody ExternalReply { get; set; } = new ReplyBody();
    }

    public class ReplyBody
    {
        public string Message { get; set; }

        public string Language { get; set; }
    }

    public class DelegateUser
    {
        public UserId UserId { get; set; }
    }
}
