/*
 * Event data holding one flag, set only at construction, that reports whether files were deleted.
 */
using System;

namespace Lorvevo.ViewModels;

public class FullPhotosClosedEventArgs : EventArgs
{
    public bool WereFilesDeleted { get; private set; }

    public FullPhotosClosedEventArgs(bool wereFilesDeleted)
    {
        WereFilesDeleted = wereFilesDeleted;
    }
}
