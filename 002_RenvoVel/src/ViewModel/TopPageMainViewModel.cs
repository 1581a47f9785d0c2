using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Win32;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    /// <summary>
    /// Top page of the venue: a page file of text lines with images, kept by the server through
    /// KioskModel.TopPageFile ("read", "create", "write", "delete") and TopPageImage ("add",
    /// "delete"); the images are downloaded with TopPageBlobs from the page's Url.
    /// </summary>
    internal class TopPageMainViewModel : BaseViewModel
    {
        private string _pageName, _content;
        private bool _hasPage;
        private List<KeyValuePair<string, byte[]>> _images;
        private RelayCommand _createPageCommand, _savePageCommand, _deletePageCommand, _addImageCommand;
        private RelayCommand<string> _removeImageCommand;

        public TopPageMainViewModel(KioskModel model)
        {
            _model = model;
        }

        public override void OnAdded()
        {
            _model.Data.Main.Header = ResourcesHelper.Get("Dict_TopPage");
            Run(ReadPage);
        }

        #region Properties

        /// <summary>
        /// The page's name; given when the page is created.
        /// </summary>
        public string PageName
        {
            get { return _pageName; }
            set
            {
                _pageName = value;
                RaisePropertyChanged(() => PageName);
            }
        }

        /// <summary>
        /// The page's text; each line is one entry of the page file's Content.
        /// </summary>
        public string Content
        {
            get { return _content; }
            set
            {
                _content = value;
                RaisePropertyChanged(() => Content);
            }
        }

        public bool HasPage
        {
            get { return _hasPage; }
            set
            {
                _hasPage = value;
                RaisePropertyChanged(() => HasPage);
            }
        }

        /// <summary>
        /// The page's images: file name and downloaded bytes.
        /// </summary>
        public List<KeyValuePair<string, byte[]>> Images
        {
            get { return _images; }
            set
            {
                _images = value;
                RaisePropertyChanged(() => Images);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// A refused create comes back as the server's message, shown as a toast.
        /// </summary>
        public ICommand CreatePageCommand => _createPageCommand ?? (_createPageCommand = new RelayCommand(() =>
        {
            if (string.IsNullOrEmpty(PageName)) return;
            Run(() =>
            {
                var error = (string)_model.TopPageFile("create", JObject.FromObject(new { Name = PageName }));
                if (error != null)
                {
                    _model.AddToast(error, ToastsTypes.FailToast);
                    return;
                }
                ReadPage();
            });
        }));

        public ICommand SavePageCommand => _savePageCommand ?? (_savePageCommand = new RelayCommand(() =>
        {
            if (!HasPage) return;
            var lines = (Content ?? string.Empty).Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.None);
            Run(() => ShowResult(_model.TopPageFile("write", new JArray(lines))));
        }));

        public ICommand DeletePageCommand => _deletePageCommand ?? (_deletePageCommand = new RelayCommand(() =>
        {
            if (!HasPage) return;
            Run(() =>
            {
                ShowResult(_model.TopPageFile("delete"));
                ReadPage();
            });
        }));

        /// <summary>
        /// The picked image is uploaded to storage under a new name, then added to the page under
        /// its own file name.
        /// </summary>
        public ICommand AddImageCommand => _addImageCommand ?? (_addImageCommand = new RelayCommand(() =>
        {
            if (!HasPage) return;
            var dialog = new OpenFileDialog { Filter = "Images (*.png;*.jpg;*.jpeg;*.gif)|*.png;*.jpg;*.jpeg;*.gif" };
            if (dialog.ShowDialog() != true) return;

            var path = dialog.FileName;
            Run(() =>
            {
                var storageFileName = Guid.NewGuid() + Path.GetExtension(path);
                _model.PostFileToStorage(StorageContainers.FileSystem, storageFileName, File.ReadAllBytes(path));
                ShowResult(_model.TopPageImage("add", Path.GetFileName(path), storageFileName));
                ReadPage();
            });
        }));

        public ICommand RemoveImageCommand => _removeImageCommand ?? (_removeImageCommand = new RelayCommand<string>(file =>
        {
            if (file == null) return;
            Run(() =>
            {
                ShowResult(_model.TopPageImage("delete", file));
                ReadPage();
            });
        }));

        #endregion

        #region Methods

        /// <summary>
        /// The server answers "read" with the page { Name, Content: [lines], Url, Images: [file
        /// names] }, or with Status "Error" when the venue has no page yet.
        /// </summary>
        private void ReadPage()
        {
            var page = _model.TopPageFile("read") as JObject;

            HasPage = page != null && (string)page["Status"] != "Error";
            if (!HasPage)
            {
                Content = null;
                Images = new List<KeyValuePair<string, byte[]>>();
                return;
            }

            PageName = (string)page["Name"];
            var lines = page["Content"] as JArray;
            Content = lines == null ? null : string.Join(Environment.NewLine, lines.Select(x => (string)x));

            var files = (page["Images"] as JArray)?.Select(x => (string)x).ToList() ?? new List<string>();
            var blobs = _model.TopPageBlobs((string)page["Url"], files);
            Images = files.Zip(blobs, (file, data) => new KeyValuePair<string, byte[]>(file, data)).ToList();
        }

        private void ShowResult(object response)
        {
            var result = response as JObject;
            if (result != null && (string)result["Status"] == "Error")
            {
                _model.AddToast((string)result["Message"], ToastsTypes.FailToast);
            }
        }

        /// <summary>
        /// Server calls run on a worker task while IsBusy is set; a call while one runs is ignored.
        /// </summary>
        private void Run(Action action)
        {
            if (IsBusy) return;
            IsBusy = true;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    action();
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        #endregion
    }
}
