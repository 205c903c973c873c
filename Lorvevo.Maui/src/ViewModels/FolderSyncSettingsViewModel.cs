/*
 * Edits one SyncFolder's sync settings: organization method, destination folder, and the photo and
 * video switches. Init copies the folder's values into bindable properties, so edits stay local
 * until OnValidate writes them back and saves the folder to the database; Back and Cancel leave
 * without saving. The destination is changed through a pushed AlbumSelectionPage whose
 * FolderPicked event updates Destination, and Page_Popped removes both handlers once that page is
 * popped. The organization method is picked in a GenericPickerPopupPage bound to this view model,
 * which reads GenericItems and calls PickerOptionTappedCommand or CancelPickerCommand. Every
 * command handler checks and sets IsBusy.
 */
using Lorvevo.Converters;
using Lorvevo.Core.Resources;
using Lorvevo.Database;
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Services;
using Lorvevo.Views;
using Lorvevo.Views.Popups;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Mopups.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lorvevo.ViewModels;

public class FolderSyncSettingsViewModel : BaseViewModel
{
    /// <summary>
    /// Set in Init from App.GetFolderPathSeparator, and used by DestinationText.
    /// </summary>
    private string _folderPathSeparator;
    private SyncFolder _syncFolder;
    private bool _photosOn;
    private bool _videosOn;
    private string _destination;
    private List<GenericEnum> _genericItems;
    private OrganizationMethodEnum _organizationMethod;

    public Command BackCommand { get; private set; }
    public Command CancelCommand { get; private set; }
    public Command ValidateCommand { get; private set; }
    public Command ChangeDestinationCommand { get; private set; }
    public Command OrgMethodTappedCommand { get; private set; }
    public Command<int> PickerOptionTappedCommand { get; private set; }
    public Command CancelPickerCommand { get; private set; }

    public SyncFolder SyncFolder
    {
        get { return _syncFolder; }
        set { SetProperty(ref _syncFolder, value); }
    }

    public bool PhotosOn
    {
        get { return _photosOn; }
        set { SetProperty(ref _photosOn, value); }
    }

    public bool VideosOn
    {
        get { return _videosOn; }
        set { SetProperty(ref _videosOn, value); }
    }

    public string Destination
    {
        get { return _destination; }
        // DestinationText is derived from Destination, so its change is raised by hand each time
        // Destination is set.
        set { SetProperty(ref _destination, value); OnPropertyChanged(nameof(DestinationText)); }
    }

    public List<GenericEnum> GenericItems
    {
        get { return _genericItems; }
        set { SetProperty(ref _genericItems, value); }
    }

    public string DestinationText
    {
        // Replaces each separator in the stored path with "/". For example, with separator "\",
        // "A\B" displays as "A/B". A null Destination yields null.
        get { return Destination?.Replace(_folderPathSeparator, "/"); }
    }

    public OrganizationMethodEnum OrganizationMethod
    {
        get { return _organizationMethod; }
        set { SetProperty(ref _organizationMethod, value); }
    }

    public string Title
    {
        get { return CommonStrings.sync_settings_title; }
    }

    public FolderSyncSettingsViewModel()
    {
        BackCommand = new Command(async () => await OnBack());
        CancelCommand = new Command(async () => await OnBack());
        ValidateCommand = new Command(async () => await OnValidate());
        ChangeDestinationCommand = new Command(async () => await OnChangeDestination());
        OrgMethodTappedCommand = new Command(async () => await OnOrgMethodTapped());
        PickerOptionTappedCommand = new Command<int>(async (value) => await OnPickerOptionTapped(value));
        CancelPickerCommand = new Command(async () => await OnCancelPicker());
    }

    /// <summary>
    /// The separator is awaited before Destination is set, so DestinationText is correct on the
    /// first change. Any exception, such as a null syncFolder, is only logged, and the remaining
    /// properties keep their defaults.
    /// </summary>
    public async Task Init(SyncFolder syncFolder)
    {
        try
        {
            _folderPathSeparator = await App.GetFolderPathSeparator();

            SyncFolder = syncFolder;
            // SyncFolder stores the method as an int; it is cast to the enum here and back to int
            // in OnValidate.
            OrganizationMethod = (OrganizationMethodEnum)SyncFolder.OrganizationMethod;
            Destination = SyncFolder.Destination;
            VideosOn = SyncFolder.VideosOn;
            PhotosOn = SyncFolder.PhotosOn;
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("FolderSyncSettingsViewModel.Init", ex);
        }
    }

    public List<OrganizationMethodEnum> OrgMethods
    {
        // Rebuilt on every read, ordered by the enum's underlying values.
        get { return Enum.GetValues(typeof(OrganizationMethodEnum)).Cast<OrganizationMethodEnum>().ToList(); }
    }

    #region Commands

    async Task OnValidate()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            // Write-back happens only here, which is why leaving through Back or Cancel discards
            // the edits.
            SyncFolder.OrganizationMethod = (int)OrganizationMethod;
            SyncFolder.Destination = Destination;
            SyncFolder.VideosOn = VideosOn;
            SyncFolder.PhotosOn = PhotosOn;

            // The cast needs App.Database to be a LorvevoCommonDatabase. Any other type throws,
            // the exception is logged, and the page stays open.
            await ((LorvevoCommonDatabase)App.Database).SaveSyncFolder(SyncFolder);

            // The page pops only after the save has completed.
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("FolderSyncSettingsViewModel.OnValidate", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    async Task OnChangeDestination()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            AlbumSelectionPage albumSelectionPage = new AlbumSelectionPage();
            AlbumSelectionViewModel albumSelectionViewModel = albumSelectionPage.BindingContext<AlbumSelectionViewModel>();
            albumSelectionViewModel.SetOnlyFolders();
            albumSelectionViewModel.FolderPicked += ViewModel_FolderPicked;

            // After the push, Popped is subscribed on the picker's parent NavigationPage so both
            // subscriptions can be removed later. If the parent is not a NavigationPage, the cast
            // throws and the exception is caught and logged.
            await Navigation.PushAsync(albumSelectionPage);
            ((NavigationPage)albumSelectionPage.Parent).Popped += Page_Popped;
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("FolderSyncSettingsViewModel.OnChangeDestination", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    async Task OnOrgMethodTapped()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            OrgMethodEnumToText converter = new OrgMethodEnumToText();
            // Each enum value becomes a GenericEnum holding its int and the converter's text. That
            // int comes back through PickerOptionTappedCommand.
            GenericItems = OrgMethods.Select(x => new GenericEnum((int)x, converter.Convert(x, typeof(OrganizationMethodEnum), null, null).ToString())).ToList();

            // Binding the popup to this view model routes its taps to OnPickerOptionTapped and
            // OnCancelPicker.
            GenericPickerPopupPage popupPage = new GenericPickerPopupPage
            {
                BindingContext = this
            };

            await MopupService.Instance.PushAsync(popupPage, true);
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("FolderSyncSettingsViewModel.OnOrgMethodTapped", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    async Task OnPickerOptionTapped(int value)
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            // The int from the picker is cast straight back to the enum. PopAllAsync then closes
            // every open popup, not just the picker.
            OrganizationMethod = (OrganizationMethodEnum)value;
            await MopupService.Instance.PopAllAsync(true);
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("FolderSyncSettingsViewModel.OnPickerOptionTapped", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    async Task OnCancelPicker()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            await MopupService.Instance.PopAllAsync(true);
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("FolderSyncSettingsViewModel.OnCancelPicker", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void Page_Popped(object sender, NavigationEventArgs e)
    {
        try
        {
            if (e.Page != null)
            {
                // Popped fires for every page removed from that stack. Only the picker page makes
                // this handler detach itself and the FolderPicked handler.
                if (e.Page is AlbumSelectionPage albumSelectionPage)
                {
                    ((NavigationPage)sender).Popped -= Page_Popped;
                    albumSelectionPage.BindingContext<AlbumSelectionViewModel>().FolderPicked -= ViewModel_FolderPicked;
                }
            }
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("FolderSyncSettingsViewModel.PagePopped", ex);
        }
    }

    void ViewModel_FolderPicked(object sender, string folderPath)
    {
        // Only the local property changes; nothing is saved until OnValidate.
        Destination = folderPath;
    }

    async Task OnBack()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("FolderSyncSettingViewModel.OnBack", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    #endregion
}
