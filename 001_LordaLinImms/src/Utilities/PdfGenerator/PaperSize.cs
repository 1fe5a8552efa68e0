/*
 * Catalogs the supported paper sizes, each with a stable numeric id, a display title and a
 * QuestPDF page size. Resolve maps a stored id or title back to one of them, with Letter as the
 * fallback.
 */
using QuestPDF.Helpers;

namespace LordaLin.Imms.Utilities.PdfGenerator;

public struct PaperSizes
{
    /// <summary>
    /// Each property returns a new instance on every access, so compare sizes by Id rather than by
    /// reference.
    /// </summary>
    public static PaperSize Letter => new(
        0,
        AppConstants.Letter,
        PageSizes.Letter);

    public static PaperSize Legal => new(
        1,
        AppConstants.Legal,
        PageSizes.Legal);

    /// <summary>
    /// Sizes here are in PDF points at 72 per inch, so 792 by 1224 is 11 by 17 inches.
    /// </summary>
    public static PaperSize Tabloid => new(
        2,
        AppConstants.Tabloid,
        new PageSize(792, 1224));

    public static PaperSize Executive => new(
        3,
        AppConstants.Executive,
        PageSizes.Executive);

    public static PaperSize AnsiC => new(
        4,
        AppConstants.AnsiC,
        new PageSize(1224, 1584));

    public static PaperSize AnsiD => new(
        5,
        AppConstants.AnsiD,
        new PageSize(1584, 2448));

    public static PaperSize AnsiE => new(
        6,
        AppConstants.AnsiE,
        new PageSize(2448, 3168));

    public static PaperSize ArchA => new(
        7,
        AppConstants.ArchA,
        PageSizes.ARCH_A);

    public static PaperSize ArchB => new(
        8,
        AppConstants.ArchB,
        PageSizes.ARCH_B);

    public static PaperSize ArchC => new(
        9,
        AppConstants.ArchC,
        PageSizes.ARCH_C);

    public static PaperSize ArchD => new(
        10,
        AppConstants.ArchD,
        PageSizes.ARCH_D);

    public static PaperSize ArchE => new(
        11,
        AppConstants.ArchE,
        PageSizes.ARCH_E);

    public static PaperSize Resolve(long? id, string? title = null)
    {
        // The id wins over the title: Resolve(1, "Tabloid") returns Legal, an unknown id falls
        // through to the title match, and Resolve(99, " ") returns Letter.
        if (id is not null)
        {
            var resolved = All.FirstOrDefault(
                it => it.Id == id);

            if (resolved is not null)
            {
                return resolved;
            }
        }

        if (!string.IsNullOrWhiteSpace(title))
        {
            // Title matching ignores case but not surrounding whitespace.
            var resolved = All.FirstOrDefault(
                it => string.Equals(it.Title, title, StringComparison.OrdinalIgnoreCase));

            if (resolved is not null)
            {
                return resolved;
            }
        }

        return Letter;
    }

    public static IReadOnlyList<PaperSize> All { get; } =
    [
        Letter,
        Legal,
        Tabloid,
        Executive,
        AnsiC,
        AnsiD,
        AnsiE,
        ArchA,
        ArchB,
        ArchC,
        ArchD,
        ArchE
    ];
}

public sealed class PaperSize
{
    public PaperSize(long id, string title, PageSize pageSize)
    {
        // Blank titles and null page sizes fall back to Letter's title and page size, so every
        // instance has usable values.
        if (string.IsNullOrWhiteSpace(title))
        {
            title = AppConstants.Letter;
        }

        Id = id;
        Title = title;
        PageSize = pageSize ?? PageSizes.Letter;
    }

    public long Id { get; }

    public string Title { get; }

    public PageSize PageSize { get; }
}
