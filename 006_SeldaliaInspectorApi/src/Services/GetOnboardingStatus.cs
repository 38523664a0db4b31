/*
 * Decides which onboarding screen comes next by checking stored settings in a fixed order
 * (welcome, accepted terms, import suggestions, then a timed ad) and returning the first step
 * still pending, or Done. Import suggestions come from two fixed folder paths and two registry
 * values. A path is kept only when the folder exists, and each kept path is rewritten with its
 * on-disk letter casing. SetViewedWelcome, SetAcceptedTerms and SetViewedSuggestions write the
 * keys this method reads, which is how a finished step stops being returned.
 */
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;

namespace Seldalia.InspectorApi.Services;
[Service]
public class GetOnboardingStatus
{
    private readonly ManageAppSettings manageAppSettings;
    public GetOnboardingStatus(ManageAppSettings manageAppSettings)
    {
        this.manageAppSettings = manageAppSettings;
    }

    public async Task<Response> Get()
    {
        var viewedWelcome = await manageAppSettings.GetBoolean("ViewedWelcome") ?? false;
        if (viewedWelcome == false) return new Response() { Destination = OnboardingDestination.Welcome };

        var acceptedTerms = await manageAppSettings.GetDate("AcceptedTerms");
        if (acceptedTerms == null) return new Response() { Destination = OnboardingDestination.Terms };

        var viewedFirstImport = await manageAppSettings.GetBoolean("ViewedImportSuggestions") ?? false;
        if (viewedFirstImport == false)
        {
            var paths = new List<string>();
            // A failure while probing folders or the registry is logged and treated as no
            // suggestions, so onboarding carries on to the next step.
            try
            {
                paths = await GetImportSuggestions();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Failed to get suggestions");
            }
            if (paths.Any()) return new Response() { Destination = OnboardingDestination.InitialFolders, ImportSuggestions = paths };
            // With nothing to suggest, the step is marked done here so later calls skip the folder
            // probe.
            await manageAppSettings.WriteBoolean("ViewedImportSuggestions", true);
        }

        var lastAd = await manageAppSettings.GetLastAdDisplay();
        // Before any ad was shown, the install date is used instead, so the first ad waits until
        // 24 hours after install.
        if (lastAd == null) lastAd = await manageAppSettings.GetInstallDate();

        // show an ad once every 24 hours
        if ((DateTime.UtcNow - lastAd.Value).TotalHours >= 24)
            return new Response() { Destination = OnboardingDestination.Ad };

        return new Response() { Destination = OnboardingDestination.Done };
    }

    private async Task<List<string>> GetImportSuggestions()
    {
        // Paths are uppercased and stripped of a trailing backslash before being added, so the set
        // merges candidates that differ only in case or in that final separator.
        var paths = new HashSet<string>();

        var sagaCPath = @"C:\SAGA C.3.0\e-Factura\".ToUpper().TrimEnd('\\');
        paths.Add(sagaCPath);

        var sagaPsPath = @"C:\SAGA PS.3.0\e-Factura\".ToUpper().TrimEnd('\\');
        paths.Add(sagaPsPath);

        var sagaSlcKeyPath = Registry.GetValue("HKEY_CURRENT_USER\\Software\\SAGA\\SAGASLC", "CaleEFacturi", null)?.ToString()?.ToUpper().TrimEnd('\\');
        if (!string.IsNullOrWhiteSpace(sagaSlcKeyPath)) paths.Add(sagaSlcKeyPath);

        var sagaPsKeyPath = Registry.GetValue("HKEY_CURRENT_USER\\Software\\SAGA\\SAGAPS", "CaleEFacturi", null)?.ToString()?.ToUpper().TrimEnd('\\');
        if (!string.IsNullOrWhiteSpace(sagaPsKeyPath)) paths.Add(sagaPsKeyPath);

        var validPaths = new List<string>();

        foreach (var path in paths)
        {
            var dir = new DirectoryInfo(path);
            if (!dir.Exists) continue;
            if (!TryGetExactPath(path, out var exactPath))
            {
                continue;
            }
            validPaths.Add(exactPath);
        }

        return validPaths;
    }

    /// <summary>
    /// Walks from the path up to its root, asking each parent for the entry that matches the
    /// child's name to learn its stored casing. A drive root is uppercased; other roots are
    /// title-cased per segment. Example: C:\DATA\INBOX, with folders stored as Data\Inbox, gives
    /// C:\Data\Inbox. Returns false when neither a file nor a directory exists there.
    /// </summary>
    public static bool TryGetExactPath(string path, [NotNullWhen(true)] out string? exactPath)
    {
        exactPath = null;
        var dir = new DirectoryInfo(path);
        if (!File.Exists(path) && !dir.Exists)
            return false;
        List<string?> parts = new();
        var parent = dir.Parent;
        while (parent != null)
        {
            var fsi = parent.EnumerateFileSystemInfos(dir.Name).First();
            parts.Add(fsi.Name);
            dir = parent;
            parent = dir.Parent;
        }
        var rootPart = dir.FullName;
        if (rootPart.Contains(':'))
        {
            rootPart = rootPart.ToUpper();
        }
        else
        {
            var split = rootPart.Split('\\');
            rootPart = string.Join("\\", split.Select(part => CultureInfo.CurrentCulture.TextInfo.ToTitleCase(part)));
        }
        parts.Add(rootPart);
        parts.Reverse();
        exactPath = Path.Combine(parts.ToArray());
        return true;
    }

    public class Response
    {
        public OnboardingDestination Destination {
            get;
            set;
        }
        public List<string> ImportSuggestions { get; set; } = new();
    }
}
