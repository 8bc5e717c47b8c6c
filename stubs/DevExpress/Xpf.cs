// Plain stand-in for the DevExpress WPF controls the report views use: the document preview, the
// report designer and the bars. They show a report's bricks or controls in plain WPF elements.
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/printing", "DevExpress.Xpf.Printing")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/reports/userdesigner", "DevExpress.Xpf.Reports.UserDesigner")]

namespace DevExpress.Xpf.Printing
{
    /// <summary>
    /// 文档预览：逐块显示文字与图片，可编辑的块显示为文本框
    /// </summary>
    public class DocumentPreviewControl : ContentControl
    {
        private object documentSource;

        /// <summary>
        /// 要预览的报告；每次赋值都重新显示其文档
        /// </summary>
        public object DocumentSource
        {
            get { return documentSource; }
            set
            {
                documentSource = value;
                var printingSystem = (value as XtraReport)?.PrintingSystem;
                Show(printingSystem?.Document, printingSystem);
            }
        }

        public Document Document { get; private set; }

        /// <summary>
        /// 只读打开已保存的文档
        /// </summary>
        public void OpenDocument(string path)
        {
            documentSource = null;
            Show(Document.Load(path), null);
        }

        /// <summary>
        /// Each brick becomes one stacked WPF element, not part of a laid-out page as in the
        /// DevExpress preview. Image bricks whose file is missing are left out.
        /// </summary>
        private void Show(Document document, PrintingSystem printingSystem)
        {
            Document = document;
            var panel = new StackPanel { Margin = new Thickness(20) };
            foreach (var brick in document?.Bricks ?? new List<Brick>())
            {
                if (brick.ImagePath != null)
                {
                    if (File.Exists(brick.ImagePath))
                    {
                        panel.Children.Add(new Image { Source = new BitmapImage(new Uri(Path.GetFullPath(brick.ImagePath))), MaxWidth = 320, Margin = new Thickness(2) });
                    }
                }
                else if (printingSystem != null && brick.Editable)
                {
                    var box = new TextBox { Text = brick.Text, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(2) };
                    box.LostFocus += (sender, e) =>
                    {
                        if (box.Text != brick.Text)
                        {
                            printingSystem.ChangeEditingField(brick, box.Text);
                        }
                    };
                    panel.Children.Add(box);
                }
                else
                {
                    panel.Children.Add(new TextBlock { Text = brick.Text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(2) });
                }
            }
            Content = new ScrollViewer { Content = panel };
        }
    }
}

namespace DevExpress.Xpf.Reports.UserDesigner
{
    /// <summary>
    /// 报告设计器：列出报告的控件及其绑定
    /// </summary>
    public class ReportDesigner : ContentControl
    {
        /// <summary>
        /// Lists the report's controls as one text line each in a ListBox, where the DevExpress
        /// designer gives an editable design surface. A bound control shows its first binding's
        /// member, and an unbound label shows its text.
        /// </summary>
        public void OpenDocument(XtraReport report)
        {
            Content = new ListBox
            {
                ItemsSource = report.Controls.Select(c => c.GetType().Name + " " + c.Name + ": "
                    + (c.DataBindings.Count > 0 ? "[" + c.DataBindings[0].DataMember + "]" : (c as XRLabel)?.Text)).ToList()
            };
        }

        /// <summary>
        /// 打开布局文件；文件不存在时打开空报告
        /// </summary>
        public void OpenDocument(string path)
        {
            var report = new XtraReport();
            if (File.Exists(path))
            {
                report.LoadLayout(path);
            }
            OpenDocument(report);
        }
    }
}

namespace DevExpress.Xpf.Bars
{
    public class BarControl : Control
    {
        public List<object> ItemLinks { get; } = new List<object>();
    }

    public class BarButtonItemLink
    {
        public bool IsVisible { get; set; }
    }
}
