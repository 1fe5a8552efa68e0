/*
 * Models one billable labor line for editing: category, duration, rate term, hourly rate and
 * disabled state, plus display strings and error texts that bind to the UI. The constructor copies
 * a BillableLabor record; with no record it makes a new disabled line with a fresh Uuid.
 * StartChangeMonitoring must run before IsModified means anything, and it also starts the
 * observers that keep the display strings in step. Dispose ends those observers and trackers.
 */
using System.Reactive.Disposables;

namespace LordaLin.Imms.Models;

public sealed partial class BillableLaborModel : ReactiveObject, ISanitizable, IDisposable
{
    private readonly CompositeDisposable disposables = new();
    public readonly ChangeMonitor ChangeMonitor = new();
    [Reactive] private bool refreshUiToggle;
    [Reactive] private LaborCategory category;
    [Reactive] private bool disabled;
    [SafeHtml] public string? Description { get; init; }
    [Reactive] private TimeSpan? duration;
    [Reactive] private RateTerm? rate;
    [Reactive] private string laborCategoryError;
    [Reactive] private string rateTermError;
    [Reactive] private string durationError;
    [Reactive] private string laborCategoryString = AppResources.SelectLaborCategory;
    [Reactive] private string rateTermString = AppResources.SelectRateTerm;
    [Reactive] private string durationString = AppResources.NotSet;
    /// <summary>
    /// Reads as (HasChanges &amp;&amp; !Disabled) || Disabled changed. So edits to a disabled line
    /// don't count, but toggling Disabled itself always does.
    /// </summary>
    public bool IsModified => ChangeMonitor.HasChanges && !Disabled || ChangeMonitor.IsPropertyModified<BillableLaborModel, bool>(this, m => m.Disabled);
    public long Id { get; set; }
    public Price? HourlyRate { get; set; }
    public ImmsEntityUpdate? Update { get; private init; }
    public string Uuid { get; init; }
    public Activity? Activity { get; private init; }

    public BillableLaborModel(BillableLabor? billableLabor)
    {
        // Set first so a line built from no record stays disabled, while a real record overwrites
        // it below.
        Disabled = true;
        if (billableLabor is null)
        {
            Uuid = Guid.NewGuid().ToString();
            return;
        }
        Id = billableLabor.Id;
        Category = billableLabor.Category;
        Description = billableLabor.Description;
        Disabled = billableLabor.Disabled;
        // The record stores whole minutes, so 90 becomes 1h30. A missing value becomes zero, not
        // null.
        Duration = (billableLabor.Duration.HasValue ? TimeSpan.FromMinutes(billableLabor.Duration.Value) : TimeSpan.Zero);
        HourlyRate = billableLabor.HourlyRate;
        Rate = billableLabor.Rate;
        Update = billableLabor.Update;
        Uuid = billableLabor.Uuid;
        Activity = billableLabor.Activity;
    }

    public void Dispose()
    {
        disposables.Dispose();
    }

    /// <summary>
    /// Gets a fresh Uuid but keeps Id. Error texts and LaborCategoryString keep their defaults, and
    /// change monitoring is not started on the copy.
    /// </summary>
    public BillableLaborModel Clone() => new(null)
    {
        Id = Id,
        Uuid = Guid.NewGuid().ToString(),
        Category = Category,
        Description = Description,
        Disabled = Disabled,
        Duration = Duration,
        DurationString = DurationString,
        HourlyRate = HourlyRate,
        Rate = Rate,
        RateTermString = RateTermString,
        Update = Update,
        Activity = Activity
    };

    public void Sanitize()
    {
        SafeHtmlPropertyProcessor.Instance.Process(this);
    }

    public void StartChangeMonitoring()
    {
        // The four trackers are registered inside one begin/end pair, and their handles are
        // disposed with the model.
        ChangeMonitor.BeginTransaction(true);
        ChangeMonitor.TrackProperty(this, m => m.Category, EqualityComparers.IdComparer).DisposeWith(disposables);
        ChangeMonitor.TrackProperty(this, m => m.Duration, EqualityComparers.TimeSpanNullable).DisposeWith(disposables);
        ChangeMonitor.TrackProperty(this, m => m.Rate).DisposeWith(disposables);
        ChangeMonitor.TrackProperty(this, m => m.Disabled).DisposeWith(disposables);
        ChangeMonitor.EndTransaction(true);
        // WhenAnyValue emits the current value at once, so each display string is filled when
        // monitoring starts, not only on the next change.
        this.WhenAnyValue(m => m.Category)
            .Select((category) => category is not null ? category.Name : AppResources.SelectLaborCategory)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe((categoryName) =>
            {
                LaborCategoryString = categoryName;
                SetNeedsUiRefresh();
            })
            .DisposeWith(disposables);
        // A cleared category also clears the chosen rate term.
        this.WhenAnyValue(m => m.Category)
            .Where((category) => category is null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe((_) =>
            {
                Rate = null;
            })
            .DisposeWith(disposables);
        this.WhenAnyValue(m => m.Duration)
            .Select((duration) => duration.GetTimeSpanStringFromDuration(AppResources.NotSet))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe((timeSpentString) =>
            {
                DurationString = timeSpentString;
                SetNeedsUiRefresh();
            })
            .DisposeWith(disposables);
        this.WhenAnyValue(m => m.Rate)
            .Select((rateTerm) => rateTerm is not null ? rateTerm.Value.GetEnumMemberAttributeValue() : AppResources.SelectRateTerm)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe((rateTermName) =>
            {
                RateTermString = rateTermName;
                SetNeedsUiRefresh();
            })
            .DisposeWith(disposables);
    }

    private void SetNeedsUiRefresh()
    {
        // Flips the flag so bindings on RefreshUiToggle always see a change, even when the new
        // string equals the old one.
        RefreshUiToggle = !RefreshUiToggle;
    }

    /// <summary>
    /// Encodes the duration as DateTime.MinValue plus the span, for example 2h30 gives MinValue
    /// plus 2h30. A negative or null duration gives MinValue itself.
    /// </summary>
    public DateTime TimeSpentDateTime()
    {
        var timeSpan = Duration ?? TimeSpan.Zero;
        return timeSpan < TimeSpan.Zero ? DateTime.MinValue : DateTime.MinValue.Add(timeSpan);
    }

    public void SetTimeSpentDateTime(DateTime? dateTime)
    {
        // Inverse of TimeSpentDateTime. A null input sets Duration to null.
        Duration = dateTime?.Subtract(DateTime.MinValue);
    }

    public void UpdateRateTermFrom(LaborRate? laborRate)
    {
        if (laborRate is null)
        {
            Rate = null;
            HourlyRate = null;
            return;
        }
        Rate = laborRate.RateTerm;
        // A new Price is built, so when the rate has no hourly rate the result is a Price with
        // null amount and currency, not null.
        HourlyRate = new Price { Amount = laborRate.HourlyRate?.Amount, Currency = laborRate.HourlyRate?.Currency };
    }

    public string DurationAndRateTerm => DurationString + " at " + RateTermString;

    public void ResetErrors()
    {
        // Null is forced into non-nullable strings to mean "no error".
        LaborCategoryError = null!;
        RateTermError = null!;
        DurationError = null!;
    }
}
