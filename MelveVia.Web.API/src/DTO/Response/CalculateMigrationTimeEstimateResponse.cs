/*
 * Returns an estimated migration duration in whole seconds, held as a long.
 */
namespace MelveVia.Web.API.DTO.Response;

public class CalculateMigrationTimeEstimateResponse
{
    public long EstimatedTimeInSeconds { get; set; }
}
