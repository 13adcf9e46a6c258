/*
 * Turns a System.Drawing image into an OLE IPictureDisp by reaching AxHost's protected static
 * converter through a subclass.
 */
using System;

using System.Windows.Forms;
using stdole;

namespace EvbeDex.Utils
{
    public sealed class MenuIconImageConverter : AxHost
    {
        private MenuIconImageConverter() : base(null) { }
        public static IPictureDisp Convert(System.Drawing.Image image)
        {
            return (IPictureDisp)GetIPictureDispFromPicture(image);
        }
    }
}
