/*
 * Carries a dummy source platform's advanced settings through the API as flat values, grouped by
 * item kind: email, tasks, contacts, appointments and documents. The class attribute binds the
 * whole DTO to the DummyPlatformAdvanced domain model, and each property attribute names one
 * setting to map. The class holds values only and has no logic of its own.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.ConfigurationSettings.Base;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source
{
    [DomainSettingsMap(typeof(DummyPlatformAdvanced))]
    public class DummyPlatformAdvancedSettingsDto
    {
        #region Email

        /// <summary>
        /// Every attribute here passes nameof of the property it sits on. The compiler resolves
        /// that to this DTO's own property, so the mapped name always equals the property name, and
        /// renaming a property renames its mapped setting with it.
        /// </summary>
        [DomainSettingsMap(nameof(DummyEmailMinItems))]
        public int? DummyEmailMinItems { get; set; }

        [DomainSettingsMap(nameof(DummyEmailMaxItems))]
        public int? DummyEmailMaxItems { get; set; }

        /// <summary>
        /// Like every setting in this class, this one is nullable, so a request can leave it null
        /// rather than false or zero.
        /// </summary>
        [DomainSettingsMap(nameof(DummyEmailGenerateFolders))]
        public bool? DummyEmailGenerateFolders { get; set; }

        [DomainSettingsMap(nameof(DummyEmailMinFolderWidth))]
        public int? DummyEmailMinFolderWidth { get; set; }

        [DomainSettingsMap(nameof(DummyEmailMaxFolderWidth))]
        public int? DummyEmailMaxFolderWidth { get; set; }

        [DomainSettingsMap(nameof(DummyEmailMinFolderDepth))]
        public int? DummyEmailMinFolderDepth { get; set; }

        [DomainSettingsMap(nameof(DummyEmailMaxFolderDepth))]
        public int? DummyEmailMaxFolderDepth { get; set; }

        /// <summary>
        /// A plain integer with no range applied in this class, so any int value, including a
        /// negative one or one above 100, is carried as given.
        /// </summary>
        [DomainSettingsMap(nameof(DummyEmailMaxAttachmentsPercents))]
        public int? DummyEmailMaxAttachmentsPercents { get; set; }

        [DomainSettingsMap(nameof(DummyEmailMaxAttachmentSize))]
        public int? DummyEmailMaxAttachmentSize { get; set; }

        #endregion

        #region Tasks

        [DomainSettingsMap(nameof(DummyTasksMinItems))]
        public int? DummyTasksMinItems { get; set; }

        [DomainSettingsMap(nameof(DummyTasksMaxItems))]
        public int? DummyTasksMaxItems { get; set; }

        #endregion

        #region Contacts

        [DomainSettingsMap(nameof(DummyContactsMinItems))]
        public int? DummyContactsMinItems { get; set; }

        [DomainSettingsMap(nameof(DummyContactsMaxItems))]
        public int? DummyContactsMaxItems { get; set; }

        #endregion

        #region Appointments

        [DomainSettingsMap(nameof(DummyAppointmentsMinItems))]
        public int? DummyAppointmentsMinItems { get; set; }

        [DomainSettingsMap(nameof(DummyAppointmentsMaxItems))]
        public int? DummyAppointmentsMaxItems { get; set; }

        /// <summary>
        /// The appointments group keeps its own attachment percentage, separate from the email one
        /// above; the two values do not affect each other here.
        /// </summary>
        [DomainSettingsMap(nameof(DummyAppointmentsMaxAttachmentsPercents))]
        public int? DummyAppointmentsMaxAttachmentsPercents { get; set; }   

        #endregion

        #region Documents

        [DomainSettingsMap(nameof(DummyDocumentsMinItems))]
        public int? DummyDocumentsMinItems { get; set; }

        [DomainSettingsMap(nameof(DummyDocumentsMaxItems))]
        public int? DummyDocumentsMaxItems { get; set; }

        [DomainSettingsMap(nameof(DummyDocumentsMaxSize))]
        public int? DummyDocumentsMaxSize { get; set; }

        [DomainSettingsMap(nameof(DummyDocumentsFoldersMinItems))]
        public int? DummyDocumentsFoldersMinItems { get; set; }

        [DomainSettingsMap(nameof(DummyDocumentsFoldersMaxItems))]
        public int? DummyDocumentsFoldersMaxItems { get; set; }

        [DomainSettingsMap(nameof(DummyDocumentsGenerateFolders))]
        public bool? DummyDocumentsGenerateFolders { get; set; }

        [DomainSettingsMap(nameof(DummyDocumentsFoldersMaxFolderWidth))]
        public int? DummyDocumentsFoldersMaxFolderWidth { get; set; }

        [DomainSettingsMap(nameof(DummyDocumentsFoldersMaxFolderDepth))]
        public int? DummyDocumentsFoldersMaxFolderDepth { get; set; }

        /// <summary>
        /// This is the only reference-type setting in the class: a list of NameValueStringPair
        /// entries. It stays null when absent, and this class puts no limit on how many entries it
        /// holds or whether names repeat.
        /// </summary>
        [DomainSettingsMap(nameof(DummyDocumentsAclUsers))]
        public List<NameValueStringPair> DummyDocumentsAclUsers { get; set; }

        #endregion
    }
}
