using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    /// <summary>
    /// Reports page and report generator slider (type 9). The chosen report type and period go
    /// into a ReportInfoDTO that is posted through PostReports; the server stores the report, and
    /// its answer (state, count, duration, stored report name) is shown on the same DTO.
    /// </summary>
    internal class ReportGeneratorViewModel : BaseViewModel
    {
        private ReportInfoDTO _report;
        private Guid? _patronId;
        private string _patronName;
        private RelayCommand _generateReportCommand, _openReportCommand;

        public ReportGeneratorViewModel(KioskModel model)
        {
            _model = model;
            // Report types by name, from Helpers/ReportTypes.
            ReportTypesList = typeof(ReportTypes).GetFields().ToDictionary(x => x.Name, x => (int)x.GetValue(null));
            Report = new ReportInfoDTO { ReportType = ReportTypes.AccountInvites.ToString() };
        }

        /// <summary>
        /// Runs when the Reports page is shown.
        /// </summary>
        public override void OnAdded()
        {
            _model.Data.Main.Header = ResourcesHelper.Get("Dict_Reports");
        }

        /// <summary>
        /// Opened from patron details with ReportId (a ReportTypes value), PatronId and PatronName;
        /// with no parameters it starts an account invites report for no patron.
        /// </summary>
        public void Init(dynamic sliderParams = null)
        {
            int reportType = ReportTypes.AccountInvites;
            _patronId = null;
            PatronName = null;

            if (sliderParams != null)
            {
                if (sliderParams.ReportId != null)
                    reportType = (int)sliderParams.ReportId;
                _patronId = (Guid?)sliderParams.PatronId;
                PatronName = (string)sliderParams.PatronName;
            }

            Report = new ReportInfoDTO { ReportType = reportType.ToString() };
            RaisePropertyChanged(() => SelectedReportType);
            RaisePropertyChanged(() => From);
            RaisePropertyChanged(() => Until);
            // Clears the busy flag the slider host sets before Init.
            IsBusy = false;
        }

        /// <summary>
        /// Closes the slider; on the Reports page (not a slider) there is nothing to close.
        /// </summary>
        public override void OnClosing()
        {
            if (_model.Data.Main.Sliders.Contains(this))
            {
                _model.CloseSlider();
            }
        }

        public Dictionary<string, int> ReportTypesList { get; }

        public ReportInfoDTO Report
        {
            get { return _report; }
            set
            {
                _report = value;
                RaisePropertyChanged(() => Report);
            }
        }

        public string PatronName
        {
            get { return _patronName; }
            set
            {
                _patronName = value;
                RaisePropertyChanged(() => PatronName);
            }
        }

        public int SelectedReportType
        {
            get { return int.Parse(Report.ReportType); }
            set
            {
                Report.ReportType = value.ToString();
                RaisePropertyChanged(() => SelectedReportType);
            }
        }

        /// <summary>
        /// The picked day is sent in the venue's offset.
        /// </summary>
        public DateTime? From
        {
            get { return Report.From?.Date; }
            set
            {
                Report.From = _model.ToVenueOffset(value);
                RaisePropertyChanged(() => From);
            }
        }

        public DateTime? Until
        {
            get { return Report.Until?.Date; }
            set
            {
                Report.Until = _model.ToVenueOffset(value);
                RaisePropertyChanged(() => Until);
            }
        }

        public ICommand GenerateReportCommand => _generateReportCommand ?? (_generateReportCommand = new RelayCommand(() =>
        {
            // A second click while a report is being made is ignored.
            if (IsBusy) return;
            IsBusy = true;
            Task.Factory.StartNew(GenerateReport);
        }));

        /// <summary>
        /// Downloads the stored report and opens it with the program the system has for its type.
        /// </summary>
        public ICommand OpenReportCommand => _openReportCommand ?? (_openReportCommand = new RelayCommand(() =>
        {
            if (Report.ReportState != true || string.IsNullOrEmpty(Report.ReportName)) return;

            var content = (byte[])_model.GetFileFromStorage(StorageContainers.Reports, Report.ReportName);
            var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(Report.ReportName));
            File.WriteAllBytes(path, content);
            Process.Start(path);
        }));

        /// <summary>
        /// Runs on a worker task. The answer is an object with Status "Error" on failure (PostReports
        /// then shows the error toast); otherwise it carries ReportId, ReportName, TimeStamp, Count
        /// and Duration of the stored report.
        /// </summary>
        private void GenerateReport()
        {
            var content = JObject.FromObject(new
            {
                Report.ReportType,
                Report.From,
                Report.Until,
                PatronId = _patronId
            }, Report.jsonSerializer);

            try
            {
                var result = _model.PostReports(content) as JObject;

                Report.ReportState = result != null && (string)result["Status"] != "Error";
                if (Report.ReportState == true)
                {
                    Report.ReportId = (Guid?)result["ReportId"];
                    Report.ReportName = (string)result["ReportName"];
                    Report.TimeStamp = (DateTime?)result["TimeStamp"];
                    Report.Count = (int?)result["Count"];
                    Report.Duration = (TimeSpan?)result["Duration"];
                }
                RaisePropertyChanged(() => Report);
            }
            finally
            {
                // A server that cannot be reached leaves the page usable for another try.
                IsBusy = false;
            }
        }
    }
}
