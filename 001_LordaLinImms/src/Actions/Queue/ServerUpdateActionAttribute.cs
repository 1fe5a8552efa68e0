/*
 * Class-only attribute that tags a server update action type with its update strategy.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Actions.Queue;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ServerUpdateActionAttribute : Attribute
{
    public ServerUpdateStrategy UpdateStrategy { get; set; }
}
