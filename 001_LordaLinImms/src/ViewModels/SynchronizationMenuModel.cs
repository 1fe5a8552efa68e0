/*
 * Holds plain settable values for a synchronization menu: a queued action count, server host, user
 * name, and mobile and server versions.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.ViewModels;
public sealed class SynchronizationMenuModel : BaseShouldReloadModel
{
    public int ActionQueueSize { get; set; }
    public string ServerHost { get; set; }
    public string UserName { get; set; }
    public string MobileVersion { get; set; }
    public string ServerVersion { get; set; }
}
