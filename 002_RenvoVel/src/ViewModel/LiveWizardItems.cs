using System;
using MvvmFoundation.Wpf;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    /// <summary>
    /// The entries the live wizard lists. IsSelected is null or true, never false, so the wizard
    /// code tests it with "== true".
    /// </summary>
    internal class WizardBase : ObservableObject
    {
        private bool? _isSelected;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool? IsSelected { get { return _isSelected; } set { _isSelected = value; RaisePropertyChanged(() => IsSelected); } }
    }

    internal class WizardSize : WizardBase
    {
        /// <summary>
        /// Size, Date, Time and the other plain auto-properties raise no change notice, so changing
        /// them after binding leaves the view stale.
        /// </summary>
        public int Size { get; set; }
    }

    internal class WizardDate : WizardBase
    {
        public DateTime Date { get; set; }
        public bool IsToday { get; set; }
    }

    internal class WizardTime : WizardBase
    {
        private bool _isBlocked;

        public DateTimeOffset Time { get; set; }
        /// <summary>
        /// Only IsSelected and IsBlocked notify, so a slot can be blocked or unblocked while it is
        /// shown.
        /// </summary>
        public bool IsBlocked { get { return _isBlocked; } set { _isBlocked = value; RaisePropertyChanged(() => IsBlocked); } }
    }

    internal class WizardDuration : WizardBase
    {
        public DateTimeOffset Start { get; set; }
        /// <summary>
        /// A DateTimeOffset rather than a TimeSpan, matching PartyModel.ExpectedDurationDateTime.
        /// </summary>
        public DateTimeOffset Duration { get; set; }
    }

    internal class WizardStatus : WizardBase
    {
        public PartyStatusDTO Status { get; set; }
    }

    internal class WizardLockedTables : WizardBase
    {
        /// <summary>
        /// Three-state: null is a choice of its own, distinct from true and false.
        /// </summary>
        public bool? Option { get; set; }
    }

    internal class WizardFlag : WizardBase
    {
        public MetadataBaseDTO Flag { get; set; }
    }

    internal class WizardOccasion : WizardBase
    {
        public MetadataBaseDTO Occasion { get; set; }
    }

    internal class WizardStage : WizardBase
    {
        public MetadataBaseDTO Stage { get; set; }
    }

    internal class WizardNoteTemplate : WizardBase
    {
        public MetadataBaseDTO NoteTemplate { get; set; }
    }

    internal class WizardReferrer : WizardBase
    {
        public EmployeeDTO Referrer { get; set; }
    }

    internal class WizardBookedBy : WizardBase
    {
        public EmployeeDTO BookedBy { get; set; }
    }

    internal class WizardRemovePatron : WizardBase
    {
        public PartyPatronDTO Patron { get; set; }
    }

    internal class WizardAttribute : WizardBase
    {
        public VenueAttributeDTO Attribute { get; set; }
    }
}
