/*
 * Manages user profiles stored on disk as subdirectories of Path, each named by a GUID and holding
 * a .metadata JSON file with the profile name. The in-memory set is immutable and swapped as a
 * whole whenever a profile is added, deleted or reloaded. NewProfile returns an existing profile
 * of the same name or creates the directory and metadata. DeleteProfile removes the sessions,
 * store and directory. ReloadProfiles rebuilds the set by scanning Path.
 */
using System.Collections.Immutable;
using System.IO;
using System.Text;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Models;

public sealed class UserProfileManager
    : IUserProfileManager
{
    private const string MetadataFile = ".metadata";

    private readonly ILogger logger = Logging.GetLogger<UserProfileManager>();

    private readonly ISettingStoreFactory storeFactory;

    private readonly ISecureSessionStorage secureStorage;

    /// <summary>
    /// Each change assigns a new set, so a caller enumerating Profiles keeps a consistent snapshot.
    /// </summary>
    private volatile IImmutableSet<UserProfile> profiles
        = ImmutableHashSet<UserProfile>.Empty;

    public string Path { get; }

    public IEnumerable<UserProfile> Profiles
    {
        get { return profiles; }
    }

    public UserProfileManager(
        ISettingStoreFactory storeFactory,
        ISecureSessionStorage secureStorage,
        string path)
    {
        // A null, empty or whitespace root path is rejected.
        if (string.IsNullOrWhiteSpace(path))
            throw new ArgumentException(nameof(path));

        ArgumentNullException.ThrowIfNull(storeFactory);

        ArgumentNullException.ThrowIfNull(secureStorage);

        this.storeFactory = storeFactory;
        this.secureStorage = secureStorage;
        Path = path;
    }

    public UserProfile NewProfile(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException(nameof(name));

        // Names are matched ordinally, so "Work" and "work" are distinct profiles; a match returns
        // without touching the disk.
        var profile = profiles.FirstOrDefault(it => it.Name.Equals(name, StringComparison.Ordinal));

        if (profile is not null)
            return profile;

        var id = Guid.NewGuid();
        var basePath = System.IO.Path.Combine(Path, id.ToString());
        Directory.CreateDirectory(basePath);
        // The metadata is a dictionary with a single Name entry, which LoadProfile reads back.
        var metadata = SimpleCoreJsonSerializer.Serialize(new Dictionary<string, string>
        {
            { nameof(UserProfile.Name), name }
        });
        File.WriteAllText(System.IO.Path.Combine(basePath, MetadataFile), metadata, Encoding.UTF8);
        profile = new UserProfile(this.storeFactory.GetStore(id), secureStorage, name, basePath);
        profiles = profiles.Add(profile);
        return profile;
    }

    public bool DeleteProfile(Guid id)
    {
        var profile = profiles.FirstOrDefault(it => it.Id == id);

        if (profile is null)
            return false;

        // Sessions go first, then the store, then the directory; the profile leaves the set only
        // after all three succeed.
        foreach (var session in profile.Sessions)
        {
            profile.DeleteSession(session.Id);
        }

        profile.Store.Clear();

        if (Directory.Exists(profile.Path))
            Directory.Delete(profile.Path, recursive: true);
        profiles = profiles.Remove(profile);
        return true;
    }

    public void ReloadProfiles()
    {
        if (!Directory.Exists(Path))
            return;

        // Directories whose names are not GUIDs map to the default value and are filtered out.
        var ids =
            Directory.GetDirectories(Path)
                     .Select(it => Guid.TryParse(System.IO.Path.GetFileName(it), out var id) ? id : default)
                     .Where(it => it != default)
                     .ToArray();

        // Replaces the whole set; profiles that fail to load are left out rather than stopping the
        // reload.
        profiles = ids.Select(LoadProfile).Where(it => it != null).ToImmutableHashSet()!;
    }

    private UserProfile? LoadProfile(Guid id)
    {
        try
        {
            var path = System.IO.Path.Combine(Path, id.ToString());
            // A missing file, malformed JSON or a missing Name key throws and is caught below.
            var name = 
                SimpleCoreJsonSerializer
                    .Deserialize<Dictionary<string, string>>(File.ReadAllText(System.IO.Path.Combine(path, MetadataFile)))["Name"];
            return new UserProfile(storeFactory.GetStore(id), secureStorage, name, path);
        }

        catch (Exception ex)
        {
            // Logging and returning null lets the remaining directories still load.
            logger.LogError(ex, "Unable to load profile from: {Path}", Path);
            return null;
        }
    }
}
