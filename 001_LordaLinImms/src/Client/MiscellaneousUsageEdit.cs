/*
 * Abstract base for editing miscellaneous usage records, binding the shared resource edit base to
 * MiscellaneousUsage_DTO.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public abstract class MiscellaneousUsageEdit : ResourceBaseEdit<MiscellaneousUsage_DTO>
    {
        protected MiscellaneousUsageEdit() : base() { }
    }
}
