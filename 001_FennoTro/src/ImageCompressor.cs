/*
 * Loads an image file and scales it down so neither side exceeds a configured maximum. The result
 * is returned either as an Image or as a Base64 string of its JPEG encoding. compressImageToString
 * runs the load-and-resize path, then the JPEG encoder, and disposes the intermediate image. The
 * size limit comes from Image/maxSize in the config and defaults to 400.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;


using EVVOVANTools;


namespace FennoTro
{
    public class ImageCompressor
    {

        protected static int maxImageSize = 400;
        private static ImageCodecInfo getEncoderInfo(String mimeType)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            for (int j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            // Returns null when no installed encoder reports this MIME type.
            return null;
        }

        protected static Image resizeImage(Image image)
        {
            int imageMaxSize = EVVOVANTools.Config.get("Image", "maxSize", maxImageSize);

            // Both sides must be strictly below the limit to skip resizing; e.g. 400x300 with
            // limit 400 is still copied, at ratio 1, to a new 400x300 bitmap.
            if (image.Width < imageMaxSize && image.Height < imageMaxSize)
            {
                return image;
            }

            EVVOVANTools.Debug.writeLine("MaxSize of Compressed Image (w or h): " + imageMaxSize,
                EVVOVANTools.ErrorLevel.verbose);

            double ratio;

            // The longer side is divided down to the limit; e.g. 1600x1200 with limit 400 gives
            // ratio 4 and 400x300, and the int casts drop any fraction.
            if (image.Width > image.Height)
            {
                ratio = (double)image.Width / (double)imageMaxSize;
            }
            else
            {
                ratio = (double)image.Height / (double)imageMaxSize;
            }

            Size size = new System.Drawing.Size((int)(image.Width / ratio),
                (int)(image.Height / ratio));

            EVVOVANTools.Debug.writeLine("Compressed Image Dimentions: " + size.Width + " x " + size.Height,
                EVVOVANTools.ErrorLevel.verbose);

            // Returns a new Bitmap that is separate from the source image, which performCompress
            // then disposes.
            return new Bitmap(image, size);
        }

        public static String compressImageToString(String filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            return compressImageToString(fileInfo);
        }

        public static String compressImageToString(FileInfo fileInfo)
        {
            // Disposing here frees the image once the encoded string has been produced.
            using (Image image = compressImageToImage(fileInfo))
            {
                return stringEncodeImage(image);
            }
        }

        protected static Image performCompress(FileInfo fileInfo)
        {
            Image im = Image.FromFile(fileInfo.FullName);

            EVVOVANTools.Debug.writeLine("Start Compress Image: " + fileInfo.FullName,
                       EVVOVANTools.ErrorLevel.verbose);

            EVVOVANTools.Debug.writeLine("Uncompressed Image Dimentions: "
                + im.Width + " x " + im.Height,
                EVVOVANTools.ErrorLevel.verbose);

            EVVOVANTools.Debug.writeLine("Umcompressed Image File Size: "
                + (fileInfo.Length / 1024) + "KByte",
                EVVOVANTools.ErrorLevel.verbose);

            // A resized copy is new, so the loaded image is released here.
            Image resized = resizeImage(im);
            if (resized != im) im.Dispose();
            return resized;
        }

        protected static String stringEncodeImage(Image image)
        {
            EncoderParameters qParams = new EncoderParameters(2);
            // Quality 100 and a colour-depth value of 8 are passed to the JPEG encoder.
            qParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)100);
            qParams.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, (long)8);

            ImageCodecInfo ici = getEncoderInfo("image/jpeg");

            MemoryStream ms = new MemoryStream();
            // The stream starts empty, so the difference between the positions before and after
            // Save is the encoded size shown in the log.
            long pointer1 = ms.Position;
            image.Save(ms, ici, qParams);
            long pointer2 = ms.Position;

            EVVOVANTools.Debug.writeLine("Compressed Image File Size: " + ((pointer2 - pointer1) / 1024) + "KByte",
                EVVOVANTools.ErrorLevel.verbose);

            byte[] buf = ms.ToArray();

            // The whole buffer is Base64-encoded, so the string is about four thirds of the
            // encoded byte count.
            return Convert.ToBase64String(buf);
        }

        /// <summary>
        /// The caller owns and must dispose the result; when no resize was needed it is the image
        /// from Image.FromFile, which keeps the file open until disposed.
        /// </summary>
        public static Image compressImageToImage(FileInfo fileInfo)
        {
            return performCompress(fileInfo);
        } 
    }
}
