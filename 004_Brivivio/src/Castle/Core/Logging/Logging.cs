using System;
using System.Runtime.InteropServices;

namespace Castle.Core.Logging
{
    [ComVisible(true)]
    public interface IContextProperties
    {
        object this[string key] { get; set; }
    }

    [ComVisible(true)]
    public interface IContextStacks
    {
        IContextStack this[string key] { get; }
    }

    [ComVisible(true)]
    public interface IExtendedLogger : ILogger
    {
        IContextProperties GlobalProperties { get; }
        IContextProperties ThreadProperties { get; }
        IContextStacks ThreadStacks { get; }
    }

    [ComVisible(true)]
    public interface IExtendedLoggerFactory : ILoggerFactory
    {
        /// <summary>
        /// new hides the ILoggerFactory overloads with ones returning IExtendedLogger, so an
        /// implementer must supply both sets, at least one of them explicitly.
        /// </summary>
        new IExtendedLogger Create(Type type);
        new IExtendedLogger Create(string name);
        new IExtendedLogger Create(Type type, LoggerLevel level);
        new IExtendedLogger Create(string name, LoggerLevel level);
    }

    [ComVisible(true)]
    public interface ILoggerFactory
    {
        ILogger Create(Type type);
        ILogger Create(string name);
        ILogger Create(Type type, LoggerLevel level);
        ILogger Create(string name, LoggerLevel level);
    }

    [ComVisible(true)]
    public enum LoggerLevel
    {
        /// <summary>
        /// Values rise from Off = 0 to Debug = 5; numeric comparisons between levels depend on this
        /// order.
        /// </summary>
        Off,
        Fatal,
        Error,
        Warn,
        Info,
        Debug
    }
}
