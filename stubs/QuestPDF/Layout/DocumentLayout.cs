// Part of the QuestPDF stand-in: cuts each page set's content into pages (header and footer on each) and draws the pages on SkiaSharp canvases.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class DocumentLayout
{
    private sealed record Page(PageDescriptor Set, float Height, List<(Element Block, float Top, float Height)> Blocks);

    private readonly List<Page> pages = new();

    public DocumentLayout(IDocument document)
    {
        var container = new DocumentContainer();
        document.Compose(container);
        var context = new LayoutContext();
        foreach (var set in container.PageSets)
            Paginate(set, context);
    }

    public int PageCount => pages.Count;

    private static LayoutContext Context(PageDescriptor set, LayoutContext shared, int pageNumber, int totalPages, float contentHeight)
    {
        var context = shared.With(set.TextStyle);
        context.PageNumber = pageNumber;
        context.TotalPages = totalPages;
        context.PageContentHeight = contentHeight;
        return context;
    }

    private void Paginate(PageDescriptor set, LayoutContext shared)
    {
        var width = set.Width - 2 * set.MarginX;
        var blocks = set.ContentSlot.Split().ToList();
        var index = 0;
        do
        {
            var context = Context(set, shared, pages.Count + 1, 0, float.MaxValue);
            var header = set.HeaderSlot.Measure(width, context);
            var footer = set.FooterSlot.Measure(width, context);
            var available = set.Height is { } height ? height - 2 * set.MarginY - header - footer : float.MaxValue;
            context.PageContentHeight = available;

            var placed = new List<(Element, float, float)>();
            var used = 0f;
            for (; index < blocks.Count; index++)
            {
                var block = blocks[index];
                if (block is PageBreakElement)
                {
                    if (placed.Count == 0)
                        continue;
                    index++;
                    break;
                }

                if (block is EnsureSpaceElement ensure && placed.Count > 0 && available - used < ensure.MinHeight)
                    break;

                // A block taller than the page's space is still placed on an empty page and
                // overflows here, where QuestPDF throws a layout exception.
                var blockHeight = block.Measure(width, context);
                // A block that does not fit goes to the next page, unless the page is still empty.
                if (placed.Count > 0 && used + blockHeight > available)
                    break;

                // A block that continues its table or decoration at the top of a page gets its
                // header drawn again above it.
                if (placed.Count == 0 && index > 0 && block.RepeatGroup != null && blocks[index - 1].RepeatGroup == block.RepeatGroup)
                {
                    foreach (var repeated in block.Repeat)
                    {
                        var repeatedHeight = repeated.Measure(width, context);
                        placed.Add((repeated, header + used, repeatedHeight));
                        used += repeatedHeight;
                    }
                }
                placed.Add((block, header + used, blockHeight));
                used += blockHeight;
            }

            var pageHeight = set.Height ?? header + used + footer + 2 * set.MarginY;
            pages.Add(new Page(set, pageHeight, placed));
        } while (index < blocks.Count);
    }

    public void DrawPage(int pageIndex, SKCanvas canvas, Dictionary<Element, int> firstPages)
    {
        var page = pages[pageIndex];
        var set = page.Set;
        var width = set.Width - 2 * set.MarginX;
        var shared = new LayoutContext { FirstPages = firstPages };
        var context = Context(set, shared, pageIndex + 1, pages.Count, page.Height - 2 * set.MarginY);
        var header = set.HeaderSlot.Measure(width, context);
        var footer = set.FooterSlot.Measure(width, context);
        context.PageContentHeight = page.Height - 2 * set.MarginY - header - footer;

        canvas.Translate(set.MarginX, set.MarginY);
        set.HeaderSlot.Draw(canvas, SKRect.Create(0, 0, width, header), context);
        foreach (var (block, top, height) in page.Blocks)
            block.Draw(canvas, SKRect.Create(0, top, width, height), context);
        set.FooterSlot.Draw(canvas, SKRect.Create(0, page.Height - 2 * set.MarginY - footer, width, footer), context);
    }

    public SKSize PageSize(int pageIndex) => new(pages[pageIndex].Set.Width, pages[pageIndex].Height);
}
