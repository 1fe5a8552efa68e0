/*
 * Records a FieldBehavior for one association in one entity state, with a last-modified time. The
 * generic subclass narrows Association and State to concrete types while storing them through the
 * base properties, so both views share one backing field each.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities
{

    
    public abstract class EavStateBehavior : EntityWithId
    {
        private EavAssociation? _association;
        private FieldBehavior? _behavior;
        private DateTime? _lastModified;
        private EntityState? _state;

        public long? AssociationId { get; set; }
        public EavAssociation? Association { get => _association; set => SetProperty(ref _association, value); }
        public FieldBehavior? Behavior { get => _behavior; set => SetProperty(ref _behavior, value); }
        public DateTime? LastModified { get => _lastModified; set => SetProperty(ref _lastModified, value); }
        public long? StateId { get; set; }
        public EntityState? State { get => _state; set => SetProperty(ref _state, value); }
        protected void Configure<T>(EntityTypeBuilder<T> entity) where T : EavStateBehavior
        {
            base.Configure(entity);
            // Restrict prevents deleting a state still used here; the Association relationship is
            // not mapped in this method.
            entity.HasOne(p => p.State).WithMany().HasForeignKey(p => p.StateId).OnDelete(DeleteBehavior.Restrict);
        }
    }

    public class EavStateBehavior<TEavAssociation, TEntityState> : EavStateBehavior where TEavAssociation : EavAssociation where TEntityState : EntityState
    {
        /// <summary>
        /// These hide rather than override the base properties, so code holding a base
        /// EavStateBehavior reference sees the untyped versions. The getter's cast throws
        /// InvalidCastException if a different subtype was stored through the base, while null
        /// passes through as null.
        /// </summary>
        public new TEavAssociation? Association { get => (TEavAssociation?) base.Association; set => base.Association = value; }
        public new TEntityState? State { get => (TEntityState?) base.State; set => base.State = value; }

    }
}
