namespace Jalsalix.Utility
{
    /// <summary>
    /// Downloads and caches images (implemented by ImageManager).
    /// </summary>
    public interface IImageManager
    {
        string SaveImageFromURL(string imageURL);
    }
}
