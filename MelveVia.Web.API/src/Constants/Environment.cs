namespace MelveVia.Web.API.Constants
{
    /// <summary>
    /// Rules the request validators share.
    /// </summary>
    public static class Environment
    {
        /// <summary>
        /// The password rules Identity applies (Program's RegisterIdentity).
        /// </summary>
        public const string PasswordComplexityPattern = ObbeNo.Localization.MvvmValid.ValidPasswordStrengthRegEx;
    }
}
