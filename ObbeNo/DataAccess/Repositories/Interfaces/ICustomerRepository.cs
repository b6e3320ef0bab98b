using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface ICustomerRepository
{
    IEnumerable<CustomerEntry> GetAll();

    CustomerEntry? GetById(Guid id);

    /// <summary>
    /// Turns the customer's centralised logging off and returns the customer as it is now.
    /// </summary>
    CustomerEntry? DeleteCloudLoggingConnectionsByProjectId(Guid customerId);

    /// <summary>
    /// Sets the customer's centralised logging URL.
    /// </summary>
    void UpdateCloudLoggingUrl(Guid customerId, string cloudLoggingUrl);
}
