/*
 * Switches the running WPF app between light and dark themes and also declares two
 * view-presentation attributes. ApplyInitialFluentPreset must run first: it reads the requested
 * theme into CurrentTheme and loads the matching Telerik Fluent preset. Initialize then writes the
 * semantic colors and logo for that theme and subscribes to system preference changes, and
 * Shutdown detaches that handler. On a General preference change the handler moves to the UI
 * dispatcher and rereads the theme. If the theme differs from CurrentTheme, it reloads the Fluent
 * dictionaries, rebuilds application styles and the styles and templates held by open windows,
 * then rewrites the semantic colors, refreshes overlay bindings and raises ThemeChanged.
 */
using LordaLin.Imms.Views;
using LordaLin.Imms.Wpf.View;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Win32;

using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using Telerik.Windows.Controls;

using FluentColorVariation = Telerik.Windows.Controls.FluentPalette.ColorVariation;
using WpfApplication = System.Windows.Application;
using WpfBorder = System.Windows.Controls.Border;
using WpfColors = System.Windows.Media.Colors;
using WpfColor = System.Windows.Media.Color;
using WpfResourceDictionary = System.Windows.ResourceDictionary;
using WpfStyle = System.Windows.Style;
using WpfSolidColorBrush = System.Windows.Media.SolidColorBrush;
using WpfUserPreferenceChangedEventHandler = Microsoft.Win32.UserPreferenceChangedEventHandler;
using WpfBitmapImage = System.Windows.Media.Imaging.BitmapImage;
using WpfBinding = System.Windows.Data.Binding;
using WpfBindingMode = System.Windows.Data.BindingMode;
using WpfBindingOperations = System.Windows.Data.BindingOperations;
using WpfWindow = System.Windows.Window;
using WpfTrigger = System.Windows.Trigger;
using WpfDataTrigger = System.Windows.DataTrigger;
using WpfMultiTrigger = System.Windows.MultiTrigger;
using WpfMultiDataTrigger = System.Windows.MultiDataTrigger;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// All state is static: CurrentTheme, the subscribed flag and the ThemeChanged handlers are shared
/// by every caller.
/// </summary>
public static class WpfThemeManager
{
    /// <summary>
    /// Matched case-insensitively inside each merged dictionary's Source string to find the first
    /// Fluent dictionary; that dictionary and every later one with a Source are reloaded.
    /// </summary>
    private const string FluentThemeSource = "/Telerik.Windows.Themes.Fluent;component/";
    /// <summary>
    /// The dark file is used only for AppTheme.Dark; Light and Unspecified both load the light
    /// file.
    /// </summary>
    private const string LightColorsSource = "pack://application:,,,/Resources/Colors.Light.xaml";
    private const string DarkColorsSource = "pack://application:,,,/Resources/Colors.Dark.xaml";
    /// <summary>
    /// Picked by the same Dark-versus-anything-else rule and published under the LoginLogoSource
    /// resource key.
    /// </summary>
    private const string LoginLogoLightPath = "pack://application:,,,/Resources/Images/ZenvivanLogoSplashLight.png";
    private const string LoginLogoDarkPath = "pack://application:,,,/Resources/Images/ZenvivanLogoSplashDark.png";
    /// <summary>
    /// Keeps Subscribe and Unsubscribe idempotent, so repeated Initialize or Shutdown calls never
    /// attach or detach the handler twice.
    /// </summary>
    private static bool subscribed;
    /// <summary>
    /// Each Key is read as a Color from the theme colors file and stored under Key; a new
    /// SolidColorBrush of it is stored under Alias. For example, ("SeparatorColor", "Separator")
    /// stores a Color under "Separator" and a brush under "SeparatorColor".
    /// </summary>
    private static readonly (string Alias, string Key)[] semanticResources =
    [
        ("PageBackgroundBrush", "PageBackgroundColor"),
        ("BackgroundLight", "BackgroundLightColor"),
        ("BackgroundMedium", "BackgroundMediumColor"),
        ("DetailsBackgroundColor", "DetailsBackground"),
        ("CellBackgroundColor", "CellBackground"),
        ("SectionHeaderColor", "SectionHeaderBackground"),
        ("SeparatorColor", "Separator"),
        ("LabelPrimary", "PrimaryLabelColor"),
        ("LabelSecondary", "SecondaryLabelColor"),
        ("DisabledContentBrush", "DisabledContentColor"),
        ("ToolbarUnavailableContentBrush", "ToolbarUnavailableContentColor"),
        ("SelectedRowBackground", "SelectedRowBackgroundColor"),
        ("FormMenuActionBrush", "FormMenuActionColor"),
        ("SignatureBackgroundBrush", "SignatureBackgroundColor"),
        ("SignatureStrokeBrush", "SignatureStrokeColor"),
        ("FeedbackBannerBrush", "FeedbackBannerColor"),
        ("RecentSelectedBadgeBrush", "RecentSelectedBadgeColor"),
        ("RecentUnselectedBadgeBrush", "RecentUnselectedBadgeColor"),
        ("RecentSelectedTextBrush", "RecentSelectedTextColor"),
        ("RecentUnselectedTextBrush", "RecentUnselectedTextColor")
    ];

    /// <summary>
    /// Compared against the newly read theme so that unchanged themes are skipped; it is updated
    /// only after both palette steps have finished.
    /// </summary>
    public static AppTheme CurrentTheme { get; private set; } = AppTheme.Unspecified;

    /// <summary>
    /// Raised only by ApplyTheme, after a change has been fully applied; the initial setup calls
    /// never raise it.
    /// </summary>
    public static event Action<AppTheme>? ThemeChanged;

    /// <summary>
    /// The first call in startup order. If there is no Application.Current, the preset is still
    /// loaded, but the dictionary reload returns without doing anything.
    /// </summary>
    public static void ApplyInitialFluentPreset()
    {
        CurrentTheme = ReadRequestedTheme();
        ApplyFluentPalette(CurrentTheme);
    }

    /// <summary>
    /// Uses whatever CurrentTheme already holds; without a prior ApplyInitialFluentPreset call it
    /// is still Unspecified, so the light colors and logo are applied.
    /// </summary>
    public static void Initialize()
    {
        ApplyZenviVanPalette(CurrentTheme);
        Subscribe();
    }

    /// <summary>
    /// Detaches the static SystemEvents handler so that no further preference changes trigger theme
    /// work.
    /// </summary>
    public static void Shutdown()
    {
        Unsubscribe();
    }

    private static void Subscribe()
    {
        // Guard against adding the same handler a second time.
        if (subscribed)
            return;

        SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
        subscribed = true;
    }

    private static void Unsubscribe()
    {
        if (!subscribed)
            return;

        SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
        subscribed = false;
    }

    private static void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
    {
        // Only the General category is treated as a possible theme change; every other category is
        // ignored.
        if (e.Category != UserPreferenceCategory.General)
            return;

        var application = WpfApplication.Current;

        if (application is null)
            return;

        // SystemEvents can raise this event off the UI thread. Resources and elements must be
        // changed on the dispatcher thread, so the work runs inline there and is otherwise queued
        // with BeginInvoke.
        if (application.Dispatcher.CheckAccess())
            ApplyCurrentTheme();
        else
            application.Dispatcher.BeginInvoke(ApplyCurrentTheme);
    }

    private static void ApplyCurrentTheme()
    {
        // The theme is read again here rather than taken from the event arguments, which carry
        // only a category.
        ApplyTheme(ReadRequestedTheme());
    }

    private static void ApplyTheme(AppTheme requestedTheme)
    {
        // General fires for many unrelated setting changes, so an unchanged theme returns before
        // any dictionary is reloaded.
        if (requestedTheme == CurrentTheme)
            return;

        ApplyFluentPalette(requestedTheme);
        ApplyZenviVanPalette(requestedTheme);

        // Assigned only after both palette steps return. If the reload throws, CurrentTheme keeps
        // its old value, and the next General event tries the switch again.
        CurrentTheme = requestedTheme;
        // Runs after CurrentTheme is assigned, so any binding re-evaluated here sees the new
        // theme.
        RefreshThemeDependentBindings();
        ThemeChanged?.Invoke(requestedTheme);
    }

    private static void ApplyFluentPalette(AppTheme requestedTheme)
    {
        // Telerik resource keys stay concrete, but the selected preset changes underneath them.
        FluentPalette.LoadPreset(ToColorVariation(requestedTheme));

        // Brand color only; semantic color ownership remains with the ZenviVan app dictionaries.
        FluentPalette.Palette.AccentColor =
            (WpfColor)System.Windows.Media.ColorConverter.ConvertFromString("#FF0078D7")!;
        // The four accent values are set after every preset load, so light and dark share the same
        // accent colors.
        FluentPalette.Palette.AccentFocusedColor =
            (WpfColor)System.Windows.Media.ColorConverter.ConvertFromString("#FF4CB0FF")!;
        FluentPalette.Palette.AccentMouseOverColor =
            (WpfColor)System.Windows.Media.ColorConverter.ConvertFromString("#FF008EFF")!;
        FluentPalette.Palette.AccentPressedColor =
            (WpfColor)System.Windows.Media.ColorConverter.ConvertFromString("#FF0063B1")!;

        // The dictionaries are rebuilt after the palette changes so that newly loaded Fluent
        // resources are created from the new preset.
        ReloadThemeResourceDictionariesAndStyles();
    }

    private static void ReloadThemeResourceDictionariesAndStyles()
    {
        var application = WpfApplication.Current;
        Collection<WpfResourceDictionary>? mergedDictionaries = application?.Resources.MergedDictionaries;

        // Without an application or its merged dictionaries there is nothing to reload.
        if (application is null || mergedDictionaries is null)
            return;

        // Holds only the application's own top-level styles, not those inside merged dictionaries;
        // used both to rebuild the styles and to restore them if the reload fails.
        var applicationStyles = new List<(object Key, WpfStyle Style)>();

        // Local application resources can patch a default style after merged Telerik dictionaries.
        foreach (DictionaryEntry entry in application.Resources)
        {
            if (entry.Value is WpfStyle style)
                applicationStyles.Add((entry.Key, style));
        }

        // Maps every old style instance, by reference, to the first key it was found under,
        // searching top-level entries before merged ones. It is captured before any swap so that
        // old instances can still be matched to keys afterwards.
        var oldStyleKeys = new Dictionary<WpfStyle, object>(ReferenceEqualityComparer.Instance);
        CaptureStyleKeys(application.Resources, oldStyleKeys);

        // The same reference map for templates, later merged with each window's element-level
        // template keys.
        var oldApplicationTemplateKeys = new Dictionary<FrameworkTemplate, object>(ReferenceEqualityComparer.Instance);
        CaptureFrameworkTemplateKeys(application.Resources, oldApplicationTemplateKeys);

        // Reassigning Source reloads the Fluent dictionaries and the ones after them, while keeping this app's order.
        var replacementDictionaries = new List<(int Index, WpfResourceDictionary Old, WpfResourceDictionary Replacement)>();
        // Once set, it stays true, so every later dictionary with a Source is replaced too.
        // Example: [colors file, Fluent, custom, inline] replaces indices 1 and 2; the inline
        // dictionary has no Source and is never replaced.
        bool foundFluentDictionary = false;

        for (int i = 0; i < mergedDictionaries.Count; i++)
        {
            var oldDictionary = mergedDictionaries[i];
            var oldDictionarySource = oldDictionary.Source;

            if (oldDictionarySource is null)
                continue;

            if (!foundFluentDictionary)
            {
                foundFluentDictionary = oldDictionarySource.OriginalString.Contains(
                    FluentThemeSource,
                    StringComparison.OrdinalIgnoreCase);

                if (!foundFluentDictionary)
                    continue;
            }

            // A fresh dictionary with the same Source loads again from its URI. Every replacement
            // is built before any swap, so a load failure here leaves the merged list untouched.
            replacementDictionaries.Add((i, oldDictionary, new WpfResourceDictionary { Source = oldDictionarySource }));
        }

        try
        {
            // Replacing in place by index keeps the app's dictionary order and therefore its
            // lookup precedence.
            foreach (var item in replacementDictionaries)
                mergedDictionaries[item.Index] = item.Replacement;

            // Old Fluent styles are based on their old theme resources, so regenerate them from the new dictionary layer.
            RecreateApplicationStyles(application, applicationStyles, oldStyleKeys);
            // Runs after the application styles are recreated, so looking up keys from here finds
            // the new instances.
            RefreshOpenWindowStyles(application, oldStyleKeys, oldApplicationTemplateKeys);
        }
        catch
        {
            // Restore the previous object graph if a Telerik resource key fails to resolve.
            foreach (var item in replacementDictionaries)
                mergedDictionaries[item.Index] = item.Old;

            // Puts the original style objects back under their original keys.
            foreach (var item in applicationStyles)
                application.Resources[item.Key] = item.Style;

            // Rethrowing stops ApplyTheme before it updates CurrentTheme or raises ThemeChanged.
            throw;
        }
    }

    /// <summary>
    /// Depth-first: a dictionary's own entries are captured before its merged dictionaries, and
    /// TryAdd keeps the first key seen for an instance.
    /// </summary>
    private static void CaptureStyleKeys(
        WpfResourceDictionary dictionary,
        IDictionary<WpfStyle, object> styleKeys)
    {
        foreach (DictionaryEntry entry in dictionary)
        {
            if (entry.Value is WpfStyle style)
                styleKeys.TryAdd(style, entry.Key);
        }

        foreach (WpfResourceDictionary mergedDictionary in dictionary.MergedDictionaries)
            CaptureStyleKeys(mergedDictionary, styleKeys);
    }

    private static void CaptureFrameworkTemplateKeys(
        WpfResourceDictionary dictionary,
        IDictionary<FrameworkTemplate, object> templateKeys)
    {
        foreach (DictionaryEntry entry in dictionary)
        {
            if (entry.Value is FrameworkTemplate template)
                templateKeys.TryAdd(template, entry.Key);
        }

        foreach (WpfResourceDictionary mergedDictionary in dictionary.MergedDictionaries)
            CaptureFrameworkTemplateKeys(mergedDictionary, templateKeys);
    }

    /// <summary>
    /// Rebuilds each top-level application style with the same content but a base style resolved
    /// from the reloaded resources, then writes it back under its key.
    /// </summary>
    private static void RecreateApplicationStyles(
        WpfApplication app,
        IReadOnlyCollection<(object Key, WpfStyle Style)> applicationStyles,
        IReadOnlyDictionary<WpfStyle, object> styleKeys)
    {
        // A base that is itself an application style must be rebuilt through RecreateStyle. A
        // lookup could return the old instance still stored in app.Resources, because keys are
        // written back one at a time.
        var applicationStyleKeys = new Dictionary<WpfStyle, object>(ReferenceEqualityComparer.Instance);

        foreach (var (key, style) in applicationStyles)
            applicationStyleKeys.Add(style, key);

        var recreatedStyles = new Dictionary<object, WpfStyle>();
        var stylesBeingRecreated = new HashSet<object>();

        WpfStyle RecreateStyle(object key, WpfStyle source)
        {
            // Memoized per key, so a base shared by several styles is rebuilt once, and the outer
            // loop reuses it when it reaches that key.
            if (recreatedStyles.TryGetValue(key, out WpfStyle? recreatedStyle))
                return recreatedStyle;

            // A key that is already in progress means the BasedOn chain has looped back on itself.
            if (!stylesBeingRecreated.Add(key))
                throw new InvalidOperationException($"Cyclic application style dependency found for '{key}'.");

            WpfStyle? basedOn = null;

            if (source.BasedOn is not null)
            {
                // Without an old key there is no way to find the base's new counterpart; the throw
                // triggers the rollback in the reload.
                if (!styleKeys.TryGetValue(source.BasedOn, out object? basedOnKey))
                    throw new InvalidOperationException($"The base style for application style '{key}' has no resource key.");

                // Example: app style "A" based on app style "B" recreates B first. App style "C"
                // based on the Fluent style under typeof(Button) gets the newly loaded instance
                // through TryFindResource.
                basedOn = applicationStyleKeys.TryGetValue(source.BasedOn, out object? applicationBasedOnKey)
                    ? RecreateStyle(applicationBasedOnKey, source.BasedOn)
                    : app.TryFindResource(basedOnKey) as WpfStyle
                        ?? throw new InvalidOperationException($"The base style '{basedOnKey}' for application style '{key}' is missing.");
            }

            // The key leaves the in-progress set before it is memoized, so later references to it
            // hit the cache and not the cycle check.
            WpfStyle recreated = CopyStyleWithBase(source, basedOn);
            stylesBeingRecreated.Remove(key);
            recreatedStyles.Add(key, recreated);

            return recreated;
        }

        foreach (var (key, style) in applicationStyles)
            app.Resources[key] = RecreateStyle(key, style);
    }

    /// <summary>
    /// Walks every open window and its descendant elements, replacing styles and templates in
    /// element resources and local property values with their counterparts from the reloaded
    /// resources.
    /// </summary>
    private static void RefreshOpenWindowStyles(
        WpfApplication app,
        IReadOnlyDictionary<WpfStyle, object> oldStyleKeys,
        IReadOnlyDictionary<FrameworkTemplate, object> oldApplicationTemplateKeys)
    {
        // Styles already held by open elements still point at the old base styles, so they are rebuilt here.
        var refreshedStyles = new Dictionary<WpfStyle, WpfStyle>(ReferenceEqualityComparer.Instance);
        var refreshedResourceDictionaries = new HashSet<WpfResourceDictionary>(
            ReferenceEqualityComparer.Instance);

        // A style that was an application resource is looked up again by its old key. An unkeyed
        // style without a base stays as it is. Any other style is copied only if its refreshed
        // base differs, so untouched chains keep their instances.
        WpfStyle RefreshStyle(WpfStyle source)
        {
            if (refreshedStyles.TryGetValue(source, out WpfStyle? refreshedStyle))
                return refreshedStyle;

            if (oldStyleKeys.TryGetValue(source, out object? key))
            {
                // The lookup runs at application scope, so it finds the recreated application
                // styles and the reloaded Fluent styles.
                refreshedStyle = app.TryFindResource(key) as WpfStyle
                    ?? throw new InvalidOperationException($"The refreshed style resource '{key}' is missing.");
            }
            else if (source.BasedOn is null)
            {
                refreshedStyle = source;
            }
            else
            {
                WpfStyle refreshedBasedOn = RefreshStyle(source.BasedOn);
                refreshedStyle = ReferenceEquals(refreshedBasedOn, source.BasedOn)
                    ? source
                    : CopyStyleWithBase(source, refreshedBasedOn);
            }

            // The memo is shared across all windows and selectors, so one old style always maps to
            // the same replacement.
            refreshedStyles.Add(source, refreshedStyle);

            return refreshedStyle;
        }

        void RefreshResourceDictionary(WpfResourceDictionary dictionary)
        {
            // Each dictionary instance is visited once, even when several elements share it.
            if (!refreshedResourceDictionaries.Add(dictionary))
                return;

            // Style entries are collected first, and the dictionary is written only after its
            // enumeration has finished.
            var styleEntries = new List<(object Key, WpfStyle Style)>();

            foreach (DictionaryEntry entry in dictionary)
            {
                if (entry.Value is WpfStyle style)
                    styleEntries.Add((entry.Key, style));
            }

            foreach (var (key, style) in styleEntries)
            {
                WpfStyle replacement = RefreshStyle(style);

                if (!ReferenceEquals(style, replacement))
                    dictionary[key] = replacement;
            }

            for (int i = 0; i < dictionary.MergedDictionaries.Count; i++)
            {
                var mergedDictionary = dictionary.MergedDictionaries[i];
                var source = mergedDictionary.Source;

                // Template resources carry a local theme snapshot, so start their cosmetic subtree fresh.
                if (source is not null && ContainsFrameworkTemplate(mergedDictionary))
                {
                    // The fresh dictionary loads again from its Source and replaces the old one at
                    // the same index; it is then walked like any other. Dictionaries without a
                    // Source are only walked.
                    mergedDictionary = new() { Source = source };
                    dictionary.MergedDictionaries[i] = mergedDictionary;
                }

                RefreshResourceDictionary(mergedDictionary);
            }
        }

        void RefreshElement(
            FrameworkElement element,
            IReadOnlyDictionary<FrameworkTemplate, object> oldTemplateKeys)
        {
            RefreshResourceDictionary(element.Resources);

            // Restyle direct style/template properties.
            // Local values include values set by XAML and code-behind while avoiding base-style and VSM values.
            var styleProperties = new List<(DependencyProperty Property, WpfStyle Style)>();
            var templateProperties = new List<(DependencyProperty Property, FrameworkTemplate Template)>();
            var appointmentStyleSelectors = new List<CalendarAppointmentStyleSelector>();
            // Only values set directly on the element are collected, and they are applied after
            // the enumeration ends.
            var localValues = element.GetLocalValueEnumerator();

            while (localValues.MoveNext())
            {
                var entry = localValues.Current;

                if (entry.Value is WpfStyle style)
                {
                    styleProperties.Add((entry.Property, style));
                    continue;
                }

                if (entry.Value is FrameworkTemplate template)
                {
                    templateProperties.Add((entry.Property, template));
                    continue;
                }

                if (entry.Value is CalendarAppointmentStyleSelector appointmentStyleSelector)
                    appointmentStyleSelectors.Add(appointmentStyleSelector);
            }

            foreach (var (property, style) in styleProperties)
            {
                WpfStyle refreshedStyle = RefreshStyle(style);

                if (!ReferenceEquals(style, refreshedStyle))
                    element.SetValue(property, refreshedStyle);
            }

            foreach (var (property, template) in templateProperties)
            {
                // Only templates that came from a keyed resource are refreshed; inline templates
                // are kept.
                if (!oldTemplateKeys.TryGetValue(template, out object? key))
                    continue;

                // The lookup starts at the element, so the nearest scope that defines the key
                // wins.
                var refreshedTemplate = element.TryFindResource(key) as FrameworkTemplate
                    ?? throw new InvalidOperationException($"The refreshed template resource '{key}' is missing.");

                if (!ReferenceEquals(template, refreshedTemplate))
                    element.SetValue(property, refreshedTemplate);
            }

            // Selectors receive RefreshStyle itself, so the styles they hold follow the same rules
            // and share the same memo.
            foreach (CalendarAppointmentStyleSelector selector in appointmentStyleSelectors)
                selector.RefreshStyles(RefreshStyle);
        }

        // For each window, old template keys are gathered from the application and from every
        // element's resources before any element is refreshed. Refreshing replaces merged
        // dictionaries, and the old instances would otherwise lose their keys.
        foreach (WpfWindow window in app.Windows)
        {
            // The window is included so that its own resources and local values are refreshed
            // along with its descendants.
            var elements = new List<FrameworkElement> { window };
            elements.AddRange(window.ChildrenOfType<FrameworkElement>(true));

            var oldTemplateKeys = new Dictionary<FrameworkTemplate, object>(ReferenceEqualityComparer.Instance);
            foreach (KeyValuePair<FrameworkTemplate, object> oldApplicationTemplateKey in oldApplicationTemplateKeys)
                oldTemplateKeys.Add(oldApplicationTemplateKey.Key, oldApplicationTemplateKey.Value);

            foreach (FrameworkElement element in elements)
                CaptureFrameworkTemplateKeys(element.Resources, oldTemplateKeys);

            foreach (FrameworkElement element in elements)
                RefreshElement(element, oldTemplateKeys);
        }
    }

    /// <summary>
    /// True when a dictionary, any style inside it (including that style's setters, resources and
    /// trigger setters) or any merged dictionary holds a template.
    /// </summary>
    private static bool ContainsFrameworkTemplate(WpfResourceDictionary dictionary)
    {
        foreach (DictionaryEntry entry in dictionary)
        {
            if (entry.Value is FrameworkTemplate)
                return true;

            if (entry.Value is WpfStyle { } style && ContainsFrameworkTemplate(style))
                return true;
        }

        foreach (WpfResourceDictionary mergedDictionary in dictionary.MergedDictionaries)
        {
            if (ContainsFrameworkTemplate(mergedDictionary))
                return true;
        }

        return false;
    }

    private static bool ContainsFrameworkTemplate(WpfStyle style)
    {
        if (ContainsFrameworkTemplate(style.Setters) || ContainsFrameworkTemplate(style.Resources))
            return true;

        foreach (TriggerBase trigger in style.Triggers)
        {
            // Trigger types without a setters collection map to null and are skipped.
            SetterBaseCollection? triggerSetters = trigger switch
            {
                WpfTrigger setterTrigger => setterTrigger.Setters,
                WpfDataTrigger dataTrigger => dataTrigger.Setters,
                WpfMultiTrigger multiTrigger => multiTrigger.Setters,
                WpfMultiDataTrigger multiDataTrigger => multiDataTrigger.Setters,
                _ => null
            };

            if (triggerSetters is not null && ContainsFrameworkTemplate(triggerSetters))
                return true;
        }

        return false;
    }

    private static bool ContainsFrameworkTemplate(SetterBaseCollection setters)
    {
        foreach (SetterBase setterBase in setters)
        {
            // Only plain Setter values are examined; other SetterBase kinds never match.
            if (setterBase is Setter { Value: FrameworkTemplate })
                return true;
        }

        return false;
    }

    /// <summary>
    /// A shallow copy: setters, triggers, resource entries and merged dictionaries are added as the
    /// same instances, and only the base style differs.
    /// </summary>
    private static WpfStyle CopyStyleWithBase(WpfStyle source, WpfStyle? basedOn)
    {
        var copy = basedOn is null
            ? new WpfStyle(source.TargetType)
            : new WpfStyle(source.TargetType, basedOn);

        foreach (SetterBase setter in source.Setters)
            copy.Setters.Add(setter);

        foreach (TriggerBase trigger in source.Triggers)
            copy.Triggers.Add(trigger);

        foreach (DictionaryEntry entry in source.Resources)
            copy.Resources.Add(entry.Key, entry.Value);

        foreach (WpfResourceDictionary dictionary in source.Resources.MergedDictionaries)
            copy.Resources.MergedDictionaries.Add(dictionary);

        return copy;
    }

    private static void ApplyZenviVanPalette(AppTheme requestedTheme)
    {
        // With no application running, neither the colors nor the logo are written.
        var app = WpfApplication.Current;

        if (app == null)
            return;

        // Override Fluent colors with custom ZenviVan colors
        ApplySemanticResources(app, requestedTheme);

        var logoPath = requestedTheme == AppTheme.Dark
            ? LoginLogoDarkPath
            : LoginLogoLightPath;

        // A new image object is created on every call, so each theme application publishes a new
        // resource value.
        app.Resources["LoginLogoSource"] = new WpfBitmapImage(new Uri(logoPath, UriKind.Absolute));
    }

    /// <summary>
    /// Re-runs only those Border Background bindings whose converter is
    /// OverlayHostBackgroundConverter; other bindings are left untouched.
    /// </summary>
    private static void RefreshThemeDependentBindings()
    {
        var app = WpfApplication.Current;

        if (app is null)
            return;

        foreach (WpfWindow window in app.Windows)
        {
            foreach (WpfBorder border in window.ChildrenOfType<WpfBorder>())
            {
                var bindingExpression = border.GetBindingExpression(WpfBorder.BackgroundProperty);

                if (bindingExpression?.ParentBinding.Converter is OverlayHostBackgroundConverter)
                    bindingExpression.UpdateTarget();
            }
        }
    }

    private static void ApplySemanticResources(WpfApplication app, AppTheme requestedTheme)
    {
        var sourcePath = requestedTheme == AppTheme.Dark
            ? DarkColorsSource
            : LightColorsSource;

        // The colors file is loaded fresh on every call, so the values come from the file rather
        // than from earlier writes to app.Resources.
        var dictionary = new WpfResourceDictionary
        {
            Source = new Uri(sourcePath, UriKind.Absolute)
        };

        foreach (var (alias, key) in semanticResources)
        {
            // A key that is missing, or that is not a Color, throws and stops the theme
            // application.
            var color = dictionary[key] is WpfColor resolvedColor
                ? resolvedColor
                : throw new InvalidOperationException($"Theme color '{key}' is missing.");

            // Fluent resolves some colors directly (not via Binding), so these
            // must overwrite merged-dictionary colors, not depend on insertion order.
            app.Resources[key] = color;
            // A new brush is created on every apply, so DynamicResource references switch to it
            // while StaticResource references keep the earlier object.
            app.Resources[alias] = new WpfSolidColorBrush(color);
        }
    }
    private static AppTheme ReadRequestedTheme()
    {
        try
        {
            // Any failure in reading the theme is reported and turned into Unspecified, which
            // every consumer here treats as light.
            return LordaLin.Imms.App.Essentials.Get<IAppInfo>().RequestedTheme;
        }
        catch (Exception exception)
        {
            Diagnostics.ExceptionHandler.OnIgnoredException(exception);
            return AppTheme.Unspecified;
        }
    }

    /// <summary>
    /// Only Dark maps to the dark variation; Light and Unspecified both map to Light.
    /// </summary>
    private static FluentColorVariation ToColorVariation(AppTheme theme) =>
        theme switch
        {
            AppTheme.Dark => FluentColorVariation.Dark,
            _ => FluentColorVariation.Light
        };
}

/// <summary>
/// Holds window presentation settings for a class; AllowMultiple is left at its default of false,
/// so each class can carry at most one.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class WindowPresentationAttribute : ViewPresentationAttribute
{
    public string? WindowId { get; set; }
    public bool Modal { get; set; }
    /// <summary>
    /// Defaults to true, so windows are owned unless the attribute turns it off.
    /// </summary>
    public bool Owned { get; set; } = true;
    public string? OwnerId { get; set; }
}

/// <summary>
/// AllowMultiple lets one view class declare several content placements.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class ContentPresentationAttribute : ViewPresentationAttribute
{
    public Type? WindowViewModelType { get; set; }
    public string? WindowId { get; set; }
    public string? ContentId { get; set; }
    public Type? BinderType { get; set; }
}
