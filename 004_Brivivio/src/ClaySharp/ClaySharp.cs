using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ClaySharp
{
    [ComVisible(true)]
    public interface IClayActivator
    {
        object CreateInstance(Type baseType, IEnumerable<IClayBehavior> behaviors, IEnumerable<object> arguments);
    }

    [ComVisible(true)]
    public interface IClayBehaviorProvider
    {
        IClayBehavior Behavior { get; }
    }

    [ComVisible(true)]
    public interface ILogger
    {
        bool IsEnabled(LogLevel level);
        void Log(LogLevel level, Exception exception, string format, params object[] args);
    }

    [ComVisible(true)]
    public interface INamedEnumerable<T> : IEnumerable<T>, IEnumerable
    {
        IEnumerable<T> Positional { get; }
        IDictionary<string, T> Named { get; }
    }

    [ComVisible(true)]
    public enum LogLevel
    {
        /// <summary>
        /// Levels rise from Debug = 0 to Fatal = 4, the reverse of Castle's LoggerLevel where Debug
        /// is highest; don't compare the two numerically.
        /// </summary>
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }
}
