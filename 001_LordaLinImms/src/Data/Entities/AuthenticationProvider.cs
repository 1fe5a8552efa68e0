namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// Defines an authentication service that can be used to authenticate users.
    /// </summary>
    public class AuthenticationProvider : EntityWithId, INamed, ICanBeDisabled, IEntityTypeConfiguration<AuthenticationProvider>
    {
        private bool disabled;
        private string externalUserIdHint;
        private string externalUserIdRegex;
        private ExternalUserSystem? externalUsersSystem;
        private bool invisible;
        private string logoutUrl;
        private string name;
        private int order;
        private ICollection<AuthenticationProviderProperty> properties;
        private AccountReactivationPolicy? reactivationPolicy;
        private AuthenticationType? type;
        private string userPrompt;

        public bool Disabled { get => disabled; set => SetProperty(ref disabled, value); }

        /// <summary>
        /// Get or sets a hint for users as to what the format and constraints of
        /// their external users id should be. The value of this field will overriden/ignored
        /// if <see cref="ExternalUserIdRegex"/> is also defined.
        /// </summary>
        public string ExternalUserIdHint { get => externalUserIdHint; set => SetProperty(ref externalUserIdHint, value); }

        /// <summary>
        /// Get or sets a regular expression to use to match and validate the users' external user id. This field
        /// will override/negate any value provided to <see cref="ExternalUserIdHint"/> when populated.
        /// </summary>
        public string ExternalUserIdRegex { get => externalUserIdRegex; set => SetProperty(ref externalUserIdRegex, value); }

        /// <summary>
        /// Get or sets the external user system that this authentication provider integrates with
        /// to provide a means for authenticating users.
        /// </summary>
        [BackingField(nameof(externalUsersSystem))]
        public ExternalUserSystem? ExternalUserSystem { get => externalUsersSystem; set => SetProperty(ref externalUsersSystem, value); }

        /// <summary>
        /// A provider with Invisible set stays a stored provider, but only the flag says whether it
        /// is listed.
        /// </summary>
        public bool Invisible { get => invisible; set => SetProperty(ref invisible, value); }

        /// <summary>
        /// Get or set the url the user should be redirected to when they have logged out
        /// from this service successfully. This field can be left null.
        /// </summary>
        public string LogoutUrl { get => logoutUrl; set => SetProperty(ref logoutUrl, value); }

        public string Name { get => name; set => SetProperty(ref name, value); }

        /// <summary>
        /// Order holds the position of this provider among the others; it is not unique.
        /// </summary>
        public int Order { get => order; set => SetProperty(ref order, value); }

        [InverseProperty(nameof(AuthenticationProviderProperty.Provider))]
        public ICollection<AuthenticationProviderProperty> Properties { get => properties; set => SetProperty(ref properties, value); }

        /// <summary>
        /// Get or set the provider's account reactivation policy.
        /// </summary>
        public AccountReactivationPolicy? ReactivationPolicy { get => reactivationPolicy; set => SetProperty(ref reactivationPolicy, value); }

        /// <summary>
        /// Get or sets the account authentication type the provider should adhere to.
        /// </summary>
        public AuthenticationType? Type { get => type; set => SetProperty(ref type, value); }

        /// <summary>
        /// Get or set the user prompt to display on user interface to entice users
        /// to sign in with this provider. The value set to this cannot exceed 40 character.
        /// </summary>
        [MaxLength(40)]
        public string UserPrompt { get => userPrompt; set => SetProperty(ref userPrompt, value); }

        public void Configure(EntityTypeBuilder<AuthenticationProvider> entity)
        {
            base.Configure(entity);

            // The three enums below are stored as text, so renaming a member breaks rows already
            // saved.
            entity.Property(p => p.ExternalUserSystem)
                .HasConversion<string>();

            entity.Property(p => p.ReactivationPolicy)
                .HasConversion<string>();

            entity.Property(p => p.Type)
                .HasConversion<string>();

            // Provider names are unique, and name checks such as the keycloak test in
            // GetProviderMessageText rely on them.
            entity.HasIndex(p => p.Name)
              .IsUnique();
        }

        /// <summary>
        /// Get display text appropriate for the provider.
        /// </summary>
        public string GetProviderDisplayText()
        {
            // Fallback to a reasonable default (including the display name) when the UserPrompt value is not set
            return string.IsNullOrWhiteSpace(UserPrompt) ? $"{AppResources.LoginWith} {Name}" : UserPrompt;
        }

        /// <summary>
        /// Indicates if the username password form should be displayed for this provider.
        /// </summary>
        /// <returns>True if the form should be displayed.</returns>
        public bool ShouldDisplayUsernameOrPasswordField() => ShouldDisplayUsernameField() || ShouldDisplayPasswordField();

        /// <summary>
        /// Indicates if the username field of the username password form should be displayed for this provider.
        /// </summary>
        /// <returns>True if the form should be displayed.</returns>
        public bool ShouldDisplayUsernameField() => !IsCacType && IsNotOpenIdExternalUserSystem();

        /// <summary>
        /// Indicates if the password field of the username password form should be displayed for this provider.
        /// </summary>
        /// <returns>True if the form should be displayed.</returns>
        public bool ShouldDisplayPasswordField() => !IsCacType && IsNotOpenIdExternalUserSystem();

        /// <summary>
        /// Get details text appropriate for the provider.
        /// </summary>
        public string GetProviderMessageText()
        {
            // Any provider whose name contains "keycloak", in any case, gets no message text
            // whatever its Type.
            if (string.IsNullOrWhiteSpace(Name) == false && Name.Contains("keycloak", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // Only Internal (user name and password) and OpenidConnect have message text; Pki, other types and a null
            // Type return null.
            return Type switch
            {
                AuthenticationType.Internal => AppResources.LoginWithZenviVanUsernameAndPassword,
                AuthenticationType.OpenidConnect => AppResources.LoginWithCompanySingleSignOn,
                _ => null
            };
        }

        /// <summary>
        /// A Pki provider never shows the username or password field.
        /// </summary>
        private bool IsCacType => Type == AuthenticationType.Pki;

        /// <summary>
        /// A null ExternalUserSystem counts as not OpenID, so the fields show unless Type is Pki.
        /// </summary>
        private bool IsNotOpenIdExternalUserSystem() =>
            ExternalUserSystem != Client.ExternalUserSystem.DefaultOpenidconnect &&
            ExternalUserSystem != Client.ExternalUserSystem.Keycloak;
    }
}
