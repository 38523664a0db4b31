/*
 * Holds the command-line options, which CommandLineParser fills in from switches such as --apiPort
 * and --dev. Every option is optional: the nullable ints stay null when absent, and IsDev is false
 * unless the switch is given. Program strips surrounding quotes from the three path options after
 * parsing.
 */
using CommandLine;

namespace Seldalia.InspectorApi;

public class AppArguments
{
    [Option("apiPort", Required = false, HelpText = "Port number")]
    public int? ApiPort { get; set; }
    [Option("parentPid", Required = false, HelpText = "PID of the parent process")]
    public int? ParentPid { get; set; }
    [Option("dev", Required = false, HelpText = "Is in dev mode")]
    public bool IsDev { get; set; }
    [Option("applicationName", Required = false, HelpText = "This is here just to allow EF core migrations to build the host")]
    public string? ApplicationName { get; set; }
    [Option("jreDir", Required = false)]
    public string? JreDir { get; set; }
    [Option("pdfRendererPath", Required = false)]
    public string? PdfRendererPath { get; set; }
    [Option("jasperDir", Required = false)]
    public string? JasperDir { get; set; }
}
