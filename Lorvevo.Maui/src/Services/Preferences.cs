/*
 * Reads and writes app settings through the MAUI Preferences store, one fixed key per setting.
 * Every getter supplies its own default for a missing key. Enum settings are stored and returned
 * as plain ints, so callers cast the result back themselves. The async signatures are only
 * wrappers: Get and Set run the storage call synchronously and hand back a task that is already
 * complete.
 */
using Lorvevo.ViewModels;
using System.Threading.Tasks;

namespace Lorvevo.Services
{
    // Réglages de l'appli, conservés dans App.AppSettings (Preferences.Default)
    public class Preferences
    {
        // Version du format des données : au-delà de 88, les chemins de dossiers utilisent App.PathSeparator
        public const int CURRENT_DATA_VERSION = 89;
        public const int HINTS_COUNT = 4;

        private const string DATA_VERSION = "data_version";
        private const string HINT_TO_SHOW = "hint_to_show";
        private const string SHOW_CAPTION = "show_caption";
        private const string LAST_SELECTED_ALBUM = "last_selected_album";
        private const string CONTACTS_AND_GROUPS_DISPLAY = "contacts_and_groups_display";
        private const string CONTACTS_SORT_BY = "contacts_sort_by";
        private const string CONTACTS_SORT_ORDER = "contacts_sort_order";
        private const string IMPORT_CONTACTS_SORT_BY = "import_contacts_sort_by";
        private const string IMPORT_CONTACTS_SORT_ORDER = "import_contacts_sort_order";

        /// <summary>
        /// A missing key yields CURRENT_DATA_VERSION, so a store that never recorded a version
        /// reads as the current format (89) rather than an older one.
        /// </summary>
        public Task<int> GetDataVersion() => Get(DATA_VERSION, CURRENT_DATA_VERSION);

        // Astuces 1 à HINTS_COUNT l'une après l'autre, puis plus rien (0)
        public async Task<int> GetHintToShow()
        {
            // An unset key starts the sequence at 1; once the stored counter goes past
            // HINTS_COUNT, e.g. to 5, the getter reports 0.
            int hint = await Get(HINT_TO_SHOW, 1);
            return hint <= HINTS_COUNT ? hint : 0;
        }

        public async Task SetNextHintToShow()
        {
            // The counter is incremented without a cap and only the getter clamps it, so further
            // calls keep raising the stored value past 5.
            int hint = await Get(HINT_TO_SHOW, 1);
            await Set(HINT_TO_SHOW, hint + 1);
        }

        public Task<bool> GetShowCaption() => Get(SHOW_CAPTION, true);

        public Task<string> GetLastSelectedAlbum() => Get(LAST_SELECTED_ALBUM, string.Empty);

        /// <summary>
        /// Null is stored as the empty string, the same value the getter returns when nothing was
        /// saved, so empty means no album.
        /// </summary>
        public Task SetLastSelectedAlbum(string albumId) => Set(LAST_SELECTED_ALBUM, albumId ?? string.Empty);

        /// <summary>
        /// Returned as the raw int, with 0 when the key was never written.
        /// </summary>
        public Task<int> GetContactsAndGroupsDisplay() => Get(CONTACTS_AND_GROUPS_DISPLAY, 0);

        public Task SetContactsAndGroupsDisplay(DisplayContactTypes value) => Set(CONTACTS_AND_GROUPS_DISPLAY, (int)value);

        public Task<int> GetContactsSortBy() => Get(CONTACTS_SORT_BY, (int)ContactSortingType.FirstName);

        public Task SetContactsSortBy(ContactSortingType value) => Set(CONTACTS_SORT_BY, (int)value);

        public Task<int> GetContactsSortOrder() => Get(CONTACTS_SORT_ORDER, (int)SortDirection.Ascending);

        public Task SetContactsSortOrder(SortDirection value) => Set(CONTACTS_SORT_ORDER, (int)value);

        public Task<int> GetImportContactsSortBy() => Get(IMPORT_CONTACTS_SORT_BY, (int)ContactSortingType.FirstName);

        public Task SetImportContactsSortBy(ContactSortingType value) => Set(IMPORT_CONTACTS_SORT_BY, (int)value);

        public Task<int> GetImportContactsSortOrder() => Get(IMPORT_CONTACTS_SORT_ORDER, (int)SortDirection.Ascending);

        public Task SetImportContactsSortOrder(SortDirection value) => Set(IMPORT_CONTACTS_SORT_ORDER, (int)value);

        private static Task<T> Get<T>(string key, T defaultValue)
        {
            // Preferences.Default.Get runs synchronously here, and Task.FromResult only wraps the
            // value it returns.
            return Task.FromResult(Microsoft.Maui.Storage.Preferences.Default.Get(key, defaultValue));
        }

        private static Task Set<T>(string key, T value)
        {
            // The write happens before returning, so the task is already complete when the caller
            // awaits it.
            Microsoft.Maui.Storage.Preferences.Default.Set(key, value);
            return Task.CompletedTask;
        }
    }
}
