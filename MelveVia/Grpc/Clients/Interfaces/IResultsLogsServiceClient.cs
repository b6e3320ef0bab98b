/*
 * Declares a log download call plus export and import result queries, both returning an
 * ItemResultWrapper.
 */
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;

namespace MelveVia.Grpc.Clients.Interfaces;

public interface IResultsLogsServiceClient
{
    Task DownloadAsync(GetLogsParameters request);

    Task<ItemResultWrapper> GetExportResults(GetResultsParameters request);

    Task<ItemResultWrapper> GetImportResults(GetResultsParameters request);
}
