// Stand-in for the BarcodeLib library (not served by NuGet): only the members that
// syrevik.generator calls. Encoding and drawing are handed on to ZXing.Net.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZXing;
using ZXing.Common;

namespace BarcodeLib
{
    public enum TYPE { EAN13 }

    public enum SaveTypes { JPG }

    public class Barcode
    {
        private Bitmap _image;

        public bool IncludeLabel { get; set; }

        public Image Encode(TYPE type, string data, int width, int height)
        {
            BarcodeWriter writer = new BarcodeWriter
            {
                Format = BarcodeFormat.EAN_13,
                Options = new EncodingOptions { Width = width, Height = height, PureBarcode = !IncludeLabel }
            };
            _image = writer.Write(data);
            return _image;
        }

        public void SaveImage(string filename, SaveTypes type)
        {
            MemoryStream ms = new MemoryStream();
            _image.Save(ms, ImageFormat.Jpeg);
            byte[] jpeg = ms.ToArray();
            // libgdiplus leaves the JFIF density unit at 0: set it to 96 dots per inch
            if (jpeg.Length > 18 && jpeg[2] == 0xFF && jpeg[3] == 0xE0 && jpeg[6] == 'J' && jpeg[7] == 'F')
            {
                jpeg[13] = 1;
                jpeg[14] = jpeg[16] = 0;
                jpeg[15] = jpeg[17] = 96;
            }
            File.WriteAllBytes(filename, jpeg);
        }
    }
}
