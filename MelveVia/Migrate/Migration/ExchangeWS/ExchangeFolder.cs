/*
 * Holds one folder's basic type, name and Exchange folder id. Dispose does nothing, so disposing
 * an instance releases nothing.
 */
using System;
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Exchange;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    public class ExchangeFolder : IDisposable
    {
        public void Dispose()
        {
            // nothing to do
        }

        public BasicFolderType FolderType { get; set; }
        public string Name { get; set; }
        public FolderId FolderId { get; set; }
    }
}
