/*
 * Holds the editable fields of a single report, its image list, and the AutoMapper setup that maps
 * it to a ReportRequest. Constructing the view model triggers the one-time static mapper
 * initialization. Report labels bind to these properties by name and write edits back into them
 * through reflection.
 */
using AutoMapper;
using Novel.Common.Wpf.ViewModels;
using NovelDBDefine.DTO.Patient;
using System.Collections.ObjectModel;

namespace NovelReport.ViewModels
{
    public class ReportEidtViewModel : BaseViewModel
    {
        public ReportEidtViewModel()
        {
            ImageList = new ObservableCollection<ReportImageInfo>();
            // Touching MapperManager runs its static constructor once per process, before the
            // first mapping.
            MapperManager.Start();
        }
        /// <summary>
        /// Set by the report edit handler after a field edit; it is internal, so only this assembly
        /// reads or clears it.
        /// </summary>
        internal bool DataChange { get; set; }
        /// <summary>
        /// Label bindings find properties by DataMember name, so renaming one silently stops edits
        /// to that field; all are strings because the edited text is stored as is.
        /// </summary>
        public string Title { get; set; }
        public string PatientAge { get; set; }
        public string Number { get; set; }
        public string PatientUID { get; set; }
        public string PatientID { get; set; }
        public string PatientName { get; set; }
        public string Birthday { get; set; }
        public string Sex { get; set; }
        public string ReportDate { get; set; }
        public ObservableCollection<ReportImageInfo> ImageList { get; set; }
        public string StudyDescription { get; set; }
        public string StudyResult { get; set; }
        public string DiagnosticResult { get; set; }
        public string ReportDoctor { get; set; }
        public string ReviewDoctor { get; set; }
        public string Review2Doctor { get; set; }
        public string Modality { get; set; }
        public string AccessionNumber { get; set; }
        public string ShootingNum { get; set; }
        public string ShootingDate { get; set; }
        public string ShootingDoctor { get; set; }

        public string Address { get; set; }
        public string Telephone { get; set; }
        public string Postcode { get; set; }
        public string Fax { get; set; }
        public string NuclearSliceDate
        {
            get; set;
        }
    }

    public class ReportImageInfo
    {
        public string Path { get; set; }

        public string Descript { get; set; }
    }

    public class ReportEidtViewModelProfile : Profile
    {
        public ReportEidtViewModelProfile()
        {
            CreateMap<ReportEidtViewModel, ReportRequest>()
                .ForMember(d => d.PatientAge, opt => opt.MapFrom(s => s.PatientAge));
        }
    }

    public class MapperManager
    {
        static MapperManager()
        {
            Mapper.Initialize(x =>
            {
                x.AddProfile<ReportEidtViewModelProfile>();
            });
        }
        public static bool Start()
        {
            return true;
        }
    }
}
