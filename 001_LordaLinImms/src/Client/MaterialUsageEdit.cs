/*
 * Abstract base for editing material usage records, binding the shared resource edit base to
 * MaterialUsage_DTO.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public abstract class MaterialUsageEdit : ResourceBaseEdit<MaterialUsage_DTO>
    {
        protected MaterialUsageEdit() : base() { }
    }
}
