/*
 * Builds the default medical imaging report in code. It creates one object data source and a title
 * label bound to Title. Then, for each row of the field table, it adds a fixed caption label and a
 * value label bound to the named property. Last comes one picture box bound to ImageList.Path, and
 * InitEditReport runs only after all controls exist.
 */
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.XtraReports.UI;
using NovelReport.Helpers;

namespace NovelReport.Template
{
    /// <summary>
    /// 医学影像报告默认模板：标签绑定到 ReportEidtViewModel 的字段，每张报告图像一张图
    /// </summary>
    public class MedicalImaging : XtraReport
    {
        #region 字段
        /// <summary>
        /// Each row pairs caption text with the data member that also names its two labels. For
        /// example, the row 年龄/PatientAge gives lblCaptionPatientAge showing 年龄： and lblPatientAge
        /// bound to PatientAge.
        /// </summary>
        private static readonly string[,] fields =
        {
            { "姓名", "PatientName" },
            { "性别", "Sex" },
            { "年龄", "PatientAge" },
            { "患者编号", "PatientID" },
            { "检查号", "AccessionNumber" },
            { "检查类型", "Modality" },
            { "检查所见", "StudyDescription" },
            { "诊断结果", "DiagnosticResult" },
            { "报告医生", "ReportDoctor" },
            { "审核医生", "ReviewDoctor" },
            { "报告日期", "ReportDate" }
        };
        #endregion

        public MedicalImaging()
        {
            var dataSource = new ObjectDataSource { Name = "objectDataSource1" };
            ComponentStorage.Add(dataSource);
            AddLabel("lblTitle", null, dataSource, "Title");
            for (int i = 0; i < fields.GetLength(0); i++)
            {
                AddLabel("lblCaption" + fields[i, 1], fields[i, 0] + "：", null, null);
                AddLabel("lbl" + fields[i, 1], null, dataSource, fields[i, 1]);
            }
            var pictures = new XRPictureBox { Name = "picImages" };
            pictures.DataBindings.Add(new XRBinding(dataSource, "ImageList.Path"));
            Controls.Add(pictures);
            this.InitEditReport();
        }

        /// <summary>
        /// 添加标签；有数据成员时绑定到数据源，否则显示文字
        /// </summary>
        private void AddLabel(string name, string text, ObjectDataSource dataSource, string dataMember)
        {
            var label = new XRLabel { Name = name, Text = text };
            if (dataMember != null)
            {
                label.DataBindings.Add(new XRBinding(dataSource, dataMember));
            }
            Controls.Add(label);
        }
    }
}
