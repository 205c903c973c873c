/*
 * Wraps a contact, a contact group and an access record into one bindable item; any of the three
 * may be null. Read-only properties pick the first usable value among them in a fixed order. The
 * Checked flag is copied onto the wrapped contact and group on every set. The constructor seeds
 * Checked from the contact, or else from the group. The four settable properties go through
 * SetProperty from the base class.
 */
using Lorvevo.Models.Rest;
using Contact = Lorvevo.Models.Rest.Contact;

namespace Lorvevo.Models
{
    public class ContactAccess : BindableBase
    {
        private Contact _contact;
        private ContactGroup _group;
        private SpaceAccess _access;
        private bool _checked;

        public Contact Contact
        {
            get { return _contact; }
            set { SetProperty(ref _contact, value); }
        }

        public ContactGroup Group
        {
            get { return _group; }
            set { SetProperty(ref _group, value); }
        }

        public SpaceAccess Access
        {
            get { return _access; }
            set { SetProperty(ref _access, value); }
        }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                SetProperty(ref _checked, value);
                // The copy runs after SetProperty on every assignment, whether or not the value
                // changed, so the wrapped objects always end up holding this flag.
                if (Contact != null)
                {
                    this.Contact.Checked = value;
                }
                if (Group != null)
                {
                    this.Group.Checked = value;
                }
            }
        }

        public string Name
        {
            get
            {
                // Tries the contact's full name, then its login, then the group's label, then the
                // access record's space name. A contact with an empty FullName and the login
                // "jdoe" gives "jdoe". The result is null when every source is missing.
                if (string.IsNullOrEmpty(_contact?.FullName))
                {
                    if (string.IsNullOrEmpty(_contact?.Login))
                    {
                        if (_group == null)
                        {
                            return _access?.SpaceName;
                        }
                        else
                        {
                            return _group.Label;
                        }
                    }
                    else
                    {
                        return _contact.Login;
                    }
                }
                else
                {
                    return _contact.FullName;
                }
            }
        }

        public string Email
        {
            get
            {
                // The contact's email wins whenever it is non-null, even when it is empty; the
                // access email is used only when the contact or its email is null.
                return _contact?.Email ?? _access?.Email;
            }
        }

        public string SharedText
        {
            get { return _access?.AlbumsShared; }
        }

        public bool IsDeviceContact
        {
            // Both this flag and IsLorvevoContact are false while an access record is present, and
            // IsFromDevice decides between them, so at most one of the two is true.
            get { return (!HasAccess && _contact != null && _contact.IsFromDevice); }
        }

        public bool IsLorvevoContact
        {
            get { return (!HasAccess && _contact != null && !_contact.IsFromDevice); }
        }

        public bool IsGroup
        {
            get { return (Group != null); }
        }

        public bool HasAccess
        {
            get { return (Access != null); }
        }

        public bool IsNew
        {
            get { return ((_contact != null && _contact.NewContact) || (_group != null && _group.NewGroup)); }
        }

        public string Id
        {
            get
            {
                // Takes the contact id, then the contact's email, then the group id, then the
                // access record's contact id. With ?? only null moves on, so an empty string ends
                // the chain.
                return _contact?.Contactid ?? _contact?.Email ?? _group?.GroupId ?? _access?.ContactId;
            }
        }

        public bool CanReceiveMessage
        {
            get
            {
                // A group can always receive. Any other item needs a non-empty Email and must not
                // be a device contact; a device contact that has an access record passes, because
                // IsDeviceContact is then false.
                return (IsGroup || (!string.IsNullOrEmpty(Email) && !IsDeviceContact));
            }
        }

        public ContactAccess(Contact contact = null, ContactGroup group = null, SpaceAccess access = null)
        {
            _contact = contact;
            _group = group;
            _access = access;
            // Going through the Checked setter writes the same value back to the source object.
            // When both a contact and a group are given, the contact's flag is used.
            if (_contact != null)
            {
                Checked = _contact.Checked;
            }
            else if (_group != null)
            {
                Checked = _group.Checked;
            }
        }
    }
}
