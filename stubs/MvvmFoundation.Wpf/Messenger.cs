// Stand-in for the MvvmFoundation.Wpf library (Messenger), which no package registry serves.
// Callbacks are kept per message key; every callback registered under a key runs, a key nobody
// registered does nothing.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace MvvmFoundation.Wpf
{
    public class Messenger
    {
        /// <summary>
        /// Holds strong references to callbacks, unlike MvvmFoundation, which keeps them weakly, so
        /// registered targets stay alive here.
        /// </summary>
        private readonly Dictionary<string, List<Delegate>> _actions = new Dictionary<string, List<Delegate>>();

        public void Register(string message, Action callback) => Add(message, callback);

        public void Register<T>(string message, Action<T> callback) => Add(message, callback);

        public void NotifyColleagues(string message) => NotifyColleagues(message, null);

        public void NotifyColleagues(string message, object parameter)
        {
            Delegate[] actions;
            lock (_actions)
            {
                if (!_actions.TryGetValue(message, out var list))
                    return;
                actions = list.ToArray();
            }
            foreach (var action in actions)
            {
                if (action is Action plain)
                    plain();
                else
                {
                    try
                    {
                        action.DynamicInvoke(parameter);
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
        }

        private void Add(string message, Delegate callback)
        {
            if (string.IsNullOrEmpty(message))
                throw new ArgumentException("A message key is required.", nameof(message));
            lock (_actions)
            {
                if (!_actions.TryGetValue(message, out var list))
                    _actions[message] = list = new List<Delegate>();
                list.Add(callback);
            }
        }
    }
}
