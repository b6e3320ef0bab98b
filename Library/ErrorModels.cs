/// <summary>
/// Newtonsoft.Json models for an error payload shaped as
/// {"error":{"code":...,"message":{"lang":...,"value":...}}}. ErrorResponse holds one ErrorDetail,
/// and ErrorDetail pairs a code string with a LocalizedText message. Each property only reads and
/// writes its backing field, so any JSON member that is absent stays null after deserialization.
/// </summary>
internal sealed class ErrorModels
{
    public sealed class LocalizedText
    {
        private string language;
        private string text;

        [Newtonsoft.Json.JsonPropertyAttribute("lang")]
        public string Language
        {
            get
            {
                return language;
            }

            set
            {
                language = value;
            }
        }

        /// <summary>
        /// Serialized as "value" even though the backing field is named text; renaming the property
        /// does not change the JSON name.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("value")]
        public string Value
        {
            get
            {
                return text;
            }

            set
            {
                text = value;
            }
        }
    }

    public sealed class ErrorResponse
    {
        private ErrorDetail error;

        [Newtonsoft.Json.JsonPropertyAttribute("error")]
        public ErrorDetail Error
        {
            get
            {
                return error;
            }

            set
            {
                error = value;
            }
        }
    }

    public sealed class ErrorDetail
    {
        private string code;
        private LocalizedText message;

        [Newtonsoft.Json.JsonPropertyAttribute("code")]
        public string Code
        {
            get
            {
                return code;
            }

            set
            {
                code = value;
            }
        }

        [Newtonsoft.Json.JsonPropertyAttribute("message")]
        public LocalizedText Message
        {
            get
            {
                return message;
            }

            set
            {
                message = value;
            }
        }
    }
}
