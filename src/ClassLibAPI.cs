using System.Drawing;
using System.Drawing.Drawing2D;

namespace WebService_mPOS
{
    public class ClassLibAPI
    {
        /// <summary>
        /// A copy of the image scaled to iWidth x iHeight (the aspect ratio is not kept).
        /// </summary>
        public static Bitmap ResizeImage(Bitmap image, int iWidth, int iHeight)
        {
            Bitmap resizedImage = new Bitmap(iWidth, iHeight);
            using (Graphics graphics = Graphics.FromImage(resizedImage))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, 0, 0, iWidth, iHeight);
            }
            return resizedImage;
        }
    }
}
