using System;
using System.Reflection;
using System.Text.RegularExpressions;
using Lorvevo.Models.Database;

namespace Lorvevo.Services
{
    public static partial class Extensions
    {
        public static bool IsGuid(string value)
        {
            return Guid.TryParse(value, out _);
        }

        // Albums : identifiant du serveur (guid) ou d'un compte business ("BUS123-...")
        public static bool IsAlbumId(string value)
        {
            // Otherwise the value needs digits or upper-case letters, a hyphen, then letters,
            // digits or hyphens. "BUS123-ab-9" passes; "bus-1" fails.
            return IsGuid(value) || (!string.IsNullOrEmpty(value) && Regex.IsMatch(value, "^[0-9A-Z]{1,}\\-[0-9A-Za-z\\-]+$"));
        }

        // Même transfert : même sens, même fichier, même destination
        public static bool Compare(TransferItemExt a, TransferItemExt b)
        {
            // Null on either side never matches, not even null against null.
            if (a == null || b == null)
                return false;
            if (a.TransferType != b.TransferType || !a.IsSameAlbumAs(b))
                return false;
            // Uploads match on the device file, downloads on the server file.
            return a.TransferType == TransferType.Upload ? a.LocalId == b.LocalId : a.RemoteId == b.RemoteId;
        }
    }

    public static class BindableExtensions
    {
        // Prévient les vues liées qu'une propriété calculée a changé
        public static void Notify(object item, string propertyName)
        {
            // Calls a non-public instance OnPropertyChanged(string) through reflection. Types
            // without one are skipped silently, and a null item does nothing.
            item?.GetType().GetMethod("OnPropertyChanged", BindingFlags.Instance | BindingFlags.NonPublic, new[] { typeof(string) })?.Invoke(item, new object[] { propertyName });
        }
    }
}
