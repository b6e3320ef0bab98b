/*
 * Builds a Google Data contacts service for one user and gives it the request factory that the
 * base class creates from the user email, the activate flag, the "cp" string and the m8 feeds
 * address. Timeout reads and writes that factory's timeout.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;
using Google.GData.Client;
using Google.GData.Contacts;

internal sealed class ContactsGateway : ServiceBase, IGMailService
{
    private Service _service = null!;

    public ContactsGateway(Configuration configuration, string userEmail, bool activate)
        : base(configuration)
    {
        Service = new ContactsService(AppName);
        var requestFactory = CreateRequestFactory(userEmail, activate, "cp", "https://www.google.com/m8/feeds");
        // Timeout casts the factory to GDataRequestFactory, so a factory of another type would
        // make it throw InvalidCastException.
        Service.RequestFactory = (IGDataRequestFactory)requestFactory;
    }

    public Service Service
    {
        get => _service;
        set => _service = value;
    }

    public int Timeout
    {
        get { return ((GDataRequestFactory)Service.RequestFactory).Timeout; }
        set
        {
            // Any value below -1 is stored as int.MaxValue, while -1 and non-negative values are
            // kept as given.
            if (value > int.MaxValue || value < -1)
            {
                ((GDataRequestFactory)Service.RequestFactory).Timeout = int.MaxValue;
            }
            else
            {
                ((GDataRequestFactory)Service.RequestFactory).Timeout = value;
            }
        }
    }
}
