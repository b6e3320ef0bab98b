/*
 * Describes one platform by id, names and group, plus a list of related platform ids. It starts
 * with empty strings and an empty list, so nothing in it is null after construction.
 */
using System.Collections.Generic;

namespace MelveVia.Web.API.DTO
{
    public class PlatformDto
    {
        private int id;
        private string name = string.Empty;

        private string groupName = string.Empty;

        private string platformName = string.Empty;

        /// <summary>
        /// The getter hands out this same list, so items added through PlatformIds change the DTO
        /// itself. The setter swaps in the caller's list reference.
        /// </summary>
        private List<int> platformIds = new();

        public PlatformDto()
        {
        }

        public int Id
        {
            get => id;
            set => id = value;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public string GroupName
        {
            get => groupName;
            set => groupName = value;
        }

        public string PlatformName
        {
            get => platformName;
            set => platformName = value;
        }

        public List<int> PlatformIds
        {
            get => platformIds;
            set => platformIds = value;
        }
    }
}
