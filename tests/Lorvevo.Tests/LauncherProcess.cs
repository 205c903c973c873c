using System.Diagnostics;

namespace Lorvevo.Tests;

/// <summary>The launcher (the phone) in its own process, one app per process as on a phone. It runs on this test
/// assembly's runtime configuration and dependencies, which hold the launcher, the app and all they load.</summary>
public static class LauncherProcess
{
    public static ProcessStartInfo StartInfo(params string[] arguments)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        string dir = AppContext.BaseDirectory;
        foreach (var a in new[] { "exec", "--runtimeconfig", Path.Combine(dir, "Lorvevo.Tests.runtimeconfig.json"), "--depsfile", Path.Combine(dir, "Lorvevo.Tests.deps.json"), Path.Combine(dir, "Lorvevo.Launcher.dll") })
            psi.ArgumentList.Add(a);
        foreach (var a in arguments)
            psi.ArgumentList.Add(a);
        return psi;
    }
}
