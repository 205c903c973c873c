using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;
using Lorvevo.Models;
using Lorvevo.Services;
using Lorvevo.Helpers;
using Lorvevo.Views;
using CommunityToolkit.Mvvm.Messaging.Messages;
using CommunityToolkit.Mvvm.Messaging;

#if ANDROID
using Android.Content;
using Android.Webkit;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content.PM;
#endif

namespace Lorvevo.ViewModels
{
    public class WebViewModel : BaseViewModel
    {
        public Command BackCommand { get; private set; }

        private bool _isModal;
        public bool IsModal
        {
            get
            {
                return _isModal;
            }
            set
            {
                SetProperty(ref _isModal, value);
            }
        }

        private string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value);
            }
        }

        private string _link;
        public string Link
        {
            get
            {
                return _link;
            }
            set
            {
                SetProperty(ref _link, value);
            }
        }

        public WebViewModel()
        {
            BackCommand = new Command(async () => await OnBack());
        }

        async Task OnBack()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (_isModal)
                    await Navigation.PopModalAsync();
                else
                    await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("WebViewModel.OnBack", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Init(string title, string link, bool modal = true)
        {
            try
            {
                IsModal = modal;
                Title = title;
                Link = link;
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("WebViewModel.Init", ex);
            }
        }
    }
}
