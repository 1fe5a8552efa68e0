/*
 * Auto-save entry built from an entity PDF form model, with its behaviour coming from
 * BaseAutoSave.
 */
namespace LordaLin.Imms.Models;

public class PdfFormAutoSave
    : BaseAutoSave
{
    private PdfFormAutoSave() {
    }

    public PdfFormAutoSave(EntityPdfFormModel model)
        : base(model) {
    }
}
