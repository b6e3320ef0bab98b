namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The visibility of an appointment.
    /// </summary>
    public enum AppointmentPrivacy
    {
        Default,
        Normal,
        Public,
        Private
    }
}
