/*
 * Role entity holding a name, a description, timestamps, a container flag and its permission
 * links. Its own configuration only applies the shared base mapping, because the link rows
 * configure the relationship from their side.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore.Update.Internal;

namespace LordaLin.Imms.Data.Entities
{
    public class Role : EntityWithId, INamed,
        IDescribed, IHasLastModified, IEntityTypeConfiguration<Role>
    {
        private bool _containerRole = false;
        private DateTime? _created;
        private string? _description;
        private DateTime? _lastModified;
        private string? _name;
        private ICollection<RolePermission>? _permissions = default;

        public bool ContainerRole { get => _containerRole; set => SetProperty(ref _containerRole, value); }

        public DateTime? Created { get => _created; set => SetProperty(ref _created, value); }
        /// <summary>
        /// Description allows up to 8000 characters, while Name has no length limit set here.
        /// </summary>
        [MaxLength(8000)]
        public string? Description { get => _description; set => SetProperty(ref _description, value); }

        public DateTime? LastModified { get => _lastModified; set => SetProperty(ref _lastModified, value); }

        public string? Name { get => _name; set => SetProperty(ref _name, value); }

        /// <summary>
        /// Pairs this collection with RolePermission.Role, matching the WithMany(p =&gt;
        /// p.Permissions) in RolePermission.Configure, so both sides describe one relationship.
        /// </summary>
        [InverseProperty(nameof(RolePermission.Role))]
        public ICollection<RolePermission>? Permissions { get => _permissions; set => SetProperty(ref _permissions, value); }

        public void Configure(EntityTypeBuilder<Role> entity) => Configure<Role>(entity);
    }
}
