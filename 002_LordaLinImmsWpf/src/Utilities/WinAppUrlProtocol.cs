/*
 * Registers or removes a custom URL scheme for the current user under Software\Classes, so Windows
 * launches an executable when a link with that scheme is opened. The shorter Register overload
 * uses the running process's main module path.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace LordaLin.Imms.Wpf.Utilities;

public static class WinAppUrlProtocol
{
    public static void Register(string scheme, string name)
    {
        if(String.IsNullOrEmpty(scheme)) throw new ArgumentNullException(nameof(scheme));
        if(String.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
        using(var process = Process.GetCurrentProcess())
        {
            using var module = process.MainModule ?? throw new InvalidOperationException("MainModule");
            Register(scheme, name, module.FileName);
        }
    }

    /// <summary>
    /// CreateSubKey opens an existing key, so registering again overwrites its values. Null or
    /// empty arguments throw ArgumentNullException.
    /// </summary>
    public static void Register(string scheme, string name, string path)
    {
        if(String.IsNullOrEmpty(scheme)) throw new ArgumentNullException(nameof(scheme));
        if(String.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
        if(String.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));

        var schemeKeyName = $@"SOFTWARE\Classes\{scheme}";
        using var key = Registry.CurrentUser.CreateSubKey(schemeKeyName) ?? throw new InvalidOperationException("key");
        key.SetValue(String.Empty, $"URL:{name}");
        // The empty URL Protocol value is what marks the key as a URL scheme handler.
        key.SetValue("URL Protocol", String.Empty);
        key.SetValue("UseOriginalUrlEncoding", 1, RegistryValueKind.DWord);

        using(var defaultIcon = key.CreateSubKey("DefaultIcon") ?? throw new InvalidOperationException("defaultIcon"))
        {
            defaultIcon.SetValue(String.Empty, $@"{path},1");
        }

        using(var commandKey = key.CreateSubKey(@"shell\open\command") ?? throw new InvalidOperationException("commandKey"))
        {
            // Windows substitutes %1 with the full URL. Both parts are quoted so that paths and
            // URLs containing spaces each stay one argument.
            commandKey.SetValue(String.Empty, $"\"{path}\" \"%1\"");
        }
    }

    public static void Unregister(string scheme)
    {
        if(String.IsNullOrEmpty(scheme)) throw new ArgumentNullException(nameof(scheme));
        using var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes", true);
        if(key is null) return;
        // Passing false makes removing an unregistered scheme a no-op, as is a missing Classes
        // key.
        key.DeleteSubKeyTree(scheme, false);
    }
}
