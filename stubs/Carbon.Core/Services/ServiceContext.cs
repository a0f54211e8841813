// Stands in for the absent engine: service registry and subsystem lifetime. SetUp lets subsystems add their
// dependents (a subsystem whose services are all registered is bound first, so it can hand them on), binds every
// IUse<T> of every subsystem to the service registered under T (here, in a parent or in Static), then calls SetUp
// in stage order; TearDown runs in reverse, then unbinds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Carbon.Core.Services
{
    public sealed class ServiceContext : ISetUp
    {
        private static readonly ServiceContext sStatic = new ServiceContext();
        private static readonly List<ServiceContext> sApplied = new List<ServiceContext>();

        private readonly Dictionary<Type, object> mServices = new Dictionary<Type, object>();
        private readonly List<(object Subsystem, int Stage)> mSubsystems = new List<(object, int)>();
        private readonly List<(object Subsystem, Type Service, object Bound)> mBindings = new List<(object, Type, object)>();
        private List<object> mSetUpOrder;
        private ServiceContext mParent;
        private int mDependentStage;

        public ServiceContext()
        {
        }

        public ServiceContext(ServiceContext parent)
        {
            mParent = parent;
        }

        public static ServiceContext Static => sStatic;

        public ISetUp ExternalListener { get; set; }

        public void AddService<T>(T service)
        {
            mServices[typeof(T)] = service;
        }

        public void Use<T>(T service)
        {
            mServices[typeof(T)] = service;
        }

        public T Get<T>()
        {
            if (TryFind(typeof(T), out var service))
            {
                return (T)service;
            }
            throw new InvalidOperationException($"No service {typeof(T)} is registered.");
        }

        public T GetService<T>()
        {
            return Get<T>();
        }

        // Whether a service is registered under T (here, in a parent or in Static).
        public bool HasService<T>()
        {
            return TryFind(typeof(T), out _);
        }

        public void AddSubsystem(object subsystem)
        {
            Add(subsystem, 0);
        }

        public void AddSubsystem(object subsystem, PreSetUp stage)
        {
            Add(subsystem, (int)stage);
        }

        public void AddSubsystem(object subsystem, SetUpDependents dependents, StartupSequence sequence)
        {
            Add(subsystem, (int)dependents + (int)sequence);
        }

        // Called from AddSubsystemDependents: the dependent joins the stage of the subsystem that adds it.
        public void AddSubsystemDependent(object subsystem)
        {
            Add(subsystem, mDependentStage);
        }

        public void SetUp()
        {
            if (mSetUpOrder != null)
            {
                throw new InvalidOperationException("The service context is already set up.");
            }
            var bound = new HashSet<object>(ReferenceEqualityComparer.Instance);
            for (int i = 0; i < mSubsystems.Count; ++i)
            {
                if (mSubsystems[i].Subsystem is IDependentSubsystem dependent)
                {
                    if (Bind(dependent, true))
                    {
                        bound.Add(dependent);
                    }
                    mDependentStage = mSubsystems[i].Stage;
                    dependent.AddSubsystemDependents(this);
                }
            }
            mSetUpOrder = mSubsystems.Select((entry, index) => (entry, index)).OrderBy(e => e.entry.Stage).ThenBy(e => e.index).Select(e => e.entry.Subsystem).ToList();
            foreach (var subsystem in mSetUpOrder)
            {
                if (!(subsystem is ServiceContext) && !bound.Contains(subsystem))
                {
                    Bind(subsystem, false);
                }
            }
            foreach (var subsystem in mSetUpOrder)
            {
                (subsystem as ISetUp)?.SetUp();
            }
            ExternalListener?.SetUp();
        }

        public void TearDown()
        {
            if (mSetUpOrder == null)
            {
                return;
            }
            ExternalListener?.TearDown();
            for (int i = mSetUpOrder.Count - 1; i >= 0; --i)
            {
                (mSetUpOrder[i] as ISetUp)?.TearDown();
            }
            for (int i = mBindings.Count - 1; i >= 0; --i)
            {
                var binding = mBindings[i];
                UseInterface(binding.Service).GetMethod("Unbind").Invoke(binding.Subsystem, new[] { binding.Bound });
            }
            mBindings.Clear();
            mSetUpOrder = null;
        }

        private void Add(object subsystem, int stage)
        {
            if (subsystem == null)
            {
                throw new ArgumentNullException(nameof(subsystem));
            }
            if (subsystem is ServiceContext child && child.mParent == null && child != this)
            {
                child.mParent = this;
            }
            mSubsystems.Add((subsystem, stage));
        }

        // With onlyIfComplete, nothing is bound unless every service is registered.
        private bool Bind(object subsystem, bool onlyIfComplete)
        {
            var services = subsystem.GetType().GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IUse<>))
                .Select(i => i.GetGenericArguments()[0])
                .OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
            if (onlyIfComplete && services.Any(t => !TryFind(t, out _)))
            {
                return false;
            }
            foreach (var serviceType in services)
            {
                if (!TryFind(serviceType, out var service))
                {
                    throw new InvalidOperationException($"{subsystem.GetType()} uses {serviceType}, which no context registers.");
                }
                UseInterface(serviceType).GetMethod("Bind").Invoke(subsystem, new[] { service });
                mBindings.Add((subsystem, serviceType, service));
            }
            return true;
        }

        private bool TryFind(Type serviceType, out object service)
        {
            if (this == sStatic)
            {
                for (int i = sApplied.Count - 1; i >= 0; --i)
                {
                    if (sApplied[i].TryFind(serviceType, out service))
                    {
                        return true;
                    }
                }
            }
            for (var context = this; context != null; context = context.mParent)
            {
                if (context.mServices.TryGetValue(serviceType, out service))
                {
                    return true;
                }
            }
            service = null;
            return this != sStatic && sStatic.mServices.TryGetValue(serviceType, out service);
        }

        private static Type UseInterface(Type serviceType)
        {
            return typeof(IUse<>).MakeGenericType(serviceType);
        }

        // While applied, lookups through ServiceContext.Static also see this context's services.
        public sealed class ApplyToContext : IDisposable
        {
            private ServiceContext mContext;

            public ApplyToContext(ServiceContext context)
            {
                mContext = context;
                sApplied.Add(context);
            }

            public void Dispose()
            {
                if (mContext != null)
                {
                    sApplied.Remove(mContext);
                    mContext = null;
                }
            }
        }
    }
}
