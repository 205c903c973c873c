/*
 * Backs a help screen: a caller creates the page, calls Init on its view model with two icon file
 * names, a title and a text, and then shows it. While the page is visible, the view model listens
 * for dark-mode change messages and swaps the icon to match the current theme, dropping the
 * subscription when the page disappears. Back pops the modal, first queuing an iOS-only message,
 * and contact-us pushes a contact page that receives the help title as its context. Every command
 * handler ignores taps while IsBusy is set and logs any exception instead of throwing.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Maui.Messages;
using Lorvevo.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace Lorvevo.ViewModels
{
    public class HelpViewModel : BaseViewModel
    {
        /// <summary>
        /// Icon file names stored by Init; _lightIcon is shown on the dark theme and _darkIcon on
        /// any other theme.
        /// </summary>
        private string _lightIcon, _darkIcon;
        private string _title;
        private string _text;
        private ImageSource _iconSource;

        public Command BackCommand { get; private set; }
        public Command ContactUsCommand { get; private set; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }
        public ImageSource IconSource
        {
            get => _iconSource;
            set => SetProperty(ref _iconSource, value);
        }

        public HelpViewModel() : base()
        {
            BackCommand = new Command(async () => await OnBack());
            ContactUsCommand = new Command(async () => await OnContactUs());
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // WeakReferenceMessenger throws on a second registration of the same recipient and
            // message type, so this relies on OnDisappearing unregistering before the next
            // OnAppearing.
            WeakReferenceMessenger.Default.Register<DarkModeChangedMessage>(this, (r, m) =>
            {
                IconSource = ImageSource.FromFile(App.Current.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark ? _lightIcon : _darkIcon);
            });
        }

        public override void OnDisappearing()
        {
            WeakReferenceMessenger.Default.Unregister<DarkModeChangedMessage>(this);
            base.OnDisappearing();
        }

        private async Task OnBack()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                if (DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
                {
                    // The message is queued to the main thread and delayed a further 1 ms rather
                    // than sent inline, so it goes out after this method has moved on to the pop.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        // HACK iOS: Page not closed
                        await Task.Delay(1);
                        WeakReferenceMessenger.Default.Send(new FixIOSZoomMessage(true));
                    });
                }
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException(nameof(HelpViewModel) + "." + nameof(OnBack), ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnContactUs()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // The contact page's view model gets this help screen's title as its HelpContext,
                // so it knows which help topic the user came from.
                var contactUsPage = new ContactUsPage();
                ((ContactUsViewModel)contactUsPage.BindingContext).HelpContext = Title;
                await Navigation.PushAsync(contactUsPage);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException(nameof(HelpViewModel) + "." + nameof(OnContactUs), ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Init(string iconName, string darkIconName, string title, string text)
        {
            try
            {
                _lightIcon = iconName;
                _darkIcon = darkIconName;
                IconSource = ImageSource.FromFile(App.Current.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark ? _lightIcon : _darkIcon);
                Title = title;
                // Resource text may hold the two characters backslash and n, and each such pair
                // becomes a real line break; A\nB with a literal backslash shows as A and B on two
                // lines.
                Text = text.Replace("\\n", "\n");
            }
            catch (Exception ex)
            {
                // A null text throws at the Replace after the icon and title are already set,
                // leaving Text unchanged.
                App.Analytics.LogException(nameof(HelpViewModel) + "." + nameof(Init), ex);
            }
        }
    }
}
