/*
 * Media kind and transfer state enums; TransferStatus values are stored and queried as integers.
 */
namespace Lorvevo.Models.Database
{
	//Common property types
    public enum MediaType
    {
        Photo = 0,
        Video = 1
    }

    public enum TransferStatus
    {
        Waiting = 0,
        Transferring = 1,
        Done = 2,
        Error = 3,
        Cancelled = 4,
        All = 5,
        Unknow = -1
    }
}
