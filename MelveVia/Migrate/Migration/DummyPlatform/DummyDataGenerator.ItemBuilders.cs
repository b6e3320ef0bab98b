/*
 * Builds random contacts, tasks, appointments, mail messages, folder trees and documents for one
 * user, from the configuration and user given to the constructor. Small helpers draw words,
 * titles, dates and bytes, and the builders combine them. NewDocument is shared by the folder and
 * file document builders. Document content is not stored on the item. GetFileStream regenerates it
 * from the document's OriginalLocation and FileSize, so a document must keep the GUID NewDocument
 * gave it for its bytes to stay the same.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.DummyPlatform
{
    /// <summary>
    /// The item builders behind the Generate* sequences: every item is made up for the user the
    /// generator was created for, with random words, dates and sizes within the dummy settings.
    /// </summary>
    public partial class DummyDataGenerator
    {
        static readonly string[] Words =
        {
            "alpha", "budget", "call", "draft", "estimate", "forecast", "garden", "harbour", "invoice", "journey",
            "kitchen", "launch", "meeting", "notes", "office", "project", "quarter", "review", "schedule", "travel",
            "update", "vendor", "weekly", "yearly", "zone"
        };

        static readonly string[] FirstNames = { "Ann", "Ben", "Clara", "David", "Emma", "Frank", "Grace", "Henry", "Iris", "Jack" };
        static readonly string[] LastNames = { "Adams", "Brown", "Clark", "Davis", "Evans", "Fisher", "Green", "Hill", "Irwin", "Jones" };

        /// <summary>
        /// Set only by the constructor: config supplies the domain and the dummy size and count
        /// bounds, and user supplies the import name the messages are built for.
        /// </summary>
        readonly Configuration config;
        readonly UserConfiguration user;

        public DummyDataGenerator(Configuration config, UserConfiguration user)
        {
            this.config = config;
            this.user = user;
        }

        string GetImportName()
        {
            return user.ImportName;
        }

        static string NewId()
        {
            // 32 hex digits without hyphens, a form Guid.TryParse in GetFileStream still reads
            // back.
            return Guid.NewGuid().ToString("N");
        }

        static string Pick(string[] values)
        {
            return values[SafeRandom.Next(0, values.Length)];
        }

        static string GetText(int length)
        {
            var text = new StringBuilder();
            // Appends whole words until the text is long enough, then cuts it to exactly length
            // characters, so the last word may be split: GetText(8) from "alpha " and "budget "
            // gives "alpha bu".
            while (text.Length < length)
            {
                text.Append(Pick(Words)).Append(' ');
            }
            return text.ToString(0, length);
        }

        static string GetTitle()
        {
            return $"{Pick(Words)} {Pick(Words)} {SafeRandom.Next(1, 1000)}";
        }

        static DateTime GetDate()
        {
            // Today's UTC midnight moved back a random number of days within about a year, then
            // forward a random number of minutes within one day.
            return DateTime.UtcNow.Date.AddDays(-SafeRandom.Next(0, 365)).AddMinutes(SafeRandom.Next(0, 24 * 60));
        }

        static byte[] GetBytes(int size)
        {
            var bytes = new byte[size];
            // Uses Random.Shared, so attachment bytes differ on every call, unlike document
            // content from GetFileStream.
            Random.Shared.NextBytes(bytes);
            return bytes;
        }

        InternalContact CreateContact(string importName)
        {
            string foreName = Pick(FirstNames), surName = Pick(LastNames);
            // The numeric suffix makes repeated names less likely to share an address but does not
            // rule it out; the whole address, domain included, is lower-cased.
            string address = $"{foreName}.{surName}{SafeRandom.Next(1, 1000)}@{config.ImportDomain}".ToLowerInvariant();
            var contact = new InternalContact(config, importName)
            {
                Id = NewId(),
                ForeName = foreName,
                SurName = surName,
                DisplayName = foreName + " " + surName,
                Title = foreName + " " + surName,
                EmailAddress = address,
                MobilePhoneNumber = "+1555" + SafeRandom.Next(1000000, 9999999),
                Organisation = Pick(Words),
                AddressBook = "main"
            };
            contact.AddDefaultAddress(address);
            return contact;
        }

        InternalTask CreateTask(string importName)
        {
            var start = GetDate();
            return new InternalTask(config, importName)
            {
                Id = NewId(),
                Title = GetTitle(),
                TextContent = GetText(SafeRandom.Next(20, 200)),
                StartDate = start,
                EndDate = start.AddDays(SafeRandom.Next(1, 14)),
                FromAddress = importName
            };
        }

        InternalAppointment CreateAppointment(string importName)
        {
            var start = GetDate();
            return new InternalAppointment(config, importName)
            {
                Id = NewId(),
                Title = GetTitle(),
                TextContent = GetText(SafeRandom.Next(20, 200)),
                Location = Pick(Words),
                StartDate = start,
                EndDate = start.AddMinutes(30 * SafeRandom.NextInclusive(1, 4)),
                CalendarName = InternalCalendar.MAIN_CALENDAR,
                FromAddress = importName,
                IsOwner = true,
                Attachments = new List<ItemAttachment>()
            };
        }

        InternalAppointment CreateAppointmentWithAttachments(int bodyLength, int attachmentSize)
        {
            // Relies on CreateAppointment giving a fresh Attachments list; the body is then
            // replaced with one of exactly bodyLength characters.
            var appointment = CreateAppointment(GetImportName());
            appointment.TextContent = GetText(bodyLength);
            appointment.Attachments.Add(new ItemAttachment { Id = NewId(), FileName = GetTitle() + ".bin", Content = GetBytes(attachmentSize) });
            return appointment;
        }

        IInternalMailMessage GetMailMessage(int bodyLength, string folderPath)
        {
            var mail = MailMessageFactory.Create(config, GetImportName());
            string foreName = Pick(FirstNames), surName = Pick(LastNames);
            mail.FromName = foreName + " " + surName;
            // Unlike a contact address, the sender's has no numeric suffix; the message is
            // addressed to the user's own import name.
            mail.FromAddress = $"{foreName}.{surName}@{config.ImportDomain}".ToLowerInvariant();
            mail.AddTo(GetImportName(), GetImportName());
            mail.Subject = GetTitle();
            mail.SetDate(GetDate());
            mail.SetTextBody(GetText(bodyLength), "text/plain");
            mail.AddHeaderField(ATTAG.X_OUTLOOK_ITEM_ID, NewId());
            mail.FolderName = folderPath;
            mail.UserId = GetImportName();
            return mail;
        }

        IInternalMailMessage GetMailMessageWithAttachment(int bodyLength, int attachmentSize, string folderPath)
        {
            var mail = GetMailMessage(bodyLength, folderPath);
            mail.AddDataAttachment(GetTitle() + ".bin", GetBytes(attachmentSize));
            return mail;
        }

        /// <summary>
        /// One width and one depth for the whole mail folder tree, each drawn within its
        /// configured bounds.
        /// </summary>
        void PickFolderDimensions(out int width, out int depth)
        {
            // Drawn once per call, so every level of the tree built from them has the same width.
            width = SafeRandom.NextInclusive(config.DummyEmailMinFolderWidth, config.DummyEmailMaxFolderWidth);
            depth = SafeRandom.NextInclusive(config.DummyEmailMinFolderDepth, config.DummyEmailMaxFolderDepth);
        }

        /// <summary>
        /// The paths of a tree with width folders under each parent, level 1 to depth, every
        /// parent before its children.
        /// </summary>
        List<string> BuildFolderNames(int width, int depth, int level, string parent)
        {
            var names = new List<string>();
            // Past the last level nothing is added, so a depth of 0 gives no folders.
            if (level > depth)
            {
                return names;
            }
            for (int i = 1; i <= width; i++)
            {
                // Top-level names carry only their index; deeper names carry the level and index
                // under the parent path. Width 2 and depth 2 yield Folder 1, Folder 1/Folder 2.1,
                // Folder 1/Folder 2.2, Folder 2, Folder 2/Folder 2.1 and Folder 2/Folder 2.2, six
                // names in all.
                string name = parent == null ? $"Folder {i}" : $"{parent}/Folder {level}.{i}";
                names.Add(name);
                names.AddRange(BuildFolderNames(width, depth, level + 1, name));
            }
            return names;
        }

        /// <summary>
        /// A random folder tree for the documents: each new folder goes under the root or under a
        /// folder that is above the maximum depth and below the maximum width; parents come first.
        /// </summary>
        List<string> GetFolderStructure()
        {
            int count = SafeRandom.NextInclusive(config.DummyDocumentsFoldersMinItems, config.DummyDocumentsFoldersMaxItems);
            var folders = new List<string>();
            var depths = new Dictionary<string, int>();
            // children counts the direct subfolders of each path, with the empty string standing
            // for the root; depths has no root entry, which the Length check below guards against.
            var children = new Dictionary<string, int> { [string.Empty] = 0 };
            for (int i = 1; i <= count; i++)
            {
                // A parent qualifies while its depth is below the maximum and its child count is
                // below the maximum width. With both maxima at 1, the first folder fills the root
                // and cannot take children, so the loop stops after one folder whatever count was
                // drawn.
                var parents = children.Keys.Where(p => (p.Length == 0 || depths[p] < config.DummyDocumentsFoldersMaxFolderDepth)
                                                       && children[p] < config.DummyDocumentsFoldersMaxFolderWidth).ToList();
                if (parents.Count == 0)
                {
                    break;
                }
                string parent = parents[SafeRandom.Next(0, parents.Count)];
                // Path.Combine with the empty root yields the bare name; the index i keeps names
                // unique within one run.
                string folder = Path.Combine(parent, $"{Pick(Words)} {i}");
                children[parent]++;
                children[folder] = 0;
                depths[folder] = parent.Length == 0 ? 1 : depths[parent] + 1;
                folders.Add(folder);
            }
            return folders;
        }

        InternalDocument NewDocument(string importName, string title, string parentPath, Dictionary<string, string> directoryMap)
        {
            // A null path and a path not in directoryMap both map to "~". A top-level folder's
            // GetDirectoryName is an empty string, which also maps to "~" unless directoryMap has
            // an empty key.
            string parentId = parentPath != null && directoryMap.TryGetValue(parentPath, out var id) ? id : "~";
            // One GUID serves as the original location, the stream location and the first part of
            // the id, and later seeds GetFileStream.
            string location = NewId();
            // FileBytes stays empty because content comes from GetFileStream. AclList has one user
            // entry per configured name and role, or is empty when DummyDocumentsAclUsers is null.
            return new InternalDocument(config, importName)
            {
                Id = location + "_" + importName,
                Title = title,
                FileName = title,
                OriginalLocation = location,
                ParentFolders = new List<string> { parentId },
                OwnerEmail = importName,
                IsOwnDocument = true,
                IsOwnDomain = true,
                StreamType = DocumentLocationType.Remote,
                StreamLocation = location,
                Created = GetDate(),
                LastModified = DateTime.UtcNow,
                FileBytes = Array.Empty<byte>(),
                FolderNames = new List<string>(),
                AclList = config.DummyDocumentsAclUsers?.Select(p => new AclItem { User = p.Name, Role = p.Value, Scope = "user" }).ToList() ?? new List<AclItem>()
            };
        }

        InternalDocument CreateFolderDocument(string importName, string name, string folder, Dictionary<string, string> directoryMap)
        {
            var document = NewDocument(importName, name, Path.GetDirectoryName(folder), directoryMap);
            document.IsFolder = true;
            document.MimeType = string.Empty;
            return document;
        }

        InternalDocument CreateDocument(string importName, string originalLocation, Dictionary<string, string> directoryMap)
        {
            var document = NewDocument(importName, GetTitle() + ".txt", originalLocation, directoryMap);
            document.Extension = ".txt";
            document.MimeType = "text/plain";
            // FileSize is drawn between 0 and DummyDocumentsMaxSize, and together with
            // OriginalLocation it is all GetFileStream needs to rebuild the content.
            document.FileSize = SafeRandom.NextInclusive(0, config.DummyDocumentsMaxSize);
            return document;
        }

        /// <summary>
        /// The content of a generated document: FileSize bytes of text seeded by its id, so every
        /// read of the same document, whole or by range (from up to, not including, to), gives the same bytes.
        /// </summary>
        public Stream GetFileStream(InternalDocument document, long from = 0, long to = 0)
        {
            // A location that is not a GUID seeds with 0, so such documents of equal size share
            // their content.
            var random = new Random(Guid.TryParse(document.OriginalLocation, out var seed) ? seed.GetHashCode() : 0);
            // The whole content is built on every call, even when only a short range is read.
            var content = new byte[document.FileSize];
            for (int i = 0; i < content.Length; i++)
            {
                content[i] = (byte)('a' + random.Next(0, 26));
            }
            // A to of 0, or one beyond the content, means the end, and start is capped at end.
            // With FileSize 10, from 4 and to 7 give bytes 4 to 6, and from 12 gives an empty
            // stream.
            long end = to > 0 ? Math.Min(to, content.Length) : content.Length;
            long start = Math.Min(from, end);
            return new MemoryStream(content, (int)start, (int)(end - start), false);
        }
    }
}
