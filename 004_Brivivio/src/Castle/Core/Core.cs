using System;
using System.Runtime.InteropServices;

namespace Castle.Core
{
    /// <summary>
    /// Enum members here take implicit values from 0 in declaration order and are visible to COM,
    /// so reordering them changes the numbers callers see.
    /// </summary>
    [ComVisible(true)]
    public enum DependencyType
    {
        Service,
        Parameter,
        ServiceOverride
    }

    [ComVisible(true)]
    public interface IInitializable
    {
        void Initialize();
    }

    [ComVisible(true)]
    public interface IRecyclable
    {
        void Recycle();
    }

    [ComVisible(true)]
    public interface IServiceEnabledComponent
    {
        void Service(IServiceProvider provider);
    }

    [ComVisible(true)]
    public interface IServiceProviderEx : IServiceProvider
    {
        T GetService<T>() where T : class;
    }

    [ComVisible(true)]
    public interface IServiceProviderExAccessor
    {
        IServiceProviderEx ServiceProvider { get; }
    }

    [ComVisible(true)]
    public interface IStartable
    {
        void Start();
        void Stop();
    }

    [ComVisible(true)]
    public interface IVertex
    {
        IVertex[] Adjacencies { get; }
    }

    [ComVisible(true)]
    public enum InterceptorReferenceType
    {
        Interface,
        Key
    }

    [ComVisible(true)]
    public enum LifecycleStepType
    {
        Commission,
        Decommission
    }

    [ComVisible(true)]
    public enum LifestyleType
    {
        /// <summary>
        /// Undefined is the zero member, so an unassigned LifestyleType reads as Undefined;
        /// PropertiesInspectionBehavior follows the same pattern.
        /// </summary>
        Undefined,
        Singleton,
        Thread,
        Transient,
        Pooled,
        Custom,
        PerWebRequest
    }

    [ComVisible(true)]
    public enum PropertiesInspectionBehavior
    {
        Undefined,
        None,
        All,
        DeclaredOnly
    }
}
