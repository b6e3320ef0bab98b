/*
 * Reads customers and sets or clears each customer's cloud logging URL. Each call uses its own
 * short-lived connection.
 */
using Dapper;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class CustomerRepositoryPostgre : RepositoryPostgreBase, ICustomerRepository
{
    public CustomerRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public IEnumerable<CustomerEntry> GetAll()
    {
        using var connection = OpenConnection();
        // Customers are listed alphabetically by name.
        return connection.Query<CustomerEntry>("SELECT * FROM Customers ORDER BY Name").ToList();
    }

    public CustomerEntry? GetById(Guid id)
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<CustomerEntry>("SELECT * FROM Customers WHERE Id = @id", new { id });
    }

    /// <summary>
    /// Clears the customer's CloudLoggingUrl and returns the updated row through RETURNING, or null
    /// when no customer has that id.
    /// </summary>
    public CustomerEntry? DeleteCloudLoggingConnectionsByProjectId(Guid customerId)
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<CustomerEntry>(
            "UPDATE Customers SET CloudLoggingUrl = NULL WHERE Id = @customerId RETURNING *", new { customerId });
    }

    public void UpdateCloudLoggingUrl(Guid customerId, string cloudLoggingUrl)
    {
        using var connection = OpenConnection();
        // The number of affected rows is not checked, so an unknown customer id changes nothing
        // and raises no error.
        connection.Execute("UPDATE Customers SET CloudLoggingUrl = @cloudLoggingUrl WHERE Id = @customerId", new { customerId, cloudLoggingUrl });
    }
}
