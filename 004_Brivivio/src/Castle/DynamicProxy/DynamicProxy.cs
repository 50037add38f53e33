using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace Castle.DynamicProxy
{
    [ComVisible(true)]
    public interface IInterceptorSelector
    {
        Castle.Core.Interceptor.IInterceptor[] SelectInterceptors(Type type, MethodInfo method, Castle.Core.Interceptor.IInterceptor[] interceptors);
    }

    [ComVisible(true)]
    public interface IProxyGenerationHook
    {
        bool ShouldInterceptMethod(Type type, MethodInfo methodInfo);
        void NonVirtualMemberNotification(Type type, MemberInfo memberInfo);
        void MethodsInspected();
    }
}

namespace Castle.DynamicProxy.Generators
{
    [ComVisible(true)]
    public enum ConstructorVersion
    {
        /// <summary>
        /// Values are explicit, so reordering the members keeps their numbers; WithTargetMethod is
        /// also the zero default.
        /// </summary>
        WithTargetMethod = 0,
        WithoutTargetMethod = 1
    }

    [ComVisible(true)]
    public enum InterfaceGeneratorType
    {
        /// <summary>
        /// Numbering starts at 1, so the zero default of this enum matches none of the named
        /// members; check for it before switching.
        /// </summary>
        WithTarget = 1,
        WithoutTarget = 2,
        WithTargetInterface = 3
    }
}

namespace Castle.DynamicProxy.Generators.Emitters
{
    internal delegate GenericTypeParameterBuilder[] ApplyGenArgs(string[] argumentNames);

    [ComVisible(true)]
    public interface IMemberEmitter
    {
        MemberInfo Member { get; }
        Type ReturnType { get; }
        void Generate();
        void EnsureValidCodeBlock();
    }
}

namespace Castle.DynamicProxy.Generators.Emitters.SimpleAST
{
    [ComVisible(true)]
    public interface IILEmitter
    {
        void Emit(IMemberEmitter member, ILGenerator gen);
    }
}
