/*
 * Holds one item read from a Zimbra SOAP response, as filled in by ZimbraFolder, together with the
 * element names and search type names that tell the kinds of items apart. Its properties only
 * store and return their values.
 */
using MelveVia.Migrate.Migration.Core;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Zimbra
{
    public class ZimbraItem
    {
        /// <summary>
        /// Element names of items in SOAP responses; ITEM_GROUP is instead the "type" value that
        /// marks a contact as a group.
        /// </summary>
        public const string ITEM_MESSAGE = "m";
        public const string ITEM_APPOINTMENT = "appt";
        public const string ITEM_CONTACT = "cn";
        public const string ITEM_GROUP = "group";
        public const string ITEM_TASK = "task";

        /// <summary>
        /// Item type names as used in search requests.
        /// </summary>
        public const string ITEM_TYPE_MESSAGE = "message";
        public const string ITEM_TYPE_APPOINTMENT = "appointment";
        public const string ITEM_TYPE_TASK = "task";
        public const string ITEM_TYPE_CONTACT = "contact";

        private string _id;
        private string _uid;
        private bool _isRead;
        private bool _isFlagged;
        private bool _isHighPriority;
        private string _subject;
        private DateTime _date;
        private MessageType _messageType;
        /// <summary>
        /// The item element's XML as text.
        /// </summary>
        private string _content;
        /// <summary>
        /// Null either when categories are off or when the item carries no tags; an empty list
        /// means the item had tags but none of them were known.
        /// </summary>
        private List<string> _tags;
        private long _size;
        private string _parentId;

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Uid
        {
            get { return _uid; }
            set { _uid = value; }
        }
        public bool IsRead
        {
            get { return _isRead; }
            set { _isRead = value; }
        }
        public bool IsFlagged
        {
            get { return _isFlagged; }
            set { _isFlagged = value; }
        }
        public bool IsHighPriority
        {
            get { return _isHighPriority; }
            set { _isHighPriority = value; }
        }
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }
        public MessageType MessageType
        {
            get { return _messageType; }
            set { _messageType = value; }
        }
        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }
        public List<string> Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }
        public long Size
        {
            get { return _size; }
            set { _size = value; }
        }
        public string ParentId
        {
            get { return _parentId; }
            set { _parentId = value; }
        }
    }
}
