/*
 * Wraps a Directory API client for the account's calendar resources, created by
 * GoogleServiceFactory from the configuration, email and direction. It lists resources page by
 * page and maps each into a UserConfiguration marked for calendar processing, checks and resolves
 * single resources, and inserts new ones. Every request goes through ExecuteWithRetry with the
 * shared configuration, and "my_customer", the Directory API alias for the caller's own account,
 * is passed as the customer id throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Requests;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ResourcesResource = Google.Apis.Admin.Directory.directory_v1.ResourcesResource;

namespace MelveVia.Migrate.Migration.Google
{
    public class GoogleCalendarResourceService
    {
        private readonly DirectoryService service;

        private readonly Configuration configuration;

        /// <summary>
        /// Constructor, initialises the service
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="email"></param>
        /// <param name="export"></param>
        public GoogleCalendarResourceService(Configuration configuration, string email, bool export)
        {
            this.configuration = configuration;
            var googleServiceFactory = new GoogleServiceFactory(configuration);
            service = googleServiceFactory.CalendarResource(email, export);
        }

        /// <summary>
        /// Issues one list request with default paging; the response is discarded, so only a
        /// failure raised by ExecuteWithRetry matters.
        /// </summary>
        internal void TestConnection()
        {
            var request = service.Resources.Calendars.List("my_customer");

            request.ExecuteWithRetry(configuration, callerMemberName: "TestConnection");
        }

        public List<UserConfiguration> GetResourceList(CancellationToken? cancellationToken = null)
        {
            var request = service.Resources.Calendars.List("my_customer");

            // Pages hold up to 500 items and the loop follows NextPageToken until it is empty,
            // e.g. 1200 resources take three requests of 500, 500 and 200; a null or empty page
            // ends the loop and keeps the results gathered so far, and null items are skipped.
            request.MaxResults = 500;
            var resourcesList = new List<UserConfiguration>();
            do
            {
                // Cancellation is checked before each page request.
                cancellationToken?.ThrowIfCancellationRequested();
                var response = request.ExecuteWithRetry(configuration, callerMemberName: "GetResourceList");

                if (response?.Items == null || !response.Items.Any())
                {
                    request.PageToken = null;
                    Logger.Trace("Getting Calender ResourceList had null resources or items");
                    break;
                }

                request.PageToken = response.NextPageToken;
                resourcesList.AddRange(response.Items.Where(e => e != null).Select(GetUserConfiguration));
            } while (!string.IsNullOrEmpty(request.PageToken));

            return resourcesList;
        }

        public bool ResourceExists(string id)
        {
            // NotFound is passed with ReturnBehaviour.Null; the method returns true only when the
            // call yields a non-null resource.
            return service.Resources.Calendars.Get("my_customer", id).ExecuteWithRetry(configuration,
                new List<System.Net.HttpStatusCode> { System.Net.HttpStatusCode.NotFound }, behaviour: ReturnBehaviour.Null, callerMemberName: "ResourceExists") != null;
        }

        internal string ResolveResourceEmail(string email)
        {
            // A valid email is returned as is, with no request; anything else is taken as a
            // resource id and looked up to read its ResourceEmail.
            if (StringUtil.IsValidEmail(email))
            {
                return email;
            }

            var findResource = service.Resources.Calendars.Get("my_customer", email).ExecuteWithRetry(configuration, callerMemberName: "GetResourceEmail");
            return findResource.ResourceEmail;
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("GoogleCalendarResourceService");
        public void CreateResource(string resourceId, string resourceName, string resourceDescription, string resourceType)
        {
            try
            {
                // This check throws inside the try, so it too is logged as a warning before being
                // rethrown; description and type are set only when non-empty.
                if (string.IsNullOrEmpty(resourceId) || string.IsNullOrEmpty(resourceName))
                {
                    throw new Exception("Resource ID and name must be provided to create a resource within Google Apps.");
                }

                var resource = new CalendarResource
                {
                    ResourceId = resourceId,
                    ResourceName = resourceName
                };

                if (!string.IsNullOrEmpty(resourceDescription))
                {
                    resource.ResourceDescription = resourceDescription;
                }
                if (!string.IsNullOrEmpty(resourceType))
                {
                    resource.ResourceType = resourceType;
                }

                service.Resources.Calendars.Insert(resource, "my_customer").ExecuteWithRetry(configuration, callerMemberName: "CreateResource");
            }
            catch (Exception ex)
            {
                Logger.Warn("Exception creating resource, will retry. Message is {ExMessage}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// The resource email serves as both export and import name, name and description fill
        /// GivenName and FamilyName, and ResourceType is carried in Password; mail and contacts
        /// processing are off.
        /// </summary>
        private UserConfiguration GetUserConfiguration(CalendarResource calendarResource)
        {
            return new UserConfiguration(configuration)
            {
                ObjectType = UserType.Resource,
                ExportObjectType = UserType.Resource,
                ExportName = calendarResource.ResourceEmail,
                ImportName = calendarResource.ResourceEmail,
                GivenName = calendarResource.ResourceName,
                FamilyName = calendarResource.ResourceDescription,
                Password = calendarResource.ResourceType,
                ProcessMail = false,
                ProcessContacts = false,
                ProcessCalendar = true,
                ProcessUser = true
            };
        }
    }
}
