/*
 * Async callback signature for processing one mail folder, given user statistics and a
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Models.Email;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

public delegate Task FolderMessageProcessor(MsGraphMailFolder folder, IUserStatistics userStatistics, CancellationToken cancellationToken);
