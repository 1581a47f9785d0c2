// Stand-in for the MVVM_Dialogs library (ServiceLocator), which no package registry serves.
// Keeps one factory per interface: a singleton registration hands out the same instance on every
// Resolve, a plain registration a new one each time.
using System;
using System.Collections.Generic;

namespace MVVM_Dialogs.Service
{
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, Func<object>> _services = new Dictionary<Type, Func<object>>();

        public static void RegisterSingleton<TInterface, TImplementation>() where TImplementation : TInterface, new()
        {
            var instance = new Lazy<TImplementation>(() => new TImplementation());
            lock (_services)
                _services[typeof(TInterface)] = () => instance.Value;
        }

        public static void Register<TInterface, TImplementation>() where TImplementation : TInterface, new()
        {
            lock (_services)
                _services[typeof(TInterface)] = () => new TImplementation();
        }

        public static TInterface Resolve<TInterface>()
        {
            Func<object> factory;
            lock (_services)
            {
                if (!_services.TryGetValue(typeof(TInterface), out factory))
                    throw new InvalidOperationException("No service is registered for " + typeof(TInterface).FullName + ".");
            }
            return (TInterface)factory();
        }
    }
}
