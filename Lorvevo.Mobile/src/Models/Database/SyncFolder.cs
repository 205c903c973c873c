using System;
using Lorvevo;
using SQLite;

namespace Lorvevo.Models.Database
{
    // Dossier de l'appareil sauvegardé automatiquement vers le cloud
    public class SyncFolder : BindableBase
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string UserEmail { get; set; }
        public string LocalId { get; set; }
        public string Name { get; set; }
        public int AlbumType { get; set; }
        public bool PhotosOn { get; set; }
        public bool VideosOn { get; set; }
        public string Destination { get; set; }
        public int OrganizationMethod { get; set; }
        public string FastSyncId { get; set; }

        public event EventHandler SyncOnChanged;

        private bool _syncOn;
        public bool SyncOn
        {
            get { return _syncOn; }
            set
            {
                if (SetProperty(ref _syncOn, value))
                    SyncOnChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        // Nombre de fichiers du dossier de l'appareil (affiché, pas stocké)
        [Ignore]
        public int Count { get; set; }

        [Ignore]
        public string NameWithCount => $"{Name} ({Count})";

        private bool _showSettings;
        [Ignore]
        public bool ShowSettings
        {
            get { return _showSettings; }
            set { SetProperty(ref _showSettings, value); }
        }

        public void SetSyncOnNoEvent(bool on)
        {
            SetProperty(ref _syncOn, on, nameof(SyncOn));
        }

        public SyncFolder Clone()
        {
            SyncFolder clone = (SyncFolder)MemberwiseClone();
            clone.SyncOnChanged = null;
            return clone;
        }
    }
}
