/*
 * Queues photo and video uploads and downloads as TransferItemExt records, stores them through
 * App.Database, and runs them one at a time on a background task. AddPhotosToUpload and
 * AddPhotosToDownload build the items, skip ones already pending, save them and start
 * TransferPhotos. TransferPhotos holds a static semaphore and repeatedly picks the next item with
 * SetCurrentTransfer, racing TransferPhoto against a fresh cancellation token for each one. An
 * upload resolves or creates its folder path and album, then calls InitUpload, UploadFile and
 * SaveToAlbum; a download picks a target path, streams the file and adds it to the gallery. Init
 * must load Transfers through RefreshTransfers before TransferPhotos reads it, and State and the
 * Show filters are written to user prefs whenever they are set.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using System.Threading;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Core.Resources;
using Lorvevo.Maui.Messages;
using Lorvevo.Services.Sessions;

namespace Lorvevo.Services;

public partial class TransferManager : BindableBase
{
	/// <summary>
	/// Static, so every instance shares it. TransferPhotos waits at most 1000 ms for it, so a call
	/// made while a loop is already running returns instead of starting a second loop; the running
	/// loop picks up new Waiting items on its own.
	/// </summary>
	private static SemaphoreSlim _locker = new SemaphoreSlim(1, 1);

	/// <summary>
	/// Passed to FinishUploadAsDuplicate when either the InitUpload or the UploadFile response
	/// reports the file as a duplicate.
	/// </summary>
	public const int ERROR_CODE_DUPLICATE = 645;

	public const int ERROR_CODE_COPY_DUPLICATE = 609;

	public const int ERROR_CODE_SPACE_LIMIT = 621;

	/// <summary>
	/// Replaced for each item in the TransferPhotos loop. Stop and CancelCurrentTransfer cancel it,
	/// which ends the Task.WhenAny race for the current item.
	/// </summary>
	private CancellationTokenSource _cts;

	/// <summary>
	/// Counted as finished work in NotifySyncProgress. NotifyIfTransfersFinished uses it to choose
	/// which notification to show, and resets it to zero on Android once no Waiting items remain.
	/// </summary>
	private int _currentErrors;

	/// <summary>
	/// Subtracted from the count of Done, non-soft-deleted items in NotifySyncProgress, so the
	/// items it covers do not add to the progress being shown.
	/// </summary>
	private int _previouslyDone;

	/// <summary>
	/// Incremented by each Add call before use. Each new item carries the value, and the loop that
	/// follows only handles items whose ProcessId is at least this batch's value.
	/// </summary>
	private long _transferProcessId;

	/// <summary>
	/// Together with the next two fields, this serializes SaveToAlbum calls. An upload polls every
	/// 100 ms while a different file id is recorded as saving, then claims the slot, and clears it
	/// once the response arrives.
	/// </summary>
	private ResponseResultGeneric<AddFileToAlbumResponse> _lastSaveToAlbumResp;

	private string _lastFileSavingToAlbum;

	private bool _lastSavingToAlbumFinished;

	/// <summary>
	/// While false, the Add methods still call AddTransfersToTransferGrid but return before saving
	/// to the database and starting transfers, and TransferPhotos returns at once.
	/// </summary>
	public bool IsReady { get; private set; }

	/// <summary>
	/// RefreshTransfers replaces the whole list. It holds every status, including Done and
	/// soft-deleted items, so counts and filters have to select the states they need.
	/// </summary>
	public List<TransferItemExt> Transfers { get; set; }

	private TransferManagerState _state;

	private TransferItemExt? _currentTransfer;

	private bool _showEmpty;

	private bool _showUploads;

	private bool _showDownloads;

	private bool _showWaitingFiles;

	private bool _waitingWifi;

	private bool _showErrorFiles;

	private bool _showCancelledFiles;

	private bool _showFinishedFiles;

	public event EventHandler Changed;

	/// <summary>
	/// The setter stores the value in user prefs, saves them and broadcasts StateChanged. Stop
	/// writes _state directly, so stopping skips all three.
	/// </summary>
	public TransferManagerState State
	{
		get
		{
			return _state;
		}
		set
		{
			SetProperty(ref _state, value);
			Lorvevo.App.CurrentUserPrefs.TransfersState = value;
			Lorvevo.App.SaveCurrentUserPrefs();
			WeakReferenceMessenger.Default.Send(new TransferManagerMessage(TransferManagerMessage.TransferManagerEvent.StateChanged));
		}
	}

	/// <summary>
	/// Setting null switches State back to Ready unless it is Disabled. SetCurrentTransfer sets
	/// null once no work is left, which ends the TransferPhotos loop with State Ready, so the next
	/// call can start again.
	/// </summary>
	public TransferItemExt CurrentTransfer
	{
		get
		{
			return _currentTransfer;
		}
		set
		{
			SetProperty(ref _currentTransfer, value);
			if (value == null && State != TransferManagerState.Disabled)
			{
				State = TransferManagerState.Ready;
			}
		}
	}

	/// <summary>
	/// Counts items that are Transferring or Waiting, and gives 0 when Transfers is null.
	/// </summary>
	public int PendingCount => Transfers?.Count((TransferItemExt x) => x.Status == TransferStatus.Transferring || x.Status == TransferStatus.Waiting) ?? 0;

	/// <summary>
	/// Not persisted. It is recomputed from the number of items that are not soft-deleted.
	/// </summary>
	public bool ShowEmpty
	{
		get
		{
			return _showEmpty;
		}
		set
		{
			SetProperty(ref _showEmpty, value);
		}
	}

	/// <summary>
	/// Like the other section filters, this setter writes the value to user prefs and saves it
	/// before raising the change, then calls NotifyChanged so the list can re-filter.
	/// </summary>
	public bool ShowUploads
	{
		get
		{
			return _showUploads;
		}
		set
		{
			Lorvevo.App.CurrentUserPrefs.ShowUploads = value;
			Lorvevo.App.SaveCurrentUserPrefs();
			SetProperty(ref _showUploads, value);
			NotifyChanged();
		}
	}

	public bool ShowDownloads
	{
		get
		{
			return _showDownloads;
		}
		set
		{
			Lorvevo.App.CurrentUserPrefs.ShowDownloads = value;
			Lorvevo.App.SaveCurrentUserPrefs();
			SetProperty(ref _showDownloads, value);
			NotifyChanged();
		}
	}

	public bool ShowWaitingFiles
	{
		get
		{
			return _showWaitingFiles;
		}
		set
		{
			Lorvevo.App.CurrentUserPrefs.ShowWaitingFiles = value;
			Lorvevo.App.SaveCurrentUserPrefs();
			SetProperty(ref _showWaitingFiles, value);
			NotifyChanged();
		}
	}

	/// <summary>
	/// Set only by CheckConnectivity and not persisted.
	/// </summary>
	public bool WaitingWifi
	{
		get
		{
			return _waitingWifi;
		}
		set
		{
			SetProperty(ref _waitingWifi, value);
		}
	}

	public bool ShowErrorFiles
	{
		get
		{
			return _showErrorFiles;
		}
		set
		{
			Lorvevo.App.CurrentUserPrefs.ShowErrorFiles = value;
			Lorvevo.App.SaveCurrentUserPrefs();
			SetProperty(ref _showErrorFiles, value);
			NotifyChanged();
		}
	}

	public bool ShowCancelledFiles
	{
		get
		{
			return _showCancelledFiles;
		}
		set
		{
			Lorvevo.App.CurrentUserPrefs.ShowCancelledFiles = value;
			Lorvevo.App.SaveCurrentUserPrefs();
			SetProperty(ref _showCancelledFiles, value);
			NotifyChanged();
		}
	}

	public bool ShowFinishedFiles
	{
		get
		{
			return _showFinishedFiles;
		}
		set
		{
			Lorvevo.App.CurrentUserPrefs.ShowFinishedFiles = value;
			Lorvevo.App.SaveCurrentUserPrefs();
			SetProperty(ref _showFinishedFiles, value);
			NotifyChanged();
		}
	}

	/// <summary>
	/// Sets the backing field directly, so the new state is neither saved to prefs nor broadcast.
	/// Because the TransferPhotos loop checks for Disabled, it stops after the item that was
	/// cancelled.
	/// </summary>
	public void Stop()
	{
		_cts?.Cancel();
		_state = TransferManagerState.Disabled;
	}

	/// <summary>
	/// Matches on equal LocalId and AlbumId with Error status, so items whose LocalId or AlbumId is
	/// null never match. The first match is removed from the list on the main thread, then from the
	/// database.
	/// </summary>
	public async Task RemoveError(TransferItemExt errorTransfer)
	{
		TransferItemExt error = Transfers?.FirstOrDefault((TransferItemExt x) => (x.LocalId?.Equals(errorTransfer.LocalId) ?? false) && (x.AlbumId?.Equals(errorTransfer.AlbumId) ?? false) && x.Status == TransferStatus.Error);
		await MainThread.InvokeOnMainThreadAsync(delegate
		{
			Transfers?.Remove(error);
			NotifyChanged();
		});
		await Lorvevo.App.Database.RemoveTransfer(error);
	}

	/// <summary>
	/// The order matters: TransferPhotos reads Transfers, so RefreshTransfers has to fill it first.
	/// Passing resuming skips the start notification.
	/// </summary>
	private async Task Init()
	{
		await RefreshTransfers();
		await TransferPhotos(resuming: true);
	}

	/// <summary>
	/// Returns without doing anything when the list is empty, folderPath or albumName is empty, or
	/// a non-null albumId is neither a GUID nor an album id. A null albumId is accepted.
	/// </summary>
	public async Task AddPhotosToUpload(List<Media> photos, string albumId, string folderPath, string albumName, bool addToEnd, string specificSessionId = null)
	{
		if (photos == null || photos.Count == 0 || string.IsNullOrEmpty(folderPath) || (albumId != null && !Extensions.IsGuid(albumId) && !Extensions.IsAlbumId(albumId)) || string.IsNullOrEmpty(albumName))
		{
			return;
		}
		// Each call takes a new, higher process id, which marks this batch apart from earlier
		// ones.
		long sessionProcessId = ++_transferProcessId;
		// Skips media already Waiting or Transferring for the same LocalId, folder path and album
		// name. Entries that are Done, Error or Cancelled do not block a new entry. The "GUEST_"
		// prefix in UserId matches the key RefreshTransfers loads by.
		AddTransfersToTransferGrid(photos.Where((Media x) => Transfers?.FirstOrDefault((TransferItemExt y) => (y.LocalId?.Equals(x.UniqueId) ?? false) && (y.FolderPath ?? "").Equals(folderPath ?? "") && (y.AlbumName?.Equals(albumName) ?? false) && (y.Status == TransferStatus.Waiting || y.Status == TransferStatus.Transferring)) == null).Select(delegate(Media x)
		{
			TransferItemExt transferItemExt = new TransferItemExt
			{
				UserId = (Lorvevo.App.IsGuest() ? "GUEST_" : "") + Lorvevo.App.CurrentUserPrefs.UserEmail,
				LocalId = x.UniqueId,
				FolderPath = folderPath,
				AlbumId = albumId,
				AlbumName = albumName,
				FilePath = x.FileNameOriginal,
				FileName = x.Name + "." + x.Extension,
				FileSize = x.Size,
				Checksum = x.Checksum,
				FileModificationDate = x.LastModificationDate,
				MediaType = x.MediaType,
				Width = x.Width,
				Height = x.Height,
				TransferType = TransferType.Upload,
				ProcessId = sessionProcessId,
				IsBusiness = Lorvevo.App.IsBusiness(),
				AddToEnd = addToEnd,
				SessionId = specificSessionId
			};
			transferItemExt.MediaLoader = x.MediaLoader;
			return transferItemExt;
		}).ToList());
		if (!IsReady)
		{
			return;
		}
		try
		{
			if (Transfers == null)
			{
				return;
			}
			// Works on a snapshot because the loop can remove items from Transfers.
			List<TransferItemExt> list = Transfers.ToList();
			if (list == null || list.Count <= 0)
			{
				return;
			}
			foreach (TransferItemExt item in list)
			{
				// Only items that are not Done and belong to this batch or a later one are handled
				// here. Items from earlier batches were handled by their own calls.
				if (item.Status != TransferStatus.Done && item.ProcessId >= sessionProcessId)
				{
					// An older Cancelled or Error entry with the same LocalId, matched on LocalId
					// alone, is revived as Waiting under the new ProcessId with its error cleared.
					// The newly added item is then removed, so the older record is reused instead
					// of duplicated.
					TransferItemExt transferItemExt2 = Transfers?.FirstOrDefault((TransferItemExt x) => (x.LocalId?.Equals(item.LocalId) ?? false) && (x.Status == TransferStatus.Cancelled || x.Status == TransferStatus.Error));
					if (transferItemExt2 != null)
					{
						transferItemExt2.Status = TransferStatus.Waiting;
						transferItemExt2.ProcessId = item.ProcessId;
						transferItemExt2.ErrorCode = 0;
						transferItemExt2.ErrorMessage = null;
						Transfers?.Remove(item);
						UpdateSyncTransfer(transferItemExt2, new TransferItemExt());
					}
					else
					{
						await AddOrUpdateTransferInDb(item);
					}
				}
			}
			NotifyChanged();
			// Not awaited. If a loop is already running, this call times out on the semaphore, and
			// the running loop picks up the new Waiting items.
			_ = TransferPhotos();
		}
		catch (Exception e)
		{
			Lorvevo.App.Analytics.LogException("TransferManager.AddPhotosToUpload", e);
		}
	}

	/// <summary>
	/// Unlike uploads, albumId must be a valid album id here. Duplicates are checked on RemoteId
	/// and folder path among downloads that are Waiting or Transferring.
	/// </summary>
	public async Task AddPhotosToDownload(List<AlbumFile> photos, string albumId, string albumName, string folderPath, string specificSessionId = null)
	{
		if (photos == null || photos.Count == 0 || string.IsNullOrEmpty(folderPath) || !Extensions.IsAlbumId(albumId) || string.IsNullOrEmpty(albumName))
		{
			return;
		}
		long sessionProcessId = ++_transferProcessId;
		AddTransfersToTransferGrid(photos.Where((AlbumFile x) => Transfers?.FirstOrDefault((TransferItemExt y) => y.TransferType == TransferType.Download && (y.RemoteId?.Equals(x.FileId) ?? false) && (y.FolderPath?.Equals(folderPath) ?? false) && (y.Status == TransferStatus.Waiting || y.Status == TransferStatus.Transferring)) == null).Select(delegate(AlbumFile x)
		{
			// ShootingDate is read as Unix seconds and turned into a UTC DateTime. A LorvevoType
			// of "video" maps to Video and any other value to Photo. MediaLoader stays null
			// because there is no local source.
			TransferItemExt transferItemExt = new TransferItemExt
			{
				UserId = (Lorvevo.App.IsGuest() ? "GUEST_" : "") + Lorvevo.App.CurrentUserPrefs.UserEmail,
				RemoteId = x.FileId,
				FolderPath = folderPath,
				AlbumId = albumId,
				AlbumName = albumName,
				FileName = x.Name,
				FileSize = x.Size,
				Checksum = x.Checksum?.ChecksumStr,
				FileModificationDate = DateTimeOffset.FromUnixTimeSeconds(x.ShootingDate).UtcDateTime,
				MediaType = x.LorvevoType == "video" ? MediaType.Video : MediaType.Photo,
				DownloadThumbUrl = x.Links?.Small,
				Width = x.Width,
				Height = x.Height,
				TransferType = TransferType.Download,
				ProcessId = sessionProcessId,
				IsBusiness = Lorvevo.App.IsBusiness(),
				SessionId = specificSessionId
			};
			transferItemExt.MediaLoader = null;
			return transferItemExt;
		}).ToList());
		if (!IsReady)
		{
			return;
		}
		try
		{
			if (Transfers == null)
			{
				return;
			}
			List<TransferItemExt> list = Transfers.ToList();
			if (list == null || list.Count <= 0)
			{
				return;
			}
			foreach (TransferItemExt item in list)
			{
				if (item.Status != TransferStatus.Done && item.ProcessId >= sessionProcessId)
				{
					// Reuses an older Cancelled or Error download with the same RemoteId, in the
					// same way as the upload path.
					TransferItemExt transferItemExt2 = Transfers?.FirstOrDefault((TransferItemExt x) => x.TransferType == TransferType.Download && (x.RemoteId?.Equals(item.RemoteId) ?? false) && (x.Status == TransferStatus.Cancelled || x.Status == TransferStatus.Error));
					if (transferItemExt2 != null)
					{
						transferItemExt2.Status = TransferStatus.Waiting;
						transferItemExt2.ProcessId = item.ProcessId;
						transferItemExt2.ErrorCode = 0;
						transferItemExt2.ErrorMessage = null;
						Transfers?.Remove(item);
						UpdateSyncTransfer(transferItemExt2, new TransferItemExt());
					}
					else
					{
						await AddOrUpdateTransferInDb(item);
					}
				}
			}
			NotifyChanged();
			_ = TransferPhotos();
		}
		catch (Exception e)
		{
			Lorvevo.App.Analytics.LogException("TransferManager.AddPhotosToDownload", e);
		}
	}

	/// <summary>
	/// Saves the base copy, then copies its Id back onto the extended item, so later Id comparisons
	/// such as the one in SetAsFinished see the stored id.
	/// </summary>
	private async Task SaveTransfer(TransferItemExt transfer)
	{
		TransferItem transferToSave = transfer.GetBase();
		await Lorvevo.App.Database.SaveTransfer(transferToSave);
		transfer.Id = transferToSave.Id;
	}

	/// <summary>
	/// Loads all items for the user key, prefixed with "GUEST_" for guests. On a background task,
	/// each upload gets its MediaLoader again by looking up LocalId in the media reader after
	/// GetAlbumsList; the loader is null if the photo is no longer found. The new list is assigned
	/// only once it is complete.
	/// </summary>
	private async Task RefreshTransfers()
	{
		string prefix = (Lorvevo.App.IsGuest() ? "GUEST_" : "");
		List<TransferItem> list = await Lorvevo.App.Database.GetAllTransfers(prefix + Lorvevo.App.CurrentUserPrefs.UserEmail);
		List<TransferItemExt> allTransfer = ((list != null) ? list.ExtendedClass() : null);
		ShowEmpty = allTransfer.Count((TransferItemExt x) => !x.SoftDeleted) == 0;
		List<TransferItemExt> transfersList = new List<TransferItemExt>();
		await Task.Run(async delegate
		{
			IMediaReader photosReader = Lorvevo.App.Services.GetService<IMediaReader>();
			await photosReader.GetAlbumsList();
			foreach (TransferItemExt transfer in allTransfer)
			{
				if (transfer.TransferType == TransferType.Upload)
				{
					TransferItemExt transferItemExt = transfer;
					Media mediaLoader = await photosReader.GetPhoto(transfer.LocalId);
					transferItemExt.MediaLoader = mediaLoader?.MediaLoader;
				}
				transfersList.Add(transfer);
			}
		});
		Transfers = transfersList;
	}

	/// <summary>
	/// Cancels a snapshot of the matching items, in reverse order, with deleteFile set to true. The
	/// list is refreshed and ShowEmpty recomputed only when at least one item matched. Exceptions
	/// are logged, not thrown.
	/// </summary>
	public void CancelGroup(TransferStatus status, bool removeFromSync = false)
	{
		try
		{
			List<TransferItemExt> transfersToCancel = Transfers.Where((TransferItemExt x) => x.Status == status).ToList();
			if (transfersToCancel != null && transfersToCancel.Count > 0)
			{
				for (int i = transfersToCancel.Count - 1; i >= 0; i--)
				{
					CancelTransfer(transfersToCancel[i], deleteFile: true, removeFromSync);
				}
				NotifyChanged();
				SetIfShowEmpty();
			}
		}
		catch (Exception e)
		{
			Lorvevo.App.Analytics.LogException("TransferManager.CancelGroup", e);
		}
	}

	private void SetIfShowEmpty()
	{
		ShowEmpty = Transfers.Count((TransferItemExt x) => !x.SoftDeleted) == 0;
	}

	/// <summary>
	/// Drives the queue. Each pass picks an item, runs it under a fresh token, and picks again.
	/// </summary>
	public async Task TransferPhotos(bool resuming = false)
	{
		if (!(await _locker.WaitAsync(1000)))
		{
			return;
		}
		try
		{
			if (!IsReady)
			{
				return;
			}
			// When the manager is Disabled, nothing is current and items are waiting, this only
			// selects the item to show as current. Setting a non-null value leaves State Disabled,
			// so the next check returns.
			if (State == TransferManagerState.Disabled && CurrentTransfer == null && Transfers.Count((TransferItemExt x) => x.Status == TransferStatus.Waiting) > 0)
			{
				await SetCurrentTransfer().ConfigureAwait(continueOnCapturedContext: false);
			}
			if (State != TransferManagerState.Ready)
			{
				return;
			}
			if (!resuming)
			{
				ShowStartNotification();
			}
			// Set before the loop starts. The loop ends when SetCurrentTransfer finds nothing, and
			// the setter then returns State to Ready, or when State becomes Disabled.
			State = TransferManagerState.Working;
			await Task.Run(async delegate
			{
				await SetCurrentTransfer();
				while (CurrentTransfer != null && State != TransferManagerState.Disabled)
				{
					// The previous token source is cancelled and disposed, so each item gets its
					// own token and a cancellation cannot spill into the next item.
					_cts?.Cancel();
					_cts?.Dispose();
					_cts = new CancellationTokenSource();
					CancellationToken ct = _cts.Token;
					// The loop moves on as soon as the token is cancelled, even if TransferPhoto
					// has not yet returned, because WhenAny does not stop the other task.
					await Task.WhenAny(TransferPhoto(CurrentTransfer, ct), Extensions.WhenCanceled(ct));
					await SetCurrentTransfer();
				}
			});
		}
		catch (Exception e)
		{
			Lorvevo.App.Analytics.LogException("TransferManager.TransferPhotos", e);
		}
		finally
		{
			// Reached only after a successful wait, because a timed-out wait returns before the
			// try block.
			_locker?.Release();
		}
	}

	public int UploadsWithErrorCount()
	{
		return Transfers.Where((TransferItemExt x) => x.TransferType == TransferType.Upload && x.Status == TransferStatus.Error).Count();
	}

	/// <summary>
	/// Each round picks uploads in Error with a negative ErrorCode and a RetryCount below
	/// retryCount, reloads them, and awaits TransferPhotos on the main thread, so the next round
	/// sees the results. With retryCount 3 there are at most three rounds, and it stops early once
	/// nothing qualifies.
	/// </summary>
	public async Task RetryUploadsWithError(int retryCount)
	{
		try
		{
			for (int attempt = 1; attempt <= retryCount; attempt++)
			{
				List<TransferItemExt> transfersToRetry = Transfers.Where((TransferItemExt x) => x.TransferType == TransferType.Upload && x.Status == TransferStatus.Error && x.ErrorCode < 0 && x.RetryCount < retryCount).ToList();
				if (transfersToRetry == null || transfersToRetry.Count <= 0)
				{
					break;
				}
				await MainThread.InvokeOnMainThreadAsync(async delegate
				{
					foreach (TransferItemExt transfer in transfersToRetry)
					{
						ReloadTransfer(transfer, showNotification: false);
					}
					await TransferPhotos();
				});
			}
		}
		catch (Exception e)
		{
			Lorvevo.App.Analytics.LogException("RetryUploadsWithError", e);
		}
	}

	/// <summary>
	/// With no internet it returns false and leaves WaitingWifi unchanged. WaitingWifi is set true
	/// only in wifi-only mode without a WiFi profile, and reset to false whenever the check passes.
	/// </summary>
	private bool CheckConnectivity()
	{
		if (Microsoft.Maui.Networking.Connectivity.NetworkAccess != NetworkAccess.Internet)
		{
			return false;
		}
		if (Lorvevo.App.CurrentUserPrefs.SyncConnectivity == ConnectivityEnum.WifiOnly && !Microsoft.Maui.Networking.Connectivity.ConnectionProfiles.Contains(Microsoft.Maui.Networking.ConnectionProfile.WiFi))
		{
			WaitingWifi = true;
			return false;
		}
		WaitingWifi = false;
		return true;
	}

	/// <summary>
	/// Dispatches CurrentTransfer to the upload or download path according to its TransferType.
	/// </summary>
	private async Task TransferPhoto(TransferItemExt transfer, CancellationToken ct)
	{
		if (CurrentTransfer.TransferType == TransferType.Upload)
		{
			await UploadPhoto(CurrentTransfer, ct);
		}
		else
		{
			await DownloadPhoto(CurrentTransfer, ct);
		}
	}

	/// <summary>
	/// Prefers an item already Transferring, so it can resume. Otherwise it takes the largest
	/// Waiting item: with Waiting items of 5 MB and 20 MB, the 20 MB one is chosen. It sets null
	/// when nothing qualifies, which through the setter brings State back to Ready.
	/// </summary>
	private async Task SetCurrentTransfer()
	{
		await MainThread.InvokeOnMainThreadAsync(delegate
		{
			CurrentTransfer = Transfers.Where((TransferItemExt x) => x.Status == TransferStatus.Transferring).FirstOrDefault() ?? Enumerable.FirstOrDefault(Transfers.OrderByDescending((TransferItemExt x) => x.Status == TransferStatus.Waiting).ThenByDescending((TransferItemExt x) => x.FileSize), (TransferItemExt x) => x.Status == TransferStatus.Waiting);
		});
	}

	/// <summary>
	/// Example: 3 Waiting, 2 newly Done, 1 error and a current item at 0.5 give a total of 3+2+1+1
	/// = 7 and progress (2+1+0.5)/7 = 0.5. Percentage mode then shows 50 of 100, and count mode
	/// shows 3 of 7. The notification is updated only on Android with NotifyTransfers on.
	/// </summary>
	private async Task NotifySyncProgress(bool mustUpdate = true)
	{
		int countDone = 0;
		int totalCount = 0;
		double progress = 0.0;
		await MainThread.InvokeOnMainThreadAsync(delegate
		{
			int waitingCount = Transfers.Count((TransferItemExt x) => x.Status == TransferStatus.Waiting);
			countDone = Transfers.Count((TransferItemExt x) => x.Status == TransferStatus.Done && !x.SoftDeleted) - _previouslyDone;
			totalCount = waitingCount + countDone + _currentErrors + ((CurrentTransfer != null) ? 1 : 0);
			if (totalCount > 0)
			{
				double transferProgress = Math.Max(CurrentTransfer?.Progress ?? 0.0, 0.0);
				progress = ((double)(countDone + _currentErrors) + transferProgress) / (double)totalCount;
			}
		});
		int overallPercent = (int)Math.Round(progress * 100.0);
		int visibleProgressValue = ((Lorvevo.App.CurrentUserPrefs.TransfersDisplayPercentage != 0) ? overallPercent : ((totalCount > 0) ? (countDone + _currentErrors) : 0));
		int visibleProgressMax = ((Lorvevo.App.CurrentUserPrefs.TransfersDisplayPercentage != 0) ? 100 : totalCount);
		if (Lorvevo.App.CurrentUserPrefs.NotifyTransfers && Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.Android)
		{
			Lorvevo.App.NotificationManager.UpdateNotification(mustUpdate, progress, visibleProgressValue, visibleProgressMax);
		}
	}

	private async Task DownloadPhoto(TransferItemExt download, CancellationToken ct)
	{
		try
		{
			IMediaReader mediaReader = Lorvevo.App.Services.GetService<IMediaReader>();
			string folder = mediaReader.GetDownloadFolder();
			// A null path means the file is already on the device, so the item is marked Done
			// without any network call.
			string filePathToDownload = await GetFilePathToDownload(folder, download, ct);
			if (await CheckPauseCancelNetwork(download, ct))
			{
				return;
			}
			if (filePathToDownload == null)
			{
				await SetAsFinished(download);
				await NotifyIfTransfersFinished();
				return;
			}
			ResponseResultGeneric<string> downloadResponse = await Lorvevo.App.RestClient.DownloadWithProgress(download, filePathToDownload, delegate
			{
				// Progress is the fraction TransferedSize / FileSize. NotifySyncProgress is
				// started here but not awaited.
				download.Progress = (double)download.TransferedSize / (double)download.FileSize;
				NotifySyncProgress();
			}, ct);
			if (await CheckPauseCancelNetwork(download, ct))
			{
				return;
			}
			// Fails on a missing result, any status other than 200, or a non-empty error message.
			if (downloadResponse?.Result == null || downloadResponse.StatusCode != HttpStatusCode.OK || !string.IsNullOrEmpty(downloadResponse.ErrorMessage))
			{
				await SetTransferError(download, downloadResponse);
				return;
			}
			// The boolean tells AddToGallery whether the file is a photo. Afterwards, any
			// MediaItem with the same RemoteId is flagged as downloaded.
			await mediaReader.AddToGallery(downloadResponse.Result, download.MediaType == MediaType.Photo, download);
			await SetAsFinished(download);
			await MainThread.InvokeOnMainThreadAsync(delegate
			{
				MediaItem mediaItem = Lorvevo.App.MediaItems.FirstOrDefault((MediaItem x) => x.RemoteId.Equals(download.RemoteId));
				if (mediaItem != null)
				{
					mediaItem.IsDownloaded = true;
				}
			});
			WeakReferenceMessenger.Default.Send(new TransferManagerMessage(TransferManagerMessage.TransferManagerEvent.PhotoDownloaded));
			Lorvevo.App.Analytics.LogEvent("PhotoDownloaded");
			await NotifyIfTransfersFinished();
			return;
		}
		catch (Exception e)
		{
			Lorvevo.App.Analytics.LogException("DownloadPhoto", e);
			// A cancelled transfer is not marked as an error; only other exceptions are.
			if (!ct.IsCancellationRequested)
			{
				await SetTransferError<string>(download, null);
			}
			Console.WriteLine(e.ToString());
		}
	}

	/// <summary>
	/// On iOS it returns null when any local id stored for the checksum still resolves to a media
	/// item; otherwise it uses folder plus file name as is. On other platforms an existing file
	/// with the same MD5 also gives null, while a different file gets a free numbered name. For
	/// example, with "IMG.jpg" and "IMG (1).jpg" taken, the result is "IMG (2).jpg".
	/// </summary>
	private async Task<string> GetFilePathToDownload(string folder, TransferItemExt download, CancellationToken ct)
	{
		string filePath = folder + "/" + download.FileName;
		if (Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.iOS)
		{
			List<string> localIds = await ((Lorvevo.Database.LorvevoCommonDatabase)Lorvevo.App.Database).GetLocalIdsForChecksum(download.Checksum);
			if (localIds != null && localIds.Count > 0)
			{
				IMediaReader mediaReader = Lorvevo.App.Services.GetService<IMediaReader>();
				foreach (string localId in localIds)
				{
					if ((await mediaReader.GetPhoto(localId)) != null)
					{
						return null;
					}
				}
			}
		}
		else if (File.Exists(filePath))
		{
			FileStream fileStream = File.Open(filePath, FileMode.Open);
			string fileChecksum = Utils.GetMd5Checksum(fileStream);
			fileStream.Close();
			if (fileChecksum.Equals(download.Checksum))
			{
				return null;
			}
			bool filePathFound = false;
			int suffix = 1;
			string fileName = Path.GetFileNameWithoutExtension(download.FileName);
			string fileExt = Path.GetExtension(download.FileName);
			while (!filePathFound)
			{
				string filePathCandidate = $"{folder}/{fileName} ({suffix}){fileExt}";
				if (!File.Exists(filePathCandidate))
				{
					filePathFound = true;
					filePath = filePathCandidate;
				}
				suffix++;
			}
		}
		// The folder is created before the path is returned, so the download can write into it.
		Directory.CreateDirectory(folder);
		return filePath;
	}

	private async Task UploadPhoto(TransferItemExt upload, CancellationToken ct)
	{
		try
		{
			IMediaReader mediaReader = Lorvevo.App.Services.GetService<IMediaReader>();
			// Marks the item Transferring and resets its size before the reload, so the list and
			// the progress see the restart.
			upload.Status = TransferStatus.Transferring;
			upload.TransferedSize = 0L;
			await MainThread.InvokeOnMainThreadAsync(async delegate
			{
				ReloadTransfer(upload, showNotification: false);
				await NotifySyncProgress();
			});
			if (await CheckPauseCancelNetwork(upload, ct))
			{
				return;
			}
			string checkedFolderId = null;
			string checkedAlbumId = null;
			// When GettingMoreFolders is true for this path, the path itself is used as the folder
			// id and no server lookup or creation is done.
			if (Lorvevo.App.GettingMoreFolders.ContainsKey(upload.FolderPath) && Lorvevo.App.GettingMoreFolders[upload.FolderPath])
			{
				checkedFolderId = upload.FolderPath;
			}
			if (checkedFolderId == null)
			{
				checkedFolderId = await CreateFolderIfNotExist(upload.FolderPath, ct);
			}
			if (ct.IsCancellationRequested)
			{
				return;
			}
			// The key is the folder id, "_" and the album name. When that flag is true, the stored
			// AlbumId is used directly.
			if (Lorvevo.App.GettingMoreAlbums.ContainsKey(checkedFolderId + "_" + upload.AlbumName) && Lorvevo.App.GettingMoreAlbums[checkedFolderId + "_" + upload.AlbumName])
			{
				checkedAlbumId = upload.AlbumId;
			}
			if (!string.IsNullOrEmpty(checkedFolderId) && !string.IsNullOrEmpty(checkedAlbumId))
			{
				if (Lorvevo.App.IsBusiness())
				{
					// For business accounts, the album id's leading run of uppercase letters and
					// digits up to the first '-' is the key: "AB12-rest" maps "AB12-" to an empty
					// password.
					Match match = new Regex("^[0-9A-Z]{1,}\\-", RegexOptions.Compiled | RegexOptions.CultureInvariant).Match(upload.AlbumId);
					if (match.Success)
					{
						Lorvevo.App.AlbumPasswords[match.Value] = string.Empty;
					}
				}
				else if (!string.IsNullOrEmpty(upload.SessionId))
				{
					SessionPasswords.SetGuestPassword(upload.SessionId, SessionPasswords.PublicShareMediaPasswordSentinel);
				}
			}
			else
			{
				// Videos go to a separate album named with the videos suffix, so "Trip" becomes
				// "Trip (" plus the suffix plus ")". Photos use the album name unchanged.
				string albumName = ((upload.MediaType == MediaType.Photo) ? upload.AlbumName : (upload.AlbumName + " (" + CommonStrings.album_list_item_videos_suffix + ")"));
				if (ct.IsCancellationRequested)
				{
					return;
				}
				checkedAlbumId = await CreateAlbumIfNotExist(checkedFolderId, albumName, ct);
				if (await CheckPauseCancelNetwork(upload, ct))
				{
					return;
				}
				// Both helpers return null on failure or cancellation, and either null ends the
				// upload as an error.
				if (checkedFolderId == null || checkedAlbumId == null)
				{
					await SetTransferError<string>(upload, null);
					await NotifyIfTransfersFinished();
					return;
				}
			}
			ResponseResultGeneric<InitUploadResponse> initUploadResponse = await Lorvevo.App.RestClient.InitUpload(checkedFolderId, checkedAlbumId, upload.FileName, upload.FileSize, ct, upload.SessionId);
			if (await CheckPauseCancelNetwork(upload, ct))
			{
				return;
			}
			if (initUploadResponse?.Result == null)
			{
				await SetTransferError(upload, initUploadResponse);
				await NotifyIfTransfersFinished();
				return;
			}
			InitUploadResponse resp = initUploadResponse.Result;
			// The server can report a duplicate here, before any upload; it can also report one
			// after UploadFile below.
			if (resp.Duplicate)
			{
				await FinishUploadAsDuplicate(upload, title: CommonStrings.transfer_manager_error_duplicate_title, message: CommonStrings.transfer_manager_error_duplicate_message, errorCode: ERROR_CODE_DUPLICATE);
				NotifyChanged();
				await NotifyIfTransfersFinished();
				return;
			}
			if (await CheckPauseCancelNetwork(upload, ct))
			{
				return;
			}
			ResponseResultGeneric<UploadResponse> uploadFileResponse = await Lorvevo.App.RestClient.UploadFile(upload, new Action<bool>(mediaReader.UpdatePhotoWithProgress), ct);
			if (await CheckPauseCancelNetwork(upload, ct))
			{
				return;
			}
			if (uploadFileResponse?.Result == null || uploadFileResponse.StatusCode != HttpStatusCode.OK || !string.IsNullOrEmpty(uploadFileResponse.ErrorMessage))
			{
				await SetTransferError(upload, uploadFileResponse);
				await NotifyIfTransfersFinished();
				return;
			}
			if (uploadFileResponse.Result.Duplicate)
			{
				await FinishUploadAsDuplicate(upload, title: CommonStrings.transfer_manager_error_duplicate_title, message: CommonStrings.transfer_manager_error_duplicate_message, errorCode: ERROR_CODE_DUPLICATE);
				NotifyChanged();
				await NotifyIfTransfersFinished();
				return;
			}
			string remoteFileId = uploadFileResponse.Result.Fileid;
			// Waits until no other file id holds the save slot, then claims it for this file.
			await Task.Run(async delegate
			{
				while (!string.IsNullOrEmpty(_lastFileSavingToAlbum) && _lastFileSavingToAlbum != remoteFileId)
				{
					await Task.Delay(100);
				}
				_lastFileSavingToAlbum = remoteFileId;
				_lastSavingToAlbumFinished = false;
			});
			// Uses the bucket and CDN returned by InitUpload for this file.
			_lastSaveToAlbumResp = await Lorvevo.App.RestClient.SaveToAlbum(checkedAlbumId, remoteFileId, initUploadResponse.Result.Bucket, initUploadResponse.Result.Cdn, ct, upload.SessionId);
			ResponseResultGeneric<AddFileToAlbumResponse> saveToAlbumResp = _lastSaveToAlbumResp;
			_lastFileSavingToAlbum = null;
			_lastSavingToAlbumFinished = true;
			if (await CheckPauseCancelNetwork(upload, ct))
			{
				return;
			}
			if (saveToAlbumResp?.Result == null || saveToAlbumResp.StatusCode != HttpStatusCode.OK || !string.IsNullOrEmpty(saveToAlbumResp.ErrorMessage))
			{
				await SetTransferError(upload, saveToAlbumResp);
				await NotifyIfTransfersFinished();
				return;
			}
			await SetAsFinished(upload);
			upload.StartedOnDate = null;
			// Builds an AlbumFile from the upload so listeners of OnPhotoUploadedMessage can show
			// it without fetching it. Type is "video" or "image", ShootingDate is in Unix seconds,
			// and the checksum is labelled md5.
			AlbumFile file = new AlbumFile
			{
				FileId = remoteFileId,
				Name = upload.FileName,
				LorvevoType = upload.MediaType == MediaType.Video ? "video" : "image",
				ShootingDate = new DateTimeOffset(upload.FileModificationDate).ToUnixTimeSeconds(),
				Checksum = new Checksum { FileId = remoteFileId, Type = "md5", ChecksumStr = upload.Checksum },
				Size = upload.FileSize
			};
			BindableExtensions.Notify(file, "FileSizeText");
			await MainThread.InvokeOnMainThreadAsync(delegate
			{
				WeakReferenceMessenger.Default.Send(new OnPhotoUploadedMessage(upload.AlbumId, file, upload.SessionId));
				MediaItem mediaItem = Lorvevo.App.MediaItems.FirstOrDefault((MediaItem x) => x.RemoteId.Equals(remoteFileId));
				if (mediaItem != null)
				{
					mediaItem.IsUploaded = true;
				}
			});
			// For "BUS" album ids, the account id is the text before the first '-'. The album is
			// refreshed only when exactly one MediaItem belongs to that account.
			if (Lorvevo.App.IsBusiness() && checkedAlbumId.StartsWith("BUS"))
			{
				string accountId = checkedAlbumId.Split("-")[0];
				ConcurrentBag<MediaItem> mediaItems = Lorvevo.App.MediaItems;
				if (mediaItems != null)
				{
					IEnumerable<MediaItem> mediaItemsForAccount = mediaItems.Where((MediaItem x) => x.AccountId.Equals(accountId));
					if (mediaItemsForAccount != null && mediaItemsForAccount.Count() == 1)
					{
						await mediaReader.RefreshAlbum(upload.AccountId, checkedAlbumId, stopRecursion: true, FoldersSorting.Name, SortDirection.Ascending, showLoader: true);
					}
				}
			}
			Lorvevo.App.Analytics.LogEvent("PhotoUploaded");
			WeakReferenceMessenger.Default.Send(new TransferManagerMessage(TransferManagerMessage.TransferManagerEvent.PhotoUploaded));
			await mediaReader.UpdateAlbumCover(upload, checkedFolderId, checkedAlbumId);
			await NotifyIfTransfersFinished();
		}
		catch (Exception e)
		{
			Lorvevo.App.Analytics.LogException("UploadPhoto", e);
			// As with downloads, a cancelled upload is not marked as an error.
			if (!ct.IsCancellationRequested)
			{
				await SetTransferError<string>(upload, null);
			}
		}
	}

	/// <summary>
	/// Removes an earlier Done entry for the same file, matched on RemoteId for downloads or
	/// LocalId for uploads, in the same album and with a different Id, so only the latest Done
	/// entry remains. Then marks the item Done, clears its error, and adds it back if
	/// Extensions.Compare finds no match in the list.
	/// </summary>
	private async Task SetAsFinished(TransferItemExt transfer)
	{
		TransferItemExt alreadyFinished = ((transfer.TransferType != TransferType.Upload) ? Transfers.FirstOrDefault((TransferItemExt x) => x.TransferType == TransferType.Download && x.Id != transfer.Id && x.RemoteId.Equals(transfer.RemoteId) && x.IsSameAlbumAs(transfer) && x.Status == TransferStatus.Done) : Transfers.FirstOrDefault((TransferItemExt x) => x.TransferType == TransferType.Upload && x.Id != transfer.Id && x.LocalId.Equals(transfer.LocalId) && x.IsSameAlbumAs(transfer) && x.Status == TransferStatus.Done));
		await MainThread.InvokeOnMainThreadAsync(delegate
		{
			if (alreadyFinished != null)
			{
				Transfers?.Remove(alreadyFinished);
			}
			transfer.TransferedSize = transfer.FileSize;
			UpdateStatus(transfer, TransferStatus.Done);
			transfer.ErrorCode = 0;
			transfer.ErrorMessage = null;
			if (Transfers?.FirstOrDefault((TransferItemExt x) => Extensions.Compare(x, transfer)) == null)
			{
				Transfers?.Add(transfer);
			}
			UpdateSyncTransfer(transfer, new TransferItemExt());
		});
	}

	/// <summary>
	/// Walks the path from the root id "". For segments A and B, it lists the root, finds or
	/// creates A, then lists A's children and finds or creates B, returning B's id. Labels must
	/// match exactly, and creation must answer 201 Created. An empty path returns "". Cancellation
	/// or a failed call returns null.
	/// </summary>
	private async Task<string> CreateFolderIfNotExist(string folderPath, CancellationToken ct)
	{
		string[] foldersList = folderPath.Split(await Lorvevo.App.GetFolderPathSeparator(), StringSplitOptions.RemoveEmptyEntries);
		string folderId = "";
		string[] array = foldersList;
		for (int i = 0; i < array.Length; i++)
		{
			string folder = array[i];
			ResponseResultGeneric<ListOf<FolderDetail>> getFolderResponse = await Lorvevo.App.RestClient.GetFolders(folderId, FoldersSorting.Name, SortDirection.Ascending, ct);
			if (ct.IsCancellationRequested)
			{
				return null;
			}
			if (getFolderResponse.StatusCode != HttpStatusCode.OK || getFolderResponse.Result?.List == null)
			{
				return null;
			}
			FolderDetail folderDetail = getFolderResponse.Result.List.FirstOrDefault((FolderDetail x) => x.Label.Equals(folder));
			if (folderDetail == null)
			{
				ResponseResultGeneric<FolderDetail> createFolderResp = await Lorvevo.App.RestClient.CreateFolder(folder, folderId, ct);
				if (ct.IsCancellationRequested)
				{
					return null;
				}
				if (createFolderResp.StatusCode != HttpStatusCode.Created || createFolderResp.Result == null)
				{
					return null;
				}
				folderId = createFolderResp.Result.FolderId;
			}
			else
			{
				folderId = folderDetail.FolderId;
			}
		}
		return folderId;
	}

	/// <summary>
	/// Looks for an album with exactly this label in the folder and creates it if none exists;
	/// creation must answer 201 Created. Cancellation or a failed call returns null.
	/// </summary>
	private async Task<string> CreateAlbumIfNotExist(string folderId, string albumName, CancellationToken ct)
	{
		string albumId = "";
		ResponseResultGeneric<ListOf<AlbumDetail>> getAlbumResponse = await Lorvevo.App.RestClient.GetLastAlbums(-1, folderId, null, FoldersSorting.Name, SortDirection.Ascending, ct);
		if (ct.IsCancellationRequested)
		{
			return null;
		}
		if (getAlbumResponse.StatusCode != HttpStatusCode.OK || getAlbumResponse.Result?.List == null)
		{
			return null;
		}
		AlbumDetail albumDetail = getAlbumResponse.Result.List.FirstOrDefault((AlbumDetail x) => x.Label.Equals(albumName));
		if (albumDetail != null)
		{
			albumId = albumDetail.Albumid;
		}
		else
		{
			ResponseResultGeneric<AlbumDetail> createAlbumResp = await Lorvevo.App.RestClient.CreateAlbum(albumName, folderId, ct);
			if (ct.IsCancellationRequested)
			{
				return null;
			}
			if (createAlbumResp.StatusCode != HttpStatusCode.Created || createAlbumResp.Result == null)
			{
				return null;
			}
			albumId = createAlbumResp.Result.Albumid;
		}
		return albumId;
	}

	/// <summary>
	/// True tells the caller to stop. If the network was missing and came back, the whole
	/// TransferPhoto is run again for the current item and true is returned, so the caller drops
	/// its own run. Pause and cancel are then checked once more.
	/// </summary>
	private async Task<bool> CheckPauseCancelNetwork(TransferItemExt transfer, CancellationToken ct)
	{
		if (await CheckIfPausedOrCancelled(transfer, ct))
		{
			return true;
		}
		if (await WaitNetworkConnection(ct))
		{
			await TransferPhoto(transfer, ct);
			return true;
		}
		if (await CheckIfPausedOrCancelled(transfer, ct))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// When NotifyTransfers is on and nothing is Waiting, Android always notifies and resets
	/// _currentErrors, while other platforms notify only when there were no errors. iOS with error
	/// notifications on then shows an error built from the current item's NotificationMessage.
	/// </summary>
	private async Task NotifyIfTransfersFinished()
	{
		if (Lorvevo.App.CurrentUserPrefs.NotifyTransfers)
		{
			await MainThread.InvokeOnMainThreadAsync(delegate
			{
				if (Transfers.Count((TransferItemExt x) => x.Status == TransferStatus.Waiting) == 0)
				{
					if (Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.Android)
					{
						Lorvevo.App.NotificationManager.NotifyTransfersFinished();
						_currentErrors = 0;
					}
					else if (_currentErrors == 0)
					{
						Lorvevo.App.NotificationManager.NotifyTransfersFinished();
					}
				}
			});
		}
		if (Microsoft.Maui.Devices.DeviceInfo.Platform != DevicePlatform.iOS || !Lorvevo.App.CurrentUserPrefs.NotifyTransfers || !Lorvevo.App.CurrentUserPrefs.NotifyTransfersError)
		{
			return;
		}
		await MainThread.InvokeOnMainThreadAsync(delegate
		{
			if (Transfers.Count((TransferItemExt x) => x.Status == TransferStatus.Waiting) == 0 && _currentErrors > 0 && CurrentTransfer != null)
			{
				Lorvevo.App.NotificationManager.ShowNotification(CommonStrings.notification_error, CurrentTransfer.NotificationMessage, true);
			}
		});
	}

	/// <summary>
	/// False means either the network was already available or the wait was cancelled. True means
	/// the connection came back after a wait, polled once a second.
	/// </summary>
	private async Task<bool> WaitNetworkConnection(CancellationToken ct)
	{
		if (CheckConnectivity())
		{
			return false;
		}
		while (!CheckConnectivity())
		{
			try
			{
				await Task.Delay(1000, ct).ConfigureAwait(continueOnCapturedContext: false);
			}
			catch (TaskCanceledException)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A Cancelled status is kept; any other becomes Error with StartedOnDate cleared. The message
	/// adds the HTTP code and error text, for example "\nhttpCode: 500\nerror: boom". A null
	/// response gives "httpCode: null" with the generic call-failure text.
	/// </summary>
	private async Task SetTransferError<T>(TransferItemExt transfer, ResponseResultGeneric<T> response)
	{
		await MainThread.InvokeOnMainThreadAsync(delegate
		{
			if (transfer.Status != TransferStatus.Cancelled)
			{
				transfer.Status = TransferStatus.Error;
				transfer.StartedOnDate = null;
			}
			transfer.RetryCount = transfer.RetriableRetryCount;
			transfer.ErrorMessage = CommonStrings.transfer_manager_error_transfer_respond_error_message;
			transfer.ErrorMessage += ((response != null) ? ("\nhttpCode: " + ((int?)response.StatusCode)?.ToString() + "\nerror: " + response.ErrorMessage) : ("\nhttpCode: null\nerror: " + CommonStrings.error_while_calling_ws));
			ReloadTransfer(transfer);
		});
	}

	/// <summary>
	/// Disabled returns true without reloading the item. A cancelled token or a Cancelled item
	/// reloads it on the main thread first.
	/// </summary>
	private async Task<bool> CheckIfPausedOrCancelled(TransferItemExt transfer, CancellationToken ct)
	{
		if (State == TransferManagerState.Disabled)
		{
			return true;
		}
		if (ct.IsCancellationRequested || transfer.Status == TransferStatus.Cancelled)
		{
			await MainThread.InvokeOnMainThreadAsync(delegate
			{
				ReloadTransfer(transfer);
			});
			return true;
		}
		return false;
	}

	/// <summary>
	/// Cancels the token first so the WhenAny race in TransferPhotos ends, then cancels
	/// CurrentTransfer through DoCancelTransfer.
	/// </summary>
	public async Task CancelCurrentTransfer()
	{
		_cts?.Cancel();
		await DoCancelTransfer(CurrentTransfer);
	}

	/// <summary>
	/// Polls every 200 ms until prefs are loaded. Any saved state other than Disabled, including
	/// Working, comes back as Ready, and the State setter saves it again and broadcasts it.
	/// </summary>
	private async Task GetSavedState()
	{
		while (Lorvevo.App.CurrentUserPrefs == null)
		{
			await Task.Delay(200);
		}
		if (Lorvevo.App.CurrentUserPrefs.TransfersState == TransferManagerState.Disabled)
		{
			State = TransferManagerState.Disabled;
		}
		else
		{
			State = TransferManagerState.Ready;
		}
	}

	/// <summary>
	/// Transferring and any status not listed here are never treated as a visible section.
	/// </summary>
	public bool IsSectionVisible(TransferStatus status)
	{
		switch (status)
		{
		case TransferStatus.Cancelled:
			return ShowCancelledFiles;
		case TransferStatus.Error:
			return ShowErrorFiles;
		case TransferStatus.Waiting:
			return ShowWaitingFiles;
		case TransferStatus.Done:
			return ShowFinishedFiles;
		default:
			return false;
		}
	}
}
