/*
 * Edits venue metadata on a working copy and writes changes back to the model. OnAdded and
 * RetrieveMetadata fill the bound collection with deep copies of the model's metadata list, so
 * edits stay out of the model until saved. SaveMetadata walks the copy, sends POST or PUT requests
 * through the model, then replaces the model's list with fresh copies and shows a toast. The add
 * command hands this same collection to a slider view model, so entries added there show up here.
 */
#region

using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using RenvoVel.Helpers;
using static RenvoVel.Helpers.EqualityHelper;
using RenvoVel.Model;

#endregion

namespace RenvoVel.ViewModel
{
    internal class SettingsVenueViewModel : BaseViewModel
    {
        #region Private fields

        /// <summary>
        /// Working copy bound to the view; it differs from the model's list until SaveMetadata
        /// copies it back.
        /// </summary>
        private ObservableCollection<MetadataDTO> _metadata;
        private RelayCommand _saveMetadataCommand;
        private RelayCommand _addNewMetadataCommand;
        private RelayCommand<object> _retrieveMetadataCommand;

        #endregion

        #region Ctor
        public SettingsVenueViewModel(KioskModel model)
        {
            _model = model;
        }

        #endregion

        #region Overrides

        public override void OnAdded()
        {
            // Deep copies keep edits in the view from changing _model.Data before a save.
            _metadata = new ObservableCollection<MetadataDTO>(_model.Data.Metadata.MetadataList.Select(x => x.DeepCopy()));
        }

        #endregion

        #region Public properties

        public ObservableCollection<MetadataDTO> Metadata
        {
            get { return _metadata; }
            set
            {
                _metadata = value;
                RaisePropertyChanged(() => Metadata);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Diffs the working copy against the model's stored list and sends only new or changed
        /// items; the success or no-changes toast depends on whether any request was made.
        /// </summary>
        private void SaveMetadata()
        {
            var anyChanges = false;

            var existingMetadata = _model.Data.Metadata.MetadataList;
            foreach (var metadata in _metadata)
            {
                // Compare metadata items with data source
                // If item is new, send POST request
                if (metadata.Id == Guid.Empty)
                {
                    // An entry whose Id is Guid.Empty counts as new: each of its items is posted,
                    // the entry gets a fresh Id, and the server's ItemId is written back onto the
                    // item.
                    foreach (var newItem in metadata.MetadataItems)
                    {
                        anyChanges = true;

                        // Sent POST request
                        var result = _model.PostMetadata(metadata.MetadataId, newItem.ToJObject());
                        metadata.Id = Guid.NewGuid();
                        newItem.ItemId = (long?)result.ItemId;
                    }

                    // The whole new entry has already been sent, so the per-item diff below is
                    // skipped.
                    continue;
                }


                // Except with the items comparer keeps only the items that have no equal stored
                // item under the same MetadataId, so unchanged items send no request.
                var existingItems = existingMetadata.Where(x => x.MetadataId == metadata.MetadataId).Select(x => x.MetadataItems).FirstOrDefault();
                var changedOrNewItems = metadata.MetadataItems.Except(existingItems, MetadataItemsEqualityComparer.Instance);

                foreach (var item in changedOrNewItems)
                {
                    anyChanges = true;

                    // If we modify the item, send PUT request
                    if (item.ItemId == -1 && item.ItemId != null)
                    {
                        // An item marked with ItemId -1 is new inside an existing entry and is
                        // posted, and the returned id replaces the marker; any other changed item
                        // is sent by PUT.
                        var result = _model.PostMetadata(metadata.MetadataId, item.ToJObject());
                        item.ItemId = (long?)result.ItemId;
                    }
                    else
                    {
                        _model.PutMetadata(metadata.MetadataId, item.ToJObject());
                    }
                }
            }

            if (anyChanges)
            {
                _model.AddToast(ResourcesHelper.Get("Dict_OperationCompletedSuccessfully"), ToastsTypes.SuccessToast);
                // The saved state becomes the model's list, so the next save compares against it.
                _model.Data.Metadata.MetadataList = _metadata.Select(x => x.DeepCopy()).ToList();
            }
            else
            {
                _model.AddToast(ResourcesHelper.Get("Dict_NoChangesWereFound"), ToastsTypes.SystemToast);
            }
        }

        /// <summary>
        /// With fromServer true the model syncs first; in both cases the collection is rebuilt
        /// through the setter, which raises the change notification.
        /// </summary>
        private void RetrieveMetadata(bool fromServer)
        {
            if (fromServer)
            {
                _model.SyncAndSaveData<MetadataDTO>(true);
            }

            Metadata = new ObservableCollection<MetadataDTO>(_model.Data.Metadata.MetadataList.Select(x => x.DeepCopy()));
        }

        #endregion

        #region Public commands

        public ICommand SaveMetadataCommand
        {
            get
            {
                return _saveMetadataCommand ?? (_saveMetadataCommand = new RelayCommand(() =>
                {
                    SaveMetadata();
                }));
            }
        }

        public ICommand AddNewMetadataCommand
        {
            get
            {
                return _addNewMetadataCommand ?? (_addNewMetadataCommand = new RelayCommand(() =>
                {
                    var sliderAddMeta = new SliderAddMetaViewModel(_model);
                    // Passes the same instance rather than a copy.
                    sliderAddMeta.Metadata = _metadata;

                    _model.Data.Main.Sliders.Add(sliderAddMeta);
                }));
            }
        }

        public ICommand RetrieveMetadataCommand
        {
            get
            {
                return _retrieveMetadataCommand ?? (_retrieveMetadataCommand = new RelayCommand<object>((dynamic fromServer) =>
                {
                    // The command parameter is compared with the string "true", so only that value
                    // reloads from the server.
                    RetrieveMetadata(fromServer == "true");
                }));
            }
        }

        #endregion
    }
}
