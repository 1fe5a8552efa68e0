/*
 * Maps the link between a TaskSetTemplate and an entity state it applies to, along with an
 * AutoTransition flag and a collection of per-task-template link rows. Configure makes the link
 * depend on both ends and allows one row per template and state pair.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities
{
    public class TaskSetEntityStateLink : EntityWithId, IEntityTypeConfiguration<TaskSetEntityStateLink>
    {
        private bool autoTransition;
        public bool AutoTransition
        {
            get => autoTransition;
            set => SetProperty(ref autoTransition, value);
        }

        public long? ScopeStateId { get; set; }

        /// <summary>
        /// EntityState resolves to a type from the enclosing namespaces, not the EF Core
        /// EntityState enum that the using directive brings in. HasOne only accepts a reference
        /// type.
        /// </summary>
        private EntityState scopeState;
        public EntityState ScopeState
        {
            get => scopeState;
            set => SetProperty(ref scopeState, value);
        }

        public long? TaskSetTemplateId { get; set; }

        private TaskSetTemplate taskSetTemplate;
        public TaskSetTemplate TaskSetTemplate
        {
            get => taskSetTemplate;
            set => SetProperty(ref taskSetTemplate, value);
        }

        private ICollection<TaskSetEntityStateTaskTemplateLink> taskTemplates;
        [InverseProperty(nameof(TaskSetEntityStateTaskTemplateLink.TaskSetEntityState))]
        public ICollection<TaskSetEntityStateTaskTemplateLink> TaskTemplates
        {
            get => taskTemplates;
            set => SetProperty(ref taskTemplates, value);
        }

        public void Configure(EntityTypeBuilder<TaskSetEntityStateLink> entity)
        {
            base.Configure(entity);
            // Both links cascade, so removing either the state or the template deletes this row.
            entity.HasOne(p => p.ScopeState)
                .WithMany()
                .HasForeignKey(p => p.ScopeStateId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(p => p.TaskSetTemplate)
                .WithMany(p => p.EntityStates)
                .HasForeignKey(p => p.TaskSetTemplateId)
                .OnDelete(DeleteBehavior.Cascade);
            // The composite unique index rejects a second row for the same template and state
            // pair.
            entity.HasIndex(p => new { p.TaskSetTemplateId, p.ScopeStateId })
                .IsUnique();
        }
    }
}
