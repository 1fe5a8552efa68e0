/*
 * Holds a snapshot of a user's name, status, provider, creation data and rules acceptance, linked
 * back to the User it describes. Unlike User, every relation here cascades on delete. Removing the
 * user, the creating user or the provider therefore removes the matching history rows. No unique
 * index is set, so many rows may share one user.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
namespace LordaLin.Imms.Data.Entities;

public class UserHistory : PersonHistory, INamed, IEntityTypeConfiguration<UserHistory>
{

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


    public long? CreatedById { get; set; }

    User createdBy;

    public User CreatedBy
    {
        get => createdBy;
        set => SetProperty(ref createdBy, value);
    }


    string name;
    public string Name
    {
        get => name;
        set => SetProperty(ref name, value);
    }


    DateTime? rulesAccepted;

    public DateTime? RulesAccepted
    {
        get => rulesAccepted;
        set => SetProperty(ref rulesAccepted, value);
    }


    UserStatus? status;
    public UserStatus? Status
    {
        get => status;
        set => SetProperty(ref status, value);
    }


    /// <summary>
    /// Points to the user this snapshot describes. Many history rows may carry the same UserId.
    /// </summary>
    public long? UserId { get; set; }

    User user;
    public User User
    {
        get => user;
        set => SetProperty(ref user, value);
    }


    /// <summary>
    /// Applies Configuration during creation of the database
    /// </summary>
    /// <param name="entity"></param>
    public void Configure(EntityTypeBuilder<UserHistory> entity)
    {
        // The status is stored by enum member name, matching the mapping in User, so both tables
        // hold the same text values.
        entity.Property(p => p.Status).HasConversion<string>();
        entity
            .HasOne(p => p.AuthenticationProvider)
            .WithMany()
            .HasForeignKey(p => p.AuthenticationProviderId)
            .OnDelete(DeleteBehavior.Cascade);
        // Deleting the user named in CreatedBy deletes every history row that user created.
        entity
            .HasOne(p => p.CreatedBy)
            .WithMany()
            .HasForeignKey(p => p.CreatedById)
            .OnDelete(DeleteBehavior.Cascade);
        // WithMany has no argument, so User has no collection of its history. The rows can only be
        // reached by querying on UserId.
        entity
            .HasOne(p => p.User)
            .WithMany()
            .HasForeignKey(p => p.UserId)
            .OnDelete(DeleteBehavior.Cascade);
    }

}
