/*
 * Defines the message types sent through the CommunityToolkit.Mvvm messenger. Each one carries its
 * main payload in ValueChangedMessage's Value, which is either a bool or a nested enum naming an
 * action or event. Some types add extra properties. Receivers that switch on one of these enums
 * may need a new branch when a member is added.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Lorvevo.Maui.Messages
{
    public class SetStatusColorMessage : ValueChangedMessage<SetStatusColorMessage.StatusColor>
    {
        public enum StatusColor
        {
            Black, White
        }

        public SetStatusColorMessage(StatusColor value) : base(value)
        {

        }
    }
    public class LockOrientationMessage : ValueChangedMessage<bool>
    {
        public LockOrientationMessage(bool value) : base(value)
        {

        }
    }
    public class BgSyncMessage: ValueChangedMessage<BgSyncMessage.BgSyncAction>
    {
        public enum BgSyncAction
        { Start, Stop }

        /// <summary>
        /// Can be set after construction, unlike the constructor-fixed properties of SyncMessage,
        /// and stays false unless the sender assigns it.
        /// </summary>
        public bool CheckSyncNow { get; set; }
        
        public BgSyncMessage(BgSyncAction value) : base(value)
        {
        }
    }
    public class SyncMessage : ValueChangedMessage<SyncMessage.SyncAction>
    {
        public enum SyncAction
        {
            StartSync, StopSync, StartSyncFolders, StopSyncFolders, StartRepairFormat
        }

        /// <summary>
        /// Auto and FullSync can only be set through the constructor, and both are false when the
        /// caller leaves them out.
        /// </summary>
        public bool Auto { get; private set; }
        public bool FullSync { get; private set; }

        public SyncMessage(SyncAction value, bool auto = false, bool fullSync = false) : base(value)
        {
            Auto = auto;
            FullSync = fullSync;
        }
    }

    public class SyncEventMessage : ValueChangedMessage<SyncEventMessage.SyncEvent>
    {
        public enum SyncEvent
        {
            Started, Stopped, Progress, EndedWithChanges, SyncFoldersStateChanged, WaitingNetwork
        }

        /// <summary>
        /// Null when the sender leaves it out, which is the default, so readers must check for null
        /// before indexing.
        /// </summary>
        public int[] Values { get; private set; }

        public SyncEventMessage(SyncEvent value, int[] values = null) : base(value)
        {
            Values = values;
        }
    }
    public class DisableCarouselSwipeMessage : ValueChangedMessage<bool>
    {
        public DisableCarouselSwipeMessage(bool value) : base(value)
        {
        }
    }

    public class UserMovedImageMessage : ValueChangedMessage<bool>
    {
        public UserMovedImageMessage(bool value) : base(value)
        {
        }
    }

    public class DarkModeChangedMessage : ValueChangedMessage<bool>
    {
        public DarkModeChangedMessage(bool value) : base(value)
        {
        }
    }

    public class AndroidMessage : ValueChangedMessage<AndroidMessage.AndroidEvent>
    {
        public enum AndroidEvent 
        {
            DeletedFiles, ActivityPaused
        }

        /// <summary>
        /// Can be set after construction and stays 0 unless the sender assigns it. Nothing in this
        /// type links it to the DeletedFiles event.
        /// </summary>
        public int DeletedCount { get; set; }

        public AndroidMessage(AndroidEvent value) : base(value)
        {
        }
    }

    public class IOSMessage : ValueChangedMessage<IOSMessage.IOSEvent>
    {
        public enum IOSEvent {
            WillEnterForeground, LibraryChanged, DidEnterBackground, DarkModeChanging
        }

        /// <summary>
        /// Untyped payload that the constructor requires but that may be null. Whoever reads it has
        /// to cast it.
        /// </summary>
        public object Arg { get; private set; }

        public IOSMessage(IOSEvent value, object arg) : base(value)
        {
            Arg = arg;
        }
    }

    public class TransferManagerMessage : ValueChangedMessage<TransferManagerMessage.TransferManagerEvent>
    {
        public enum TransferManagerEvent
        {
            StateChanged, PhotoDownloaded, PhotoUploaded, QueueUpdate
        }

        public TransferManagerMessage(TransferManagerEvent value) : base(value)
        {
        }
    }

    public class FixIOSZoomMessage : ValueChangedMessage<bool>
    {
        public FixIOSZoomMessage(bool value) : base(value)
        {

        }
    }

    public class SharingFinishedMessage : ValueChangedMessage<bool>
    {
        public SharingFinishedMessage(bool value) : base(value)
        {

        }
    }
}
