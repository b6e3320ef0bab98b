/*
 * Models a category list as XML-serializable classes and converts it to and from a base64 string
 * of its XML. LoadFromBase64 decodes and deserializes; GetBase64 serializes, reads the XML back as
 * text and base64-encodes it. Default builds a six-entry list through GetCategory, which stamps
 * each category with a new GUID and the current UTC time. Each Category maps its properties to XML
 * attributes, and categories sort by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.ExchangeWS.Categories
{
    [Serializable]
    [XmlType(Namespace = "CategoryList.xsd")]
    public class Category : IComparable
    {
        /// <summary>
        /// Defaults to empty so CompareTo does not meet a null Name when the name attribute is
        /// absent or a category is built without one.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; } = string.Empty;
        public Category() { }

        /// <summary>
        /// Stored as a byte; GetCategory fills it by casting a CategoryColor value.
        /// </summary>
        [XmlAttribute("color")]
        public byte Color { get; set; }

        [XmlAttribute("keyboardShortcut")]
        public byte KeyboardShortcut { get; set; }

        [XmlAttribute("usageCount")]
        public byte UsageCount { get; set; }

        [XmlAttribute("lastTimeUsedNotes")]
        public DateTime LastTimeUsedNotes { get; set; }

        [XmlAttribute("lastTimeUsedJournal")]
        public DateTime LastTimeUsedJournal { get; set; }

        [XmlAttribute("lastTimeUsedContacts")]
        public DateTime LastTimeUsedContacts { get; set; }

        [XmlAttribute("lastTimeUsedTasks")]
        public DateTime LastTimeUsedTasks { get; set; }

        [XmlAttribute("lastTimeUsedCalendar")]
        public DateTime LastTimeUsedCalendar { get; set; }

        [XmlAttribute("lastTimeUsedMail")]
        public DateTime LastTimeUsedMail { get; set; }

        [XmlAttribute("lastTimeUsed")]
        public DateTime LastTimeUsed { get; set; }

        [XmlAttribute("lastSessionUsed")]
        public byte LastSessionUsed { get; set; }

        [XmlAttribute("guid")]
        public Guid Guid { get; set; }

        [XmlAttribute("renameOnFirstUse")]
        public byte RenameOnFirstUse { get; set; }

        public int CompareTo(object other)
        {
            // Uses culture-sensitive string ordering on Name; passing an object that is not a
            // Category makes the cast throw InvalidCastException, and null throws
            // NullReferenceException.
            return Name.CompareTo(((Category)other).Name);
        }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "CategoryList.xsd")]
    [XmlRoot(ElementName = "categories", Namespace = "CategoryList.xsd", IsNullable = false)]
    public class MasterCategoryList
    {
        /// <summary>
        /// Name of the user configuration (on the calendar folder) that holds the list.
        /// </summary>
        public const string Namespace = "CategoryList";

        public MasterCategoryList() { }

        /// <summary>
        /// One category element per entry; stays null unless deserialization or Default fills it.
        /// </summary>
        [XmlElement("category")]
        public List<Category> Categories { get; set; }

        [XmlAttribute("default")]
        public string DefaultCategory { get; set; }

        [XmlAttribute("lastSavedSession")]
        public byte LastSavedSession { get; set; }

        [XmlAttribute("lastSavedTime")]
        public DateTime LastSavedTime { get; set; }

        /// <summary>
        /// Convert.FromBase64String throws FormatException on malformed input before any XML is
        /// read, and invalid XML makes Deserialize throw InvalidOperationException.
        /// </summary>
        public static MasterCategoryList LoadFromBase64(string str)
        {
            var ms = new MemoryStream(Convert.FromBase64String(str));
            try
            {
                ms.Seek(0, SeekOrigin.Begin);
                var mcl = new XmlSerializer(typeof(MasterCategoryList));
                return (MasterCategoryList)mcl.Deserialize(ms);
            }
            finally
            {
                ms.Dispose();
            }
        }

        public static MasterCategoryList Default()
        {
            // DefaultCategory stays null, so no default attribute is written, and LastSavedTime
            // stays DateTime.MinValue.
            return new MasterCategoryList
            {
                Categories = new List<Category>()

                {
                    GetCategory(CategoryColor.Purple, "Completed",true),
                    GetCategory(CategoryColor.Red, "Important",true),
                    GetCategory(CategoryColor.Blue, "Business",true),
                    GetCategory(CategoryColor.Green, "Personal",true),
                    GetCategory(CategoryColor.Yellow, "Follow Up",true),
                    GetCategory(CategoryColor.Orange, "Customer",true)
                }
            };
        }

        public string GetBase64()
        {
            var mcl = new XmlSerializer(typeof(MasterCategoryList));
            var ms = new MemoryStream();
            try
            {
                var writer = new XmlTextWriter(ms, Encoding.UTF8);
                try
                {
                    mcl.Serialize(writer, this);
                    // Flush pushes buffered XML into the stream before it is rewound and read
                    // back; without it the reader could see partial output.
                    writer.Flush();
                    ms.Seek(0, SeekOrigin.Begin);

                    // StreamReader detects and skips any UTF-8 byte order mark the writer emitted,
                    // so the re-encoded text holds just the XML.
                    StreamReader sr = new StreamReader(ms, Encoding.UTF8);
                    try
                    {
                        var inStr = sr.ReadToEnd();
                        return Convert.ToBase64String(Encoding.UTF8.GetBytes(inStr));
                    }
                    finally
                    {
                        sr.Dispose();
                    }
                }
                finally
                {
                    writer.Dispose();
                }
            }
            finally
            {
                ms.Dispose();
            }
        }

        public static Category GetCategory(CategoryColor color, string name, bool rename)
        {
            // One timestamp for every field, so all LastTimeUsed values are identical; UsageCount
            // and LastSessionUsed stay 0.
            DateTime now = DateTime.UtcNow;
            return new Category()
            {
                Guid = Guid.NewGuid(),
                Color = (byte)color,
                KeyboardShortcut = 0,
                Name = name,
                RenameOnFirstUse = (byte)((rename) ? 1 : 0),
                LastTimeUsed = now,
                LastTimeUsedCalendar = now,
                LastTimeUsedContacts = now,
                LastTimeUsedJournal = now,
                LastTimeUsedMail = now,
                LastTimeUsedNotes = now,
                LastTimeUsedTasks = now
            };
        }
    }
}
