using Lorvevo.Core.Resources;
using Lorvevo.Models;
using Microsoft.Maui;
using Microsoft.Maui.Networking;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace Lorvevo
{
    // Aides de l'appli ; celles qui passent par App (services, permissions, contacts) sont dans UtilsMobile.Permissions.cs
    public static partial class UtilsMobile
    {
        /// <summary>
        /// Preferences key. Renaming it makes every existing install look like a first launch
        /// again.
        /// </summary>
        private const string FIRST_LAUNCH_EVER_KEY = "first_launch_ever";
        private const int PHOTOS_PER_ROW = 3;

        // Marges système (barre d'état, barre de navigation), posées par l'activité
        public static Thickness SafeAreaInsets { get; set; }

        // Vrai jusqu'à ce que l'appli le remette à faux (dans les réglages de l'appli, App.AppSettings)
        public static bool? IsFirstLaunchEver
        {
            // This defaults to true when the key was never stored. The getter never returns null.
            get => Microsoft.Maui.Storage.Preferences.Default.Get(FIRST_LAUNCH_EVER_KEY, true);
            // Null is stored as true, so clearing the flag means setting false explicitly.
            set => Microsoft.Maui.Storage.Preferences.Default.Set(FIRST_LAUNCH_EVER_KEY, value ?? true);
        }

        // Groupes par mois (du plus récent au plus ancien), en lignes de PHOTOS_PER_ROW
        public static List<MediaRowList> OrganizePhotos(List<Media> medias)
        {
            var result = new List<MediaRowList>();
            // GroupBy keeps the order in which keys first appear. Months therefore come out newest
            // first, and photos within a month stay in descending date order. Keying on the 1st of
            // the month merges every day of that month. medias must not be null; an empty list
            // gives an empty result.
            foreach (var month in medias.OrderByDescending(m => m.GetDateTaken()).GroupBy(m => new DateTime(m.GetDateTaken().Year, m.GetDateTaken().Month, 1)))
            {
                // The header is the month name in the current culture, title-cased.
                var group = new MediaRowList(CultureInfo.CurrentCulture.TextInfo.ToTitleCase(month.Key.ToString("MMMM yyyy", CultureInfo.CurrentCulture)));
                MediaRow row = null;
                foreach (var media in month)
                {
                    // A new row starts when the last one is full. For example, 7 photos in one
                    // month give rows of 3, 3 and 1.
                    if (row == null || row.Count == PHOTOS_PER_ROW)
                    {
                        row = new MediaRow();
                        group.Add(row);
                    }
                    row.Add(media);
                }
                result.Add(group);
            }

            return result;
        }

        // iCloud seulement : rien à autoriser sur Android
        public static bool HasAppleCloudAuthorization(object authorizationItem)
        {
            return true;
        }

        // Texte du code d'erreur, sinon celui du serveur, sinon session expirée / pas d'internet, sinon fallback
        public static string GetResponseErrorMessage<T>(ResponseResultGeneric<T> response, string fallback = null)
        {
            string message = null;
            // A positive code looks up the resource "error_<code>", for example code 12 gives
            // "error_12". A missing resource leaves message null and falls through to the next
            // step.
            if (response?.ErrorCode > 0)
                message = Errors.ResourceManager.GetString("error_" + response.ErrorCode, Errors.Culture);

            // The server text is used only when the server marked it as shown to the user.
            if (string.IsNullOrEmpty(message) && response?.ShowToUser == true)
                message = response.ErrorMessage;

            if (string.IsNullOrEmpty(message) && response?.StatusCode == HttpStatusCode.Unauthorized)
                message = CommonStrings.error_session_expired;

            // Status 0 or a null response means no HTTP status was received. The offline message
            // is used only when the device also has no internet.
            if (string.IsNullOrEmpty(message) && (response == null || response.StatusCode == 0) && Connectivity.NetworkAccess != NetworkAccess.Internet)
                message = CommonStrings.error_internet_connection;

            // This never returns null or empty unless fallback itself is empty.
            return string.IsNullOrEmpty(message) ? fallback ?? CommonStrings.toast_error_check_internet : message;
        }
    }
}
