/*
 * Contact form: the user picks a subject, enters a name, an email and a message, and sends them to
 * the server through App.RestClient. Validate sets one error text per field and blocks sending. On
 * success a toast is shown and the page closes; otherwise an error toast keeps the form open.
 * Subjects holds one SubjectItem per HelpSubjectEnum value, and the selection is tracked both in
 * _subject and in each item's IsSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Lorvevo.Core.Resources;
using Lorvevo.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Lorvevo.ViewModels
{
    public class ContactUsViewModel : BaseViewModel
    {
        /// <summary>
        /// The field initializer runs before the constructor, so HelpUse is the subject marked
        /// selected at first.
        /// </summary>
        private HelpSubjectEnum _subject = HelpSubjectEnum.HelpUse;
        private string _name;
        private string _email;
        private string _message;
        private string _nameError;
        private string _emailError;
        private string _messageError;

        public Command BackCommand { get; private set; }
        public Command SendCommand { get; private set; }
        public Command SubjectTappedCommand { get; private set; }

        // Écran d'où vient l'utilisateur (menu ou titre de l'aide)
        public string HelpContext { get; set; }
        public bool IsModal { get; set; }

        public string Title => CommonStrings.contact_us_title;

        public List<SubjectItem> Subjects { get; }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public string NameError
        {
            get => _nameError;
            set => SetProperty(ref _nameError, value);
        }

        public string EmailError
        {
            get => _emailError;
            set => SetProperty(ref _emailError, value);
        }

        public string MessageError
        {
            get => _messageError;
            set => SetProperty(ref _messageError, value);
        }

        public ContactUsViewModel()
        {
            Subjects = Enum.GetValues<HelpSubjectEnum>().Select(x => new SubjectItem(x, x == _subject)).ToList();
            // Prefilled from the saved user email, and empty when none is stored.
            Email = App.AppSettings.Get("user_email", "");
            BackCommand = new Command(async () => await OnBack());
            SendCommand = new Command(async () => await OnSend());
            SubjectTappedCommand = new Command<SubjectItem>(OnSubjectTapped);
        }

        private void OnSubjectTapped(SubjectItem item)
        {
            _subject = item.Subject;
            // Exactly one item stays selected: the tapped one.
            foreach (var subject in Subjects)
                subject.IsSelected = subject == item;
        }

        private bool Validate()
        {
            // All three errors are recomputed on each call, so fields that have been fixed lose
            // their old error.
            NameError = string.IsNullOrWhiteSpace(Name) ? CommonStrings.contact_us_required_field : null;
            // A blank email gets the required-field message; otherwise its trimmed value must pass
            // Utils.IsValidEmail.
            EmailError = string.IsNullOrWhiteSpace(Email) ? CommonStrings.contact_us_required_field
                : !Utils.IsValidEmail(Email.Trim()) ? CommonStrings.contact_us_invalid_email : null;
            MessageError = string.IsNullOrWhiteSpace(Message) ? CommonStrings.contact_us_required_field : null;
            return NameError == null && EmailError == null && MessageError == null;
        }

        private async Task OnSend()
        {
            if (IsBusy || !Validate())
                return;
            IsBusy = true;
            IToaster toaster = App.Services.GetService<IToaster>();
            try
            {
                // The help context is appended in parentheses, as in "<subject text> (Albums)",
                // and there is no suffix when it is empty.
                string subject = Subjects.First(x => x.Subject == _subject).Text + (string.IsNullOrEmpty(HelpContext) ? "" : " (" + HelpContext + ")");
                // The sender goes into the body as "name <email>", then a blank line and the
                // message, all trimmed.
                string message = Name.Trim() + " <" + Email.Trim() + ">\n\n" + Message.Trim();
                var res = await App.RestClient.SendContactUs(subject, message, GetCancellationToken());
                // Only 200 and 201 count as sent. A null response or any other status is a
                // failure.
                if (res != null && (res.StatusCode == HttpStatusCode.OK || res.StatusCode == HttpStatusCode.Created))
                {
                    toaster?.ShowSuccess(CommonStrings.contact_us_send_ok);
                    // Cleared first because OnBack returns at once while IsBusy is true.
                    IsBusy = false;
                    await OnBack();
                }
                else
                {
                    toaster?.ShowError(CommonStrings.contact_us_send_failed);
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("ContactUsViewModel.OnSend", ex);
                toaster?.ShowError(CommonStrings.contact_us_send_failed);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnBack()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (IsModal)
                    await Navigation.PopModalAsync();
                else
                    await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("ContactUsViewModel.OnBack", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Bindable row for one subject. IsSelected raises change notifications, so the list
        /// redraws the selection.
        /// </summary>
        public class SubjectItem : BindableBase
        {
            private bool _isSelected;

            public SubjectItem(HelpSubjectEnum subject, bool selected)
            {
                Subject = subject;
                _isSelected = selected;
            }

            public HelpSubjectEnum Subject { get; }
            /// <summary>
            /// The text is converted from the subject on each read, with a new converter each time.
            /// </summary>
            public string Text => (string)new Lorvevo.Converters.HelpSubjectEnumToText().Convert(Subject, typeof(string), null, null);

            public bool IsSelected
            {
                get => _isSelected;
                set => SetProperty(ref _isSelected, value);
            }
        }
    }
}
