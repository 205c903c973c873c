/*
 * Drives the transfer queue's lifecycle and the user's actions on it: pausing, resuming, retrying
 * and cancelling the transfers held in Transfers. Each change to a transfer is written to the
 * database and announced through NotifyChanged, which raises PendingCount, the Changed event and a
 * queue-update message on the main thread. The constructor starts loading saved state without
 * awaiting it, so IsReady is set only after Start has restored that state and copied the display
 * filters from the user preferences. Several database writes and queue runs are launched
 * fire-and-forget, so their failures do not reach the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Core.Resources;
using Lorvevo.Maui.Messages;
using Lorvevo.Models.Database;
using Microsoft.Maui.ApplicationModel;

namespace Lorvevo.Services;

public partial class TransferManager
{
	/// <summary>
	/// Null until SetSyncData is called.
	/// </summary>
	private List<SyncFolder> _syncFolders;

	public TransferManager()
	{
		Transfers = new List<TransferItemExt>();
		// Subscribed before Start runs, so a WaitingWifi change during startup already triggers
		// its notification.
		PropertyChanged += OnWaitingWifiChanged;
		_ = Start();
	}

	private async Task Start()
	{
		try
		{
			// Saved state is loaded before the filters are copied and IsReady is set, and Init
			// runs only after that.
			await GetSavedState();
			UserPreferences prefs = Lorvevo.App.CurrentUserPrefs;
			_showUploads = prefs.ShowUploads;
			_showDownloads = prefs.ShowDownloads;
			_showWaitingFiles = prefs.ShowWaitingFiles;
			_showErrorFiles = prefs.ShowErrorFiles;
			_showCancelledFiles = prefs.ShowCancelledFiles;
			_showFinishedFiles = prefs.ShowFinishedFiles;
			IsReady = true;
			await Init();
			// En pause depuis la dernière fois : le transfert interrompu reste affiché, prêt à reprendre
			if (State == TransferManagerState.Disabled && CurrentTransfer == null)
			{
				await SetCurrentTransfer();
			}
			NotifyChanged();
		}
		catch (Exception e)
		{
			// Start is not awaited by the constructor, so any startup failure is logged here and
			// not rethrown.
			Lorvevo.App.Analytics.LogException("TransferManager.Start", e);
		}
	}

	// Pause : la file s'arrête (état gardé dans les préférences), le transfert en cours reste affiché
	public void PauseCurrentTransfer()
	{
		State = TransferManagerState.Disabled;
		// Cancelling the token source stops the running transfer; with no source the null check
		// makes this a no-op.
		_cts?.Cancel();
		NotifyChanged();
		NotifySyncProgress();
	}

	public void ResumeCurrentTransfer()
	{
		// Resume only acts from the paused state; in any other state it returns without starting a
		// run.
		if (State != TransferManagerState.Disabled)
		{
			return;
		}
		State = TransferManagerState.Ready;
		NotifyChanged();
		_ = TransferPhotos(resuming: true);
	}

	// Relance les transferts d'une section (erreurs ou annulés)
	public void ReloadAll(TransferStatus status)
	{
		// ToList fixes the set of matches before their statuses are reset to Waiting, and
		// soft-deleted items are left alone.
		foreach (TransferItemExt transfer in Transfers.Where((TransferItemExt x) => x.Status == status && !x.SoftDeleted).ToList())
		{
			ReloadTransfer(transfer, showNotification: false);
		}
		// A single queue run is started after all resets rather than one per item.
		_ = TransferPhotos();
	}

	// Sans notification (relance demandée), un transfert en erreur ou annulé repart en attente ; sinon sa ligne est mise à jour
	public void ReloadTransfer(TransferItemExt transfer, bool showNotification = true)
	{
		if (transfer == null)
		{
			return;
		}
		// The reset happens only for Error or Cancelled items when no notification is wanted; a
		// Done item passed here keeps its status and is only saved again.
		if (!showNotification && (transfer.Status == TransferStatus.Error || transfer.Status == TransferStatus.Cancelled))
		{
			transfer.Status = TransferStatus.Waiting;
			transfer.ErrorCode = 0;
			transfer.ErrorMessage = null;
			transfer.Progress = 0.0;
			transfer.TransferedSize = 0L;
		}
		else if (showNotification && transfer.Status == TransferStatus.Error)
		{
			// The counter is reset by ShowStartNotification; the user is notified only when both
			// notification settings are on.
			_currentErrors++;
			UserPreferences prefs = Lorvevo.App.CurrentUserPrefs;
			if (prefs.NotifyTransfers && prefs.NotifyTransfersError)
			{
				Lorvevo.App.NotificationManager.ShowNotification(transfer.TransferType == TransferType.Upload ? CommonStrings.transfer_error_upload : CommonStrings.transfer_error_download, transfer.FileName, false);
			}
		}
		// Every call that gets past the null check saves the item and refreshes the list.
		UpdateSyncTransfer(transfer, null);
	}

	// Annule un transfert en file ; retire de la liste un transfert déjà fini, en erreur ou annulé
	public void CancelTransfer(TransferItemExt transfer, bool deleteFile, bool removeFromSync)
	{
		if (transfer == null)
		{
			return;
		}
		// Only uploads with a device id can be excluded from later syncs, and that database write
		// is not awaited.
		if (removeFromSync && transfer.TransferType == TransferType.Upload && !string.IsNullOrEmpty(transfer.LocalId))
		{
			_ = Lorvevo.App.Database.AddFileNotToSync(transfer.LocalId, transfer.UserId);
		}
		if (transfer.Status == TransferStatus.Waiting || transfer.Status == TransferStatus.Transferring)
		{
			if (transfer == CurrentTransfer)
			{
				// Only the transfer in progress owns the token source, so other waiting items are
				// just marked cancelled.
				_cts?.Cancel();
			}
			_ = DoCancelTransfer(transfer);
			// The early return skips SetIfShowEmpty, since the item stays in the list as
			// Cancelled.
			return;
		}
		if (transfer.Status == TransferStatus.Done)
		{
			// A finished transfer is flagged SoftDeleted and kept in the database instead of
			// removed; the done count in ShowStartNotification leaves such items out.
			transfer.SoftDeleted = true;
			_ = AddOrUpdateTransferInDb(transfer);
		}
		else
		{
			// Items in Error, Cancelled or any other status are removed from both the list and the
			// database.
			Transfers.Remove(transfer);
			_ = Lorvevo.App.Database.RemoveTransfer(transfer);
		}
		NotifyChanged();
		SetIfShowEmpty();
	}

	private async Task DoCancelTransfer(TransferItemExt transfer)
	{
		if (transfer == null)
		{
			return;
		}
		UpdateStatus(transfer, TransferStatus.Cancelled);
		// Progress and start date are cleared so the item shows as not started.
		transfer.Progress = 0.0;
		transfer.StartedOnDate = null;
		// En pause la file ne tourne pas : le suivant en attente devient le transfert affiché
		if (transfer == CurrentTransfer && State == TransferManagerState.Disabled)
		{
			await SetCurrentTransfer();
		}
		await AddOrUpdateTransferInDb(transfer);
		NotifyChanged();
		await NotifySyncProgress();
		// Cancelling the last pending item still triggers the finished check.
		if (PendingCount == 0)
		{
			await NotifyIfTransfersFinished();
		}
	}

	// Dossiers synchronisés choisis dans les réglages de sauvegarde
	public void SetSyncData(List<SyncFolder> syncFolders)
	{
		// Null entries are dropped, and a null list leaves the field null rather than empty.
		_syncFolders = syncFolders?.Where((SyncFolder x) => x != null).ToList();
	}

	public Task RetryUploadsWithError()
	{
		return RetryUploadsWithError(1);
	}

	private void NotifyChanged()
	{
		// Posted without waiting, so the handlers run later on the main thread and the caller
		// continues at once.
		MainThread.BeginInvokeOnMainThread(delegate
		{
			OnPropertyChanged(nameof(PendingCount));
			Changed?.Invoke(this, EventArgs.Empty);
			WeakReferenceMessenger.Default.Send(new TransferManagerMessage(TransferManagerMessage.TransferManagerEvent.QueueUpdate));
		});
	}

	private void AddTransfersToTransferGrid(List<TransferItemExt> transfers)
	{
		// A null or empty batch changes nothing, so ShowEmpty is not cleared.
		if (transfers == null || transfers.Count == 0)
		{
			return;
		}
		Transfers.AddRange(transfers);
		ShowEmpty = false;
		NotifyChanged();
	}

	private Task AddOrUpdateTransferInDb(TransferItemExt transfer)
	{
		return SaveTransfer(transfer);
	}

	// Enregistre le nouvel état d'un transfert et met la liste à jour
	private void UpdateSyncTransfer(TransferItemExt transfer, TransferItemExt previous)
	{
		// The save is not awaited, and the list refresh is posted right away.
		_ = AddOrUpdateTransferInDb(transfer);
		NotifyChanged();
	}

	private void UpdateStatus(TransferItemExt transfer, TransferStatus status)
	{
		transfer.Status = status;
	}

	private async Task FinishUploadAsDuplicate(TransferItemExt upload, string title, string message, int errorCode)
	{
		// The upload is marked finished before the code and message are set, and it is saved once
		// both are in place; the message is the title line followed by the message line.
		await SetAsFinished(upload);
		upload.ErrorCode = errorCode;
		upload.NotificationMessage = title + "\n" + message;
		await AddOrUpdateTransferInDb(upload);
	}

	private void ShowStartNotification()
	{
		UserPreferences prefs = Lorvevo.App.CurrentUserPrefs;
		// The done count and the error counter are reset for each run, even when start
		// notifications are off.
		_previouslyDone = Transfers.Count((TransferItemExt x) => x.Status == TransferStatus.Done && !x.SoftDeleted);
		_currentErrors = 0;
		if (prefs.NotifyTransfers && prefs.NotifyTransfersStart)
		{
			Lorvevo.App.NotificationManager.ShowNotification(CommonStrings.notification_backup, CommonStrings.notification_started, true);
		}
	}

	private void OnWaitingWifiChanged(object sender, PropertyChangedEventArgs e)
	{
		UserPreferences prefs = Lorvevo.App.CurrentUserPrefs;
		// Only a change of WaitingWifi to true notifies, and a null prefs object skips the
		// notification.
		if (e.PropertyName == nameof(WaitingWifi) && WaitingWifi && prefs != null && prefs.NotifyTransfers && prefs.NotifyNetworkWaiting)
		{
			Lorvevo.App.NotificationManager.ShowNotification(CommonStrings.notification_backup, CommonStrings.notification_waiting_network, true);
		}
	}
}
