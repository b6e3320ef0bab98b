/*
 * Lazily produces random test items for each migration item kind: contacts, tasks, appointments,
 * documents and mail. Each generator draws an item count from a configured inclusive minimum and
 * maximum, then hands each item's creation to a Create or Get helper, usually passing a name from
 * GetImportName. Because every method uses yield return, the random counts, percentages and folder
 * choices are drawn only when enumeration starts, and drawn again on each new enumeration.
 */
using System.Collections.Generic;
using System.IO;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.DummyPlatform
{
    public partial class DummyDataGenerator
    {
        public IEnumerable<InternalContact> GenerateContacts()
        {
            int count = SafeRandom.NextInclusive(config.DummyContactsMinItems, config.DummyContactsMaxItems);
            for (int i = 0; i < count; i++)
            {
                yield return CreateContact(GetImportName());
            }
        }

        public IEnumerable<InternalTask> GenerateTasks()
        {
            int count = SafeRandom.NextInclusive(config.DummyTasksMinItems, config.DummyTasksMaxItems);
            for (int i = 0; i < count; i++)
            {
                yield return CreateTask(GetImportName());
            }
        }

        public IEnumerable<InternalAppointment> GenerateAppointments()
        {
            int count = SafeRandom.NextInclusive(config.DummyAppointmentsMinItems, config.DummyAppointmentsMaxItems);
            int attachmentsPercents =
                SafeRandom.NextInclusive(0, config.DummyAppointmentsMaxAttachmentsPercents);
            for (int i = 0; i < count; i++)
            {
                // The first attachmentsPercents percent of the items carry attachments, and
                // integer division rounds down: with count 7 and 30 percent, 210 / 100 gives 2
                // items with attachments and 5 without.
                if (i < attachmentsPercents * count / 100)
                {
                    int size = SafeRandom.NextInclusive(0, config.DummyEmailMaxAttachmentSize);
                    yield return CreateAppointmentWithAttachments(SafeRandom.NextInclusive(100, 1000), size);
                }
                else
                {
                    yield return CreateAppointment(GetImportName());
                }
            }
        }

        public IEnumerable<InternalDocument> GenerateDocuments()
        {
            int count = SafeRandom.NextInclusive(config.DummyDocumentsMinItems, config.DummyDocumentsMaxItems);
            // With folder generation off, the list is empty, so no folder documents are yielded
            // and every document below lands at the root.
            var folders = config.DummyDocumentsGenerateFolders ? GetFolderStructure() : new List<string>();
            var directoryMap = new Dictionary<string, string>();
            if (folders.Count > 0)
            {
                foreach (var folder in folders)
                {
                    var document = CreateFolderDocument(GetImportName(), new DirectoryInfo(folder).Name, folder, directoryMap);
                    // Maps each folder path to its document's OriginalLocation so later
                    // CreateFolderDocument and CreateDocument calls can resolve it. Dictionary.Add
                    // throws if a folder path repeats.
                    directoryMap.Add(folder, document.OriginalLocation);
                    yield return document;
                }
            }

            for (int i = 0; i < count; i++)
            {
                // The value -1 stands for no folder. With an empty folder list the range is -1 to
                // -1, so originalLocation is always null.
                int directoryIndex = SafeRandom.NextInclusive(-1, folders.Count - 1);
                var originalLocation = directoryIndex >= 0 ? folders[directoryIndex] : null;
                yield return CreateDocument(GetImportName(), originalLocation, directoryMap);
            }
        }

        public IEnumerable<IInternalMailMessage> GenerateEmails()
        {
            int count = SafeRandom.NextInclusive(config.DummyEmailMinItems, config.DummyEmailMaxItems);
            int attachmentsPercents = SafeRandom.NextInclusive(0, config.DummyEmailMaxAttachmentsPercents);
            PickFolderDimensions(out int flatFolders, out int nestedFolders);
            var allFolders = BuildFolderNames(flatFolders, nestedFolders, 1, null);
            // The count and attachment share are drawn once, so every folder gets the same number
            // of messages. For example, 3 folders with count 10 yield 30 messages, and the
            // attachments go to the first ones in each folder.
            foreach (var folderPath in allFolders)
            {
                for (int i = 0; i < count; i++)
                {
                    if (i < attachmentsPercents * count / 100)
                    {
                        var size = SafeRandom.NextInclusive(0, config.DummyEmailMaxAttachmentSize);
                        yield return GetMailMessageWithAttachment(SafeRandom.NextInclusive(100, 1000), size, folderPath);
                    }
                    else
                    {
                        yield return GetMailMessage(SafeRandom.NextInclusive(100, 1000), folderPath);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same count and attachment split as GenerateEmails but yields a single batch
        /// with a null folder path instead of one batch per generated folder.
        /// </summary>
        public IEnumerable<IInternalMailMessage> GenerateEmailsWithoutFolders()
        {
            int count = SafeRandom.NextInclusive(config.DummyEmailMinItems, config.DummyEmailMaxItems);
            int attachmentsPercents = SafeRandom.NextInclusive(0, config.DummyEmailMaxAttachmentsPercents);
            for (int i = 0; i < count; i++)
            {
                if (i < attachmentsPercents * count / 100)
                {
                    var size = SafeRandom.NextInclusive(0, config.DummyEmailMaxAttachmentSize);
                    yield return GetMailMessageWithAttachment(SafeRandom.NextInclusive(100, 1000), size, null);
                }
                else
                {
                    yield return GetMailMessage(SafeRandom.NextInclusive(100, 1000), null);
                }
            }
        }
    }
}
