using System.Runtime.InteropServices;

namespace Castle.Core.Interceptor
{
    [ComVisible(true)]
    public interface IChangeProxyTarget
    {
        /// <summary>
        /// The new target is typed as object, so nothing at compile time ties it to the proxied
        /// type.
        /// </summary>
        void ChangeInvocationTarget(object target);
    }

    [ComVisible(true)]
    public interface IInterceptor
    {
        void Intercept(IInvocation invocation);
    }

    [ComVisible(true)]
    public interface IOnBehalfAware
    {
        void SetInterceptedComponentModel(ComponentModel target);
    }

    [ComVisible(true)]
    public interface IProxyTargetAccessor
    {
        object DynProxyGetTarget();
        IInterceptor[] GetInterceptors();
    }
}
