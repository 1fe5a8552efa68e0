namespace LordaLin.Imms.Wpf.Utilities;

public static class QueueSizeExtensions
{
    /// <summary>
    /// "{count} component(s) to send" for the number of queued actions.
    /// </summary>
    public static string GetItemsToSendText(this int count) =>
        string.Format(AppResources.CountComponentsToSendLowercase, count);
}
