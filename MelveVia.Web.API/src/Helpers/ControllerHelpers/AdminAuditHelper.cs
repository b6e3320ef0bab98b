/*
 * Serves the admin audit screens: a filtered, sorted and paged audit list, the initial filter
 * values and dropdowns, and the detail pairs of one audit entry. GetAuditData turns request
 * sentinels into null filters, loads matching records from the audit repository, converts them to
 * view DTOs with localized messages, then sorts and slices them in memory. GetInitData fills a
 * default date range plus customer, audit type and user dropdowns, each list led by the shared
 * "--ALL--" item. Each public method logs unexpected exceptions and rethrows them as
 * BadRequestException; GetAuditDetails lets NotFoundException pass through unchanged.
 */
namespace MelveVia.Web.API.Helpers.ControllerHelpers;
using MelveVia.Migrate.Common;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Localization;
using ObbeNo.Domain.Utils;
using ObbeNo.Localization;
using ObbeNo.Common.User;
using System.Globalization;

/// <summary>
/// Admin audit helper
/// </summary>
public class AdminAuditHelper : IAdminAuditHelper
{
    private readonly ILogger<AdminAuditHelper> _logger;
    private readonly IAuditRepository _auditRepo;
    private readonly IUserRepository _userRepo;
    private readonly ICustomerRepository _customerRepo;
    private readonly ILocalizationProvider _localizationProvider;
    private readonly IUserInfoProvider _userInfoProvider;
    protected readonly RoleManager<IdentityRole<Guid>> _roleManager;
    /// <summary>
    /// Maps lowercase sort column names to key selectors on AuditDto; GetAuditData lowercases the
    /// requested column before looking it up here.
    /// </summary>
    private readonly Dictionary<string, Func<AuditDto, object>> _auditSortingColumns;
    /// <summary>
    /// One shared instance heads both the audit type and user lists; its "-1" value matches the
    /// sentinel GetAuditData reads as "no audit type filter".
    /// </summary>
    private readonly DropdownItemDto _allItem = new DropdownItemDto { Text = $@"--ALL--", Value = "-1" };

    public AdminAuditHelper(ILogger<AdminAuditHelper> logger, IAuditRepository auditRepo, IUserRepository userRepo, ICustomerRepository customerRepo, ILocalizationProvider localizationProvider, IUserInfoProvider userInfoProvider, RoleManager<IdentityRole<Guid>> roleManager)
    {
        this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this._auditRepo = auditRepo ?? throw new ArgumentNullException(nameof(auditRepo));
        this._userRepo = userRepo ?? throw new ArgumentNullException(nameof(userRepo));
        this._customerRepo = customerRepo ?? throw new ArgumentNullException(nameof(customerRepo));
        this._localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
        this._userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        this._roleManager = roleManager ?? throw new ArgumentNullException(nameof(roleManager));

        // Keys must stay lowercase, because lookups use the lowercased request column; an unknown
        // name falls back to sorting by date.
        this._auditSortingColumns = new Dictionary<string, Func<AuditDto, Object>>
        {
            {"customer", n => n.Customer},
            {"email", n => n.UserEmail},
            {"date", n => n.Date },
            {"ipaddress", n => n.IpAddress},
            {"message", n => n.Message},
            {"audittype", n => n.AuditType}
        };
    }

    /// <summary>
    /// Gets audit data
    /// </summary>
    /// <param name="parameters">Controller parameters</param>
    /// <returns></returns>
    public AuditDataTableResponse GetAuditData(AuditDataTableRequest parameters)
    {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));

        try
        {
            //---Getting audit data-------------------------------
            var searchParameters = new AuditSearchParameters
            {
                AuditType = parameters.AuditTypeId == -1 ? null : (AuditType)parameters.AuditTypeId,
                CustomerId = parameters.CustomerId == Guid.Empty ? null : parameters.CustomerId,
                UserId = parameters.UserId == Guid.Empty ? null : parameters.UserId,
                DateFrom = parameters.DateFrom,
                DateTo = parameters.DateTo,
                IpAddress = !string.IsNullOrEmpty(parameters.IpAddress) ? parameters.IpAddress : null,
            };


            List<AuditDto> audits = this.GetAuditData(searchParameters);
            // The total is taken before paging, so it counts every matching record rather than
            // only the returned page.
            int totalRecords = audits.Count;

            //---Sorting-------------------------------
            if (string.IsNullOrEmpty(parameters.SortingColumn))
            {
                // With no column given, the default is newest first; this overwrites the caller's
                // request object.
                parameters.SortingColumn = "date";
                parameters.SortingDirection = "desc";
            }

            string sortColumnName = parameters.SortingColumn.ToLower();
            Func<AuditDto, Object> sortingFunc = !this._auditSortingColumns.ContainsKey(sortColumnName) ? a => a.Date : this._auditSortingColumns[sortColumnName];
            // Any direction other than exactly "asc", including null or "ASC", sorts descending.
            audits = parameters.SortingDirection == "asc" ? audits.OrderBy(sortingFunc).ToList() : audits.OrderByDescending(sortingFunc).ToList();

            //---Paging-------------------------------
            if (parameters.DisplayStart != 0 && parameters.DisplayStart % parameters.DisplayLength != 0)
            {
                parameters.DisplayStart = 0;
            }

            // Example with 25 records and length 10: start 30 gives an empty page, start 20 takes
            // the last 5 rows through the next branch, and start 10 takes rows 10 to 19.
            if (parameters.DisplayStart >= audits.Count)
            {
                audits = new List<AuditDto>();
            }
            else if (parameters.DisplayStart + parameters.DisplayLength >= audits.Count)
            {
                audits = audits.ToList().GetRange(parameters.DisplayStart, audits.Count() - parameters.DisplayStart);
            }
            else
            {
                audits = audits.ToList().GetRange(parameters.DisplayStart, parameters.DisplayLength);
            }

            var data = new AuditDataTableResponse
            {
                TotalRecords = totalRecords,
                Items = audits,
            };

            return data;
        }
        catch (Exception exc)
        {

            // Any failure in filtering, sorting or paging reaches the caller as a generic invalid
            // request, with the details kept only in the log.
            _logger.LogError(exc, exc.Message);
            throw new BadRequestException(ExceptionMessage.INVALID_REQUEST);

        }
    }

    /// <summary>
    /// Gets admin audits init data
    /// </summary>
    /// <returns></returns>
    public AdminAuditInitResponse GetInitData()
    {
        try
        {
            // The default range runs from one month before today to the start of tomorrow, so all
            // of today falls inside it.
            var response = new AdminAuditInitResponse
            {
                DateFrom = DateTime.Today.AddMonths(-1),
                DateTo = DateTime.Today.AddDays(1),
            };

            // Fills the customer id, the audit types and the users; an exception from any of them
            // ends up in the catch below.
            this.LoadDropdowns(response);

            return response;
        }
        catch (Exception exc)
        {
            _logger.LogError(exc, exc.Message);
            throw new BadRequestException(ExceptionMessage.INVALID_REQUEST);
        }
    }

    /// <summary>
    /// Gets audit details
    /// </summary>
    /// <param name="auditId">Audit identifier</param>
    /// <returns></returns>
    /// <exception cref="NotFoundException"></exception>
    public List<KeyValuePair<string, string>> GetAuditDetails(int auditId)
    {
        ThrowIf.Argument.IsNull(auditId, nameof(auditId));

        try
        {
            var details = new List<KeyValuePair<string, string>>();

            // A missing entry is logged at information level and raised as NotFoundException,
            // which the first catch passes on unchanged so it is not turned into a bad request.
            AuditEntry? audit = _auditRepo.GetAuditEntry(auditId);
            if(audit == null)
            {
                this._logger.LogInformation($@"Audit entry with ID {auditId} not found.");
                throw new NotFoundException("Audit entry not found.");
            }

            // The "Executed by" pair appears only when the audit's user still exists; otherwise
            // the list starts with the user agent.
            UserEntry? user = _userRepo.GetUser(audit.UserId);
            if (user != null)
            {
                details.Add(new KeyValuePair<string, string>("Executed by", $@"{user.FirstName} {user.LastName}"));
            }

            details.Add(new KeyValuePair<string, string>("User agent", EncodeUtil.Normalize(audit.UserAgent)));

            // OK entries add controller, action and parameters, and ERROR entries add the error
            // message, call stack and, when present, additional info; any other type adds nothing
            // beyond the user agent.
            switch (audit.AuditType)
            {
                case AuditType.OK:
                {
                    details.Add(new KeyValuePair<string, string>("Controller", audit.Controller));
                    details.Add(new KeyValuePair<string, string>("Action", audit.Action));
                    details.Add(new KeyValuePair<string, string>("Action parameters", EncodeUtil.Normalize(audit.ActionParameters)));
                    break;
                }
                case AuditType.ERROR:
                {
                    details.Add(new KeyValuePair<string, string>("Error message", EncodeUtil.Normalize(audit.ErrorMessage)));
                    details.Add(new KeyValuePair<string, string>("Error call stack", EncodeUtil.Normalize(audit.ErrorCallstack)));
                    if (!string.IsNullOrEmpty(audit.AdditionalInfo))
                    {
                        details.Add(new KeyValuePair<string, string>("Additional info", EncodeUtil.Normalize(audit.AdditionalInfo)));
                    }
                    break;
                }
            }

            return details;
        }
        catch (NotFoundException)
        {
            throw;
        }
        catch (Exception exc)
        {
            _logger.LogError(exc, exc.Message);
            throw new BadRequestException(ExceptionMessage.INVALID_REQUEST);
        }
    }


    private List<AuditDto> GetAuditData(AuditSearchParameters parameters)
    {
        // Filtering happens in the repository; sorting and paging in the caller run on the full
        // materialized list.
        List<AuditRecord> audits = _auditRepo.GetAuditData(parameters).ToList();

        return this.PrepareAuditForView(audits);
    }

    private void LoadDropdowns(AdminAuditInitResponse response)
    {
        this.LoadCustomersDropdowns(response);
        this.LoadAuditType(response);
        this.LoadUsersDropdown(response);
    }

    private void LoadCustomersDropdowns(AdminAuditInitResponse response)
    {
        // Only the current user's customer id is set on the response; when no customer matches,
        // CustomerId keeps its default value.
        CustomerEntry? customer = _customerRepo.GetAll().FirstOrDefault(c => c.Id == _userInfoProvider.CurrentUser.CustomerId);

        if (customer != null)
        {
            response.CustomerId = customer.Id;
        }
    }

    private void LoadAuditType(AdminAuditInitResponse response)
    {
        // Builds one item per AuditType member, with the member name as text and its numeric
        // value, written in invariant culture, as the value that GetAuditData casts back.
        response.AuditTypes = Enum.GetValues(typeof(AuditType)).Cast<AuditType>()
            .Select(at => new DropdownItemDto
            {
                Text = at.ToString(),
                Value = ((int)at).ToString(CultureInfo.InvariantCulture)
            })
            .ToList();

        response.AuditTypes.Insert(0, _allItem);

    }
    private void LoadUsersDropdown(AdminAuditInitResponse response)
    {
        List<UserEntry> users = _userRepo.GetAll();

        // Users appear in repository order, each keyed by the string form of its id.
        response.Users = users.Select(u => new DropdownItemDto
        {
            Text = u.UserName,
            Value = u.Id.ToString()
        }).ToList();

        response.Users.Insert(0, _allItem);
    }

    /// <summary>
    /// Converts each record to a DTO in input order, leaving the sorting to the caller.
    /// </summary>
    private List<AuditDto> PrepareAuditForView(List<AuditRecord> audits)
    {
        var output = new List<AuditDto>();

        foreach (AuditRecord l in audits)
        {
            output.Add(new AuditDto
            {
                AuditId = l.AuditId,
                Customer = l.Customer,
                UserEmail = l.UserEmail,
                Date = l.Date,
                DateFormatted = l.Date.ToUniversalTime(),
                AuditType = l.AuditType.ToString("G"),
                Message = AuditMessage.Deserialize(l.Message).Localize(_localizationProvider),
                IpAddress = l.IpAddress,
                UserAgent = l.UserAgent
            });

        }

        return output;
    }
}
