// Stand-in for Microsoft.Maui.ApplicationModel.Communication (MAUI Essentials is not served here): the device's contacts
// are read from the plain text file contacts.txt in the device folder (environment variable LORVEVO_DEVICE_DIR, default
// <local app data>/Lorvevo/device). One contact per line, fields separated by ';':
//     GivenName;FamilyName;email1,email2;phone1,phone2
// Empty lines and lines starting with '#' are skipped; missing trailing fields are empty. No file = no contacts.
namespace Microsoft.Maui.ApplicationModel.Communication
{
    public class ContactEmail
    {
        public ContactEmail() { }
        public ContactEmail(string emailAddress) => EmailAddress = emailAddress;
        public string EmailAddress { get; set; }
        public override string ToString() => EmailAddress;
    }

    public class ContactPhone
    {
        public ContactPhone() { }
        public ContactPhone(string phoneNumber) => PhoneNumber = phoneNumber;
        public string PhoneNumber { get; set; }
        public override string ToString() => PhoneNumber;
    }

    public class Contact
    {
        public Contact() { }
        public Contact(string id, string namePrefix, string givenName, string middleName, string familyName, string nameSuffix, IEnumerable<ContactPhone> phones, IEnumerable<ContactEmail> emails, string displayName = null)
        {
            Id = id; NamePrefix = namePrefix; GivenName = givenName; MiddleName = middleName; FamilyName = familyName; NameSuffix = nameSuffix;
            Phones = phones?.ToList() ?? new(); Emails = emails?.ToList() ?? new(); DisplayName = displayName;
        }
        public string Id { get; set; }
        public string NamePrefix { get; set; }
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string FamilyName { get; set; }
        public string NameSuffix { get; set; }
        string _display;
        public string DisplayName { get => _display ?? string.Join(" ", new[] { GivenName, FamilyName }.Where(s => !string.IsNullOrEmpty(s))); private set => _display = value; }
        public List<ContactPhone> Phones { get; set; } = new();
        public List<ContactEmail> Emails { get; set; } = new();
        public override string ToString() => DisplayName;
    }

    public static class Contacts
    {
        public static string DeviceDirectory => Environment.GetEnvironmentVariable("LORVEVO_DEVICE_DIR") is { Length: > 0 } d ? d
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Lorvevo", "device");

        /// <summary>
        /// Returns null at once with no picker shown; MAUI's picker gives null only when the user
        /// cancels.
        /// </summary>
        public static Task<Contact> PickContactAsync() => Task.FromResult<Contact>(null);

        public static async Task<IEnumerable<Contact>> GetAllAsync(CancellationToken cancellationToken = default)
        {
            var file = Path.Combine(DeviceDirectory, "contacts.txt");
            if (!File.Exists(file)) return [];
            var result = new List<Contact>();
            var n = 0;
            foreach (var raw in await File.ReadAllLinesAsync(file, cancellationToken))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#')) continue;
                var f = line.Split(';').Select(s => s.Trim()).Concat(Enumerable.Repeat("", 4)).ToArray();
                static string[] List(string s) => s.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                result.Add(new Contact((++n).ToString(), null, f[0], null, f[1], null, List(f[3]).Select(p => new ContactPhone(p)), List(f[2]).Select(e => new ContactEmail(e))));
            }
            return result;
        }
    }
}
