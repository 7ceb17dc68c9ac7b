/*
 * Picks the image shown for a header value in a WPF binding. Convert checks the string for a
 * backslash, and in either case loads Resources\folder.jpg from the directory the assembly was
 * loaded from, which _InstallPath finds. The conversion is one-way, since ConvertBack throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FamilyManager2020v2
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class HeaderToImageConverter : IValueConverter
    {
        /// <summary>
        /// Shared instance, so bindings and code can reuse one converter instead of constructing
        /// their own.
        /// </summary>
        public static HeaderToImageConverter Instance = new HeaderToImageConverter();
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a string; a backslash path and a plain name both lead to the same
            // folder image.
            if ((value as string).Contains(@"\"))
            {
                var uri = new Uri(_InstallPath() + "\\Resources\\folder.jpg");
                var bitmap = new BitmapImage(uri);
                return bitmap;
            }
            else
            {
                var uri = new Uri(_InstallPath() + "\\Resources\\folder.jpg");
                var bitmap = new BitmapImage(uri);
                return bitmap;
            }
        }

        private string _InstallPath()
        {
            string installPath = "";
            installPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);

            // replace the string representation of the URI
            if (installPath.StartsWith(@"file:\"))
                installPath = installPath.Substring(@"file:\".Length);
            return installPath;
        }
        private ImageSource BmpImageSourceFromFile(string sSrcFile)
        {
            // Opens the file read-only with no sharing and returns the first frame decoded as BMP.
            Stream iconStreamSrc = File.Open(sSrcFile, FileMode.Open, FileAccess.Read, FileShare.None);

            BmpBitmapDecoder iconBmpDec = new BmpBitmapDecoder(iconStreamSrc, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            return iconBmpDec.Frames[0];


        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any attempt to convert an image back to a header throws.
            throw new NotSupportedException("Cannot convert back");
        }

        #endregion
    }
}
