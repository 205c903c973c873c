/*
 * Runs one server-to-local sync pass, guarded by IsSynching. It waits for the network, fetches the
 * server file list, processes it, loads completed uploads and downloads, and inserts the files.
 * Only then does it store the last sync date and the server's total count.
 */
using Mopups.Services;
using Lorvevo.Database.Models;
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;
using Lorvevo.ViewModels;
using System;
using System.Threading;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.Messaging;
using FFImageLoading;
using Lorvevo.Maui.Messages;
using CheckForMultipleFilesResponse = Lorvevo.Models.Rest.CheckForMultipleFilesResponse;
using FFImageLoading.Cache;
using System.Net.Http;
using Microsoft.Maui.Controls.Compatibility;
using Lorvevo.Database;

namespace Lorvevo.Services
{
    public partial class SyncService
    {
        public bool IsSynching { get; private set; }
        public async Task Sync(bool fullSync, CancellationToken ct)
        {
            // A call made while another pass runs returns at once and does not wait for it.
            if (IsSynching) return;
            IsSynching = true;

            try
            {
                await Task.Run(async () =>
                {
                    if (!await WaitNetworkConnection(ct)) return;

                    var getFilesResponse = await App.RestClient.GetFiles(ct);

                    if (ct.IsCancellationRequested) return;
                    // A missing result or a zero total ends the pass without updating the last
                    // sync date or count.
                    if (getFilesResponse.Result == null || getFilesResponse.Result.TotalCount == 0) return;

                    // A false result from any step ends the pass quietly, and the preferences are
                    // left unchanged.
                    if (!await ProcessFilesServer(getFilesResponse.Result, ct))
                        return;
                    if (ct.IsCancellationRequested) return;

                    if (!await WaitNetworkConnection(ct)) return;
                    var transfers = await App.Database.GetUploadsDownloadsCompleted(App.CurrentUserPrefs.UserEmail, ct);

                    if (ct.IsCancellationRequested) return;

                    if (fullSync)
                    {
                        if (!await InsertFiles(getFilesResponse.Result, transfers, ct)) return;
                    }
                    else
                    {
                        if (!await InsertFiles(getFilesResponse.Result, transfers, ct)) return;
                    }

                    App.CurrentUserPrefs.LastSyncDate = DateTime.UtcNow;
                    App.CurrentUserPrefs.LastPhotosCount = getFilesResponse.Result.TotalCount;
                    App.SaveCurrentUserPrefs();
                });
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("Sync", ex);
            }
            finally
            {
                // Runs on every exit path, so the flag is always cleared and listeners always
                // receive Stopped.
                IsSynching = false;
                WeakReferenceMessenger.Default.Send(new SyncEventMessage(SyncEventMessage.SyncEvent.Stopped));
            }
        }
    }
}
