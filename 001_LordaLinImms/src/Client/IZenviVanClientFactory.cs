// ReSharper disable once CheckNamespace
namespace LordaLin.Imms.Client;

/// <summary>
/// RequestTimeout and UserAgent apply to clients created after they are set.
/// </summary>
public interface IZenviVanClientFactory : IImmsClientFactory
{
    string? UserAgent { get; set; }
    
    TimeSpan RequestTimeout { get; set; }
}
