// A stand-in for QuestPDF's IDynamicComponent: a component composed at draw time, when its available size is known.
using QuestPDF.Elements;

namespace QuestPDF.Infrastructure;

public interface IDynamicComponent<TState> where TState : struct
{
    TState State { get; set; }
    DynamicComponentComposeResult Compose(DynamicContext context);
}
