// Plain stand-in for the DevExpress reporting toolkit's report engine (XtraReport and its
// controls, the printing system, PDF export): the toolkit is not served. A report is a flat list
// of labels and picture boxes; CreateDocument renders each into a brick of the printing system's
// document, and layouts and documents are plain XML of this stand-in's own.
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.XtraPrinting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Xml.Linq;

namespace DevExpress.DataAccess.ObjectBinding
{
    /// <summary>
    /// 对象数据源：控件绑定到其 DataSource 对象的属性
    /// </summary>
    public class ObjectDataSource
    {
        public string Name { get; set; }
        public object DataSource { get; set; }
    }
}

namespace DevExpress.XtraReports.UI
{
    public class XRBinding
    {
        /// <summary>
        /// Unlike the toolkit's XRBinding, which is built from the control property to bind plus
        /// the source and member, this one names no property. CreateDocument uses a label's first
        /// binding as its text and any other control's first binding as image paths.
        /// </summary>
        public XRBinding(object dataSource, string dataMember)
        {
            DataSource = dataSource;
            DataMember = dataMember;
        }

        public object DataSource { get; set; }

        /// <summary>
        /// 属性名；“ImageList.Path”这样的路径逐级取值，遇到集合时取其每一项
        /// </summary>
        public string DataMember { get; set; }

        internal IEnumerable<object> GetValues()
        {
            IEnumerable<object> values = new[] { (DataSource as ObjectDataSource)?.DataSource ?? DataSource };
            foreach (var name in DataMember.Split('.'))
            {
                values = values.Where(v => v != null)
                    .Select(v => v.GetType().GetProperty(name)?.GetValue(v))
                    .SelectMany(v => v is IEnumerable items && !(v is string) ? items.Cast<object>() : new[] { v });
            }
            return values.ToList();
        }
    }

    public class EditOptions
    {
        public bool Enabled { get; set; }
        public string ID { get; set; }
    }

    public abstract class XRControl
    {
        public string Name { get; set; }
        public List<XRBinding> DataBindings { get; } = new List<XRBinding>();
    }

    public class XRLabel : XRControl
    {
        public string Text { get; set; }
        public Font Font { get; set; } = new Font("宋体", 10f);
        public EditOptions EditOptions { get; } = new EditOptions();
    }

    /// <summary>
    /// 图片框：绑定值是图片路径，每个值一张图
    /// </summary>
    public class XRPictureBox : XRControl
    {
    }

    public class XtraReport
    {
        public event PrintEventHandler BeforePrint;

        /// <summary>
        /// Holds labels and picture boxes directly, whereas in the toolkit a report's Controls are
        /// its bands, which in turn hold the controls.
        /// </summary>
        public List<XRControl> Controls { get; } = new List<XRControl>();
        public List<object> ComponentStorage { get; } = new List<object>();
        public PrintingSystem PrintingSystem { get; } = new PrintingSystem();
        public ExportOptions ExportOptions { get; } = new ExportOptions();

        public List<T> AllControls<T>() where T : XRControl
        {
            return Controls.OfType<T>().ToList();
        }

        /// <summary>
        /// 先触发 BeforePrint，再把每个控件生成为文档中的块
        /// </summary>
        public void CreateDocument()
        {
            BeforePrint?.Invoke(this, new PrintEventArgs());
            var bricks = PrintingSystem.Document.Bricks;
            bricks.Clear();
            foreach (var control in Controls)
            {
                var values = control.DataBindings.Count > 0 ? control.DataBindings[0].GetValues() : null;
                if (control is XRLabel label)
                {
                    var text = values == null ? label.Text : values.FirstOrDefault()?.ToString();
                    bricks.Add(new Brick { BrickOwner = label, Text = text, Editable = label.EditOptions.Enabled });
                }
                else
                {
                    bricks.AddRange((values ?? new object[0]).Where(v => v != null).Select(v => new Brick { BrickOwner = control, ImagePath = v.ToString() }));
                }
            }
        }

        public void ExportToPdf(string path)
        {
            if (PrintingSystem.Document.Bricks.Count == 0)
            {
                CreateDocument();
            }
            PdfWriter.Write(PrintingSystem.Document, ExportOptions.Pdf, path);
        }

        public void SaveLayoutToXml(string path)
        {
            var root = new XElement("XtraReport",
                ComponentStorage.OfType<ObjectDataSource>().Select(s => new XElement("ObjectDataSource", new XAttribute("Name", s.Name ?? ""))),
                Controls.Select(c =>
                {
                    var element = new XElement(c.GetType().Name, new XAttribute("Name", c.Name ?? ""),
                        c.DataBindings.Select(b => new XElement("Binding",
                            new XAttribute("DataSource", (b.DataSource as ObjectDataSource)?.Name ?? ""),
                            new XAttribute("DataMember", b.DataMember))));
                    if (c is XRLabel label)
                    {
                        element.Add(new XAttribute("Text", label.Text ?? ""), new XAttribute("FontName", label.Font.Name),
                            new XAttribute("FontSize", label.Font.Size), new XAttribute("FontStyle", label.Font.Style));
                    }
                    return element;
                }));
            root.Save(path);
        }

        /// <summary>
        /// Reads only the XML written by SaveLayoutToXml, not the toolkit's REPX layouts. Any
        /// element other than XRLabel becomes a picture box, and a binding whose source name
        /// matches no source gets a null source.
        /// </summary>
        public void LoadLayout(string path)
        {
            var root = XElement.Load(path);
            ComponentStorage.Clear();
            Controls.Clear();
            var sources = root.Elements("ObjectDataSource").Select(e => new ObjectDataSource { Name = (string)e.Attribute("Name") }).ToList();
            ComponentStorage.AddRange(sources);
            foreach (var element in root.Elements().Where(e => e.Name != "ObjectDataSource"))
            {
                XRControl control;
                if (element.Name == nameof(XRLabel))
                {
                    control = new XRLabel
                    {
                        Text = (string)element.Attribute("Text"),
                        Font = new Font((string)element.Attribute("FontName"), (float)element.Attribute("FontSize"),
                            (FontStyle)Enum.Parse(typeof(FontStyle), (string)element.Attribute("FontStyle")))
                    };
                }
                else
                {
                    control = new XRPictureBox();
                }
                control.Name = (string)element.Attribute("Name");
                foreach (var binding in element.Elements("Binding"))
                {
                    var source = sources.FirstOrDefault(s => s.Name == (string)binding.Attribute("DataSource"));
                    control.DataBindings.Add(new XRBinding(source, (string)binding.Attribute("DataMember")));
                }
                Controls.Add(control);
            }
        }
    }
}
