/*
 * Edits the sync connectivity and the backup schedule. The constructor reads App.CurrentUserPrefs
 * and the background-sync app setting into fields. Each picker fills GenericItems and opens one
 * shared popup, and the tapped value lands in the field named by _picker. Nothing is saved until
 * OnBack, which writes the fields into the preferences, saves them and restarts background sync
 * when sync mode is on. The hardware back button is routed there too.
 */
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Converters;
using Lorvevo.Maui.Messages;
using Lorvevo.Core.Resources;
using Lorvevo.Maui.Droid.Services;
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Views.Popups;
using Microsoft.Maui.Controls;
using Mopups.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Lorvevo.ViewModels;

// Réglages de connexion et de planification de la sauvegarde (Wi-Fi seul ou données mobiles, arrière-plan, périodicité, jour, heure)
public class ConnectionSettingsViewModel : BaseViewModel
{
    /// <summary>
    /// Which value the shared picker popup edits. It is set when the popup opens and read when an
    /// option is tapped.
    /// </summary>
    private enum PickerKind { Periodicity, Day, Weekday, Time }

    private PickerKind _picker;
    private bool _wifiOnly;
    private bool _backgroundProcess;
    private PeriodicityEnum _periodicity;
    private int _day;
    private int _weekday;
    private TimeSpan _time;
    private List<GenericEnum> _genericItems;

    public Command BackCommand { get; private set; }
    public Command WifiOnlyCommand { get; private set; }
    public Command MobileDataCommand { get; private set; }
    public Command PeriodicityTappedCommand { get; private set; }
    public Command DayTappedCommand { get; private set; }
    public Command WeekdayTappedCommand { get; private set; }
    public Command TimeTappedCommand { get; private set; }
    public Command<int> PickerOptionTappedCommand { get; private set; }
    public Command CancelPickerCommand { get; private set; }

    public bool IsModal { get; set; }

    public string Title => CommonStrings.connection_settings_title;

    public bool WifiOnly
    {
        get => _wifiOnly;
        // MobileData is derived, so its change is raised by hand.
        set { SetProperty(ref _wifiOnly, value); OnPropertyChanged(nameof(MobileData)); }
    }

    public bool MobileData => !WifiOnly;

    public bool BackgroundProcess
    {
        get => _backgroundProcess;
        // The Show* flags depend on this value, so their bindings are refreshed.
        set { SetProperty(ref _backgroundProcess, value); OnScheduleChanged(); }
    }

    public PeriodicityEnum Periodicity
    {
        get => _periodicity;
        set { SetProperty(ref _periodicity, value); OnScheduleChanged(); }
    }

    public bool ShowDay => BackgroundProcess && Periodicity == PeriodicityEnum.MONTHLY;
    public bool ShowWeekday => BackgroundProcess && Periodicity == PeriodicityEnum.WEEKLY;
    /// <summary>
    /// Time shows only for daily, weekly and monthly schedules with background processing on; any
    /// other periodicity hides it.
    /// </summary>
    public bool ShowTime => BackgroundProcess && Periodicity is PeriodicityEnum.DAILY or PeriodicityEnum.WEEKLY or PeriodicityEnum.MONTHLY;
    public string DayText => _day.ToString();
    public string WeekdayText => CultureInfo.CurrentCulture.DateTimeFormat.GetDayName((DayOfWeek)_weekday);
    /// <summary>
    /// Two digits each for hours and minutes: 7:30 shows as "07:30".
    /// </summary>
    public string TimeText => _time.ToString(@"hh\:mm");

    public List<GenericEnum> GenericItems
    {
        get => _genericItems;
        set => SetProperty(ref _genericItems, value);
    }

    public ConnectionSettingsViewModel()
    {
        BackCommand = new Command(async () => await OnBack());
        WifiOnlyCommand = new Command(() => WifiOnly = true);
        MobileDataCommand = new Command(() => WifiOnly = false);
        PeriodicityTappedCommand = new Command(async () => await ShowPicker(PickerKind.Periodicity));
        DayTappedCommand = new Command(async () => await ShowPicker(PickerKind.Day));
        WeekdayTappedCommand = new Command(async () => await ShowPicker(PickerKind.Weekday));
        TimeTappedCommand = new Command(async () => await ShowPicker(PickerKind.Time));
        PickerOptionTappedCommand = new Command<int>(async value => await OnPickerOptionTapped(value));
        CancelPickerCommand = new Command(async () => await MopupService.Instance.PopAllAsync(true));

        var prefs = App.CurrentUserPrefs;
        var backupTime = prefs?.BackupTime ?? UserPreferences.GetDefaultBackupTime();
        // Without preferences the defaults are Wi-Fi only and AUTO periodicity.
        _wifiOnly = prefs == null || prefs.SyncConnectivity == ConnectivityEnum.WifiOnly;
        _backgroundProcess = App.AppSettings.Get(AlarmScheduler.BACKGROUND_SYNC_KEY, true);
        _periodicity = prefs?.SyncPeriodicity ?? PeriodicityEnum.AUTO;
        _time = new TimeSpan(backupTime.Hours, backupTime.Minutes, 0);
        // BackupTime.Days holds the weekday (0 is Sunday) for weekly schedules and the day of the
        // month for monthly ones, so both fields come from it. Example: Days 15 gives weekday 1
        // (Monday) and day 15, and Days 0 gives Sunday and day 1.
        _weekday = backupTime.Days % 7;
        // Clamped to 1 to 28 so the day exists in every month: Days 31 becomes 28.
        _day = Math.Clamp(backupTime.Days, 1, 28);
    }

    void OnScheduleChanged()
    {
        OnPropertyChanged(nameof(ShowDay));
        OnPropertyChanged(nameof(ShowWeekday));
        OnPropertyChanged(nameof(ShowTime));
        OnPropertyChanged(nameof(DayText));
        OnPropertyChanged(nameof(WeekdayText));
        OnPropertyChanged(nameof(TimeText));
    }

    async Task ShowPicker(PickerKind kind)
    {
        if (IsBusy)
            return;

        IsBusy = true;

        try
        {
            _picker = kind;
            PeriodicityEnumToText converter = new PeriodicityEnumToText();
            // The item values are what OnPickerOptionTapped stores: enum numbers, days 1 to 28,
            // DayOfWeek numbers 0 to 6, or whole hours 0 to 23.
            GenericItems = kind switch
            {
                PickerKind.Periodicity => Enum.GetValues<PeriodicityEnum>().Select(x => new GenericEnum((int)x, converter.Convert(x, typeof(PeriodicityEnum), null, null).ToString())).ToList(),
                PickerKind.Day => Enumerable.Range(1, 28).Select(d => new GenericEnum(d, d.ToString())).ToList(),
                PickerKind.Weekday => Enumerable.Range(0, 7).Select(d => new GenericEnum(d, CultureInfo.CurrentCulture.DateTimeFormat.GetDayName((DayOfWeek)d))).ToList(),
                _ => Enumerable.Range(0, 24).Select(h => new GenericEnum(h, $"{h:00}:00")).ToList()
            };

            // The popup binds to this view model, so it shows GenericItems and uses
            // PickerOptionTappedCommand.
            await MopupService.Instance.PushAsync(new GenericPickerPopupPage { BindingContext = this }, true);
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("ConnectionSettingsViewModel.ShowPicker", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    async Task OnPickerOptionTapped(int value)
    {
        switch (_picker)
        {
            case PickerKind.Periodicity:
                // This setter raises the schedule notifications itself. The other cases set fields
                // directly and rely on OnScheduleChanged below.
                Periodicity = (PeriodicityEnum)value;
                break;
            case PickerKind.Day:
                _day = value;
                break;
            case PickerKind.Weekday:
                _weekday = value;
                break;
            case PickerKind.Time:
                // Only whole hours can be picked, so any minutes loaded from the preferences are
                // dropped here: 14 gives 14:00.
                _time = new TimeSpan(value, 0, 0);
                break;
        }
        OnScheduleChanged();
        await MopupService.Instance.PopAllAsync(true);
    }

    // Les réglages sont gardés au retour ; l'alarme de la sauvegarde est replanifiée
    async Task OnBack()
    {
        if (IsBusy)
            return;

        IsBusy = true;

        try
        {
            var prefs = App.CurrentUserPrefs;
            if (prefs != null)
            {
                prefs.SyncConnectivity = WifiOnly ? ConnectivityEnum.WifiOnly : ConnectivityEnum.All;
                prefs.SyncPeriodicity = Periodicity;
                // Days carries the schedule's extra value. Example: weekly on Wednesday at 09:00
                // stores 3 days 9 hours, and daily at 09:00 stores 0 days 9 hours.
                int days = Periodicity == PeriodicityEnum.MONTHLY ? _day : Periodicity == PeriodicityEnum.WEEKLY ? _weekday : 0;
                prefs.BackupTime = new TimeSpan(days, _time.Hours, _time.Minutes, 0);
                App.AppSettings.Set(AlarmScheduler.BACKGROUND_SYNC_KEY, BackgroundProcess);
                // Saved before the start message is sent, so the preferences already hold the new
                // schedule when sync restarts.
                App.SaveCurrentUserPrefs();
                if (prefs.SyncModeOn)
                    WeakReferenceMessenger.Default.Send(new BgSyncMessage(BgSyncMessage.BgSyncAction.Start));
            }

            // Closes the page the same way it was shown, so whoever opens the page must set
            // IsModal.
            if (IsModal)
                await Navigation.PopModalAsync();
            else
                await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("ConnectionSettingsViewModel.OnBack", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    // Le retour du téléphone garde aussi les réglages
    public override bool OnBackButtonPressed()
    {
        BackCommand.Execute(null);
        // True consumes the press, and the command runs the same save and pop as the on-screen
        // back.
        return true;
    }
}
