/*
 * Maps a group of tasks that may come from a TaskSetTemplate. Tasks is the inverse of
 * Task.TaskSet, and Configure adds the template link and the same string discriminator scheme that
 * Task uses.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities
{
    public class TaskSet : EntityWithId, IEntityTypeConfiguration<TaskSet>
    {
        public long? TaskSetTemplateId { get; set; }

        private TaskSetTemplate taskSetTemplate;
        public TaskSetTemplate TaskSetTemplate
        {
            get => taskSetTemplate;
            set => SetProperty(ref taskSetTemplate, value);
        }

        private ICollection<Task> tasks;
        [InverseProperty(nameof(Task.TaskSet))]
        public ICollection<Task> Tasks
        {
            get => tasks;
            set => SetProperty(ref tasks, value);
        }

        public void Configure(EntityTypeBuilder<TaskSet> entity)
        {
            base.Configure(entity);
            // Deleting a TaskSetTemplate deletes its sets. Task's own Cascade rule then deletes
            // those sets' tasks.
            entity.HasOne(p => p.TaskSetTemplate)
                .WithMany(p => p.TaskSetTemplateInstances)
                .HasForeignKey(p => p.TaskSetTemplateId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasDiscriminator<string>(DataEntity.DiscriminatorColumn);
            entity.HasIndex(DataEntity.DiscriminatorColumn);
        }
    }
}
