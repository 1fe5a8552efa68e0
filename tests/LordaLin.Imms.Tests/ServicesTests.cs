using LordaLin.Imms.Utilities;
using Microsoft.Maui.Storage;
using Xunit;

namespace LordaLin.Imms.Tests;

public class ServicesTests
{
    /// <summary>The platform's provider as WPF's Win32EssentialsProvider hands it over: bindings by interface.</summary>
    private sealed class PlatformEssentials(IReadOnlyDictionary<Type, object> bindings) : IMauiEssentialsProvider
    {
        public IReadOnlyDictionary<Type, object> Bindings { get; } = bindings;

        public T Get<T>() => (T)Bindings[typeof(T)];
    }

    /// <summary>The platform's file system with its folders under a root of the test's choosing.</summary>
    internal sealed class TempFileSystem(string root) : IFileSystem
    {
        public string CacheDirectory { get; } = Path.Combine(root, "imms-cache");
        public string AppDataDirectory { get; } = Path.Combine(root, "imms-data");
        public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new NotSupportedException();
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
    }

    [Fact]
    public void Essentials_DefaultProviderIsBuiltOnFirstUse_AndServesThePlatformsBindings()
    {
        // App.Essentials starts as a LazyEssentialsProvider: nothing is built until the core asks,
        // so a platform that replaces it first never builds the MAUI default.
        var fileSystem = new TempFileSystem(Path.GetTempPath());
        var built = 0;
        var essentials = new LazyEssentialsProvider(() =>
        {
            built++;
            return new PlatformEssentials(new Dictionary<Type, object> { [typeof(IFileSystem)] = fileSystem });
        });
        Assert.Equal(0, built);

        // App.Configure reads the file system through Get<T>, and ConfigureServices registers every binding.
        Assert.Same(fileSystem, essentials.Get<IFileSystem>());
        Assert.Same(fileSystem, Assert.Single(essentials.Bindings).Value);
        Assert.Equal(1, built);
    }
}
