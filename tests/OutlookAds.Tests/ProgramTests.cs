/*
 * Runs outlook_ads.exe under mono as a child process and checks what it leaves behind: its console
 * text, the signature values written into Mono's registry files under a temporary HOME, and the
 * signature files filled from its templates. Each test makes a fresh HOME with NewHome, creates an
 * Outlook profile there by running outlook-profile.sh through Start, then calls RunProgram. Tests
 * that alter templates or pictures first take a private folder from NewAppCopy. AppDir and the
 * stubs path are read from the assembly's metadata attributes.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace OutlookAds.Tests;

// Needs the Active Directory stand-in running: bash stubs/ad-start.sh (the README's test command starts it).
public class ProgramTests
{
    static readonly string AppDir = Metadata("AppDir");
    static readonly string OutlookProfile = Path.Combine(Metadata("Stubs"), "outlook-profile.sh");
    /// <summary>
    /// Path relative to HOME of the registry key folder whose values.xml the program writes the
    /// signature names into.
    /// </summary>
    const string ProfileKey = ".mono/registry/CurrentUser/software/microsoft/windows nt/currentversion/windows messaging subsystem/profiles/outlook/9375cff0413111d3b88a00104b2a6676/00000002";
    const string Signatures = ".config/Microsoft/Signatures";

    /// <summary>
    /// Single throws when the key is missing or repeated, so the static fields fail to initialize
    /// and every test in the class fails.
    /// </summary>
    static string Metadata(string key) => typeof(ProgramTests).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value!;

    // Starts a program with its own HOME, as the logged-on user USER of the domain localhost.
    static (int Code, string Output) Start(string file, string home, string user, params string[] args)
    {
        var start = new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["HOME"] = home;
        start.Environment["USER"] = user;
        // On non-Windows, Domain.GetCurrentDomain reads this variable, so every child sees the
        // domain localhost; USER gives the logged-on user name.
        start.Environment["USERDNSDOMAIN"] = "localhost";
        start.Environment["MONO_IOMAP"] = "all";
        using var process = Process.Start(start)!;
        // Reading stderr in the background while stdout is read keeps either pipe from filling and
        // stalling the child; the result is all of stdout followed by all of stderr, not
        // interleaved.
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output + error.Result);
    }

    static (int Code, string Output) RunProgram(string appDir, string home, string user, params string[] args) =>
        Start("mono", home, user, [Path.Combine(appDir, "outlook_ads.exe"), .. args]);

    static string NewHome() => Directory.CreateTempSubdirectory("outlook_ads_home").FullName;

    // A copy of the program's output folder, for a test to change its templates and pictures.
    static string NewAppCopy()
    {
        string app = Directory.CreateTempSubdirectory("outlook_ads_app").FullName;
        // Copies only top-level files; any subfolders of the output folder are left out.
        foreach (string file in Directory.GetFiles(AppDir)) File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
        return app;
    }

    [Fact]
    public void NoArgumentPrintsLicenceAndUsage()
    {
        var (code, output) = RunProgram(AppDir, NewHome(), "aberger");
        Assert.Equal(0, code);
        Assert.Contains("* Free for use. Programmed by Jan Beispiel", output);
        Assert.Contains("IN NO EVENT UNLESS REQUIRED BY APPLICABLE LAW", output);
        // The expected text uses bare "\n", so the program's line endings must be Unix ones here.
        Assert.EndsWith("Usage\noutlook_ads.exe Exchange_profile\n", output);
    }

    [Fact]
    public void ProfileGetsSigAndSignaturesAreFilledFromTheUsersEntryWithPictures()
    {
        // Its own copy of the output folder, with two pictures and without the rtf template.
        string app = NewAppCopy(), home = NewHome();
        // Without the rtf template the program must still write an empty sig.rtf, as checked
        // below.
        File.Delete(Path.Combine(app, "sig.rtf"));
        File.WriteAllBytes(Path.Combine(app, "logo.jpg"), [0xFF, 0xD8, 1]);
        File.WriteAllBytes(Path.Combine(app, "banner.jpg"), [0xFF, 0xD8, 2]);
        Start("bash", home, "aberger", OutlookProfile, "Outlook");

        Assert.Equal(0, RunProgram(app, home, "aberger", "Outlook").Code);

        // Each value element holds base64 data keyed by its name attribute; ToDictionary throws if
        // a name appears twice.
        var values = XDocument.Load(Path.Combine(home, ProfileKey, "values.xml")).Root!.Elements("value")
            .ToDictionary(v => (string)v.Attribute("name")!, v => Convert.FromBase64String(v.Value));
        // Encoding.Unicode is UTF-16LE, so this is 8 bytes: the signature name sig with a
        // terminating NUL character.
        Assert.Equal(Encoding.Unicode.GetBytes("sig\0"), values["New Signature"]);
        Assert.Equal(Encoding.Unicode.GetBytes("sig\0"), values["Reply-Forward Signature"]);
        foreach (string extension in new[] { "txt", "htm" })
        {
            string signature = File.ReadAllText(Path.Combine(home, Signatures, "sig." + extension));
            Assert.Contains("Anna  Berger", signature); // aberger has no initials
            Assert.Contains("Buyer, Purchasing", signature);
            Assert.Contains("80331 Munich, Bavaria, Germany", signature);
            Assert.Contains("+49 89 1234-10 / +49 89 1234-11", signature);
            Assert.Contains("anna.berger@example.com", signature);
            Assert.DoesNotContain("Dorn", signature);
            // Any @word@ left in the output would mean a placeholder such as @l@ was not replaced.
            Assert.DoesNotMatch("@[A-Za-z0-9]+@", signature);
        }
        Assert.Equal("", File.ReadAllText(Path.Combine(home, Signatures, "sig.rtf")));
        foreach (string picture in new[] { "logo.jpg", "banner.jpg" })
            Assert.Equal(File.ReadAllBytes(Path.Combine(app, picture)), File.ReadAllBytes(Path.Combine(home, Signatures, picture)));
    }

    [Fact]
    public void UmlautsAreWrittenInTheSystemCodePageTheTemplateIsReadIn()
    {
        // A Latin-1 system: its locale is made for this run alone; cdorn lives in Lübeck.
        string app = NewAppCopy(), home = NewHome();
        File.WriteAllBytes(Path.Combine(app, "sig.txt"), Encoding.Latin1.GetBytes("Grüße\n@l@"));
        // localedef compiles a de_DE ISO-8859-1 locale into HOME; the run below finds it through
        // LOCPATH and selects it with LC_ALL.
        Start("localedef", home, "cdorn", "-i", "de_DE", "-f", "ISO-8859-1", Path.Combine(home, "de_DE.ISO-8859-1"));
        Start("bash", home, "cdorn", OutlookProfile, "Outlook");

        Start("env", home, "cdorn", "LC_ALL=de_DE.ISO-8859-1", "LOCPATH=" + home, "mono", Path.Combine(app, "outlook_ads.exe"), "Outlook");

        // Decoding as Latin-1 gives back "Grüße" only if the program wrote the template's text in
        // Latin-1 rather than UTF-8; @l@ becomes the city.
        Assert.Equal("Grüße\nLübeck", Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(home, Signatures, "sig.txt"))));
    }

    [Fact]
    public void UnknownProfilePrintsErrorAndWritesNoSignatures()
    {
        string home = NewHome();
        Start("bash", home, "aberger", OutlookProfile, "Outlook");

        var (code, output) = RunProgram(AppDir, home, "aberger", "Other");

        // An unknown profile is reported on the console but still ends with exit code 0.
        Assert.Equal(0, code);
        Assert.Contains("Error Profile not found : Other", output);
        Assert.False(Directory.Exists(Path.Combine(home, Signatures)));
    }

    [Fact]
    public void WildcardUserNameMatchesNoEntryAndLeavesEveryPlaceholder()
    {
        string home = NewHome();
        // With "*" as user name no entry is found, so each written signature must equal its
        // template text unchanged.
        Start("bash", home, "*", OutlookProfile, "Outlook");

        // The exit code is ignored; only the written files are compared.
        RunProgram(AppDir, home, "*", "Outlook");

        foreach (string extension in new[] { "txt", "rtf", "htm" })
            Assert.Equal(File.ReadAllText(Path.Combine(AppDir, "sig." + extension)),
                File.ReadAllText(Path.Combine(home, Signatures, "sig." + extension)));
    }
}
