using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>Base class for the job which can inherit EAV properties (<see cref="Eav{T}"/>).</summary>
    public abstract class InheritedEavJob : JobState
    {
        private int flags;

        /// <summary>Gets or sets the combination of flags for controlling the inheritance.</summary>
        public int Flags
        {
            get => flags;
            set => SetProperty(ref flags, value);
        }

        /// <inheritdoc/>
        public void Configure(EntityTypeBuilder<InheritedEavJob> entity) => Configure<InheritedEavJob>(entity);
    }
}
