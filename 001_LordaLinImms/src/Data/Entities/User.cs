/*
 * Defines the stored user account. It holds the link to an authentication provider, audit links to
 * the users who created, requested and last updated it, login and password counters and
 * timestamps, an owned mobile session, and role and permission collections. Every setter goes
 * through SetProperty on the base type, so all changes to backing fields take one path. Configure
 * supplies the Entity Framework Core mapping: the status is stored as text, references are cleared
 * rather than deleted when a linked provider or user goes away, and names are unique per provider.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace LordaLin.Imms.Data.Entities;

public class User : Person, INamed, IUserInfo, IEntityTypeConfiguration<User>
{

    /// <summary>
    /// Nullable foreign key. It is cleared, not cascaded, when the provider is deleted.
    /// </summary>
    public long? AuthenticationProviderId { get; set; }

    AuthenticationProvider authenticationProvider;
    public AuthenticationProvider AuthenticationProvider
    {
        get => authenticationProvider;
        set => SetProperty(ref authenticationProvider, value);
    }


    DateTime? created;
    public DateTime? Created
    {
        get => created;
        set => SetProperty(ref created, value);
    }


    /// <summary>
    /// Self-reference to another User. It is cleared when that user is deleted, so accounts they
    /// created survive.
    /// </summary>
    public long? CreatedById { get; set; }

    User createdBy;
    public User CreatedBy
    {
        get => createdBy;
        set => SetProperty(ref createdBy, value);
    }


    CurrentGeolocation currentGeolocation;
    public CurrentGeolocation CurrentGeolocation
    {
        get => currentGeolocation;
        set => SetProperty(ref currentGeolocation, value);
    }


    string defaultViewId;
    public string DefaultViewId
    {
        get => defaultViewId;
        set => SetProperty(ref defaultViewId, value);
    }


    string idpUserId;
    /// <summary>
    /// The column is capped at 10,485,760 characters, which is 10 × 1024 × 1024.
    /// </summary>
    [MaxLength(10485760)]
    public string IdpUserId
    {
        get => idpUserId;
        set => SetProperty(ref idpUserId, value);
    }


    DateTime? lastLogin;
    public DateTime? LastLogin
    {
        get => lastLogin;
        set => SetProperty(ref lastLogin, value);
    }


    /// <summary>
    /// Plain counter. It is not reset or checked anywhere in this type.
    /// </summary>
    int loginAttempts;
    public int LoginAttempts
    {
        get => loginAttempts;
        set => SetProperty(ref loginAttempts, value);
    }


    /// <summary>
    /// UserMobileSession is an owned type, so its values live with this user rather than in a row
    /// of their own, and it has no key.
    /// </summary>
    UserMobileSession mobileSession;

    public UserMobileSession MobileSession
    {
        get => mobileSession;
        set => SetProperty(ref mobileSession, value);
    }


    string name;
    public string Name
    {
        get => name;
        set => SetProperty(ref name, value);
    }


    OrganizationStructure organizationStructure;
    public OrganizationStructure OrganizationStructure
    {
        get => organizationStructure;
        set => SetProperty(ref organizationStructure, value);
    }


    DateTime? passwordModified;
    public DateTime? PasswordModified
    {
        get => passwordModified;
        set => SetProperty(ref passwordModified, value);
    }


    int passwordResetAttempts;
    public int PasswordResetAttempts
    {
        get => passwordResetAttempts;
        set => SetProperty(ref passwordResetAttempts, value);
    }


    DateTime? passwordResetCreated;
    public DateTime? PasswordResetCreated
    {
        get => passwordResetCreated;
        set => SetProperty(ref passwordResetCreated, value);
    }


    string registrationNotes;
    [MaxLength(2048)]
    public string RegistrationNotes
    {
        get => registrationNotes;
        set => SetProperty(ref registrationNotes, value);
    }


    string releaseNotesAcknowledged;
    public string ReleaseNotesAcknowledged
    {
        get => releaseNotesAcknowledged;
        set => SetProperty(ref releaseNotesAcknowledged, value);
    }


    public long? RequestedById { get; set; }

    User requestedBy;

    public User RequestedBy
    {
        get => requestedBy;
        set => SetProperty(ref requestedBy, value);
    }

    /// <summary>
    /// A user can have multiple roles applied at different levels in the Organization Structure
    /// </summary>
    ICollection<UserRole> roles;
    /// <summary>
    /// Ties this collection to UserRole.User. That way the User field on UserRole and this list
    /// describe one relation rather than two.
    /// </summary>
    [InverseProperty(nameof(UserRole.User))]
    public ICollection<UserRole> Roles
    {
        get => roles;
        set => SetProperty(ref roles, value);
    }


    DateTime? rulesAccepted;
    public DateTime? RulesAccepted
    {
        get => rulesAccepted;
        set => SetProperty(ref rulesAccepted, value);
    }


    bool serviceUser;
    public bool ServiceUser
    {
        get => serviceUser;
        set => SetProperty(ref serviceUser, value);
    }


    UserStatus? status;

    public UserStatus? Status
    {
        get => status;
        set => SetProperty(ref status, value);
    }


    DateTime? statusChanged;
    public DateTime? StatusChanged
    {
        get => statusChanged;
        set => SetProperty(ref statusChanged, value);
    }


    DateTime? updated;
    public DateTime? Updated
    {
        get => updated;
        set => SetProperty(ref updated, value);
    }


    public long? UpdatedById { get; set; }

    User updatedBy;

    public User UpdatedBy
    {
        get => updatedBy;
        set => SetProperty(ref updatedBy, value);
    }


    string uuid;
    /// <summary>
    /// Thirty-six characters fits a GUID written in its standard hyphenated text form.
    /// </summary>
    [MaxLength(36)]
    public string Uuid
    {
        get => uuid;
        set => SetProperty(ref uuid, value);
    }


    /// <summary>
    /// A user can have multiple permissions applied at different levels in the Organization Structure
    /// </summary>
    ICollection<UserPermission> permissions;
    /// <summary>
    /// Ties this collection to UserPermission.User, the same navigation that
    /// UserPermission.Configure names in WithMany.
    /// </summary>
    [InverseProperty(nameof(UserPermission.User))]
    public ICollection<UserPermission> Permissions
    {
        get => permissions;
        set => SetProperty(ref permissions, value);
    }


    /// <summary>
    /// Applies Configuration during creation of the database
    /// </summary>
    /// <param name="entity"></param>
    public void Configure(EntityTypeBuilder<User> entity)
    {
        // The enum is stored by member name, so renaming a UserStatus member breaks existing rows.
        entity.Property(p => p.Status).HasConversion<string>();
        entity
            .HasOne(p => p.AuthenticationProvider)
            .WithMany()
            .HasForeignKey(p => p.AuthenticationProviderId)
            .OnDelete(DeleteBehavior.SetNull);
        // The CreatedBy, RequestedBy and UpdatedBy relations all use SetNull. Removing a user only
        // blanks these audit links on other users.
        entity
            .HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.SetNull);
        entity
            .HasOne(p => p.RequestedBy)
            .WithMany()
            .HasForeignKey(p => p.RequestedById)
            .OnDelete(DeleteBehavior.SetNull);
        entity
            .HasOne(p => p.UpdatedBy)
            .WithMany()
            .HasForeignKey(p => p.UpdatedById)
            .OnDelete(DeleteBehavior.SetNull);
        // A name may repeat across providers but not within one. For example, "alex" can exist
        // once under provider 1 and once under provider 2.
        entity.HasIndex(p =>
            new
            {
                p.Name,
                p.AuthenticationProviderId
            })
            .IsUnique();
    }

}
