/*
 * Holds the bindable report search criteria. Choosing a date preset either sets the start and end
 * strings from its "start,end" value or, when the value is empty, shows the custom date pickers
 * through OwnerTime. SyncTime then fills the strings from StartDate and EndDate for the custom
 * case, so it must run before the criteria are turned into a request.
 */
using Novel.Common.Wpf.ViewModels;
using Novel.CommonUtil;
using System;
using System.Windows;

namespace NovelReport.ViewModels
{
    class ReportQuery : BaseViewModel
    {
        private string patientID;
        public string StudyID
        {
            get => studyID;
            set
            {
                studyID = value;
                OnPropertyChanged(nameof(StudyID));
            }
        }
        private string patientName;
        private string studyID;
        private string accessNumber;
        private string modality;
        private DateTime startDate;
        private DateTime endDate;
        private ValueName checkDateValue;
        private ValueName sexValue;

        public string PatientID
        {
            get => patientID;
            set
            {
                patientID = value;
                OnPropertyChanged(nameof(PatientID));
            }
        }
        public string PatientName
        {
            get => patientName;
            set
            {
                patientName = value;
                OnPropertyChanged(nameof(PatientName));
            }
        }

        /// <summary>
        /// Plain properties without a change notice; they are filled from the date preset or by
        /// SyncTime and read when the query is built.
        /// </summary>
        public string StudyDateStart { get; set; }
        public string StudyDateEnd { get; set; }

        public string AccessionNumber
        {
            get => accessNumber;
            set
            {
                accessNumber = value;
                OnPropertyChanged(nameof(AccessionNumber));
            }
        }

        /// <summary>
        /// Visible only while an empty preset value selects a custom range.
        /// </summary>
        public Visibility OwnerTime { get; set; }

        public string Modality
        {
            get => modality;
            set
            {
                modality = value; OnPropertyChanged(nameof(Modality));
            }
        }
        public string Sex { get; set; }

        public ValueName CheckDateValue
        {
            get => checkDateValue;
            set
            {
                checkDateValue = value;
                OnPropertyChanged(nameof(CheckDateValue));
                // Reads Value right after assignment; e.g. a value of "a,b" sets StudyDateStart to
                // a and StudyDateEnd to b.
                var key = checkDateValue.Value;
                if (string.IsNullOrEmpty(key))
                {
                    OwnerTime = Visibility.Visible;
                    OnPropertyChanged(nameof(OwnerTime));
                }
                else
                {
                    OwnerTime = Visibility.Collapsed;
                    OnPropertyChanged(nameof(OwnerTime));

                    var time = key.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    StudyDateStart = time[0];
                    StudyDateEnd = time[1];
                }
            }
        }
        public void SyncTime()
        {
            // No preset clears the range, a non-empty preset keeps what the CheckDateValue setter
            // set, and an empty one formats the two pickers as yyyy-MM-dd HH:mm:ss.
            if (checkDateValue == null)
            {
                StudyDateEnd = null;
                StudyDateStart = null;
            }
            else
            {
                var key = checkDateValue?.Value;
                if (string.IsNullOrEmpty(key))
                {
                    StudyDateStart = StartDate.ToString("yyyy-MM-dd HH:mm:ss");
                    StudyDateEnd = endDate.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
        }
        public ValueName SexValue
        {
            get => sexValue;
            set
            {
                sexValue = value;
                OnPropertyChanged(nameof(SexValue));
                // Sex has no change notice of its own; it mirrors the chosen option's Value for
                // the query.
                Sex = sexValue.Value;
            }
        }

        /// <summary>
        /// StartDate and EndDate only affect the query through SyncTime, and only when a custom
        /// range is selected.
        /// </summary>
        public DateTime StartDate
        {
            get => startDate;
            set
            {
                startDate = value;
                OnPropertyChanged(nameof(StartDate));
            }
        }
        public DateTime EndDate
        {
            get => endDate;
            set
            {
                endDate = value;
                OnPropertyChanged(nameof(EndDate));
            }
        }
    }
}
