// Stand-in for the Patagames.Ocr SDK, which no package registry here serves: only the members
// that Quidic calls, doing real OCR through Debian's tesseract (libtesseract.so.5, C API).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using Patagames.Ocr.Enums;

namespace Patagames.Ocr.Enums
{
    public enum Languages
    {
        English,
    }
}

namespace Patagames.Ocr
{
    public class OcrApi : IDisposable
    {
        private const string Tesseract = "libtesseract.so.5";
        [DllImport(Tesseract)] private static extern IntPtr TessBaseAPICreate();
        [DllImport(Tesseract)] private static extern int TessBaseAPIInit3(IntPtr handle, string datapath, string language);
        [DllImport(Tesseract)] private static extern void TessBaseAPISetImage(IntPtr handle, IntPtr imagedata, int width, int height, int bytesPerPixel, int bytesPerLine);
        [DllImport(Tesseract)] private static extern IntPtr TessBaseAPIGetUTF8Text(IntPtr handle);
        [DllImport(Tesseract)] private static extern void TessDeleteText(IntPtr text);
        [DllImport(Tesseract)] private static extern void TessBaseAPIDelete(IntPtr handle);

        private IntPtr handle;

        private OcrApi()
        {
            handle = TessBaseAPICreate();
        }

        public static OcrApi Create()
        {
            return new OcrApi();
        }

        /// <summary>
        /// The language argument reaches only the error message: this stub always loads tesseract's
        /// English data, whereas the SDK's Init loads the data for the language it is given.
        /// </summary>
        public void Init(Languages language)
        {
            // tesseract names its English data "eng".
            if (TessBaseAPIInit3(handle, null, "eng") != 0)
            {
                throw new InvalidOperationException("tesseract could not load the language data for " + language + ".");
            }
        }

        public string GetTextFromImage(Bitmap image)
        {
            // LockBits hands over the pixels as 32bpp whatever the bitmap's own format.
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            IntPtr text = IntPtr.Zero;
            try
            {
                TessBaseAPISetImage(handle, data.Scan0, data.Width, data.Height, 4, data.Stride);
                text = TessBaseAPIGetUTF8Text(handle);
                if (text == IntPtr.Zero)
                {
                    return null;
                }
                int length = 0;
                while (Marshal.ReadByte(text, length) != 0)
                {
                    length++;
                }
                byte[] bytes = new byte[length];
                Marshal.Copy(text, bytes, 0, length);
                return Encoding.UTF8.GetString(bytes);
            }
            finally
            {
                if (text != IntPtr.Zero)
                {
                    TessDeleteText(text);
                }
                image.UnlockBits(data);
            }
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
            {
                TessBaseAPIDelete(handle);
                handle = IntPtr.Zero;
            }
        }
    }
}
