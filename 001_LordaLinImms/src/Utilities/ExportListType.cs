/*
 * List exports: cases or devices, each with or without a drawing.
 */
namespace LordaLin.Imms.Utilities
{
    public enum ExportListType
    {
        CaseList,
        CaseListWithDrawing,
        DeviceList,
        DeviceListWithDrawing,
    }
}
