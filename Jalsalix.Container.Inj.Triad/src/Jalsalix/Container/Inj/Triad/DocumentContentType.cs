/*
 * Names the two document content formats in use: HTML and RTF.
 */
namespace Jalsalix.Container.Inj.Triad
{
    public enum DocumentContentType
    {
        HTML,
        RTF
    }
}
