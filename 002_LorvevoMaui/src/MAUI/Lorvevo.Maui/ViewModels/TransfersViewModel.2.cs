using System;
using System.Threading.Tasks;
using Lorvevo.Models.Database;
using Mopups.Services;

namespace Lorvevo.ViewModels
{
    public partial class TransfersViewModel
    {
        private async void OnCancelCurrentTransfer()
        {
            try
            {
                TransferItemExt current = TransferManager.CurrentTransfer;
                if (current == null)
                    return;

                bool removeFromSync = current.TransferType == TransferType.Upload && await AskRemoveSyncWarning();
                TransferManager.CancelTransfer(current, false, removeFromSync);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("TransferViewModel.OnCancelCurrentTransfer", ex);
            }
        }

        private async Task OnValidate()
        {
            try
            {
                if (_confirmationKind == TransfersConfirmation.NoSyncWarning)
                {
                    _tcsRemoveSync?.TrySetResult(true);
                }
                else if (_confirmationKind == TransfersConfirmation.CancelAll)
                {
                    TransferManager.CancelGroup(TransferStatus.Waiting);
                    TransferManager.CancelGroup(TransferStatus.Transferring);
                }
                else if (_confirmationKind == TransfersConfirmation.Exit)
                {
                    Environment.Exit(0);
                }

                if (MopupService.Instance.PopupStack.Count > 0)
                    await MopupService.Instance.PopAsync(false);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("TransferViewModel.OnValidate", ex);
            }
        }
    }
}
