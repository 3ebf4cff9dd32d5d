using System.Diagnostics;
using System.Reflection;
using Xunit;

namespace OutlookAds.Tests;

public class ProgramTests
{
    static readonly string AppDir = typeof(ProgramTests).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "AppDir").Value!;

    // Starts outlook_ads.exe under mono with its own HOME, as a user starts it.
    static (int Code, string Output) Run(string home, params string[] args)
    {
        var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppDir, "outlook_ads.exe"));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        start.Environment["HOME"] = home;
        start.Environment["MONO_IOMAP"] = "all";
        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output + error.Result);
    }

    static string NewHome() => Directory.CreateTempSubdirectory("outlook_ads_home").FullName;

    [Fact]
    public void NoArgumentPrintsLicenceAndUsage()
    {
        var (code, output) = Run(NewHome());
        Assert.Equal(0, code);
        Assert.Contains("* Free for use. Programmed by Jan Beispiel", output);
        Assert.Contains("IN NO EVENT UNLESS REQUIRED BY APPLICABLE LAW", output);
        Assert.EndsWith("Usage\noutlook_ads.exe Exchange_profile\n", output);
    }
}
