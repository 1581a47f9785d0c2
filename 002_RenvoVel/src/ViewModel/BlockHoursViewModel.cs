/*
 * View model for the block hours slider that keeps the kiosk model it is given. Its Init takes
 * parameters but does nothing with them. On closing, it asks the model to close the slider on the
 * UI thread.
 */
using System;
using System.Linq.Expressions;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using RenvoVel.Model;
using RenvoVel.View;

namespace RenvoVel.ViewModel
{
    internal class BlockHoursViewModel : ValidatableViewModelBase
    {
        #region Constructor

        public BlockHoursViewModel(KioskModel model)
        {
            _model = model;
        }

        #endregion // Constructor

        public void Init(object sliderParams = null)
        {
         
        }

        public override void OnClosing()
        {
            // Invoke blocks until the dispatcher has run CloseSlider, so the close has finished
            // when OnClosing returns.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _model.CloseSlider(null, null);
            }));
        }

    }
}
