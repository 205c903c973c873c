/*
 * Keeps one pending copy for a later paste: a list of album files with their album id, a whole
 * album with its label, or a folder id, plus an optional origin session for the album kinds. Each
 * copy method resets the fields of the other kinds, so the Get and Has methods can tell which kind
 * is held. Paste methods return the held value and reset the held item, so each copy is pasted
 * once.
 */
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

using Lorvevo.Models.Rest;
using Lorvevo.Helpers;
using Lorvevo.Services;

namespace Lorvevo.Services
{
    public class ClipboardService
    {
        private List<AlbumFile> _albumFiles;
        private string _albumId;
        private string _albumLabel;
        private string _folderId;
        private SessionInfo _originSession;

        public string AlbumLabel
        {
            get { return _albumLabel; }
        }

        public void CopyAlbumFiles(List<AlbumFile> files, string albumId, SessionInfo session = null)
        {
            // Invalid input shows an error toast and returns before any field changes, so whatever
            // was copied before stays pending.
            if (files == null || files.Count == 0 || string.IsNullOrEmpty(albumId))
            {//Message erreur
                App.Services.GetService<IToaster>()?.ShowError(Lorvevo.Core.Resources.CommonStrings.copy_files_error);
                return;
            }

            // The list is copied so later changes to the caller's list do not alter what gets
            // pasted.
            _albumFiles = new List<AlbumFile>(files);
            _albumId = albumId;
            _albumLabel = null;
            _folderId = null;
            _originSession = session;

            // The plural message puts the count first; for example, three files give "3 " followed
            // by the success text.
            if (files.Count == 1)
                App.Services.GetService<IToaster>()?.ShowSuccess(Lorvevo.Core.Resources.CommonStrings.copy_file_success, false);
            else
                App.Services.GetService<IToaster>()?.ShowSuccess($"{files.Count} {Lorvevo.Core.Resources.CommonStrings.copy_files_success}", false);
        }

        public void CopyAlbum(string albumId, string albumLabel, SessionInfo session = null)
        {
            _albumFiles = null;
            _albumId = albumId;
            _albumLabel = albumLabel;
            _folderId = null;
            _originSession = session;

            App.Services.GetService<IToaster>()?.ShowSuccess(Lorvevo.Core.Resources.CommonStrings.copy_album_success, false);
        }

        public void CopyFolder(string folderId)
        {
            _albumFiles = null;
            _albumId = null;
            _albumLabel = null;
            _folderId = folderId;
        }

        public string GetFilesCopiedAlbumId()
        {
            if (_albumFiles == null || _albumFiles.Count <= 0 || string.IsNullOrEmpty(_albumId))
                return null;
            return _albumId;
        }
        public SessionInfo GetOriginSession()
        {
            return _originSession;
        }

        public string GetAlbumCopied()
        {
            // An album counts as copied only when an album id is set and no files are held. After
            // CopyAlbumFiles this returns null, while GetFilesCopiedAlbumId returns the id.
            if ((_albumFiles != null && _albumFiles.Count != 0) || string.IsNullOrEmpty(_albumId))
                return null;
            return _albumId;
        }

        public bool HasFolderCopied()
        {
            return !string.IsNullOrEmpty(_folderId);
        }

        public List<AlbumFile> PasteAlbumFiles()
        {
            // Call only after GetFilesCopiedAlbumId returns non-null: when no files are held,
            // _albumFiles is null and the list constructor throws ArgumentNullException.
            var files = new List<AlbumFile>(_albumFiles);

            _albumFiles = null;
            _albumId = null;
            _albumLabel = null;
            _folderId = null;
            _originSession = null;

            return files;
        }

        public string PasteAlbum()
        {
            var albumId = _albumId;

            _albumFiles = null;
            _albumId = null;
            _albumLabel = null;
            _folderId = null;
            _originSession = null;

            return albumId;
        }

        public string PasteFolder()
        {
            var folderId = _folderId;

            _albumFiles = null;
            _albumId = null;
            _albumLabel = null;
            _folderId = null;

            return folderId;
        }
    }
}
