namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The brackets around a message id.
    /// </summary>
    public static class MIG
    {
        public const string ANGLE_BRACKET_LEFT = "<";
        public const string ANGLE_BRACKET_RIGHT = ">";
    }
}
