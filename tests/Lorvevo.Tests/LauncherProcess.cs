using System.Diagnostics;
using Xunit;

namespace Lorvevo.Tests;

/// <summary>The launcher (the phone) in its own process, one app per process as on a phone. It runs on this test
/// assembly's runtime configuration and dependencies, which hold the launcher, the app and all they load.</summary>
public static class LauncherProcess
{
    public static ProcessStartInfo StartInfo(params string[] arguments)
    {
        // Output and error are redirected separately, and both are returned in LauncherRun.
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        string dir = AppContext.BaseDirectory;
        // "dotnet exec" with this test assembly's runtimeconfig and deps files makes the launcher
        // load the same dependencies as the tests.
        foreach (var a in new[] { "exec", "--runtimeconfig", Path.Combine(dir, "Lorvevo.Tests.runtimeconfig.json"), "--depsfile", Path.Combine(dir, "Lorvevo.Tests.deps.json"), Path.Combine(dir, "Lorvevo.Launcher.dll") })
            psi.ArgumentList.Add(a);
        foreach (var a in arguments)
            psi.ArgumentList.Add(a);
        return psi;
    }

    /// <summary>Starts the launcher with the arguments (and the environment variables given), types the command lines (trimmed)
    /// then "quit", waits for it to stop (2 minutes unless given) and returns what it printed, its error output and its exit code.</summary>
    public static LauncherRun Run(string[] arguments, IEnumerable<string> commands, IEnumerable<(string Name, string Value)> environment = null, TimeSpan? timeout = null)
    {
        var psi = StartInfo(arguments);
        foreach (var (name, value) in environment ?? [])
            psi.Environment[name] = value;
        using var process = Process.Start(psi);
        // Both streams are read before any input is written, so the launcher cannot block on a
        // full output pipe while commands are still being fed.
        var output = process.StandardOutput.ReadToEndAsync();
        var errors = process.StandardError.ReadToEndAsync();
        foreach (string line in commands)
            process.StandardInput.WriteLine(line.Trim());
        // "quit" ends the session, and closing the input means no further lines arrive.
        process.StandardInput.WriteLine("quit");
        process.StandardInput.Close();
        // A launcher still running after the timeout fails the test here.
        Assert.True(process.WaitForExit(timeout ?? TimeSpan.FromMinutes(2)), "the launcher did not stop");
        return new LauncherRun(output.Result, errors.Result, process.ExitCode);
    }
}

/// <summary>What a run of the launcher printed on its output and on its error output, and its exit code.</summary>
public sealed record LauncherRun(string Output, string Errors, int ExitCode);

/// <summary>The launcher's output cut into steps: each typed command is printed as "> command", followed by the screen it led to.</summary>
public static class LauncherOutput
{
    /// <summary>The screen printed after the n-th (from 1) run of a command.</summary>
    public static string After(string output, string command, int n = 1) =>
        output.Split("\n> ").Skip(1).Where(x => x[..x.IndexOf('\n')].Trim() == command).ElementAt(n - 1) is var step ? step[step.IndexOf('\n')..] : null;

    /// <summary>The first line of the screen that contains the text.</summary>
    public static string Line(string screen, string text) => screen.Split('\n').First(x => x.Contains(text));
}
