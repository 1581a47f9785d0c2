/*
 * Lets the user pick which basic tables belong to a party inside a slider and hands the result
 * back to the model. Init takes the party's current rows from the slider parameters as a baseline
 * and builds a working layout of every basic table, flagging the ones the party already uses. The
 * selection commands change flags on the layout rows only, so Apply, Undo and closing can all
 * compare the layout against the unchanged baseline. Init has to run before Apply, which reads the
 * layout without a null check.
 */
using Microsoft.CSharp.RuntimeBinder;
using MvvmFoundation.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    internal class PartyTablesViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// The baseline starts as an empty list so comparisons have something to work on even
        /// before Init runs.
        /// </summary>
        public PartyTablesViewModel(KioskModel model)
        {
            _model = model;
            ConfigureValidationRules();
            partyTables = new List<PartyTableDTO>();
        }

        /// <summary>
        /// Tables is converted with ToObject into the baseline list. If the parameter or its Tables
        /// member is missing, the baseline stays empty.
        /// </summary>
        public void Init(dynamic sliderParams = null)
        {
            partyTables = new List<PartyTableDTO>();
            if (sliderParams != null && sliderParams.Tables != null)
                partyTables = sliderParams.Tables.ToObject<List<PartyTableDTO>>();

            // Sorting by name length and then by name keeps numeric names in numeric order. For
            // example, "10", "2" and "A1" come out as "2", "10", "A1".
            _tablesLayout = _model.Data.Tables
                .Where(x => x.IsBasicTable)
                .Select(x => new PartyTableDTO { Name = x.Name, TableAreaId = x.TableAreaId, TableId = x.Id, AreaName = x.TableArea?.Name })
                .OrderBy(x => x.Name.Length)
                .ThenBy(x => x.Name)
                .ToList();
            // Each baseline row copies its flags onto the layout row with the same TableId. A row
            // flagged deleted loads unselected but keeps IsDeleted, and baseline rows with no
            // matching basic table are skipped.
            foreach (var pt in partyTables)
            {
                var table = _tablesLayout.FirstOrDefault(x => x.TableId == pt.TableId);
                if (table != null)
                {
                    table.IsSelected = !(pt.IsDeleted ?? false);
                    table.IsDeleted = pt.IsDeleted;
                    table.IsOriginal = pt.IsOriginal;
                    table.PartyTableStatusId = pt.PartyTableStatusId;
                }
            }

            RaisePropertyChanged(() => TablesLayout);
            Validator.Reset();
        }

        /// <summary>
        /// Returns a new list on every read, filtered to SelectedArea when one is set. Reading it
        /// also raises a change for TablesStr, so the summary refreshes whenever the grid rebinds.
        /// </summary>
        public List<PartyTableDTO> TablesLayout
        {
            get
            {
                if (_tablesLayout == null)
                    return new List<PartyTableDTO>();

                RaisePropertyChanged(() => TablesStr);
                if (SelectedArea != null)
                    return _tablesLayout.Where(x => x.TableAreaId == SelectedArea.Id).ToList();

                return _tablesLayout.ToList();
            }
        }

        /// <summary>
        /// A deferred query over the layout rows, so every read reflects the current IsSelected
        /// flags.
        /// </summary>
        IEnumerable<PartyTableDTO> SelectedTables
        {
            get 
            {
                if (_tablesLayout == null)
                    return new List<PartyTableDTO>();

                return _tablesLayout.Where(x => x.IsSelected);
            }
        }

        public List<TableAreaDTO> TableAreas { get; set; }

        /// <summary>
        /// Setting the same area again does nothing. A new area raises TablesLayout so the view
        /// re-reads the filtered list.
        /// </summary>
        public TableAreaDTO SelectedArea
        {
            get { return _selectedArea; }
            set
            {
                if (_selectedArea == value)
                    return;

                _selectedArea = value;
                RaisePropertyChanged(() => SelectedArea);
                RaisePropertyChanged(() => TablesLayout);
            }
        }

        /// <summary>
        /// Gives the comma-separated names of the selected tables, sorted by plain name rather than
        /// in layout order, e.g. "10, 2".
        /// </summary>
        public string TablesStr
        {
            get
            {
                return String.Join(", ", SelectedTables.OrderBy(x => x.Name).Select(x => x.Name));
            }
        }

        public override void OnClosing()
        {
            // This compares the loaded booking's rows not flagged deleted with the current
            // selection by TableId, ignoring order. Any difference asks for confirmation before
            // closing.
            if (!IsValid(false) || !SerializerHelper.SequenceEqualUnordered(partyTables.Where(x => !(x.IsDeleted ?? false)), SelectedTables, EqualityHelper.PartyTableEqualityComparer.Instance, x => x.TableId))
            {
                DialogService.ShowMessageYesNo(ResourcesHelper.Get("Dict_MSG_DiscardChanges"), DiscardChanges);
            }
            else
            {
                _model.CloseSlider(null, null);
            }
        }

        /// <summary>
        /// Callback for the yes/no dialog. Only a yes result closes the slider; a no or a null
        /// result leaves it open with the edits intact.
        /// </summary>
        void DiscardChanges(DialogDTO obj)
        {
            if (obj == null)
                return;

            if (obj.Result)
            {
                _model.CloseSlider(null, null);
            }
        }

        /// <summary>
        /// Sends the selected rows plus the rows flagged deleted, so the receiver sees removed
        /// original tables as well as added ones. A deselected table that was not original is
        /// simply left out.
        /// </summary>
        void ApplyTables()
        {
            _model.CloseSlider("Update Party Tables", _tablesLayout.Where(x => x.IsSelected || (x.IsDeleted ?? false)).ToList());
        }

        #region Commands
        /// <summary>
        /// Each command is created on its first read and cached in the fields below.
        /// </summary>
        public ICommand ApplyTablesCommand { get { return _applyTablesCommand ?? (_applyTablesCommand = new RelayCommand(ApplyTablesAction)); } }
        public ICommand SelectPartyTableCommand { get { return _selectPartyTableCommand ?? (_selectPartyTableCommand = new RelayCommand<PartyTableDTO>(SelectPartyTable)); } }
        public ICommand ClearSelectionCommand { get { return _clearSelectionCommand ?? (_clearSelectionCommand = new RelayCommand(ClearSelection)); } }
        public ICommand UndoChangesCommand { get { return _undoChangesCommand ?? (_undoChangesCommand = new RelayCommand(UndoChanges)); } }
        #endregion

        #region Validations
        bool IsValid(bool showMsg = true)
        {
            return true;
        }

        void ConfigureValidationRules()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// partyTables holds the baseline as loaded, and no command changes it. _tablesLayout holds
        /// the working flags.
        /// </summary>
        List<PartyTableDTO> partyTables;
        List<PartyTableDTO> _tablesLayout;
        TableAreaDTO _selectedArea;
        #endregion

        #region Commands Private Fields
        RelayCommand _applyTablesCommand;
        RelayCommand<PartyTableDTO> _selectPartyTableCommand;
        RelayCommand _clearSelectionCommand;
        RelayCommand _undoChangesCommand;
        #endregion

        #region Commands Actions
        void ApplyTablesAction()
        {
            if (!IsValid())
                return;

            // If nothing differs (rows loaded flagged deleted are not selected), only a toast is
            // shown and the slider stays open.
            if (!SerializerHelper.SequenceEqualUnordered(partyTables.Where(x => !(x.IsDeleted ?? false)), SelectedTables, EqualityHelper.PartyTableEqualityComparer.Instance, x => x.TableId))
                ApplyTables();
            else
                _model.AddToast(ResourcesHelper.Get("Dict_NoChangesWereFound"), ToastsTypes.SystemToast);
        }

        /// <summary>
        /// Toggles one row. Deselecting an original table sets IsDeleted to true, and reselecting
        /// it sets the flag back to null, which is the state the comparisons count as not deleted.
        /// Non-original rows only toggle IsSelected.
        /// </summary>
        void SelectPartyTable(PartyTableDTO table)
        {
            if (table.IsSelected)
            {
                table.IsSelected = false;
                if (table.IsOriginal ?? false)
                {
                    table.IsDeleted = true;
                }
            }
            else
            {
                table.IsSelected = true;
                if (table.IsOriginal ?? false)
                {
                    table.IsDeleted = null;
                }
            }

            RaisePropertyChanged(() => TablesStr);
        }

        /// <summary>
        /// Deselects every selected row and marks the originals deleted, as SelectPartyTable does.
        /// It raises TablesLayout, whose getter then refreshes the summary too.
        /// </summary>
        void ClearSelection()
        {
            foreach (var pt in SelectedTables)
            {
                pt.IsSelected = false;
                if (pt.IsOriginal ?? false)
                    pt.IsDeleted = true;
            }

            RaisePropertyChanged(() => TablesLayout);
        }

        /// <summary>
        /// Rebuilds the layout from the model data and reapplies the baseline flags, as Init does.
        /// It keeps the same baseline and does not reset the validator or the area filter.
        /// </summary>
        void UndoChanges()
        {
            _tablesLayout = _model.Data.Tables
              .Where(x => x.IsBasicTable)
              .Select(x => new PartyTableDTO { Name = x.Name, TableAreaId = x.TableAreaId, TableId = x.Id, AreaName = x.TableArea?.Name })
              .OrderBy(x => x.Name.Length)
              .ThenBy(x => x.Name)
              .ToList();
            foreach (var pt in partyTables)
            {
                var table = _tablesLayout.FirstOrDefault(x => x.TableId == pt.TableId);
                if (table != null)
                {
                    table.IsSelected = !(pt.IsDeleted ?? false);
                    table.IsDeleted = pt.IsDeleted;
                    table.IsOriginal = pt.IsOriginal;
                    table.PartyTableStatusId = pt.PartyTableStatusId;
                }
            }

            RaisePropertyChanged(() => TablesLayout);
        }
        #endregion

    }
}
