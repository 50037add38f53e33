/*
 * Reads an image's dimensions and scales them down, keeping the aspect ratio, to fit within a
 * maximum width and height. The result is returned as a width and height attribute string.
 */
namespace Brivivio.Foundation
{
    using System;
    using System.Drawing;
    using System.IO;

    /// <summary>
    /// xpGraphics has some methiods for image(s) manipulation
    /// </summary>
    public sealed class xpGraphics
    {
        private xpGraphics()
        {
            //Cannot have instances from this object
        }

        #region Images manager
        /// <summary>
        /// Static constructor for xpGraphics
        /// </summary>
        static xpGraphics()
        {
            syncRoot = new object();
        }

        public static void GetImageDims(string aFileName, ref float aWidth, ref float aHeight)
        {
            using (System.Drawing.Image theImage = System.Drawing.Image.FromFile(aFileName))
            {
                SizeF theSize = theImage.PhysicalDimension;
                aWidth = theSize.Width;
                aHeight = theSize.Height;
            }
        }

        public static string GetIMGDimsWithSameAspectRatio(string aFileName, float aMaxWidth, float aMaxHeight)
        {
            // Returns an empty string for a missing file or an image of zero width.
            if (!File.Exists(aFileName))
                return String.Empty;
            float aWidth = 0, aHeight = 0;
            GetImageDims(aFileName, ref aWidth, ref aHeight);
            if (aWidth > 0)
            {
                // Height is capped first, then width, so both limits hold; for example, 800x600
                // with limits 400x400 becomes 533.33x400, then 400x300.
                if (aHeight > aMaxHeight)
                {
                    aWidth = aWidth * aMaxHeight / aHeight;
                    aHeight = aMaxHeight;
                }
                if (aWidth > aMaxWidth)
                {
                    aHeight = aHeight * aMaxWidth / aWidth;
                    aWidth = aMaxWidth;
                }
                // Values are neither rounded nor formatted for any fixed culture; the current
                // culture decides the decimal separator.
                return String.Format("width={0} height={1}", aWidth, aHeight);
            }
            return String.Empty;
        }

        #region Local variables
        private static object syncRoot;
        #endregion
        #endregion
    }
}
