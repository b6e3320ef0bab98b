/*
 * Defines the request settings for three kinds of Google connection (Takeout, Vault and Workspace)
 * and FluentValidation validators for them. A generic base validator holds the shared rules: a
 * non-empty domain name containing a dot, a defined authentication method, and key fields that
 * depend on that method. Each concrete validator's constructor runs after the base constructor, so
 * it inherits those rules and then adds rules for its own fields.
 */
using MelveVia.Migrate.Migration.Core;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections
{
    /// <summary>
    /// The constraint lets the shared rules read the domain, the authentication method and the key
    /// fields on any of the settings types.
    /// </summary>
    public class GoogleSettingsValidator<TGoogleSettings> : AbstractValidator<TGoogleSettings>
        where TGoogleSettings : IGoogleSettingsDto
    {
        public GoogleSettingsValidator()
        {
            RuleFor(x => x.DomainName).NotEmpty().WithMessage("Domain name is required");
            RuleFor(x => x.GoogleAuthenticationMethod).IsInEnum().WithMessage("You must specify an authentication method");

            // This pattern needs at least one dot and a final label of two or more letters. For
            // example, "mail.example.com" matches as "mail." and "example." followed by "com".
            // "localhost" fails because it has no dot. The lookahead rejects a hyphen only at the
            // very start.
            RuleFor(x => x.DomainName)
                .Matches(@"^(?!-)(?:[A-Za-z0-9-]{1,63}\.)+[A-Za-z]{2,63}$")
                .WithMessage("Please enter a valid domain name.");

            // The When blocks make the key fields depend on the method. ServiceAccount needs an
            // email and a private key path, and the JSON path must be blank. PrivateKey reverses
            // the two paths. Any other enum value triggers neither block.
            When(x => x.GoogleAuthenticationMethod == GoogleAuthenticationMethod.ServiceAccount, () =>
            {
                RuleFor(x => x.ServiceAccountEmailAddress).NotEmpty().WithMessage("You must specify a service account email address");
                RuleFor(x => x.PrivateKeyPath).NotEmpty().WithMessage("You must specify the service account private key path");
                RuleFor(x => x.JsonKeyPath).Empty().WithMessage("Json needs to wbe empty for service account private key");
                RuleFor(x => x.ServiceAccountEmailAddress)
                    .Matches(@"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$")
                    .WithMessage("Service account email has to be a valid email address.");
            });

            When(x => x.GoogleAuthenticationMethod == GoogleAuthenticationMethod.PrivateKey, () =>
            {
                RuleFor(x => x.PrivateKeyPath).Empty().WithMessage("Private key path must be empty for JSON key authentication");
                RuleFor(x => x.JsonKeyPath).NotEmpty().WithMessage("You must specify the JSON key path");
            });
        }
    }

    public class GoogleTakeoutConnectionSettingValidator : GoogleSettingsValidator<GoogleTakeoutConnectionSettingsDto>
    {
        public GoogleTakeoutConnectionSettingValidator()
        {
            RuleFor(x => x.BucketName).NotEmpty().WithMessage("You must specify the Takeout bucket name");
            RuleFor(x => x.TakeoutPrefix).NotEmpty().WithMessage("You must specify the Takeout prefix");
            // This reuses the domain-name pattern, so a bucket name passes only if it contains a
            // dot.
            RuleFor(x => x.BucketName)
                .Matches(@"^(?!-)(?:[A-Za-z0-9-]{1,63}\.)+[A-Za-z]{2,63}$")
                .WithMessage("Please enter a valid bucket name.");
        }
    }

    public class GoogleTakeoutConnectionSettingsDto : IGoogleSettingsDto, IConnectionSettingsDto
    {
        public required string DomainName { get; set; }
        public string? JsonKeyPath { get; set; }
        public string? PrivateKeyPath { get; set; }
        /// <summary>
        /// This property is not required, so a request that omits it gets the enum's default value,
        /// which IsInEnum then checks.
        /// </summary>
        public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }
        public string? ServiceAccountEmailAddress { get; set; }
        public required string BucketName { get; set; }
        public required string TakeoutPrefix { get; set; }
    }

    public class GoogleVaultConnectionSettingsDto : IGoogleSettingsDto, IConnectionSettingsDto 
    {
        public required string DomainName { get; set; }
        public string? JsonKeyPath { get; set; }
        public string? PrivateKeyPath { get; set; }
        public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }
        public string? ServiceAccountEmailAddress { get; set; }
        public required string AdminUsername { get; set; }
        public bool GoogleMailLimitedScopes { get; set; } = false;
    }

    public class GoogleVaultConnectionSettingsValidator : GoogleSettingsValidator<GoogleVaultConnectionSettingsDto>
    {
        public GoogleVaultConnectionSettingsValidator()
        {
            RuleFor(x => x.AdminUsername).NotEmpty().WithMessage("You must specify the admin username");
            // The Vault settings spell this property AdminUsername, while the Workspace settings
            // use AdminUserName, and each validator targets its own spelling.
            RuleFor(x => x.AdminUsername)
                .Matches(@"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$")
                .WithMessage("Admin username has to be a valid email address.");
        }
    }

    public class GoogleWorkspaceConnectionSettingValidator : GoogleSettingsValidator<GoogleWorkspaceConnectionSettingsDto>
    {
        public GoogleWorkspaceConnectionSettingValidator()
        {
            RuleFor(x => x.AdminUserName).NotEmpty().WithMessage("You must specify the admin username");
            RuleFor(x => x.AdminUserName)
                .Matches(@"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$")
                .WithMessage("Admin username has to be a valid email address.");
        }
    }

    public class GoogleWorkspaceConnectionSettingsDto : IGoogleSettingsDto, IConnectionSettingsDto
    {
        public required string DomainName { get; set; }
        public required string AdminUserName { get; set; }
        /// <summary>
        /// Unlike the Takeout and Vault settings, this type makes the authentication method
        /// required, so it must be set when the object is created.
        /// </summary>
        public required GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }

        public string? ServiceAccountEmailAddress { get; set; }
        public string? PrivateKeyPath { get; set; }
        public string? JsonKeyPath { get; set; }
        public bool GoogleMailLimitedScopes { get; set; } = false;
    }
}
