/*
 * Gives the key strings that log and status output in the SharePoint Online service code is looked
 * up by. Each static property returns a string equal to its own name. That string is fixed at
 * compile time by nameof, so the key always matches the member that exposes it.
 */
namespace MelveVia.Migrate.Migration.Sharepoint.Common.Resources
{
    /// <summary>
    /// Log and status texts of the SharePoint Online service base. The resources that hold them are
    /// not in the repository: each member gives its own name.
    /// </summary>
    public static class Msg
    {
        /// <summary>
        /// nameof is resolved by the compiler, so each getter returns a constant literal with no
        /// lookup or allocation. For example, Logger yields "Logger". Renaming a property changes
        /// the text it returns as well.
        /// </summary>
        public static string Logger => nameof(Logger);
        /// <summary>
        /// The properties do not depend on one another, and the numeric suffixes have gaps (041 is
        /// followed by 057). Adding or removing a key therefore needs no change to any other
        /// member.
        /// </summary>
        public static string Logger038 => nameof(Logger038);
        public static string Logger039 => nameof(Logger039);
        public static string Logger040 => nameof(Logger040);
        public static string Logger041 => nameof(Logger041);
        public static string Logger057 => nameof(Logger057);
        public static string Logger069 => nameof(Logger069);
        public static string Logger106 => nameof(Logger106);
        public static string Logger107 => nameof(Logger107);
        public static string Logger113 => nameof(Logger113);
        public static string Logger114 => nameof(Logger114);
        public static string Logger115 => nameof(Logger115);
        public static string Logger116 => nameof(Logger116);
        public static string Logger117 => nameof(Logger117);
        public static string Logger118 => nameof(Logger118);
        public static string Logger119 => nameof(Logger119);
        public static string Logger120 => nameof(Logger120);
        public static string Logger121 => nameof(Logger121);
        public static string Logger122 => nameof(Logger122);
        public static string Logger123 => nameof(Logger123);
        public static string Logger124 => nameof(Logger124);
        public static string Logger125 => nameof(Logger125);
        public static string Logger126 => nameof(Logger126);
        public static string Logger127 => nameof(Logger127);
        /// <summary>
        /// The members are in ordinal string order, not numeric order. Msg874 comes after Msg3448
        /// because the character '8' sorts after '3'.
        /// </summary>
        public static string Msg1406 => nameof(Msg1406);
        public static string Msg1621 => nameof(Msg1621);
        public static string Msg1629 => nameof(Msg1629);
        public static string Msg1633 => nameof(Msg1633);
        public static string Msg3369 => nameof(Msg3369);
        public static string Msg3379 => nameof(Msg3379);
        public static string Msg3447 => nameof(Msg3447);
        public static string Msg3448 => nameof(Msg3448);
        public static string Msg874 => nameof(Msg874);
        public static string Msg9004 => nameof(Msg9004);
        public static string Msg9005 => nameof(Msg9005);
        public static string Msg9007 => nameof(Msg9007);
        public static string Msg9010 => nameof(Msg9010);
        public static string Msg9011 => nameof(Msg9011);
        public static string Msg9017 => nameof(Msg9017);
        public static string Msg9027 => nameof(Msg9027);
        public static string Msg9029 => nameof(Msg9029);
        public static string Msg9032 => nameof(Msg9032);
        public static string Msg9039 => nameof(Msg9039);
        public static string Msg9051 => nameof(Msg9051);
        public static string Msg9056 => nameof(Msg9056);
        public static string Msg9068 => nameof(Msg9068);
        public static string Msg9077 => nameof(Msg9077);
        public static string Msg9080 => nameof(Msg9080);
    }
}
