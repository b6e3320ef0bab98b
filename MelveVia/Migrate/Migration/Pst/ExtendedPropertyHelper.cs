/*
 * Reads extended properties from PST items by matching their tags against fixed numeric IDs.
 * GetReccurenceBlob returns one raw byte value from the item itself. GetModifiedInstances looks
 * inside embedded attachment items for two date properties and builds one instance per attachment.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Pst;

namespace MelveVia.Migrate.Migration.Pst
{
    public static class ExtendedPropertyHelper
    {
        /// <summary>
        /// These IDs are compared only with tags of type ExtendedPropertyId, so properties tagged
        /// any other way never match.
        /// </summary>
        public static class Constants
        {
            public static int ReccurenceBlobId1 = 0x8116;
            public static int ReccurenceBlobId2 = 0x8216;
            public static int OriginalDateTimeId = 0x8228;
            public static int ModifiedDateTimeId = 0x820D;
        }

        public static byte[] GetReccurenceBlob(Item item)
        {
            // The first property matching either blob ID wins, and null is returned when none
            // match.
            foreach (var extendedProperty in item.ExtendedProperties)
            {
                int? extendedPropertyId = null;
                if (extendedProperty.Tag is ExtendedPropertyId)
                {
                    extendedPropertyId = ((ExtendedPropertyId)extendedProperty.Tag).Id;
                }

                if (extendedPropertyId != null && (extendedPropertyId == Constants.ReccurenceBlobId1 || extendedPropertyId == Constants.ReccurenceBlobId2))
                {
                    return extendedProperty.Value;
                }
            }

            return null;
        }

        public static List<ModifiedInstance> GetModifiedInstances(Item item)
        {
            var modifiedInstances = new List<ModifiedInstance>();

            foreach (var attachment in item.Attachments)
            {
                // Attachments without an embedded item, or without its property list, add nothing
                // to the result.
                if (attachment == null || attachment.EmbeddedItem == null || attachment.EmbeddedItem.ExtendedProperties == null)
                {
                    continue;
                }

                // An instance is added even when neither date property is found, leaving its dates
                // at their defaults. If a property repeats, the last value wins.
                var modifiedInstance = new ModifiedInstance();
                foreach (var extendedProperty in attachment.EmbeddedItem.ExtendedProperties)
                {
                    if (extendedProperty.Tag is ExtendedPropertyId)
                    {
                        var extendedPropertyId = ((ExtendedPropertyId)extendedProperty.Tag).Id;
                        if (extendedPropertyId == Constants.ModifiedDateTimeId)
                        {
                            modifiedInstance.ModifiedDateTime = extendedProperty.GetDateTimeValue();
                        }

                        if (extendedPropertyId == Constants.OriginalDateTimeId)
                        {
                            modifiedInstance.OriginalDateTime = extendedProperty.GetDateTimeValue();
                        }
                    }
                }

                modifiedInstances.Add(modifiedInstance);
            }

            return modifiedInstances;
        }
    }
}
