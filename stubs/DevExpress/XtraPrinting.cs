// Plain stand-in for the DevExpress reporting toolkit's printing system: the rendered document
// (a list of text and image bricks), field editing, and a small PDF writer for PDF export.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace DevExpress.XtraPrinting
{
    /// <summary>
    /// 文档中的一块：文字或图片（图片路径）
    /// </summary>
    public class Brick
    {
        public object BrickOwner { get; set; }
        public string Text { get; set; }
        public string ImagePath { get; set; }
        public bool Editable { get; set; }
    }

    public class EditingField
    {
        public Brick Brick { get; set; }
    }

    public class EditingFieldEventArgs : EventArgs
    {
        public EditingField EditingField { get; set; }
    }

    public class Document
    {
        public int AutoFitToPagesWidth { get; set; }
        public List<Brick> Bricks { get; } = new List<Brick>();

        public void Save(string path)
        {
            new XElement("Document", Bricks.Select(b => new XElement("Brick",
                new XAttribute("Text", b.Text ?? ""), new XAttribute("ImagePath", b.ImagePath ?? "")))).Save(path);
        }

        /// <summary>
        /// 读取已保存的文档，所有块只读
        /// </summary>
        public static Document Load(string path)
        {
            var document = new Document();
            document.Bricks.AddRange(XElement.Load(path).Elements("Brick").Select(e => new Brick
            {
                Text = (string)e.Attribute("Text"),
                ImagePath = ((string)e.Attribute("ImagePath")).Length == 0 ? null : (string)e.Attribute("ImagePath")
            }));
            return document;
        }
    }

    public class PrintingSystem
    {
        public event EventHandler<EditingFieldEventArgs> EditingFieldChanged;

        public Document Document { get; } = new Document();

        /// <summary>
        /// 预览中修改可编辑块的文字，并触发 EditingFieldChanged
        /// </summary>
        public void ChangeEditingField(Brick brick, string text)
        {
            if (!brick.Editable)
            {
                return;
            }
            brick.Text = text;
            EditingFieldChanged?.Invoke(this, new EditingFieldEventArgs { EditingField = new EditingField { Brick = brick } });
        }
    }

    /// <summary>
    /// Only Low and Highest exist here; the DevExpress enum also has Lowest, Medium and High.
    /// </summary>
    public enum PdfJpegImageQuality
    {
        Low = 25,
        Highest = 100
    }

    public class PdfDocumentOptions
    {
        public string Application { get; set; }
        public string Author { get; set; }
        public string Keywords { get; set; }
        public string Subject { get; set; }
        public string Title { get; set; }
    }

    public class PdfExportOptions
    {
        public bool Compressed { get; set; }
        public PdfJpegImageQuality ImageQuality { get; set; } = PdfJpegImageQuality.Highest;
        /// <summary>
        /// 不嵌入的字体；本写入器从不嵌入字体，文字使用阅读器自带的 STSong-Light
        /// </summary>
        public string NeverEmbeddedFonts { get; set; }
        public PdfDocumentOptions DocumentOptions { get; } = new PdfDocumentOptions();
    }

    public class ExportOptions
    {
        public PdfExportOptions Pdf { get; } = new PdfExportOptions();
    }

    /// <summary>
    /// A4 单栏 PDF：文字逐行，图片按 JPEG 质量重新编码
    /// </summary>
    internal static class PdfWriter
    {
        private const float Width = 595, Height = 842, Margin = 50, LineHeight = 16, ImageWidth = 240;

        /// <summary>
        /// Unlike the toolkit's PDF export, which places controls at their layout positions, this
        /// lays out bricks top-down in one column. Each text line takes 16 points, and a line that
        /// would go below the bottom margin starts a new A4 page. Each image is scaled to 240
        /// points wide, so an 800×600 image is 240*600/800 = 180 points tall.
        /// </summary>
        public static void Write(Document document, PdfExportOptions options, string path)
        {
            var objects = new List<byte[]>();
            var pages = new List<int>();
            var content = new StringBuilder();
            var images = new List<int>();
            float y = Height - Margin;
            Action newPage = () =>
            {
                var resources = string.Join(" ", images.Select(i => "/Im" + i + " " + i + " 0 R"));
                objects.Add(Stream("", Encoding.ASCII.GetBytes(content.ToString()), options.Compressed));
                objects.Add(Encoding.ASCII.GetBytes("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> /XObject << "
                    + resources + " >> >> /Contents " + objects.Count + " 0 R >>"));
                pages.Add(objects.Count);
                content.Clear();
                images.Clear();
                y = Height - Margin;
            };
            objects.Add(null);
            objects.Add(null);
            objects.Add(Encoding.ASCII.GetBytes("<< /Type /Font /Subtype /Type0 /BaseFont /STSong-Light /Encoding /UniGB-UCS2-H /DescendantFonts [4 0 R] >>"));
            objects.Add(Encoding.ASCII.GetBytes("<< /Type /Font /Subtype /CIDFontType0 /BaseFont /STSong-Light /CIDSystemInfo << /Registry (Adobe) /Ordering (GB1) /Supplement 2 >> /FontDescriptor 5 0 R >>"));
            objects.Add(Encoding.ASCII.GetBytes("<< /Type /FontDescriptor /FontName /STSong-Light /Flags 6 /FontBBox [-25 -254 1000 880] /ItalicAngle 0 /Ascent 880 /Descent -120 /CapHeight 880 /StemV 93 >>"));
            foreach (var brick in document.Bricks)
            {
                if (brick.ImagePath == null)
                {
                    foreach (var line in (brick.Text ?? "").Split('\n'))
                    {
                        if (y < Margin + LineHeight) newPage();
                        y -= LineHeight;
                        content.AppendFormat(CultureInfo.InvariantCulture, "BT /F1 12 Tf {0} {1} Td {2} Tj ET\n", Margin, y, Hex(line.TrimEnd('\r'), false));
                    }
                }
                else if (File.Exists(brick.ImagePath))
                {
                    using (var image = Image.FromFile(brick.ImagePath))
                    using (var jpeg = new MemoryStream())
                    {
                        var encoder = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                        var parameters = new EncoderParameters(1);
                        parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)options.ImageQuality);
                        image.Save(jpeg, encoder, parameters);
                        float height = ImageWidth * image.Height / image.Width;
                        if (y - height < Margin) newPage();
                        y -= height;
                        objects.Add(Stream(string.Format("/Type /XObject /Subtype /Image /Width {0} /Height {1} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode ",
                            image.Width, image.Height), jpeg.ToArray(), false));
                        images.Add(objects.Count);
                        content.AppendFormat(CultureInfo.InvariantCulture, "q {0} 0 0 {1} {2} {3} cm /Im{4} Do Q\n", ImageWidth, height, Margin, y, objects.Count);
                    }
                }
            }
            newPage();
            var info = options.DocumentOptions;
            objects.Add(Encoding.ASCII.GetBytes("<< /Title " + Hex(info.Title, true) + " /Author " + Hex(info.Author, true) + " /Subject " + Hex(info.Subject, true)
                + " /Keywords " + Hex(info.Keywords, true) + " /Creator " + Hex(info.Application, true) + " >>"));
            objects[0] = Encoding.ASCII.GetBytes("<< /Type /Catalog /Pages 2 0 R >>");
            objects[1] = Encoding.ASCII.GetBytes("<< /Type /Pages /Kids [" + string.Join(" ", pages.Select(p => p + " 0 R")) + "] /Count " + pages.Count + " >>");

            using (var output = new MemoryStream())
            {
                Action<string> write = text => { var bytes = Encoding.ASCII.GetBytes(text); output.Write(bytes, 0, bytes.Length); };
                write("%PDF-1.4\n");
                var offsets = new List<long>();
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(output.Position);
                    write((i + 1) + " 0 obj\n");
                    output.Write(objects[i], 0, objects[i].Length);
                    write("\nendobj\n");
                }
                long xref = output.Position;
                write("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                offsets.ForEach(o => write(o.ToString("D10") + " 00000 n \n"));
                write("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R /Info " + objects.Count + " 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                File.WriteAllBytes(path, output.ToArray());
            }
        }

        /// <summary>
        /// UTF-16BE 十六进制串；文档信息串带 BOM
        /// </summary>
        private static string Hex(string text, bool bom)
        {
            var bytes = Encoding.BigEndianUnicode.GetBytes(text ?? "");
            return "<" + (bom ? "FEFF" : "") + BitConverter.ToString(bytes).Replace("-", "") + ">";
        }

        private static byte[] Stream(string dictionary, byte[] data, bool compressed)
        {
            if (compressed)
            {
                data = Deflate(data);
                dictionary += "/Filter /FlateDecode ";
            }
            var head = Encoding.ASCII.GetBytes("<< " + dictionary + "/Length " + data.Length + " >>\nstream\n");
            var tail = Encoding.ASCII.GetBytes("\nendstream");
            return head.Concat(data).Concat(tail).ToArray();
        }

        /// <summary>
        /// zlib 格式：头、deflate 数据、Adler-32
        /// </summary>
        private static byte[] Deflate(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                output.WriteByte(0x78);
                output.WriteByte(0x9C);
                using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                {
                    deflate.Write(data, 0, data.Length);
                }
                uint a = 1, b = 0;
                foreach (var value in data)
                {
                    a = (a + value) % 65521;
                    b = (b + a) % 65521;
                }
                var adler = (b << 16) | a;
                output.Write(new[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
                return output.ToArray();
            }
        }
    }
}
