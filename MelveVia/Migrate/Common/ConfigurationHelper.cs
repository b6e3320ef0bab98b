/*
 * Converts lists of strings, ints and name/value pairs to XML text through ListHolder and back,
 * and converts arbitrary objects to MessagePack bytes and back. The list readers do not throw:
 * empty input or a failed deserialization yields an empty list, and failures are logged.
 * Name/value pairs are stored as 'name|value' strings in the same XML list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using MessagePack;

using NLog;

namespace MelveVia.Migrate.Common
{
    public static class ConfigurationHelper
    {
        private static readonly Logger Log = LogManager.GetLogger("ConfigurationHelper");

        public static List<string> DeserializeList(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return new List<string>();

            try
            {
                if (string.IsNullOrWhiteSpace(str))
                    return new List<string>();

                XmlSerializer xs = new XmlSerializer(typeof(ListHolder));
                using (StringReader sr = new StringReader(str))
                {
                    // An exception from malformed XML lands in the catch below, so callers cannot
                    // tell bad input from an empty list.
                    return ((ListHolder) xs.Deserialize(sr)).Items;
                }
            }
            catch
            {
                Log.Error("Unable to deserialize list: " + str);
            }
            return new List<string>();
        }

        public static List<int> DeserializeListInt(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return new List<int>();

            try
            {
                int x;
                
                if (string.IsNullOrWhiteSpace(str))
                    return new List<int>();

                XmlSerializer xs = new XmlSerializer(typeof(ListHolder));
                StringReader sr = new StringReader(str);

                ListHolder lh = (ListHolder) xs.Deserialize(sr);
                x = 0;
                // Relies on LINQ running Where and then Select for each item in turn: TryParse
                // stores into x and Select reads it back, so the items '1', 'x', '3' give 1 and 3,
                // and entries that do not parse are dropped.
                return lh.Items.Where(i => Int32.TryParse(i, out x)).Select(i => x).ToList();
            }
            catch
            {
                Log.Error("Unable to deserialize list: " + str);
            }
            return new List<int>();
        }

        public static string SerializeList<T>(List<T> list)
        {
            // Each element is stored through ToString, so any T can be written, but reading back
            // gives only strings or ints.
            ListHolder h = new ListHolder() {Items = list.ConvertAll(i => i.ToString())};

            var serializer = new XmlSerializer(typeof(ListHolder));
            var sb = new StringBuilder();
            using (StringWriter writer = new StringWriter(sb))
            {
                serializer.Serialize(writer, h);
                return sb.ToString();
            }
        }

        public static object DeserializeFromBytes(byte[] ba)
        {
            // Typeless MessagePack records type information with the data, so deserialization
            // returns an object of the original type rather than a generic map.
            return MessagePackSerializer.Typeless.Deserialize(ba); 
        }

        public static byte[] SerializeAsBytes(object obj)
        {
            return MessagePackSerializer.Typeless.Serialize(obj);
        }

        public static List<NameValueStringPair> DeserializeNameValuePairs(string str)
        {
            List<String> list = DeserializeList(str);
            List<NameValueStringPair> pairs = new List<NameValueStringPair>();
            foreach (String element in list)
            {
                // A count of 2 splits at the first '|' only, so 'a|b|c' gives the name 'a' and the
                // value 'b|c'.
                String[] s = element.Split(new [] { '|' }, 2);
                pairs.Add( new NameValueStringPair {Name = s[0], Value = s[1]} );
            }
            return pairs;
        }

        public static string SerializeNameValuePairs(List<NameValueStringPair> pairs)
        {
            List<string> list = new List<string>();
            foreach (NameValueStringPair pair in pairs)
            {
                list.Add(pair.Name + '|' + pair.Value);
            }
            return SerializeList(list);
        }
    }
}
