/*
 * Sort keys for contact lists, and bit flags that combine the contact kinds to display.
 */
using System;

namespace Lorvevo.ViewModels
{
    public enum ContactSortingType
    {
        FirstName,
        LastName,
        Email
    }

    [Flags]
    public enum DisplayContactTypes
    {
        LorvevoContact = 1,
        LorvevoGroup = 2,
        NetworkAccess = 4,
        DeviceContact = 8
    }
}
