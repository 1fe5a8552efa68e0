/*
 * Maps the email verification entity by passing its own type to the inherited generic Configure,
 * adding nothing else.
 */
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities;

public class EmailVerification : ContactVerification, IEntityTypeConfiguration<EmailVerification>
{
    public void Configure( Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<EmailVerification> entity )
    {
        Configure<EmailVerification>( entity );
    }
} // class: EmailVerification
