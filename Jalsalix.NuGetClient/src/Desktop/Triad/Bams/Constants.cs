/*
 * Holds the user-agent product string that Context.Init hands to NuGet's user-agent builder.
 */
namespace Desktop.Triad.Bams;

internal static class Constants
{
    public static readonly string UserAgent = "FABRIKAM";
}
