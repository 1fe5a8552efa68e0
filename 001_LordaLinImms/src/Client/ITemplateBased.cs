/*
 * Exposes a nullable, settable long template id on implementers.
 */
namespace LordaLin.Imms.Client;

public interface ITemplateBased
{
    long? TemplateId { get; set; }
}
