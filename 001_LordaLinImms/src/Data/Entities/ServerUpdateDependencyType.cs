/*
 * A server-update dependency is identified by Type, Name and Reference and must support equality;
 * its type is an entity, an attachment, or transitive.
 */
using System;

namespace LordaLin.Imms.Data.Entities
{
    public interface IServerUpdateDependency : IEquatable<IServerUpdateDependency>
    {
        ServerUpdateDependencyType Type { get; }
        string Name { get; }
        string Reference { get; }
    } // IServerUpdateDependency

    public enum ServerUpdateDependencyType
    {
        Entity,
        Attachment,
        Transitive
    } // ServerUpdateDependencyType
} // LordaLin.Imms.Data.Entities
