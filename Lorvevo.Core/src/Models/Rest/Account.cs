/*
 * Defines the JSON data contracts for the REST API, read and written with Newtonsoft.Json. Each
 * JsonProperty attribute pins the wire name, so a C# property can be renamed freely, but changing
 * the attribute string breaks the mapping. The classes hold no logic, and AccessRules is also
 * handed to the album and folder tiles. Dates are carried as long integers rather than DateTime,
 * so no date conversion happens during (de)serialization. Absent JSON keys leave bools false,
 * numbers zero and references null.
 */
using Newtonsoft.Json;


namespace Lorvevo.Models.Rest
{
    /// <summary>
    /// Per-item permission flags; each defaults to false, so a flag missing from the JSON reads as
    /// false.
    /// </summary>
    public class AccessRules
    {
        [JsonProperty("download")]
        public bool Download { get; set; }

        [JsonProperty("upload")]
        public bool Upload { get; set; }

        [JsonProperty("printOrder")]
        public bool PrintOrder { get; set; }

        [JsonProperty("comment")]
        public bool Comment { get; set; }

        [JsonProperty("edit")]
        public bool Edit { get; set; }

        [JsonProperty("delete")]
        public bool Delete { get; set; }
    }

    /// <summary>
    /// Account-wide creation and download flags read from allow-prefixed keys; each is false when
    /// absent.
    /// </summary>
    public class ActorAccessRules
    {
        [JsonProperty("allowCreateFolder")]
        public bool AllowCreateFolder { get; set; }

        [JsonProperty("allowCreateAlbum")]
        public bool AllowCreateAlbum { get; set; }

        [JsonProperty("allowCreateKeyword")]
        public bool AllowCreateKeyword { get; set; }

        [JsonProperty("allowCreateComment")]
        public bool AllowCreateComment { get; set; }

        [JsonProperty("allowDownloadOriginal")]
        public bool AllowDownloadOriginal { get; set; }

        [JsonProperty("allowShowSpaceAndAlbumBeforeAllowingSync")]
        public bool AllowShowSpaceAndAlbumBeforeAllowingSync { get; set; }
    }

    public class AlbumAccessRights
    {
        [JsonProperty("allowDownload")]
        public bool AllowDownload { get; set; }

        [JsonProperty("allowUpload")]
        public bool AllowUpload { get; set; }

        [JsonProperty("allowPrintOrder")]
        public bool AllowPrintOrder { get; set; }

        [JsonProperty("allowComments")]
        public bool AllowComments { get; set; }
    }

    public class AlbumDetail
    {
        /// <summary>
        /// Nested permission object; it stays null if the JSON has no accessRules key.
        /// </summary>
        [JsonProperty("accessRules")]
        public AccessRules AccessRules { get; set; }

        /// <summary>
        /// Mapped from lowercase albumid; Folderid below is mapped the same way.
        /// </summary>
        [JsonProperty("albumid")]
        public string Albumid { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("sortingKey")]
        public string SortingKey { get; set; }

        [JsonProperty("sortingType")]
        public string SortingType { get; set; }

        [JsonProperty("sort")]
        public string Sort { get; set; }

        /// <summary>
        /// Date, CreatedDate, UpdatedDate and PublicationDate are raw integers as sent; a string
        /// value that is not a number fails deserialization.
        /// </summary>
        [JsonProperty("date")]
        public long Date { get; set; }

        [JsonProperty("createdDate")]
        public long CreatedDate { get; set; }

        [JsonProperty("updatedDate")]
        public long UpdatedDate { get; set; }

        [JsonProperty("publicationDate")]
        public long PublicationDate { get; set; }

        [JsonProperty("isPublic")]
        public bool IsPublic { get; set; }

        [JsonProperty("hasPhotobook")]
        public bool HasPhotobook { get; set; }

        [JsonProperty("photobook")]
        public Photobook Photobook { get; set; }

        [JsonProperty("folderid")]
        public string Folderid { get; set; }

        /// <summary>
        /// A plain int with no enum mapping here, so its meaning is left to the code that reads it.
        /// </summary>
        [JsonProperty("sharingType")]
        public int SharingType { get; set; }

        [JsonProperty("shared")]
        public bool Shared { get; set; }

        [JsonProperty("allowDownload")]
        public bool AllowDownload { get; set; }

        [JsonProperty("allowUpload")]
        public bool AllowUpload { get; set; }

        [JsonProperty("allowPrintOrder")]
        public bool AllowPrintOrder { get; set; }

        [JsonProperty("allowSendComments")]
        public bool AllowSendComments { get; set; }

        [JsonProperty("covers")]
        public Covers Covers { get; set; }

        [JsonProperty("stats")]
        public AlbumStats Stats { get; set; }

        /// <summary>
        /// Lowercase soundid on the wire; AlbumColumn takes a sound id as a separate constructor
        /// argument.
        /// </summary>
        [JsonProperty("soundid")]
        public string SoundId { get; set; }
    }

    /// <summary>
    /// One file inside an album, with its EXIF block and comments when the JSON includes them, null
    /// otherwise.
    /// </summary>
    public class AlbumFile
    {
        [JsonProperty("links")]
        public Links Links { get; set; }

        [JsonProperty("fileid")]
        public string FileId { get; set; }

        [JsonProperty("lorvevoType")]
        public string LorvevoType { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }

        /// <summary>
        /// Rotation and Rating are ints with no range check in this class.
        /// </summary>
        [JsonProperty("rotation")]
        public int Rotation { get; set; }

        [JsonProperty("rating")]
        public int Rating { get; set; }

        [JsonProperty("shootingDate")]
        public long ShootingDate { get; set; }

        [JsonProperty("publicationDate")]
        public long PublicationDate { get; set; }

        [JsonProperty("isNew")]
        public bool IsNew { get; set; }

        [JsonProperty("isPublic")]
        public bool IsPublic { get; set; }

        [JsonProperty("isPrintable")]
        public bool IsPrintable { get; set; }

        [JsonProperty("checksum")]
        public Checksum Checksum { get; set; }

        [JsonProperty("caption")]
        public string Caption { get; set; }

        [JsonProperty("userid")]
        public string UserId { get; set; }

        [JsonProperty("contactid")]
        public string ContactId { get; set; }

        [JsonProperty("exifs")]
        public AlbumFileExifs Exifs { get; set; }

        [JsonProperty("comments")]
        public FileComments Comments { get; set; }

        /// <summary>
        /// Local selection state only: JsonIgnore keeps it out of serialized JSON and stops any
        /// incoming value from setting it.
        /// </summary>
        [JsonIgnore]
        public bool Selected { get; set; }
    }

    /// <summary>
    /// All EXIF values are strings, so numeric fields such as focal length or exposure keep the
    /// server's text format and need parsing before any arithmetic.
    /// </summary>
    public class AlbumFileExifs
    {
        [JsonProperty("fileid")]
        public string FileId { get; set; }

        [JsonProperty("xResolution")]
        public string XResolution { get; set; }

        [JsonProperty("yResolution")]
        public string YResolution { get; set; }

        [JsonProperty("make")]
        public string Make { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("focalLength")]
        public string FocalLength { get; set; }

        [JsonProperty("exposureTime")]
        public string ExposureTime { get; set; }

        /// <summary>
        /// The property is named fNumber in lower camel case, matching the JSON key exactly.
        /// </summary>
        [JsonProperty("fNumber")]
        public string fNumber { get; set; }

        [JsonProperty("isoSpeedRatings")]
        public string IsoSpeedRatings { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("exposureBiasValue")]
        public string ExposureBiasValue { get; set; }

        [JsonProperty("maxApertureValue")]
        public string MaxApertureValue { get; set; }

        [JsonProperty("resolutionUnit")]
        public string ResolutionUnit { get; set; }

        [JsonProperty("orientation")]
        public string Orientation { get; set; }

        /// <summary>
        /// Width, Height and ContactId carry no JsonProperty, so Newtonsoft writes them under their
        /// C# names and, on reading, matches keys such as width case-insensitively.
        /// </summary>
        public int Width { get; set; }

        public int Height { get; set; }

        public string ContactId { get; set; }
    }

    /// <summary>
    /// Counts per media kind; the JSON keys image, video, raw, file and total map to the
    /// Count-suffixed properties.
    /// </summary>
    public class AlbumStats
    {
        [JsonProperty("image")]
        public int ImageCount { get; set; }

        [JsonProperty("video")]
        public int VideoCount { get; set; }

        [JsonProperty("raw")]
        public int RawCount { get; set; }

        [JsonProperty("file")]
        public int FileCount { get; set; }

        [JsonProperty("total")]
        public int TotalCount { get; set; }
    }

    /// <summary>
    /// Payload for changing an album; with Newtonsoft's default settings, unset strings go out as
    /// null and Date as 0 rather than being omitted.
    /// </summary>
    public class AlbumUpdate
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("sortingKey")]
        public string SortingKey { get; set; }

        [JsonProperty("sortingType")]
        public string SortingType { get; set; }

        [JsonProperty("date")]
        public long Date { get; set; }

        [JsonProperty("folderid")]
        public string FolderId { get; set; }
    }

    /// <summary>
    /// default is a C# keyword, so the JSON key default is mapped onto the property Default.
    /// </summary>
    public class Avatars
    {
        [JsonProperty("default")]
        public string Default { get; set; }
    }

    public class AddContactToGroupResponse
    {
        [JsonProperty("groupid")]
        public string GroupId { get; set; }

        [JsonProperty("contactid")]
        public string ContactId { get; set; }
    }

    public class AddFileToAlbumRequest
    {
        [JsonProperty("uploadid")]
        public string UploadId { get; set; }

        [JsonProperty("filename")]
        public string Filename { get; set; }

        /// <summary>
        /// A plain bool, sent as false unless set.
        /// </summary>
        [JsonProperty("synchronous")]
        public bool Synchronous { get; set; }
    }

    /// <summary>
    /// Shape of an added file record; permissions are nested under accessRules, as in AlbumDetail.
    /// </summary>
    public class AddFileToAlbumResponse
    {
        [JsonProperty("accessRules")]
        public AccessRules AccessRules { get; set; }

        [JsonProperty("fileid")]
        public string Fileid { get; set; }

        [JsonProperty("lorvevoType")]
        public string LorvevoType { get; set; }

        [JsonProperty("previewStatus")]
        public int PreviewStatus { get; set; }

        [JsonProperty("mimeType")]
        public string MimeType { get; set; }

        /// <summary>
        /// Size, Width and DiskUsed are int, so a JSON number above Int32.MaxValue makes Newtonsoft
        /// throw rather than truncate.
        /// </summary>
        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("diskUsed")]
        public int DiskUsed { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("Rotation")]
        public int rotation { get; set; }

        [JsonProperty("rating")]
        public int Rating { get; set; }

        [JsonProperty("createdDate")]
        public long CreatedDate { get; set; }

        [JsonProperty("shootingDate")]
        public long ShootingDate { get; set; }

        [JsonProperty("publicationDate")]
        public long PublicationDate { get; set; }

        /// <summary>
        /// Userid is an int here, whereas AlbumFile.UserId is a string; a non-numeric string in
        /// this field fails deserialization.
        /// </summary>
        [JsonProperty("userid")]
        public int Userid { get; set; }

        [JsonProperty("isNew")]
        public bool IsNew { get; set; }

        [JsonProperty("isPublic")]
        public bool IsPublic { get; set; }

        [JsonProperty("isPrintable")]
        public bool IsPrintable { get; set; }

        [JsonProperty("albumid")]
        public string Albumid { get; set; }
    }

    /// <summary>
    /// Status is a bare int; its allowed values are not defined in this class.
    /// </summary>
    public class AddNetWorkRequest
    {
        [JsonProperty("spaceName")]
        public string SpaceName { get; set; }

        [JsonProperty("contactid")]
        public string Contactid { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }
    }

    public class BookmarkSessionRequest
    {
        [JsonProperty("spaceName")]
        public string SpaceName { get; set; }

        [JsonProperty("contactid")]
        public string ContactId { get; set; }
    }

    /// <summary>
    /// Admin is typed int rather than bool, and the values it takes are not defined here.
    /// </summary>
    public class BookmarkSessionResponse
    {
        [JsonProperty("sessionid")]
        public string SessionId { get; set; }

        [JsonProperty("sessionType")]
        public int SessionType { get; set; }

        [JsonProperty("spaceName")]
        public string SpaceName { get; set; }

        [JsonProperty("admin")]
        public int Admin { get; set; }
    }
}
