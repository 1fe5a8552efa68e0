/*
 * Base for entities that record the template they came from, by id only, with no navigation.
 */
namespace LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;

public abstract class TemplateBasedEntity : EntityWithId, ITemplateBased
{
    public long? TemplateId { get => this.templateId; set => this.SetProperty(ref this.templateId, value); }
    private long? templateId;
}
