// Stand-in for the MvvmValidation library (ValidationResultChangedEventArgs), which no package
// registry serves. Target is the name of the property whose errors changed.
using System;

namespace MvvmValidation
{
    public class ValidationResultChangedEventArgs : EventArgs
    {
        internal ValidationResultChangedEventArgs(object target)
        {
            Target = target;
        }

        public object Target { get; }
    }
}
