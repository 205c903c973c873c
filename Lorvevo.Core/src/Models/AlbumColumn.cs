/*
 * Describes one album tile for a grid of albums. Every value comes from the constructor and is
 * read-only afterwards, except IsSelected. On Android, iOS and macOS the constructor also builds
 * CoverSource: a remote image for a real album, or a bundled picture for the add tile. On any
 * other platform CoverSource stays null.
 */
using System;

using Lorvevo.Models.Rest;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace Lorvevo.Models
{
    public class AlbumColumn : BindableBase
    {
        private bool _isSelected;

        public string Label { get; private set; }

        public string Id { get; private set; }

        public bool IsAddButton { get; private set; }

        public bool IsDisabled { get; private set; }

        public string CoverUri { get; private set; }

        public string SortingKey { get; private set; }

        public string SortingType { get; private set; }

        public string SoundId { get; private set; }

        public ImageSource CoverSource { get; private set; }

        public DateTime PublicationDate { get; private set; }

        public bool IsShared { get; private set; }

        public AccessRules AccessRules { get; private set; }

        /// <summary>
        /// Changed through SetProperty of BindableBase, unlike the other properties, which are
        /// fixed once the constructor has run.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public AlbumColumn(string lbl, string id, AccessRules accessRules, string sortingKey, string sortingType, DateTime publicationDate, string coverUri, string soundId, bool isDisabled, bool isAddButton = false, bool isShared = false)
        {
            Label = lbl;
            AccessRules = accessRules;
            Id = id;
            PublicationDate = publicationDate;
            IsDisabled = isDisabled;
            IsAddButton = isAddButton;
            SortingKey = sortingKey;
            SortingType = sortingType;
            IsShared = isShared;
            CoverUri = coverUri;
            SoundId = soundId;
            // Workaround UWP instable
            if (DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS || DeviceInfo.Platform == DevicePlatform.macOS)
            {
                // new Uri throws UriFormatException for a relative or malformed string. Caching is
                // off, so the image is not kept in the MAUI image cache. A real album with a null
                // or empty coverUri gets no CoverSource at all.
                if (!isAddButton && !string.IsNullOrEmpty(coverUri))
                {
                    CoverSource = new UriImageSource() { Uri = new Uri(coverUri), CachingEnabled = false };
                }
                else if (isAddButton)
                {
                    CoverSource = ImageSource.FromFile("add_album_thumb.png");
                    // The add tile keeps no CoverUri on these platforms; on other platforms the
                    // value passed in is kept.
                    CoverUri = null;
                }
            }
        }
    }
}
