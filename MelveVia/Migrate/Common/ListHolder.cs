/*
 * An XML serialization wrapper around a list of strings.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class ListHolder
    {
        public ListHolder()
        {
        }

        /// <summary>
        /// XmlElement writes each string as a repeated item element directly under the holder, with
        /// no enclosing list element. Items is null until assigned.
        /// </summary>
        [XmlElement("item")]
        public List<string> Items { get; set; }
    }
}
