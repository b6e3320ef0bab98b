/*
 * Holds one message being imported through Exchange Web Services and builds the closing part of
 * its CreateItem SOAP request as text. GetEndMessageFragment closes the MimeContent element and
 * the envelope around it, and inserts the optional item class, categories, importance and extended
 * properties. Free-text values pass through StringUtil.ReplaceXmlEntities before they enter the
 * XML. The flag settings are written as extended properties after any entries already in
 * ExtendedProperties. Dispose releases the data stream when one is set.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Independentsoft.Exchange;

    public partial class MailMessage : IImportMessage, IDisposable
    {
        #region Fields
        string guid;
        bool useImpersonation;
        Independentsoft.Exchange.RequestServerVersion serverVersion;
        string smtpAddress;
        string folderId;
        string changeKey;
        /// <summary>
        /// Starts as an empty list; null assigned through the property is treated like an empty
        /// list when the XML is built.
        /// </summary>
        List<String> categories = new List<string>();
        string itemClass;
        Importance importance;
        /// <summary>
        /// A null flag value leaves its extended property out of the request.
        /// </summary>
        MailMessageFlag? flags;
        MailMessageFlagStatus? flagStatus;
        DateTime? flagCompleteTime;
        ExtendedPropertyList extendedProperties = new ExtendedPropertyList();
        long messageSize;
        Stream dataStream;
        #endregion

        public MailMessage(string id)
        {
            // The id is stored as Guid unchecked, and every other field keeps its default until
            // set.
            this.Guid = id; 
        }

        #region Properties

        public string Guid
        {
            get
            { return guid; }
            set
            { guid = value; }
        }

        public bool UseImpersonation
        {
            get { return useImpersonation; }
            set { useImpersonation = value; }
        }

        public Independentsoft.Exchange.RequestServerVersion ServerVersion
        {
            get { return serverVersion; }
            set { serverVersion = value; }
        }

        public string SmtpAddress
        {
            get { return smtpAddress; }
            set { smtpAddress = value; }
        }

        public string FolderId
        {
            get { return folderId; }
            set { folderId = value; }
        }

        public string ChangeKey
        {
            get { return changeKey; }
            set { changeKey = value; }
        }
        public List<String> Categories
        {
            get { return categories; }
            set { categories = value; }
        }

        public string ItemClass
        {
            get { return itemClass; }
            set { itemClass = value; }
        }

        public Importance Importance
        {
            get { return importance; }
            set { importance = value; }
        }
        public MailMessageFlag? Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        public MailMessageFlagStatus? FlagStatus
        {
            get { return flagStatus; }
            set { flagStatus = value; }
        }

        public DateTime? FlagCompleteTime
        {
            get { return flagCompleteTime; }
            set { flagCompleteTime = value; }
        }

        public ExtendedPropertyList ExtendedProperties
        {
            get { return extendedProperties; }
            set { extendedProperties = value; }
        }

        public long MessageSize
        {
            get { return messageSize; }
            set { messageSize = value; }
        }

        public Stream DataStream
        {
            get { return dataStream; }
            set { dataStream = value; }
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            // Only the stream is released; the instance keeps its reference, so the stream must
            // not be read after Dispose.
            if (DataStream != null)
            {
                DataStream.Dispose();
            }
        }

        private string GetImpersonationHeader()
        {
            // Without impersonation the header is an empty string, so callers can concatenate it
            // unconditionally.
            if (false == UseImpersonation)
            {
                // not impersonating
                return string.Empty;
            }
            // The resolved template is filled with SmtpAddress as its only argument.
            return string.Format(StringResolver.GetString(1588503440), SmtpAddress);
        }

        /// <summary>
        /// Placeholders map {0} to categories, {1} to importance, {2} to extended properties and
        /// {3} to item class, so the emitted order is ItemClass, Categories, Importance, extended
        /// properties; EWS item elements follow a fixed schema order, so reordering them can make
        /// the request invalid. Importance is written as its enum name without escaping, and an
        /// empty ItemClass writes no element.
        /// </summary>
        public string GetEndMessageFragment()
        {
            // Closes the MIME content GetStartMessageFragment opened, and the request around it.
            return String.Format("</t:MimeContent>{3}{0}<t:Importance>{1}</t:Importance>{2}</t:Message></m:Items></m:CreateItem></soap:Body></soap:Envelope>", GetCategoriesString(), Importance, GetExtendedPropertieString(),
                string.IsNullOrEmpty(ItemClass) ? string.Empty : $"<t:ItemClass>{StringUtil.ReplaceXmlEntities(ItemClass)}</t:ItemClass>");
        }

        private string GetCategoriesString()
        {
            // Example: ["Red","Blue"] gives
            // <t:Categories><t:String>Red</t:String><t:String>Blue</t:String></t:Categories>,
            // while a null or empty list gives an empty string and no Categories element.
            if (this.Categories != null && this.Categories.Count > 0)
            {
                StringBuilder sb = new StringBuilder("<t:Categories>");
                foreach (string category in this.Categories)
                {
                    sb.Append($"<t:String>{StringUtil.ReplaceXmlEntities(category)}</t:String>");
                }
                sb.Append("</t:Categories>");
                return sb.ToString();
            }
            else return string.Empty;
        }

        // handle message flag extended property
        private string GetExtendedPropertieString()
        {
            // A null list also suppresses the flag properties below, because they are only
            // appended inside this branch.
            if (ExtendedProperties != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (ExtendedProperty exProperty in ExtendedProperties)
                {
                    // Each property writes its own XML through ToString.
                    sb.Append(exProperty.ToString());
                }
                
                if (Flags != null)
                    sb.Append(new ExtendedProperty(MessagePropertyPath.MessageFlags, (long)(int)Flags.Value));
                if (FlagStatus != null)
                    sb.Append(new ExtendedProperty(MapiPropertyTag.PR_FLAG_STATUS, (long)(int)FlagStatus.Value));
                if (FlagCompleteTime != null)
                    sb.Append(new ExtendedProperty(MapiPropertyTag.PR_FLAG_COMPLETE, (DateTime)FlagCompleteTime));
                return sb.ToString();
            }
            return string.Empty;
        }
        #endregion
    }
}
