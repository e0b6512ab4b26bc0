using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;

namespace HeadshotsImporter
{
    public static class Utils
    {
        /// <summary>
        /// The loaded event with the given ID, or null
        /// </summary>
        public static EventInfo GetEvent(int nEventID)
        {
            return EventInfo.FindEventFromList(nEventID, Globals.LstEvents);
        }

        /// <summary>
        /// Replaces accented letters with their plain letters, e.g. "José" gives "Jose"
        /// </summary>
        public static string ConvertAccentedChars(string strText)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in strText.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// A new image of the given size; with bKeepAspect it is scaled to fit inside the box
        /// with the source's aspect ratio kept
        /// </summary>
        public static Image ResizeImage(Image objImage, int nWidth, int nHeight, bool bKeepAspect)
        {
            if (bKeepAspect)
            {
                double dScale = Math.Min((double)nWidth / objImage.Width, (double)nHeight / objImage.Height);
                nWidth = Math.Max(1, (int)Math.Round(objImage.Width * dScale));
                nHeight = Math.Max(1, (int)Math.Round(objImage.Height * dScale));
            }

            Bitmap objResized = new Bitmap(nWidth, nHeight);
            using (Graphics g = Graphics.FromImage(objResized))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(objImage, 0, 0, nWidth, nHeight);
            }
            return objResized;
        }
    }
}
