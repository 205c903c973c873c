// The launcher: stands in for the phone (Android host) that runs Lorvevo. It starts the app through MainApplication and
// MainActivity, prints the screen as text and reads the user's commands, one a line, from standard input.
//   dotnet run --project stubs/Launcher -- [--data DIR] [--device DIR] [--server URL]
// --data: the app's data folder (LORVEVO_DATA_DIR; XDG_DATA_HOME for its SQLite database), --device: the device's storage
// (LORVEVO_DEVICE_DIR: DCIM photos, contacts.txt), --server: the Lorvevo server (LORVEVO_API_URL). Environment variables work too.
// LORVEVO_REMOTE_CONFIG sets the app's remote configuration for the run, e.g. "MaintenanceMode=true".
using Lorvevo.Launcher;

static string Option(string[] args, string name, string variable)
{
    var i = Array.IndexOf(args, name);
    var value = i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(variable);
    return string.IsNullOrEmpty(value) ? null : value;
}

if (args.Contains("--help") || args.Contains("-h"))
{
    Console.WriteLine("Lorvevo launcher (phone stand-in): [--data DIR] [--device DIR] [--server URL]\n" + Commands.Help);
    return 0;
}
var data = Option(args, "--data", "LORVEVO_DATA_DIR");
var device = Option(args, "--device", "LORVEVO_DEVICE_DIR");
var server = Option(args, "--server", "LORVEVO_API_URL");
if (data != null)
{
    data = Directory.CreateDirectory(data).FullName;
    Environment.SetEnvironmentVariable("LORVEVO_DATA_DIR", data);
    Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
}
if (device != null) Environment.SetEnvironmentVariable("LORVEVO_DEVICE_DIR", device = Directory.CreateDirectory(device).FullName);
if (server != null) Environment.SetEnvironmentVariable("LORVEVO_API_URL", server);
Console.WriteLine($"Lorvevo launcher (phone stand-in): data {Microsoft.Maui.Storage.FileSystem.DataRoot}, device {Android.StandIn.Device.Root}, server {server ?? "(none set)"}");

var phone = new Phone(typeof(Lorvevo.Maui.MainApplication), typeof(Lorvevo.Maui.MainActivity));
Console.Write(phone.Start());
var echo = Console.IsInputRedirected;
while (!phone.Closed)
{
    var line = Console.ReadLine() ?? "quit";
    if (echo) Console.WriteLine("> " + line);
    Console.Write(phone.Run(line));
}
return 0;
