namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The event colours of Google Calendar, by their colour id.
    /// </summary>
    public enum GoogleColor
    {
        LightBlue = 1,
        LightGreen = 2,
        Purple = 3,
        Pink = 4,
        Yellow = 5,
        Peach = 6,
        Teal = 7,
        Grey = 8,
        Blue = 9,
        Green = 10,
        Red = 11
    }
}
