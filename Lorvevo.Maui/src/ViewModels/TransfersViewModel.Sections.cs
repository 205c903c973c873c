/*
 * Builds the flat row list behind the transfers screen. For each status in SectionOrder it adds a
 * header row with toggle, cancel and reload commands. When that section is open, it adds one row
 * per transfer or a placeholder. RefreshSections rebuilds Sections from TransferManager.Transfers
 * on each Changed event; the toggle commands only flip the manager's Show flags, and the open
 * state is read back through IsSectionVisible. Cancelling waiting uploads may first ask, through
 * AskRemoveSyncWarning, whether to also stop syncing them, and OnValidate settles that question
 * and the other confirmations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lorvevo.Core.Resources;
using Lorvevo.Models.Database;
using Microsoft.Maui.Controls;
using Mopups.Services;

namespace Lorvevo.ViewModels
{
    public partial class TransfersViewModel
    {
        /// <summary>
        /// Display order of the sections; Transferring has no section, so a transfer in that state
        /// appears in no row.
        /// </summary>
        private static readonly TransferStatus[] SectionOrder = { TransferStatus.Waiting, TransferStatus.Error, TransferStatus.Cancelled, TransferStatus.Done };

        /// <summary>
        /// Replaced as a whole on each refresh rather than edited, so the setter raises the change
        /// notification.
        /// </summary>
        private List<TransferRow> _sections = new List<TransferRow>();

        // Les sections de la liste (en-tête puis transferts), dans l'ordre de l'adaptateur Android
        public List<TransferRow> Sections
        {
            get => _sections;
            private set => SetProperty(ref _sections, value);
        }

        private void InitSections()
        {
            // These commands must exist before RefreshSections runs, because SectionSwitchCommand
            // puts them on the header rows.
            SwitchShowUploadsCommand = new Command(() => TransferManager.ShowUploads = !TransferManager.ShowUploads);
            SwitchShowDownloadsCommand = new Command(() => TransferManager.ShowDownloads = !TransferManager.ShowDownloads);
            SwitchShowWaitingFilesCommand = new Command(() => TransferManager.ShowWaitingFiles = !TransferManager.ShowWaitingFiles);
            SwitchShowErrorFilesCommand = new Command(() => TransferManager.ShowErrorFiles = !TransferManager.ShowErrorFiles);
            SwitchShowCancelledFilesCommand = new Command(() => TransferManager.ShowCancelledFiles = !TransferManager.ShowCancelledFiles);
            SwitchShowFinishedFilesCommand = new Command(() => TransferManager.ShowFinishedFiles = !TransferManager.ShowFinishedFiles);
            // Every Changed event rebuilds the whole list.
            TransferManager.Changed += (s, e) => RefreshSections();
            RefreshSections();
        }

        private void RefreshSections()
        {
            var rows = new List<TransferRow>();
            // Soft-deleted transfers are left out; a null Transfers collection gives empty
            // sections instead of an exception.
            List<TransferItemExt> transfers = TransferManager.Transfers?.Where(x => !x.SoftDeleted).ToList() ?? new List<TransferItemExt>();
            foreach (TransferStatus status in SectionOrder)
            {
                // Counted before the open check, so a closed header still shows how many transfers
                // it hides.
                List<TransferItemExt> inSection = transfers.Where(x => x.Status == status).ToList();
                bool open = TransferManager.IsSectionVisible(status);
                string title = SectionTitle(status);
                // For example, an open Error section with 3 transfers reads "▾ title (3)", and
                // closed it reads "▸ title (3)". Only Error and Cancelled headers get a reload
                // text; Waiting and Done get null.
                rows.Add(new TransferRow
                {
                    Text = $"{(open ? "▾" : "▸")} {title} ({inSection.Count})",
                    CancelText = "× " + title,
                    ReloadText = status == TransferStatus.Error || status == TransferStatus.Cancelled ? "↻ " + title : null,
                    TapCommand = SectionSwitchCommand(status),
                    CancelCommand = new Command(() => _ = OnCancelSection(status)),
                    ReloadCommand = new Command(() => TransferManager.ReloadAll(status))
                });
                // A closed section adds only its header.
                if (!open)
                    continue;
                // An open but empty section gets one placeholder row with only Detail set.
                if (inSection.Count == 0)
                    rows.Add(new TransferRow { Detail = CommonStrings.no_transfers_in_section });
                foreach (TransferItemExt transfer in inSection)
                {
                    // Transfer rows have no TapCommand; the detail shows only the first line of an
                    // error, e.g. "Timeout\nretry" shows "Timeout", and a null message gives a
                    // null detail.
                    rows.Add(new TransferRow
                    {
                        Text = (transfer.TransferType == TransferType.Upload ? "↑ " : "↓ ") + transfer.FileName,
                        Detail = status == TransferStatus.Error ? transfer.ErrorMessage?.Split('\n')[0] : null,
                        CancelText = "× " + transfer.FileName,
                        ReloadText = status == TransferStatus.Error || status == TransferStatus.Cancelled ? "↻ " + transfer.FileName : null,
                        CancelCommand = new Command(() => _ = OnCancelTransfer(transfer)),
                        ReloadCommand = new Command(() =>
                        {
                            // TransferPhotos is started right after without being awaited, so the
                            // command returns at once.
                            TransferManager.ReloadTransfer(transfer, showNotification: false);
                            _ = TransferManager.TransferPhotos();
                        })
                    });
                }
            }
            // Assigned once at the end, so bound views get the complete list in a single
            // notification.
            Sections = rows;
        }

        /// <summary>
        /// Any status other than the first three, Done included, gets the finished title.
        /// </summary>
        private static string SectionTitle(TransferStatus status) => status switch
        {
            TransferStatus.Waiting => CommonStrings.transfer_status_waiting,
            TransferStatus.Error => CommonStrings.transfer_status_error,
            TransferStatus.Cancelled => CommonStrings.transfer_status_cancelled,
            _ => CommonStrings.transfer_status_finished
        };

        /// <summary>
        /// Same mapping as SectionTitle; the default branch covers Done.
        /// </summary>
        private Command SectionSwitchCommand(TransferStatus status) => status switch
        {
            TransferStatus.Waiting => SwitchShowWaitingFilesCommand,
            TransferStatus.Error => SwitchShowErrorFilesCommand,
            TransferStatus.Cancelled => SwitchShowCancelledFilesCommand,
            _ => SwitchShowFinishedFilesCommand
        };

        // Comme l'en-tête de section Android : pour des envois en attente, demande s'il faut aussi arrêter leur synchronisation
        private async Task OnCancelSection(TransferStatus status)
        {
            bool removeFromSync = false;
            // The sync question is asked only when cancelling the Waiting section while at least
            // one non-deleted upload is Waiting or Transferring; downloads never trigger it.
            if (status == TransferStatus.Waiting && TransferManager.Transfers.Any(x => (x.Status == TransferStatus.Waiting || x.Status == TransferStatus.Transferring) && !x.SoftDeleted && x.TransferType == TransferType.Upload))
                removeFromSync = await AskRemoveSyncWarning();
            TransferManager.CancelGroup(status, removeFromSync);
        }

        private async Task OnCancelTransfer(TransferItemExt transfer)
        {
            // && short-circuits, so the question appears only for uploads still Waiting or
            // Transferring; otherwise removeFromSync is false without asking.
            bool removeFromSync = transfer.TransferType == TransferType.Upload && (transfer.Status == TransferStatus.Waiting || transfer.Status == TransferStatus.Transferring)
                && await AskRemoveSyncWarning();
            TransferManager.CancelTransfer(transfer, false, removeFromSync);
        }
        private void OnCancelCurrentTransfer()
        {
            // Nothing happens when there is no current transfer.
            TransferItemExt current = TransferManager.CurrentTransfer;
            if (current != null)
                _ = OnCancelTransfer(current);
        }

        private async Task OnValidate()
        {
            try
            {
                if (_confirmationKind == TransfersConfirmation.NoSyncWarning)
                {
                    // Completes _tcsRemoveSync with true; TrySetResult does nothing if it already
                    // has a result, and ?. skips a null source.
                    _tcsRemoveSync?.TrySetResult(true);
                }
                else if (_confirmationKind == TransfersConfirmation.CancelAll)
                {
                    // Cancelling all covers the Waiting and Transferring groups; Error, Cancelled
                    // and Done transfers are kept.
                    TransferManager.CancelGroup(TransferStatus.Waiting);
                    TransferManager.CancelGroup(TransferStatus.Transferring);
                }
                else if (_confirmationKind == TransfersConfirmation.Exit)
                {
                    Environment.Exit(0);
                }

                // The popup is closed after any confirmation kind, if one is still on the stack.
                if (MopupService.Instance.PopupStack.Count > 0)
                    await MopupService.Instance.PopAsync(false);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("TransferViewModel.OnValidate", ex);
            }
        }
    }

    /// <summary>
    /// One row of the transfers list: a header, a placeholder or a transfer. Members a kind does
    /// not use stay null, e.g. a placeholder sets only Detail.
    /// </summary>
    public class TransferRow
    {
        public string Text { get; set; }
        public string Detail { get; set; }
        public string CancelText { get; set; }
        public string ReloadText { get; set; }
        public Command TapCommand { get; set; }
        public Command CancelCommand { get; set; }
        public Command ReloadCommand { get; set; }
    }
}
