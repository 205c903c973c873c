/*
 * Supplies the Google Cast framework with its settings. These are a media notification with a
 * single stop-casting action, an image picker that chooses artwork from the media metadata,
 * default launch options, and the receiver application id. ImagePickerImpl is built into the media
 * options, so the cast framework calls OnPickImage whenever it needs a picture for the current
 * media.
 */
using Android.Content;
using Android.Gms.Cast;
using Android.Gms.Cast.Framework;
using Android.Gms.Cast.Framework.Media;
using Android.Gms.Common.Images;
using Android.Net;
using Java.Lang;
using System.Collections.Generic;
using Microsoft.Maui.ApplicationModel;

namespace Lorvevo.Maui.Droid
{
    [Android.Runtime.Register("Lorvevo/Android/CastOptionsProvider")]
    public class CastOptionsProvider : Java.Lang.Object, IOptionsProvider
    {
        public IList<SessionProvider> GetAdditionalSessionProviders(Context appContext)
        {
            // Returns null rather than a list, so no additional session providers are supplied
            // from here.
            return null;
        }

        public CastOptions GetCastOptions(Context appContext)
        {
            var buttonActions = new List<string> { "com.google.android.gms.cast.framework.action.STOP_CASTING" };
            // Indices into buttonActions to show in the compact notification view; index 0 is the
            // only entry, the stop-casting action.
            var compatButtonActionsIndicies = new int[] { 0 };

            var notificationOptions = new NotificationOptions.Builder()
                    .SetActions(buttonActions, compatButtonActionsIndicies)
                    .Build();

            var mediaOptions = new CastMediaOptions.Builder()
                .SetImagePicker(new ImagePickerImpl())
                .SetNotificationOptions(notificationOptions)
                .Build();

            var launchOptions = new LaunchOptions.Builder()
            .Build();

            return new CastOptions.Builder()
                        .SetLaunchOptions(launchOptions)
                        .SetReceiverApplicationId("CAST_RECEIVER_APP_ID")
                        .SetCastMediaOptions(mediaOptions)
                        .Build();
        }
    }

    public class ImagePickerImpl : ImagePicker
    {
        public override WebImage OnPickImage(MediaMetadata mediaMetadata, ImageHints hints)
        {
            // Initialize the int type parameter.
            var imageType = hints.Type;

            // Validate the media metadata parameter.
            if (mediaMetadata == null || !mediaMetadata.HasImages)
            {
                // Without metadata or without any image there is nothing to offer, so null is
                // returned.
                return null;
            }

            // Get images from the MediaMetadata object.
            var images = mediaMetadata.Images;

            // Return the image URL based on preferred image size.
            if (images.Count == 1)
            {
                return images[0];
            }
            else
            {
                // With two or more images, hint type 0 takes the first image and any other type
                // takes the second; for example three images with type 1 give images[1], and
                // images past index 1 are never chosen.
                return imageType == 0 ? images[0] : images[1];
            }
        }
    }

}
