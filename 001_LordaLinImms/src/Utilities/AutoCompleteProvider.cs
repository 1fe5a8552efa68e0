/*
 * Keeps up to five recent suggestions per field id in a concurrent map. The map is loaded from a
 * JSON file under the user session path when the provider is constructed, and Save writes it back
 * whole. AddItems changes memory only, so callers persist with Save, AddItemsAndSave or Clear.
 * Lists are stored oldest first, and GetItems reverses them so the newest suggestion comes first.
 */
using System.Collections.Concurrent;
using LordaLin.Imms.Diagnostics;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Models;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

namespace LordaLin.Imms.Utilities;

public class AutoCompleteProvider : IAutoCompleteProvider
{
    private const string AutoCompletePath = "AutoComplete";
    private const string SuggestionsFileName = "Suggestions";
    private readonly IHasUserSession hasUserSession;
    private readonly JsonSerializer serializer;
    private readonly ILogger logger = Logging.GetLogger<AutoCompleteProvider>();
    private ConcurrentDictionary<string, IList<string>> autoCompleteMap = [];

    public AutoCompleteProvider(IHasUserSession hasUserSession)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        serializer = JsonSerializer.Create();
        Initialize();
    }

    public IEnumerable<string> GetItems(string id, string? filteredText = null)
    {
        if (string.IsNullOrWhiteSpace(id))
            return [];
        var suggestions = autoCompleteMap.GetValueOrDefault(id, []);
        // Newest first: a list stored as [a, b, c] is returned as c, b, a.
        var rev = suggestions.Reverse();

        return string.IsNullOrWhiteSpace(filteredText)
            ? rev
            : rev.Where(it => it.Contains(filteredText, StringComparison.InvariantCultureIgnoreCase) && it.Length > filteredText.Length);
    }

    public void AddItems(string id, IEnumerable<string>? suggestions)
    {
        if (string.IsNullOrWhiteSpace(id) || suggestions is null)
            return;

        if (autoCompleteMap.TryGetValue(id, out var existingSuggestions))
        {
            foreach (var suggestion in suggestions)
                AddSuggestion(existingSuggestions, suggestion);
        }
        else
        {
            // A new id stores the first five non-blank items in the order given; later additions
            // for that id go through AddSuggestion.
            autoCompleteMap.TryAdd(id, suggestions.Where(it => !string.IsNullOrWhiteSpace(it)).Take(5).ToList());
        }
    }

    public void AddItemsAndSave(string id, IEnumerable<string>? suggestions)
    {
        if (string.IsNullOrWhiteSpace(id) || suggestions is null)
            return;
        AddItems(id, suggestions);
        Save();
    }

    public void Save()
    {
        try
        {
            if (!Directory.Exists(BaseDirectory))
                Directory.CreateDirectory(BaseDirectory);
            // CreateText replaces any earlier file with the full current map. Any I/O or
            // serialization failure goes to the ignored-exception handler and does not reach the
            // caller.
            using var sw = File.CreateText(FilePath);
            serializer.Serialize(sw, autoCompleteMap);
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }
    }

    public void Clear()
    {
        autoCompleteMap.Clear();
        Save();
    }

    private void Initialize()
    {
        if (!File.Exists(FilePath))
            return;
        try
        {
            using var sw = File.OpenText(FilePath);
            using var reader = new JsonTextReader(sw);
            // If the file deserializes to null or cannot be read, the map is left empty, so the
            // provider still works.
            autoCompleteMap = serializer.Deserialize<ConcurrentDictionary<string, IList<string>>>(reader) ?? [];
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failure to deserialize autocomplete map");
            autoCompleteMap = [];
        }
    }

    private static void AddSuggestion(IList<string> suggestions, string suggestion)
    {
        if (string.IsNullOrWhiteSpace(suggestion))
            return;

        // A repeated suggestion is moved to the end, which marks it newest, and the list does not
        // grow.
        var existingIndex = suggestions.IndexOf(suggestion);
        if (existingIndex >= 0)
        {
            suggestions.RemoveAt(existingIndex);
            suggestions.Add(suggestion);
            return;
        }

        // The oldest entries at the front are dropped until four remain: [a,b,c,d,e] plus f gives
        // [b,c,d,e,f].
        while (suggestions.Count >= 5)
            suggestions.RemoveAt(0);
        suggestions.Add(suggestion);
    }

    private string BaseDirectory
        => Path.Combine(hasUserSession.UserSession.Path, AutoCompletePath);

    private string FilePath
        => Path.Combine(BaseDirectory, SuggestionsFileName);
}
