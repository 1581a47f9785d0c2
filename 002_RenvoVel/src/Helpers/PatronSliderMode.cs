namespace RenvoVel.Helpers
{
    /// <summary>
    /// How the patron details slider was opened: an existing or a new patron, each either on its
    /// own or from the live wizard. Init resets the mode to 0, Normal.
    /// </summary>
    enum PatronSliderMode
    {
        Normal = 0,
        New = 1,
        Wizard = 2,
        NewWizard = 3
    }
}
