/*
 * Turns a user-supplied source string into a PackageSource. It first looks for a configured source
 * whose URL or name matches, ignoring case. If none matches, it treats the string as an absolute
 * URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NuGet.Configuration;

namespace Desktop.Triad.Bams;

internal static class PackageSourceProviderExtensions
{
    public static PackageSource ResolveSource(IEnumerable<PackageSource> availableSources, string source)
    {
        var resolvedSource = availableSources
            .FirstOrDefault(f => f.Source.Equals(source, StringComparison.OrdinalIgnoreCase) ||
                                 f.Name.Equals(source, StringComparison.OrdinalIgnoreCase));
        // An unmatched string must parse as an absolute URI, such as a full https URL. A bare word
        // such as "feed" throws InvalidOperationException.
        if (resolvedSource == null)
        {
            ValidateSource(source);
            return new PackageSource(source);
        }
        return resolvedSource;

    }

    public static void ValidateSource(string source)
    {
        if (!Uri.TryCreate(source, UriKind.Absolute, out _))
        {
            throw new InvalidOperationException();
        }
    }
}
