/*
 * A property-only attribute carrying a ValidateType, a message and an optional setting prefix, all
 * read-only once built. Every constructor ends in the three-argument one, which defaults the type
 * to DefaultSettings.
 */
using System;

namespace MelveVia.Migrate.Common.MigrationReadiness
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MigrationReadinessAttribute : Attribute
    {
        private readonly string _message = null;
        private readonly ValidateType _validateType = ValidateType.DefaultSettings;
        private readonly string _settingPrefix = null;

        public MigrationReadinessAttribute() : this(string.Empty)
        {
        }

        public MigrationReadinessAttribute(string message = "") : this(ValidateType.DefaultSettings, message, null)
        {
        }

        public MigrationReadinessAttribute(string message, string settingPrefix) : this(ValidateType.DefaultSettings, message, settingPrefix)
        {
        }

        /// <summary>
        /// When the message is null or empty, DefaultSettings and Required each get a fixed text,
        /// while other ValidateType values keep the empty or null message. For example,
        /// [MigrationReadiness(ValidateType.Required)] yields Message "Settings_Value_Required"
        /// with a null SettingPrefix, while [MigrationReadiness("Text", "Pre")] keeps "Text" and
        /// "Pre" under DefaultSettings.
        /// </summary>
        public MigrationReadinessAttribute(ValidateType validateType, string message = "", string settingPrefix = null)
        {
            _validateType = validateType;
            if (string.IsNullOrEmpty(message))
            {
                switch (validateType)
                {
                    case ValidateType.DefaultSettings:
                        message = "Setings_Non_Default";
                        break;

                    case ValidateType.Required:
                        message = "Settings_Value_Required";
                        break;
                }
            }

            _message = message;
            _settingPrefix = settingPrefix;
        }

        public string Message
        {
            get
            {
                return _message;
            }
        }

        public ValidateType ValidateType
        {
            get
            {
                return _validateType;
            }
        }

        public string SettingPrefix
        {
            get
            {
                return _settingPrefix;
            }
        }
    }
}
