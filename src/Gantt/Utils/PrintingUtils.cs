/*
 * Turns a WriteableBitmap's pixel array into one in-memory byte buffer: a fixed 54-byte header
 * holding the total size, width and height, followed by every pixel row by row. Multi-byte header
 * fields are written least significant byte first using shifts, and each pixel takes four bytes.
 */
using System.IO;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    /// <summary>
    /// Provides printing utilities
    /// </summary>
    public class PrintingUtils
    {
        /// <summary>
        /// bitmap.Pixels holds one int per pixel in row-major order, so pixel (x, y) is read at
        /// index width * y + x.
        /// </summary>
        internal static byte[] GetBuffer(System.Windows.Media.Imaging.WriteableBitmap bitmap)
        {
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;

            MemoryStream toExcel = new MemoryStream();

            toExcel.WriteByte((byte)66);
            toExcel.WriteByte((byte)77);

            // Size is the header plus four bytes per pixel; for a 2 x 1 bitmap, 2 * 4 + 54 = 62,
            // written below as 62, 0, 0, 0.
            long file_size = (bitmap.Pixels.Length * 4) + 54;

            // Each shift by 8, 16 and 24 brings the next byte down, and the byte cast keeps only
            // its low eight bits.
            toExcel.WriteByte((byte)file_size);
            toExcel.WriteByte((byte)(file_size >> 8));
            toExcel.WriteByte((byte)(file_size >> 16));
            toExcel.WriteByte((byte)(file_size >> 24));
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            // The value 54 written here equals the header length counted by these writes.
            toExcel.WriteByte((byte)54);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)40);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            // Width and height use the same four-byte, low-byte-first layout as the size.
            toExcel.WriteByte((byte)width);
            toExcel.WriteByte((byte)(width >> 8));
            toExcel.WriteByte((byte)(width >> 16));
            toExcel.WriteByte((byte)(width >> 24));
            toExcel.WriteByte((byte)height);
            toExcel.WriteByte((byte)(height >> 8));
            toExcel.WriteByte((byte)(height >> 16));
            toExcel.WriteByte((byte)(height >> 24));
            toExcel.WriteByte((byte)1);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)32);
            toExcel.WriteByte((byte)0);
            // Zero bytes pad the header until it reaches 54 bytes in total.
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            toExcel.WriteByte((byte)0);
            // Rows go out from the last row to the first, so the buffer holds the image bottom-up.
            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                {
                    int color = bitmap.Pixels[width * y + x];
                    // Stores the low three bytes of the pixel low byte first and a zero in place
                    // of the top byte; 0xFF112233 becomes 0x33, 0x22, 0x11, 0x00.
                    toExcel.WriteByte((byte)(color & 0xff));
                    toExcel.WriteByte((byte)((color >> 8) & 0xff));
                    toExcel.WriteByte((byte)((color >> 16) & 0xff));
                    toExcel.WriteByte((byte)0);
                }
            }

            return toExcel.ToArray();
        }
    }
}
