namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// An item that carries the retry record of its failure, if it failed.
/// </summary>
public interface IFailedItemRetry
{
    FailedItemRetry FailedItemRetry { get; set; }
}
