using System;


namespace Lorvevo
{
    public static class Constants
    {
        /// <summary>
        /// Multi-character token, so a path segment holding an ordinary '/' does not split. A
        /// segment containing this exact sequence would still split in two.
        /// </summary>
        public const string PathSeparator = "<-|#|->";
        public const string GALLERY_ID = "ALL_PHOTOS_ALBUM";

        /// <summary>
        /// Nom du sous-répertoire utilisé dans la sélection de dossiers à synchroniser.
        /// </summary>
        public const string DOWNLOAD_FOLDER_NAME = "Lorvevo";

        /// <summary>
        /// Temps minimal entre DOWN et UP d'un appui long
        /// </summary>
        public const int LongPressMillis = 500;

        public const int UNSUPPORTED_MEDIA_ERROR = 311;
        public const int UNSUPPORTED_MEDIA_FORMAT_ERROR = 636;

        /// <summary>
        /// Taille maximale d'un fichier uploadable.
        /// </summary>
        public const long BYTES_LIMIT = 2147483648L; // 2 Go

        /// <summary>
        /// Temps maximal en ms pour la durée de chargement d'une image avant affichage de l'indicateur de chargement sur la page PlayerPage.
        /// </summary>
        public const int LOAD_IMAGE_TIMEOUT = 15000;

        /// <summary>
        /// Identifiant de requête lors de suppression de fichiers
        /// </summary>
        public const int DELETE_FILES_REQUEST_ID = 88000000;
        /// <summary>
        /// Identifiant de requête lors de demande de permissions d'alarmes
        /// </summary>
        public const int ALARM_PERMISSIONS_REQUEST_ID = 6669991;

        /// <summary>
        /// Lowercase hex digest. Comparing it with an uppercase digest only matches if case is
        /// ignored.
        /// </summary>
        public const string DEFAULT_SMALL_LINK_MD5 = "1efa389d754b412f41e917bc98039d16";

        public const string CHROME_CAST_ID = "YOUR_CAST_APP_ID";

        public const string WINDOWS_INSTALL_FILENAME = "Lorvevo.Win.exe";
        public const string MAC_INSTALL_FILENAME = "Lorvevo.Mac.pkg";


        /// <summary>
        /// Day 1 exists in every month, so this default never needs clamping for short months.
        /// </summary>
        public const int BACKUP_DEFAULT_DAY_OF_MONTH = 1;
        /// <summary>
        /// Used together with the day-of-month default above, one for weekly and one for monthly
        /// backups, judging by the names.
        /// </summary>
        public const DayOfWeek BACKUP_DEFAULT_DAY_OF_WEEK = DayOfWeek.Monday;

        public const string GUEST_PREFIX = "GUEST_";
    }
}
