/*
 * Bundles the inputs for a directory user lookup: configuration, directory service, domain,
 * optional progress handler, user id and query, plus the all-domains, export and retry-time
 * settings.
 */
using Google.Apis.Admin.Directory.directory_v1;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.DomainUsers;

public class UsersLookupServiceParameters
{
  public UsersLookupServiceParameters(Configuration configuration, DirectoryService directoryService, string domain, 
    UsersObtainedHandler usersObtainedHandler = null, string userId = null, string query = null, bool allDomains = true, bool export = false)
  {
    this.Configuration = configuration;
    this.DirectoryService = directoryService;
    this.Domain = domain;
    this.UsersObtainedHandler = usersObtainedHandler;
    this.UserId = userId;
    this.Query = query;
    this.AllDomains = allDomains;
    this.Export = export;
  }

  public string Domain { get; set; }

  public Configuration Configuration { get; set; }

  public UsersObtainedHandler UsersObtainedHandler { get; set; }

  /// <summary>
  /// CustomerId is not set by the constructor and stays null until assigned.
  /// </summary>
  public string CustomerId { get; set; }

  public string UserId { get; set; }

  public string Query { get; set; }

  public bool AllDomains { get; set; }

  public DirectoryService DirectoryService { get; set; }

  /// <summary>
  /// RetryMinTime and RetryMaxTime are not constructor parameters; they keep 10000 and 60000 unless
  /// changed afterwards.
  /// </summary>
  public int RetryMinTime { get; set; } = 10000;

  public int RetryMaxTime { get; set; } = 60000;

  /// <summary>
  /// The constructor always assigns Export, so this initializer is overwritten and the effective
  /// default is the parameter's false.
  /// </summary>
  public bool Export { get; set; } = true;
}
