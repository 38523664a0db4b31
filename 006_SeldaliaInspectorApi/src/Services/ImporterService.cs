/*
 * Declares the import job statuses and onboarding destinations, both numbered implicitly from
 * zero.
 */
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Threading.Channels;
using Seldalia.Envoice;
using Seldalia.InspectorApi.Data;
using Flurl.Http;
using Microsoft.Data.Sqlite;
using Dapper;
using PdfSharp.Pdf;

namespace Seldalia.InspectorApi.Services;

/// <summary>
/// Where export has one running state, import splits its work into collecting files and merging.
/// </summary>
public enum ImporterJobStatus
{
    Queued,
    CollectingFiles,
    Merging,
    Faulted,
    Complete,
    Canceled
}

public enum OnboardingDestination
{
    Welcome,
    Terms,
    InitialFolders,
    Ad,
    Done
}
