/*
 * Carries file filter settings, made up of one FileFilterOption value and lists of extensions and
 * MIME types, each exposed as a get/set property tagged [FileFilter].
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.ConfigSection
{
    public class FileFilterOptions
    {
        private FileFilterOption _fileFilterOption;

        /// <summary>
        /// Both lists start empty, so an unset filter reads as an empty list rather than null. The
        /// setters store whatever list they are given, null included.
        /// </summary>
        private List<string> _fileFilterExtensions = new List<string>();

        private List<string> _fileFilterMimeTypes = new List<string>();

        public FileFilterOptions()
        {

        }

        [FileFilter()]
        public FileFilterOption FileFilterOption
        {
            get => _fileFilterOption;
            set => _fileFilterOption = value;
        }

        [FileFilter()]
        public List<string> FileFilterExtensions
        {
            get => _fileFilterExtensions;
            set => _fileFilterExtensions = value;
        }

        [FileFilter()]
        public List<string> FileFilterMimeTypes
        {
            get => _fileFilterMimeTypes;
            set => _fileFilterMimeTypes = value;
        }
    }
}
