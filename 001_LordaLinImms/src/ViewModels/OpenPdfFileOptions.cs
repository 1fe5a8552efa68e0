namespace LordaLin.Imms.ViewModels;

/// <summary>What the user chose to do with a PDF file.</summary>
public enum OpenPdfFileOptions
{
    Open,
    Save,
    SaveDoNotShow,
}
