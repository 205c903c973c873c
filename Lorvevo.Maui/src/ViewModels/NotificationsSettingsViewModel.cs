/*
 * Backs the notification settings screen: it mirrors two stored user preferences, transfer
 * notifications and reminders, as switch states, writes each toggle back to App.CurrentUserPrefs
 * and saves it, and on iOS shows whether notification permission is missing. Init loads the state
 * at construction, and again when an iOS foreground message arrives while the page is shown,
 * between OnAppearing and OnDisappearing. The handlers share the IsBusy flag, so a tap that
 * arrives while another handler runs is ignored.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Lorvevo.Maui.Messages;
using Lorvevo.Services;
using Lorvevo.Views;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;

namespace Lorvevo.ViewModels
{
	public partial class NotificationsSettingsViewModel : BaseViewModel
	{
		bool _noPermission;
		public Command BackCommand { get; set; }
		public Command SwitchTransfersCommand { get; set; }
		public Command SwitchRemindersCommand { get; set; }
		public Command TransferDetailsCommand { get; set; }
		public bool NoPermission
		{
			get => _noPermission;
			set => SetProperty(ref _noPermission, value);
		}

		bool _transfersEnabled;
		public bool TransfersEnabled
		{
			get => _transfersEnabled;
			set => SetProperty(ref _transfersEnabled, value);
		}
		bool _remindersEnabled;
		public bool RemindersEnabled
		{
			get => _remindersEnabled;
			set => SetProperty(ref _remindersEnabled, value);
		}
		/// <summary>
		/// Only iOS reports true; OnShowDetails itself does not check the platform.
		/// </summary>
		public bool CanGoToTransferDetails => DeviceInfo.Platform == DevicePlatform.iOS;

		public string Title => Core.Resources.CommonStrings.notifications_page_title;

		public NotificationsSettingsViewModel()
		{
			BackCommand = new Command(OnBack);
			SwitchTransfersCommand = new Command(OnSwitchTransfers);
			SwitchRemindersCommand = new Command(OnSwitchReminders);
			TransferDetailsCommand = new Command(async () => await OnShowDetails());
			Init();
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			// Paired with Unregister in OnDisappearing; WeakReferenceMessenger throws when the
			// same recipient registers twice for one message type, so without that unregister the
			// next appearance would fail.
			WeakReferenceMessenger.Default.Register<IOSMessage>(this, (r, m) =>
			{
				if (m.Value == IOSMessage.IOSEvent.WillEnterForeground)
				{
					Init();
				}
			});
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();
			WeakReferenceMessenger.Default.Unregister<IOSMessage>(this);
		}

		/// <summary>
		/// Any exception is logged and swallowed, leaving the previous values in place.
		/// NoPermission is set only on iOS, so on other platforms it stays false.
		/// </summary>
		void Init()
		{
			try
			{
				TransfersEnabled = App.CurrentUserPrefs.NotifyTransfers;
				RemindersEnabled = (!App.CurrentUserPrefs.DisableReminders);
				if (DeviceInfo.Platform == DevicePlatform.iOS)
				{
					NoPermission = !App.NotificationManager.HasPermission();
				}
			}
			catch (Exception exception)
			{
				App.Analytics.LogException($"{nameof(NotificationsSettingsViewModel)}.{nameof(Init)}", exception);
			}
		}

		void OnSwitchTransfers()
		{
			if (IsBusy) return;
			IsBusy = true;

			try
			{
				// The new value comes from the stored preference rather than the switch, so the
				// saved state is what flips: a stored NotifyTransfers of true gives false here,
				// and false is then stored.
				TransfersEnabled = !App.CurrentUserPrefs.NotifyTransfers;
				App.CurrentUserPrefs.NotifyTransfers = TransfersEnabled;
				App.SaveCurrentUserPrefs();
				OnPropertyChanged(nameof(TransfersEnabled));
			}
			catch (Exception exception)
			{
				App.Analytics.LogException(nameof(OnSwitchTransfers), exception);
			}
			finally
			{
				IsBusy = false;
			}
		}

		void OnSwitchReminders()
		{
			if (IsBusy) return;
			IsBusy = true;

			try
			{
				// Reminders are stored inverted: DisableReminders false means the switch is on, so
				// a tap reads false into RemindersEnabled and stores DisableReminders as true.
				RemindersEnabled = App.CurrentUserPrefs.DisableReminders;
				App.CurrentUserPrefs.DisableReminders = !RemindersEnabled;
				App.SaveCurrentUserPrefs();
				OnPropertyChanged(nameof(RemindersEnabled));
			}
			catch (Exception exception)
			{
				App.Analytics.LogException(nameof(OnSwitchReminders), exception);
			}
			finally
			{
				IsBusy = false;
			}
		}

		async System.Threading.Tasks.Task OnShowDetails()
		{
			if (IsBusy) return;
			IsBusy = true;

			try
			{
				TransfersNotificationsPage page = new TransfersNotificationsPage();
				await Navigation.PushAsync(page);
			}
			catch (Exception exception)
			{
				App.Analytics.LogException($"{nameof(NotificationsSettingsViewModel)}.{nameof(OnShowDetails)}", exception);
			}
			finally
			{
				IsBusy = false;
			}
		}
	}
}
