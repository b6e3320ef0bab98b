/*
 * Disposable exporter that saves migrated items to cloud storage. Appointments, notes and tasks
 * come with a storage object and a getContent callback that receives both. Mail takes the storage
 * service, object name, message, domain, import monitor and an archive flag, plus a content
 * callback. Contacts and groups are passed on their own, and documents come with an import
 * monitor. A delegate type taking an exception is declared alongside.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Storage;
using System;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    public delegate void CloudStorageThreadExceptionCallback(System.Exception ex);

    public interface ICloudStorageItemExporter : IDisposable
    {
        void SaveAppointment(InternalCloudStorageObject cloudStorageObject, InternalAppointment appointment, Action<InternalCloudStorageObject, InternalAppointment> getContent, string sourceFromAddress);
        void SaveContact(InternalContact contact);
        void SaveDocument(InternalDocument document, IImportMonitor importMonitor);
        void SaveGroup(InternalGroup group);
        void SaveMail(bool isArchive, ICloudStorageService cloudStorageService, string objectName, IInternalMailMessage message, string domain, IImportMonitor importMonitor, Action<bool, Configuration, ICloudStorageService, string, IInternalMailMessage> getContent);
        void SaveNote(InternalCloudStorageObject cloudStorageObject, InternalNote note, System.Action<InternalCloudStorageObject, InternalNote> getContent);
        void SaveTask(InternalCloudStorageObject cloudStorageObject, InternalTask task, System.Action<InternalCloudStorageObject, InternalTask> getContent);
    }
}
