using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Google.Apis.Admin.Directory.directory_v1;
using System.Threading.Tasks;
using NLog;
using MelveVia.Migrate.Migration.Core;

using UserLookupResource = Google.Apis.Admin.Directory.directory_v1.UsersResource.ListRequest;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Google.DomainUsers;

namespace MelveVia.Migrate.Migration.Google
{
  /// <summary>
  /// Lists directory users for a customer or one domain and turns each into a UserConfiguration.
  /// </summary>
  public class GoogleDirectoryUserLookupService : IGoogleDirectoryUserLookupService
  {
    static readonly Logger log = LogManager.GetLogger("GoogleDirectoryUserLookupService");

    public List<UserConfiguration> GetUserList(CancellationToken cancellationToken, UsersLookupServiceParameters parameters)
    {
      ThrowIf.Argument.IsNull(cancellationToken, "cancellationToken");
      ThrowIf.Argument.IsNull(parameters, nameof(parameters));
      ThrowIf.Argument.IsEmpty(parameters.CustomerId, nameof(parameters.CustomerId));

      // With no query the whole directory is split into prefix queries run in parallel; a given
      // query is run as one paged request.
      if (string.IsNullOrWhiteSpace(parameters.Query))
      {
        return GetUserListParallel(cancellationToken, parameters);
      }

      return GetUserListSequential(parameters, cancellationToken);
    }

    /// <summary>
    /// Gets all users for a query,
    /// </summary>
    /// <param name="parameters"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private List<UserConfiguration> GetUserListSequential(UsersLookupServiceParameters parameters, CancellationToken cancellationToken)
    {
      ThrowIf.Argument.IsNull(parameters, nameof(parameters));
      ThrowIf.Argument.IsEmpty(parameters.Query, nameof(parameters.Query));

      UserLookupResource userLookupResource = ConfigureUserLookupResource(parameters);

      return GetUserListWithRequest(parameters, userLookupResource, cancellationToken);
    }

    /// <summary>
    /// Gets all users for a customer using parallel task per letter of the alphabet
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    private List<UserConfiguration> GetUserListParallel(CancellationToken cancellationToken, UsersLookupServiceParameters parameters)
    {
      // Keyed by lower-cased original e-mail, so a user returned by more than one prefix query is
      // kept once, the last write winning.
      var results = new ConcurrentDictionary<string, UserConfiguration>();
      var queries = GenerateQueriesForAlphabet();

      try
      {
        Parallel.ForEach(
          queries, 
          new ParallelOptions { MaxDegreeOfParallelism = 10 },
          (string query) =>
          {
            var userLookupRequest = ConfigureUserLookupResource(parameters, query);
            var users = GetUserListWithRequest(parameters, userLookupRequest, cancellationToken);
            log.Trace("Got {UsersFromQueryCount} Users from Query: {Query}", users.Count, query);
            foreach (var user in users)
            {
              try
              {
                results[user.OriginalEmail.ToLowerInvariant()] = user;
              }
              catch (Exception ex)
              {
                log.Error(ex, "Error processing User for Query: {Query}", query);
                // Rethrowing stops the parallel loop; Parallel.ForEach wraps the failure in an
                // AggregateException caught below.
                throw;
              }
            }
          });
      }
      catch (AggregateException ex)
      {
        // All inner messages are flattened into one exporter exception so callers see a single
        // error type.
        throw new GoogleExporterException(ex.GetFlattenedMessage());
      }

      return results.Values.ToList();
    }

    /// <summary>
    /// Retrieves a list of user configurations based on the specified user lookup parameters and cancellation token.
    /// </summary>
    /// <param name="parameters">The parameters used to filter and configure the user lookup. Cannot be null.</param>
    /// <param name="userLookupResource">The resource used to perform the user lookup. Must be properly initialized with any required credentials or
    /// context.</param>
    /// <param name="cancellationToken">A token that can be used to cancel the operation before it completes.</param>
    /// <returns>A list of user configurations that match the specified criteria. The list will be empty if no users are found;
    /// if the operation is canceled, it holds the users retrieved so far.</returns>
    private List<UserConfiguration> GetUserListWithRequest(UsersLookupServiceParameters parameters, UserLookupResource userLookupResource, CancellationToken cancellationToken)
    {
      global::Google.Apis.Admin.Directory.directory_v1.Data.Users users;
      var result = new List<UserConfiguration>();
      do
      {
        // On cancellation the pages fetched so far are returned rather than throwing.
        if (cancellationToken.IsCancellationRequested)
        {
          break;
        }

        users = userLookupResource.ExecuteWithRetry(
          configuration: parameters.Configuration,
          behaviour: ReturnBehaviour.Default);
        if (users != null)
        {
          // The next page token is set before the items are read, so the loop ends when the
          // service sends no token.
          userLookupResource.PageToken = users.NextPageToken;
          var hasUsers = users.UsersValue != null && users.UsersValue.Any();
          if (hasUsers)
          {
            foreach (var user in users.UsersValue)
            {
              if (user != null && !string.IsNullOrEmpty(user.PrimaryEmail))
              {
                try
                {
                  var userConfiguration = CreateUserConfiguration(user, parameters.Configuration);
                  if (userConfiguration != null)
                  {
                    result.Add(userConfiguration);
                  }
                }
                catch (Exception ex)
                {
                  // A user that cannot be converted is logged and skipped so one bad address does
                  // not stop the listing.
                  log.Warn(ex, "Invalid Email Address for: {UserPrimaryEmail}", user.PrimaryEmail);
                }
              }
            }
            if (parameters.UsersObtainedHandler != null && parameters.UserId != null)
            {
              // Reports the running total after each page; the two minus ones are passed as they
              // stand.
              parameters.UsersObtainedHandler(parameters.UserId, result.Count, -1, -1);
            }
          }
        }
        else
        {
          // A null response ends paging instead of repeating the same request forever.
          userLookupResource.PageToken = null;
        }
      }
      while (!string.IsNullOrEmpty(userLookupResource.PageToken));

      return result;
    }

    /// <summary>
    /// Creates a user lookup resource request using the specified parameters, optionally filtered by a query string.
    /// </summary>
    /// <param name="parameters">The parameters to use for the user lookup request. Must not be null.</param>
    /// <param name="query">An optional query string to filter the user list. If null or empty, the request will use the query specified in the
    /// parameters.</param>
    /// <returns>A configured user lookup request resource based on the provided parameters and query. The request will include
    /// paging settings, optional domain or customer filtering, and a reduced set of user fields for efficiency.</returns>
    private UserLookupResource ConfigureUserLookupResource(UsersLookupServiceParameters parameters, string query = null)
    {
      var userLookupResource = parameters.DirectoryService.Users.List();
      userLookupResource.Query = !string.IsNullOrEmpty(query) ? query : parameters.Query;
      // Results come in pages of at most 500, so paging through NextPageToken is required.
      userLookupResource.MaxResults = 500; // Need to page

      // Customer scope lists every domain of the account; otherwise only the given domain is
      // searched.
      if (parameters.AllDomains)
      {
        userLookupResource.Customer = parameters.CustomerId;
      }
      else
      {
        userLookupResource.Domain = parameters.Domain;
      }

      //Improves performance by returning only fields as needed
      userLookupResource.Fields = "users(id,primaryEmail,name/givenName,name/familyName,suspended),nextPageToken";
      return userLookupResource;
    }

    /// <summary>
    /// Generates a collection of search queries for email addresses, covering special characters, numeric prefixes, and
    /// alphabetic characters.
    /// </summary>
    /// <remarks>The returned collection can be used to facilitate wildcard or prefix-based email searches
    /// where matching is case-insensitive. The queries include special cases for common punctuation and all letters from
    /// 'a' to 'z', as well as numeric prefixes from 0 to 9.</remarks>
    /// <returns>A list of strings, each representing a query for email addresses beginning with a specific character or
    /// numeric prefix.</returns>
    private static List<string> GenerateQueriesForAlphabet()
    {
      // Besides digits and letters, addresses starting with "-", "_" or an apostrophe get their
      // own queries; the apostrophe is escaped for the query syntax. Users whose addresses start
      // with any other character are not covered by these 39 queries.
      var queries = new List<string>{"email:-", "email:_", "email:\\'"};
      for (var i = 0; i < 10; i++)
      {
        queries.Add("email:" + i.ToString() + "*");
      }
      // Character codes 97 to 122 are the lower-case letters a to z.
      for (var i = 97; i < 123; i++)
      {
        queries.Add("email:" + (char)i + "*");
      }

      return queries;
    }

    /// <summary>
    /// Creates a user configuration from a directory user object.
    /// </summary>
    /// <param name="user"></param>
    /// <param name="configuration"></param>
    /// <returns></returns>
    private static UserConfiguration CreateUserConfiguration(global::Google.Apis.Admin.Directory.directory_v1.Data.User user, Configuration configuration)
    {
      ThrowIf.Argument.IsNull(user, "user");

      try
      {
        var u = new UserConfiguration(configuration)
        {
           ExportName = user.PrimaryEmail.ToLowerInvariant(),
           ImportName = AsUserEmailHelper
            .ImportExportAsEmailAddress(StringUtil.GetEmailNamePart(user.PrimaryEmail), configuration.ImportDomain, false)
            .ToLowerInvariant()
        };

        var hasName = user.Name != null;
        // Users with no name object get "Unknown" for both names; a name object with null parts is
        // copied as it stands.
        u.GivenName = hasName ? user.Name.GivenName : "Unknown";
        u.FamilyName = hasName ? user.Name.FamilyName : "Unknown";
        u.ObjectType = UserType.User;
        u.ExportObjectType = UserType.User;
        u.ProcessMail = true;
        u.ProcessCalendar = true;
        u.ProcessContacts = true;
        u.ProcessUser = true;
        u.ProcessDocuments = true;
        u.ProcessSites = true;
        // Every listed user gets a fresh random 10-character password.
        u.Password = PasswordGenerator.Generate(10);
        u.IsSuspended = user.Suspended ?? false;
        u.OriginalEmail = user.PrimaryEmail;
        u.ObjectRef = user.Id;

        return u;
      }
      catch (Exception ex)
      {
        // On failure null is returned; GetUserListWithRequest then skips that user.
        log.Warn(ex, "Invalid User or Email Address for: {UserPrimaryEmail}", user.PrimaryEmail);
      }

      return null;
    }

  }
}
