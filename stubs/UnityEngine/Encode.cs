// Stand-in for the game engine's image encoders (Texture2D.EncodeTo*): PNG/JPG via System.Drawing, TGA and EXR written uncompressed.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public partial class Texture2D
    {
        /// <summary>
        /// For PNG and JPG, each channel is clamped to 0..1, rounded to a byte and written into a
        /// System.Drawing bitmap, with the bottom-up pixel rows flipped into the bitmap's top-down
        /// order. TGA and EXR are laid out by hand, uncompressed.
        /// </summary>
        static byte B(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255);

        byte[] Encode(ImageFormat format, long quality = 100)
        {
            using (var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                var data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                var row = new byte[width * 4];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        var c = pixels[(height - 1 - y) * width + x];
                        row[x * 4] = B(c.b); row[x * 4 + 1] = B(c.g); row[x * 4 + 2] = B(c.r); row[x * 4 + 3] = B(c.a);
                    }
                    System.Runtime.InteropServices.Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
                bmp.UnlockBits(data);
                using (var ms = new MemoryStream())
                {
                    if (format.Equals(ImageFormat.Jpeg))
                    {
                        var codec = ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == ImageFormat.Jpeg.Guid);
                        var ps = new EncoderParameters(1) { Param = { [0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality) } };
                        bmp.Save(ms, codec, ps);
                    }
                    else bmp.Save(ms, format);
                    return ms.ToArray();
                }
            }
        }

        public byte[] EncodeToPNG() => Encode(ImageFormat.Png);
        public byte[] EncodeToJPG(int quality = 75) => Encode(ImageFormat.Jpeg, Math.Max(1, Math.Min(quality, 100)));

        public byte[] EncodeToTGA()
        {
            var o = new byte[18 + width * height * 4];
            o[2] = 2; o[12] = (byte)width; o[13] = (byte)(width >> 8); o[14] = (byte)height; o[15] = (byte)(height >> 8); o[16] = 32; o[17] = 8;
            for (int i = 0; i < pixels.Length; i++)
            {
                var c = pixels[i];
                o[18 + i * 4] = B(c.b); o[19 + i * 4] = B(c.g); o[20 + i * 4] = B(c.r); o[21 + i * 4] = B(c.a);
            }
            return o;
        }

        /// <summary>
        /// Channels are always written as 32-bit floats, and no EXRFlags are taken; UnityEngine
        /// writes 16-bit half floats unless OutputAsFloat is given.
        /// </summary>
        public byte[] EncodeToEXR()
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                void Attr(string name, string type, byte[] value)
                {
                    w.Write(Encoding.ASCII.GetBytes(name + "\0" + type + "\0")); w.Write(value.Length); w.Write(value);
                }
                byte[] Ints(params int[] v) => v.SelectMany(BitConverter.GetBytes).ToArray();
                w.Write(20000630); w.Write(2);
                var ch = new MemoryStream();
                foreach (var n in "ABGR") { ch.Write(Encoding.ASCII.GetBytes(n + "\0"), 0, 2); ch.Write(Ints(2, 0, 1, 1), 0, 16); }
                ch.WriteByte(0);
                Attr("channels", "chlist", ch.ToArray());
                Attr("compression", "compression", new byte[] { 0 });
                Attr("dataWindow", "box2i", Ints(0, 0, width - 1, height - 1));
                Attr("displayWindow", "box2i", Ints(0, 0, width - 1, height - 1));
                Attr("lineOrder", "lineOrder", new byte[] { 0 });
                Attr("pixelAspectRatio", "float", BitConverter.GetBytes(1f));
                Attr("screenWindowCenter", "v2f", new byte[8]);
                Attr("screenWindowWidth", "float", BitConverter.GetBytes(1f));
                w.Write((byte)0);
                long table = ms.Position, lineSize = 8 + width * 16;
                for (int y = 0; y < height; y++) w.Write(table + height * 8L + y * lineSize);
                for (int y = 0; y < height; y++)
                {
                    w.Write(y); w.Write(width * 16);
                    int r = (height - 1 - y) * width;
                    foreach (var k in new[] { 3, 2, 1, 0 }) for (int x = 0; x < width; x++) w.Write(pixels[r + x][k]);
                }
                w.Flush();
                return ms.ToArray();
            }
        }
    }
}
