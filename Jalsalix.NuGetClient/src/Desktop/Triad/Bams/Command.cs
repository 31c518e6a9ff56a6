/*
 * Abstract base for package commands that share a Context, a NuGet-facing logger and a list of
 * package source strings, with each subclass supplying ExecAsync. The constructor wraps the
 * caller's logger in an adapter, so NuGet APIs receive the NuGet.Common.ILogger they expect.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Common;
using NuGet.Configuration;
using NuGet.PackageManagement;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.ProjectManagement;
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using Jalsalix.Utility;
using ILogger = NuGet.Common.ILogger;

namespace Desktop.Triad.Bams;

internal abstract class Command : ICommand
{
    private readonly List<string> _sources = new();

    protected Command(Context context, Jalsalix.Utility.ILogger logger)
    {
        Context = context;
        Logger = new JalsalixLoggerAdapter(logger);
    }

    /// <summary>
    /// Exposes the backing list itself, so callers add sources to it, including through collection
    /// initializers, and cannot replace the list.
    /// </summary>
    public ICollection<string> Source => _sources;

    protected Context Context { get; }

    public ILogger Logger { get; }

    public abstract Task ExecAsync(CancellationToken token);
}
