/*
 * Fills the Android transfer rows: a grid row of up to six thumbnails, and a single row for a
 * failed or cancelled transfer with a retry button. Thumbnails are started without awaiting, so
 * Setup returns before the images appear.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using AndroidX.Core.Content;
using Lorvevo.Models.Database;

namespace Lorvevo.Maui.Droid.Renderer;

public partial class TransfersGridView
{
    // Une ligne de 6 vignettes ; les cases en trop restent vides
    public void Setup(List<TransferItemExt> transfers)
    {
        // Items beyond the sixth are not shown. With 4 transfers, the fifth and sixth views are
        // hidden.
        var views = new[] { _pv1, _pv2, _pv3, _pv4, _pv5, _pv6 };
        for (int i = 0; i < views.Length; i++)
        {
            if (i < transfers.Count)
            {
                _ = views[i].SetPhotoView(transfers[i], true);
            }
            else
            {
                // Invisible rather than Gone keeps the space of the empty slots, so the filled
                // cells keep their places in the row.
                views[i].Visibility = ViewStates.Invisible;
            }
        }
    }
}

public partial class TransferView
{
    // Une ligne des sections erreurs et annulés : vignette, nom, message, relance et suppression
    public void Setup(TransferItemExt transfer, bool isDarkMode)
    {
        _transfer = transfer;
        _ = _pv.SetPhotoView(transfer, false);

        var textColor = isDarkMode ? Android.Graphics.Color.White : Android.Graphics.Color.Black;
        _tvFileName.Text = transfer.FileName;
        _tvFileName.SetTextColor(textColor);
        // Progress is clamped to 0..1 and then rounded: 0.456 shows 46%, and 1.2 shows 100%.
        _tvProgress.Text = $"{(int)Math.Round(Math.Clamp(transfer.Progress, 0, 1) * 100)}%";
        _tvProgress.SetTextColor(textColor);
        // Any status other than Error shows the cancelled text. An empty error message hides the
        // line.
        _tvError.Text = transfer.Status == TransferStatus.Error ? transfer.ErrorMessage : Core.Resources.CommonStrings.transfer_status_cancelled;
        _tvError.Visibility = string.IsNullOrEmpty(_tvError.Text) ? ViewStates.Gone : ViewStates.Visible;
        _btnReload.Visibility = ViewStates.Visible;
        _ivTransferType.SetImageResource(transfer.TransferType == TransferType.Upload ? Resource.Drawable.upload_arrow : Resource.Drawable.download_arrow);
    }

    /// <summary>
    /// Retry puts this transfer back into the transfer manager without a notification, then starts
    /// processing without awaiting it.
    /// </summary>
    private void BtnReload_Click(object sender, EventArgs e)
    {
        App.TransferManager.ReloadTransfer(_transfer, showNotification: false);
        _ = App.TransferManager.TransferPhotos();
    }
}

public partial class TransferPhotoView
{
    void SetGenericThumb()
    {
        // Uses the video placeholder for video transfers and the image one otherwise, including
        // when no transfer is set.
        _ivPhoto.SetImageResource(_transfer?.MediaType == MediaType.Video ? Resource.Drawable.video_thumbnail_overwrite : Resource.Drawable.image_thumbnail_overwrite);
    }
}

public partial class TransfersListViewRenderer
{
    // Toucher une vignette n'ouvre rien (le code d'origine ne dit pas quoi faire)
    private void adapter_ViewTapped(object sender, TransferItemExt e)
    {
    }
}
