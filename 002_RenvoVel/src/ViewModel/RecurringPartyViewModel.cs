/*
 * Backs a slider where a party is either turned into a recurring series or has members of its
 * existing series deleted. Init must run first with an object exposing Party. It resets state,
 * rebuilds the validation rules and, for a party that already has a Ticket, loads every live party
 * sharing that Ticket. Create posts the party id, the date range and a weekday bitmask, then waits
 * for the server. Delete marks the selected members as deleted and syncs each one. Both run on a
 * background task, use IsBusy to block re-entry and call Init again when they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using RenvoVel.Model;
using RenvoVel.Helpers;
using MvvmValidation;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.CodeDom.Compiler;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Windows.Threading;
using System.CodeDom;
using System.Threading;
using System.Threading.Tasks;

namespace RenvoVel.ViewModel
{
	class RecurringPartyViewModel : ValidatableViewModelBase
	{
		#region Fields

		PartyDTO _party;
		DateTime? _fromDate;
		DateTime? _untilDate;
		List<RecurringDayDTO> _days;
		/// <summary>
		/// Null for a party without a Ticket and after every reset; otherwise holds the series
		/// members.
		/// </summary>
		List<PartyDTO> _recurringParties;
		bool _isNew;
		bool _checkHeader;

		private RelayCommand _createRecurringCommand;
		private RelayCommand _deleteRecurringCommand;
		private RelayCommand<RecurringDayDTO> _selectDayCommand;
		private RelayCommand<PartyDTO> _showPartyCommand;
		private RelayCommand<PartyDTO> _selectRecurringCommand;
		private RelayCommand _checkHeaderCommand;

		#endregion // Fields

		#region Constructor

		/// <summary>
		/// Only stores the model. Days stays null until Init runs, so CanCreateRecurring reports
		/// false before then.
		/// </summary>
		public RecurringPartyViewModel(KioskModel model)
		{
			_model = model;
		}

		#endregion //Constructor

		#region Presentation Properties

		public void Init(dynamic sliderParams = null)
		{
			// The property setters in ResetProperties already trigger validation, so
			// Validator.Reset afterwards clears those results and the form opens without error
			// messages.
			ResetProperties();
			Validator.RemoveAllRules();
			ConfigureValidationRules();
			Validator.Reset();
			Party = (PartyDTO)sliderParams.Party;
			// A null or empty Ticket means the party is not yet part of a series.
			this.IsNew = String.IsNullOrEmpty(this.Party.Ticket);
			if (!this.IsNew)
			{
				// Series members are matched by an equal Ticket and ordered by their expected
				// time.
				RecurringParties = _model.Data.LiveParties.Where(x => x.Ticket == this.Party.Ticket).OrderBy(x => x.ExpectedDateTime).ToList();
			}
			// Also clears the busy flag, because the create and delete commands call Init from
			// their finally blocks.
			this.IsBusy = false;
		}

		public PartyDTO Party
		{
			get { return _party; }
			set
			{
				_party = value;
				base.RaisePropertyChanged(() => this.Party);
			}
		}

		public DateTime? FromDate
		{
			get { return _fromDate; }
			set
			{
				_fromDate = value;
				base.RaisePropertyChanged(() => this.FromDate);
				Validator.Validate(() => this.FromDate);
				// CanCreateRecurring depends on whether the dates are null, so the UI is told to
				// re-read it.
				base.RaisePropertyChanged(() => this.CanCreateRecurring);
			}
		}

		public DateTime? UntilDate
		{
			get { return _untilDate; }
			set
			{
				_untilDate = value;
				base.RaisePropertyChanged(() => this.UntilDate);
				Validator.Validate(() => this.UntilDate);
				base.RaisePropertyChanged(() => this.CanCreateRecurring);
			}
		}

		public List<RecurringDayDTO> Days
		{
			get { return _days; }
			set
			{
				_days = value;
				base.RaisePropertyChanged(() => this.Days);
			}
		}

		public List<PartyDTO> RecurringParties
		{
			get { return _recurringParties; }
			set
			{
				_recurringParties = value;
				base.RaisePropertyChanged(() => this.RecurringParties);
			}
		}

		public bool IsNew
		{
			get { return _isNew; }
			set
			{
				_isNew = value;
				base.RaisePropertyChanged(() => this.IsNew);
			}
		}

		public bool CheckHeader
		{
			get { return _checkHeader; }
			set
			{
				_checkHeader = value;
				base.RaisePropertyChanged(() => this.CheckHeader);
			}
		}

		/// <summary>
		/// True only when the days list exists, at least one day is selected and both dates are
		/// set. The date rules are not checked here; the create command checks them through
		/// IsValid.
		/// </summary>
		public bool CanCreateRecurring
		{
			get
			{
				if (this.Days != null)
				{
					return Days.Any(x => x.IsSelected) && this.FromDate != null && this.UntilDate != null;
				}

				return false;
			}
		}

		/// <summary>
		/// Builds seven entries with DayOfWeek 0 to 6, all unselected.
		/// </summary>
		private List<RecurringDayDTO> GetDays()
		{
			var result = new List<RecurringDayDTO>();
			for (var i = 0; i < 7; i++)
			{
				result.Add(new RecurringDayDTO(i));
			}
			return result;
		}

		void ResetProperties()
		{
			// FromDate defaults to today and UntilDate starts empty, so the required rule makes
			// the user pick an end date.
			this.FromDate = DateTime.Today;
			this.UntilDate = null;
			this.Party = new PartyDTO();
			this.RecurringParties = null;
			this.IsNew = false;
			this.CheckHeader = false;

			this.Days = GetDays();

			base.RaisePropertyChanged(() => this.CanCreateRecurring);
		}

		public override void OnClosing()
		{
			// Runs CloseSlider on the UI thread, since closing may be requested from another
			// thread.
			Application.Current.Dispatcher.Invoke((Action)(() =>
			{
				_model.CloseSlider();
			}));
		}


		/// <summary>
		/// Command for creating repeating party.
		/// </summary>
		public ICommand CreateRecurringCommand
		{
			get
			{
				return _createRecurringCommand ?? (_createRecurringCommand = new RelayCommand(
				() => // Execute
				{
					// IsValid shows a failure toast when a rule fails; the busy and day checks
					// return silently.
					if (!IsValid() || IsBusy || this.Days.All(x => !x.IsSelected))
						return;
					// A party that already has a ticket is already in a series, so there is
					// nothing to create.
					if (this.Party.Ticket != null)
						return;

					this.IsBusy = true;

					// Each selected day adds 2 to the power of its DayOfWeek, so days 1 and 3 give
					// 2 + 8 = 10.
					dynamic obj = JObject.FromObject(new
					{
						RecurringParty = new
						{
							PartyId = this.Party.Id,
							ExpectedFromDate = _model.ToVenueOffset(this.FromDate),
							ExpectedUntilDate = _model.ToVenueOffset(this.UntilDate),
							WeekDays = this.Days.Where(x => x.IsSelected).Sum(x => (int)Math.Pow(2, x.DayOfWeek))
						}
					});

					// Moved off the UI thread because posting and the one-second sleeps block.
					Task.Run(() =>
					{
						try {
							// Create party
							this.Party.IsLocalParty = true;
							// IsLocalParty is set to true before posting so the loop below can
							// tell when something else has cleared it.
							var data = _model.PostRecurringParty(obj);
							// Storing the returned value as the Ticket makes the later Init treat
							// the party as existing and load its series.
							this.Party.Ticket = data;

							// Wait 5 sec for it to finish on the server
							for (var i = 0; i < 5; i++)
							{
								// Stops early once IsLocalParty is changed elsewhere; otherwise it
								// gives up after about five seconds without reporting anything.
								if (this.Party.IsLocalParty != true)
								{
									break;
								}
								Thread.Sleep(1000);
							}
						} catch (Exception e) {
							// After logging and the toast, the finally block still reloads the
							// view.
							Logger.WriteMessage("RecurringPartyViewModel.CreateRecurringCommand", e);
							_model.AddToast(ResourcesHelper.Get("Dict_Err_UnableToAccessServer"), ToastsTypes.FailToast);
						} finally {
							// Update after party created
							Init(new
							{
								Party = this.Party
							});

							this.IsBusy = false;
						}
					});
				}));
			}
		}

		/// <summary>
		/// Command for deleting selected repeating parties.
		/// </summary>
		public ICommand DeleteRecurringCommand
		{
			get
			{
				return _deleteRecurringCommand ?? (_deleteRecurringCommand = new RelayCommand(
				() => // Execute
				{
					// Deleting only applies to a party that already belongs to a series.
					if (IsBusy || this.IsNew || String.IsNullOrEmpty(this.Party.Ticket))
						return;

					this.IsBusy = true;

					// Remove from the live list
					Task.Run(() =>
					{
						try {
							if (this.RecurringParties != null)
							{
								// Null when the metadata has no status with the Deleted id.
								var deletedStatus = _model.Data.Metadata.PartyStatuses.FirstOrDefault(x => x.Id == PartyStatuses.Deleted);
								foreach (var p in this.RecurringParties.Where(x => x.IsSelected == true))
								{
									// Clearing the Ticket here and on the server removes the party
									// from the series, so the next Init no longer lists it.
									p.Ticket = null;
									p.PartyStatus = deletedStatus;
									p.IsLocalParty = true;

									var obj = JObject.FromObject(new
									{
										Ticket = default(string),
										PartyStatusId = PartyStatuses.Deleted
									});

									// Sends one PUT per selected party, one after another.
									_model.SyncParty(p.Id, obj, "PUT");
								}
							}

							Application.Current.Dispatcher.Invoke(() =>
							{
								// Tells the live view model that parties left the series, using
								// the RecurRemove action.
								_model.CloseSlider("Notify Live ViewModel", new
								{
									Action = (int)RenvoVel.Model.KioskModel.PartiesListAction.RecurRemove
								});
							});
						} catch {
						} finally {
							// Update after parties deleted
							Init(new
							{
								Party = this.Party
							});

							this.IsBusy = false;
						}
					});
				}));
			}
		}


		/// <summary>
		/// Selects or deselects day in repeating group.
		/// </summary>
		public ICommand SelectDayCommand
		{
			get
			{
				return _selectDayCommand ?? (_selectDayCommand = new RelayCommand<RecurringDayDTO>(
				day => // Execute
				{
					if (day == null)
						return;

					day.IsSelected = !day.IsSelected;

					base.RaisePropertyChanged(() => this.CanCreateRecurring);
				}));
			}
		}

		/// <summary>
		/// Shows party which is already part of recurring group.
		/// </summary>
		public ICommand ShowPartyCommand
		{
			get
			{
				return _showPartyCommand ?? (_showPartyCommand = new RelayCommand<PartyDTO>(
				party => // Execute
				{
					// The busy flag is set and cleared within one synchronous call. The live view
					// is asked to show the party on its Queued page.
					this.IsBusy = true;

					dynamic param = new
					{
						Selected = (int)KioskModel.PartyPageSelected.Queued,
						Party = party
					};

					_model.CloseSlider("Notify Live ViewModel", param);

					this.IsBusy = false;
				}));
			}
		}

		public ICommand SelectRecurringCommand
		{
			get 
			{
				return _selectRecurringCommand ?? (_selectRecurringCommand = new RelayCommand<PartyDTO>(party => 
				{
					if (party == null)
						return;

					// IsSelected is a nullable bool that this toggles between true and null, never
					// false.
					if (party.IsSelected == true)
						party.IsSelected = null;
					else
						party.IsSelected = true;

					// The header box counts as checked only when every series member is selected.
					CheckHeader = this.RecurringParties.All(x => x.IsSelected == true);
				}));
			}
		}

		public ICommand CheckHeaderCommand
		{
			get 
			{
				return _checkHeaderCommand ?? (_checkHeaderCommand = new RelayCommand(() => 
				{
					if (this.RecurringParties == null)
						return;

					// Copies the header's current state to every row as true or null, matching the
					// values SelectRecurringCommand uses.
					var isSelected = this.CheckHeader ? true : (bool?)null;
					foreach (var p in RecurringParties)
					{
						p.IsSelected = isSelected;
					}

					CheckHeader = this.RecurringParties.All(x => x.IsSelected == true);
				}));
			}
		}

		#endregion // Presentation Properties

		#region Validation
		private bool IsValid(bool showMsg = true)
		{
			// Runs every configured rule. The toast can be suppressed with showMsg set to false,
			// but the result is still false.
			var result = Validator.ValidateAll();

			if (!result.IsValid)
			{
				if (showMsg)
				{
					_model.AddToast(ResourcesHelper.Get("Dict_FixValidationErrors"), ToastsTypes.FailToast);
				}
				return false;
			}

			return true;
		}

		// Rules for validation.
		private void ConfigureValidationRules()
		{
			// Start date required
			Validator.AddRequiredRule(() => FromDate, string.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_FromDate")));

			// Start date must be starting from 
			Validator.AddRule(() => FromDate, () =>
			{
				// A missing date is left to the required rule, so only one message appears.
				if (this.FromDate == null)
					return RuleResult.Valid();

				var errorMessage = string.Format(ResourcesHelper.Get("Dict_Valid_DateMustBeStartingFrom"), DateTime.Today.ToString(ResourcesHelper.Get("Dict_Date_DateTime6")));
				return RuleResult.Assert(this.FromDate >= DateTime.Today, errorMessage);
			});

			// Until date required
			Validator.AddRequiredRule(() => UntilDate, string.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_UntilDate")));

			// Until date must be later than start 
			Validator.AddRule(() => UntilDate, () =>
			{
				if (this.FromDate == null)
					return RuleResult.Valid();

				var errorMessage = string.Format(ResourcesHelper.Get("Dict_Valid_DateMustBeLaterThen"), string.Format("'{0}'", ResourcesHelper.Get("Dict_FromDate")));
				// The comparison is inclusive, so an end date equal to the start date passes.
				return RuleResult.Assert(this.UntilDate >= this.FromDate, errorMessage);
			});

			// Until date must be no later than 90 days from today
			Validator.AddRule(() => UntilDate, () =>
			{
				if (this.UntilDate == null)
					return RuleResult.Valid();

				// The limit is today plus 90 days, and reaching that day exactly is still valid.
				var maxDate = DateTime.Today.Add(TimeSpan.FromDays(90));
				var errorMessage = string.Format(ResourcesHelper.Get("Dict_Valid_DateMustBeEarlierThen"), string.Format("'{0}'", ResourcesHelper.Get("Dict_FromDate")));
				return RuleResult.Assert(maxDate >= this.UntilDate, errorMessage);
			});

			// Until date must be starting from 
			Validator.AddRule(() => UntilDate, () =>
			{
				if (this.UntilDate == null)
					return RuleResult.Valid();

				var errorMessage = string.Format(ResourcesHelper.Get("Dict_Valid_DateMustBeStartingFrom"), DateTime.Today.ToString(ResourcesHelper.Get("Dict_Date_DateTime6")));
				return RuleResult.Assert(this.UntilDate >= DateTime.Today, errorMessage);
			});
		}

		#endregion // Validation


		#region Binding classes

		/// <summary>
		/// Represents one selectable weekday. Its DayOfWeek is the exponent used in the create
		/// command's bitmask.
		/// </summary>
		public class RecurringDayDTO : BaseDTO
		{
			bool _isSelected;

			public RecurringDayDTO(int dayOfWeek)
			{
				this.DayOfWeek = dayOfWeek;
				// Resource keys are numbered from 1, so DayOfWeek 0 reads key "Dict_Day_1".
				this.Title = ResourcesHelper.Get("Dict_Day_" + (dayOfWeek + 1));
			}

			public int DayOfWeek
			{
				get;
				set;
			}

			public string Title
			{
				get;
				set;
			}

			public bool IsSelected
			{
				get { return _isSelected; }
				set
				{
					_isSelected = value;
					// Raises a change notification so the bound control updates when
					// SelectDayCommand toggles the day.
					RaisePropertyChanged("IsSelected");
				}
			}
		}
		#endregion
	}
}
