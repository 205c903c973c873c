/*
 * Fills a recycled photo cell with a media item. Each async step is guarded by a per-call id, so a
 * late result for an earlier item is dropped.
 */
using Android.Graphics;
using Android.Views;
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Services;
using System;

namespace Lorvevo.Maui.Droid.Renderer;

public partial class PhotoView
{
    // La cellule montre ce média : vignette (du cache, sinon chargée), icône vidéo, coches puis état de sauvegarde
    public async void SetPhotoView(Media photo)
    {
        try
        {
            Clean();
            Photo = photo;
            // Each call takes a new id from the shared counter and stores it in Tag. When the cell
            // is reused for another photo, Tag changes and the earlier call stops at its next
            // check.
            long cellId = ++sharedCellId;
            Tag = cellId;
            _ivVideoIcon.Visibility = photo.MediaType == MediaType.Video ? ViewStates.Visible : ViewStates.Gone;
            SetChecksVisibility();

            var bitmap = ThumbsCache.GetFromCache(photo.UniqueId, ThumbsCache.CacheCollection.Gallery) as Bitmap;
            if (bitmap == null || bitmap.IsRecycled)
            {
                // Loads of missing thumbnails pass through _thumbLocker one at a time. The id is
                // checked again after the wait, so a cell already reused skips the load.
                await _thumbLocker.WaitAsync();
                try
                {
                    if (cellId != (long)Tag)
                        return;
                    bitmap = await photo.MediaLoader.GetNativeSource(photo.MediaType) as Bitmap;
                }
                finally
                {
                    _thumbLocker.Release();
                }
            }

            // Checked again because loading may have ended after the cell moved on to another
            // media item.
            if (cellId != (long)Tag)
                return;
            _ivPhoto.SetImageBitmap(bitmap);
            _ivPhoto.StartAnimation(_fadeIn);
            await SetUploadedStatus();
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("PhotoView.SetPhotoView", ex);
        }
    }
}
