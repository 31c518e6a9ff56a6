using System.Drawing;
using System.Windows.Forms;
using stdole;

namespace Jalsalix.Utility
{
    /// <summary>
    /// Converts .NET images to OLE IPictureDisp objects.
    /// </summary>
    public class PictureConverter : AxHost
    {
        /// <summary>
        /// Magical constructor needs to call base constructor with any ActiveX control
        /// </summary>
        private PictureConverter() : base(string.Empty)
        {
        }

        /// <summary>
        /// Converts from Image to IPictureDisp
        /// </summary>
        public static IPictureDisp ImageToPictureDisp(Image image)
        {
            return (IPictureDisp)PictureConverter.GetIPictureDispFromPicture(image);
        }

        /// <summary>
        /// Converts a .NET image filename to an OLE IPictureDisp object
        /// </summary>
        public static IPictureDisp FileToPictureDisp(string fileName)
        {   
            // Image.FromFile keeps the file locked until the image is disposed; the picture holds
            // its own copy of the bitmap.
            using (Image image = Image.FromFile(fileName))
            {
                return PictureConverter.ImageToPictureDisp(image);
            }
        }
    }
}
