using System.Runtime.CompilerServices;
using MelveVia.Migrate.Migration.Core;

[assembly: InternalsVisibleTo("MelveVia.Migration.EMailArchive.UnitTests")]
