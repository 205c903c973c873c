/*
 * Row model for one upload or download record, stored in its own table with an auto-incremented
 * Id. Status, Progress and FileSize are set through the base class's SetProperty; the other
 * properties are plain auto-properties.
 */
using System;
using Lorvevo;
using SQLite;

namespace Lorvevo.Models.Database
{

    public class TransferItem : BindableBase
    {

        /// <summary>
        /// Stays 0 until the row is inserted; SaveTransfer uses zero to choose insert over update.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string UploadId { get; set; }
        public string UploadUrl { get; set; }
        public string AlbumId { get; set; }
        public string LocalId { get; set; }
        public string RemoteId { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// IsUnsupportedFormat compares this against 311 and 636.
        /// </summary>
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public bool SoftDeleted { get; set; }
        public long TransferProcessId { get; set; }
        public string NotificationMessage { get; set; }
        public string FolderPath { get; set; }
        public string AlbumName { get; set; }
        /// <summary>
        /// A null or empty value makes the row match every user in the user-filtered queries.
        /// </summary>
        public string User { get; set; }
        public string DownloadUrl { get; set; }
        public string DownloadThumbUrl { get; set; }
        public string DownloadVisualizationUrl { get; set; }
        public TransferType TransferType { get; set; }
        public MediaType MediaType { get; set; }
        public string ModificationDate { get; set; }
        public int Rotation { get; set; }
        public string Checksum { get; set; }
        public string SpecificSessionId { get; set; }
        public int RetryCount { get; set; }
        private TransferStatus _status;
        /// <summary>
        /// Queries compare this as an integer, for example Status 2 for Done.
        /// </summary>
        public TransferStatus Status
        {
            get { return _status; }
            set { this.SetProperty(ref this._status, value); }
        }
        private double _progress;
        /// <summary>
        /// SetNoProgressToErrorTransfers resets this to 0 on errored transfers.
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set { this.SetProperty(ref this._progress, value); }
        }
        private long _fileSize;
        public long FileSize
        {
            get { return _fileSize; }
            set { this.SetProperty(ref _fileSize, value); }
        }
    }
}
