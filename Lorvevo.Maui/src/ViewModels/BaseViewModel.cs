/*
 * Shared view-model base: bindable busy, refresh and menu flags, navigation handed in by the page,
 * empty lifecycle hooks for subclasses, and popup helpers through Mopups. Two cancellation sources
 * are kept. _cts is the page-wide token, recreated on demand after a cancel. _requestCts holds the
 * latest request, so starting a new one cancels the previous one.
 */
using Lorvevo.Views.Popups;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Services;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvevo.ViewModels
{
    public partial class BaseViewModel : BindableBase
    {
        private bool _isBusy;
        private bool _isRefreshing;
        private bool _hasOptionsMenu;
        private bool _backIsClose;
        private Command _showOptionsCommand;
        private CancellationTokenSource _cts;
        private CancellationTokenSource _requestCts;

        public INavigation Navigation { get; set; }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public bool HasOptionsMenu
        {
            get => _hasOptionsMenu;
            set => SetProperty(ref _hasOptionsMenu, value);
        }

        public bool BackIsClose
        {
            get => _backIsClose;
            set => SetProperty(ref _backIsClose, value);
        }

        public Command ShowOptionsCommand
        {
            get => _showOptionsCommand;
            protected set => SetProperty(ref _showOptionsCommand, value);
        }

        public Thickness SafeArea => UtilsMobile.SafeAreaInsets;

        // Jeton de la page : recréé s'il n'existe pas ou s'il a été annulé
        public CancellationToken CancellationToken => GetCancellationToken();

        public CancellationToken GetCancellationToken()
        {
            // A cancelled source is replaced, so callers after CancelCancellationToken get a fresh
            // live token rather than a cancelled one.
            if (_cts == null || _cts.IsCancellationRequested)
            {
                _cts = new CancellationTokenSource();
            }

            return _cts.Token;
        }

        public void CancelCancellationToken()
        {
            var cts = _cts;
            // The field is cleared before Cancel, so callbacks that run during Cancel and ask for
            // a token get a new source.
            _cts = null;
            cts?.Cancel();
        }

        // Annule la requête précédente passée ici et remplace ct par un jeton lié, annulé aussi avec ct
        public void CancelToken(ref CancellationToken ct)
        {
            var linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // After the atomic swap only the newest request's source stays live, and the previous
            // one is cancelled. Cancelling the incoming ct still cancels the linked token.
            Interlocked.Exchange(ref _requestCts, linked)?.Cancel();
            ct = linked.Token;
        }

        public virtual void OnBindingContextChanged(INavigation navigation)
        {
            Navigation = navigation;
        }

        public virtual void OnAppearing()
        {
        }

        public virtual void OnDisappearing()
        {
        }

        public virtual void OnTabAppearing()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnSizeAllocated()
        {
        }

        public virtual bool OnBackButtonPressed()
        {
            // False leaves the back press to the default handling; overrides return true to
            // consume it.
            return false;
        }

        protected virtual async Task OnCancel()
        {
            // Pops only the top popup, and does nothing when no popup is shown.
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync();
            }
        }

        public async Task ShowMenu(BasePopupPage popup)
        {
            if (popup.BindingContext == null)
            {
                // A binding context the popup already has is kept; otherwise the popup binds to
                // this view model.
                popup.BindingContext = this;
            }

            await MopupService.Instance.PushAsync(popup);
        }
    }
}
