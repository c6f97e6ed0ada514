using System.Windows.Media;

namespace Zendedex.ImageDifference
{
    //This class is to wrap both WPF and WinForms classes for these formats.
    public class FormatConversion
    {
        /// <summary>
        /// Media formats are used on the WPF side and drawing formats on the System.Drawing side;
        /// each pair must describe the same pixel layout for raw copies to stay correct.
        /// </summary>
        public PixelFormat InputMediaFormat { get; set; }
        public PixelFormat OutputMediaFormat { get; set; }


        public System.Drawing.Imaging.PixelFormat InputDrawingFormat { get; set; }
        public System.Drawing.Imaging.PixelFormat OutputDrawingFormat { get; set; }

        public FormatConversion()
        {
        }
    }
}
