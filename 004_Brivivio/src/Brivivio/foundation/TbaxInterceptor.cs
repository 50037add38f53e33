/*
 * Logs the start and end of method calls on classes marked with LogicCallLogger, using .NET
 * Remoting context interception. When such an object is constructed, LogicCallLogger adds a
 * LogicCallLoggerProperty to its new context, but only if sydanoAppCfg.logLogMethodsCall is set at
 * that moment. The property then supplies a LogicCallLoggerAspect sink placed in front of the
 * object's next sink. Each synchronous call passes through the aspect, which writes STARTS and
 * ENDS performance entries around the forwarded call. TbaxException puts a fixed prefix on every
 * message it carries.
 */
using System;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Messaging;

namespace Brivivio.foundation
{
    /// <summary>
    /// Message sink placed in front of one object's sink chain. It holds only the next sink and
    /// forwards every synchronous call to it.
    /// </summary>
    class LogicCallLoggerAspect : IMessageSink
    {
        readonly IMessageSink m_next;

        internal LogicCallLoggerAspect(IMessageSink next)
        {
            m_next = next;
        }

        public IMessageSink NextSink
        {
            get { return m_next; }
        }

        /// <summary>
        /// Asynchronous calls are not forwarded: any call arriving this way fails with
        /// InvalidOperationException.
        /// </summary>
        public System.Runtime.Remoting.Messaging.IMessageCtrl AsyncProcessMessage(System.Runtime.Remoting.Messaging.IMessage msg, System.Runtime.Remoting.Messaging.IMessageSink replySink)
        {
            throw new InvalidOperationException();
        }

        //Where the magic happens...
        // This is the method that is executed synchronously when an
        // intercepted class member is called.
        public IMessage SyncProcessMessage(IMessage msg)
        {
            IMethodMessage mmsg = msg as IMethodMessage;
            // Label written to the log is the short type name and the method name, so a call to
            // save on a class Order gives Order.save.
            string callStr = Type.GetType(mmsg.TypeName).Name + "." + mmsg.MethodName;
            // Calls to any method named in this list are forwarded without STARTS or ENDS entries.
            // Every other method name is logged.
            bool logIt = ( msg is IMethodMessage ) && (
                mmsg.MethodName != "getFormDesignProperty4Category" &&
		        mmsg.MethodName != "FieldGetter" &&
		        mmsg.MethodName != "getId_" &&
		        mmsg.MethodName != "getLayoutDesignExists" &&
		        mmsg.MethodName != "replaceMacro" &&
		        mmsg.MethodName != "getInitClientSideCommands" &&
		        mmsg.MethodName != "getCCId" &&
		        mmsg.MethodName != "getIdForUIConfigContexts" &&
		        mmsg.MethodName != "getIdForUIConfigContextsE2" &&
		        mmsg.MethodName != "f" &&
		        mmsg.MethodName != "getNominalValue" &&
		        mmsg.MethodName != "getNominalFieldNamesForSELECT" &&
		        mmsg.MethodName != "FieldSetter" && 
		        mmsg.MethodName != "setAsAvailable" &&
		        mmsg.MethodName != "doSetAsAvailable" &&
		        mmsg.MethodName != "getNominalFieldNamesForSELECT" &&
		        mmsg.MethodName != "setSELECTFields" &&
		        mmsg.MethodName != "getFieldByName" &&
		        mmsg.MethodName != "setOpWConfig" &&
		        mmsg.MethodName != "loadDesign" &&
		        mmsg.MethodName != "getLogContextInfo" &&
		        mmsg.MethodName != "saveUIUserSetting" &&
		        mmsg.MethodName != "resetClientCommands" &&
		        mmsg.MethodName != "getLogContextInfo" &&
		        mmsg.MethodName != "getLogContextInfo" &&
		        mmsg.MethodName != "resetClientCommands" &&
		        mmsg.MethodName != "getFormDesignProperty4Attr" &&
		        mmsg.MethodName != "getCanEdit" &&
		        mmsg.MethodName != "getCanInsert" &&
		        mmsg.MethodName != "getCanDelete" &&
		        mmsg.MethodName != "getClassClasifCreationCode" &&
		        mmsg.MethodName != "getShowFilterPanel" &&
		        mmsg.MethodName != "getShowCmdBar" &&
		        mmsg.MethodName != "getClassViewerHint" &&
		        mmsg.MethodName != "getClassViewerTitle" &&
		        mmsg.MethodName != "getGUICmds" &&
		        mmsg.MethodName != "calcVisibiltyOfGUICommands" &&
		        mmsg.MethodName != "fireEventsForFastCatalogIfApply" &&
		        mmsg.MethodName != "getYourStrings" &&
                mmsg.MethodName != "sqlCustomConditionAdd" &&
                mmsg.MethodName != "setOuterScopeMasterData"
                );
            if (logIt) 
		        PreProcessMethodCall( msg, callStr );
            // The call is forwarded whether or not it is logged. The ENDS entry is written only
            // after the next sink returns, so the time between the two entries spans the call
            // itself.
            IMessage resMsg = m_next.SyncProcessMessage(msg);
	        if ( logIt )
		        PostProcess( msg, callStr );
            return resMsg;
        }
        
        void PreProcessMethodCall( IMessage msg, string aCallStr ) 
        {
            sydanoAppCfg.logPerformanceInfo(string.Format("{0} STARTS", aCallStr));
        }
        
        void PostProcess( IMessage aMsg, string aCallStr )
        {
            sydanoAppCfg.logPerformanceInfo( string.Format("{0} ENDS", aCallStr) );
        }
    }



    /// <summary>
    /// Context property that supplies the aspect. The runtime asks it for an object sink, and it
    /// wraps the given next sink in a new LogicCallLoggerAspect. IsNewContextOK accepts every
    /// context and Freeze does nothing.
    /// </summary>
    public class LogicCallLoggerProperty : IContextProperty, IContributeObjectSink
    {
        public IMessageSink GetObjectSink(MarshalByRefObject o, IMessageSink next)
        {
            return new LogicCallLoggerAspect(next);
        }

        public bool IsNewContextOK(Context newCtx)
        {
	        return true;
        }

        public void Freeze(Context newContext)
        {
        }

        public string Name
        {
            get { return "Nombre"; }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class LogicCallLogger : ContextAttribute
    {
        public LogicCallLogger(  )
            : base ("Security"	) 
        {
        }

        /// <summary>
        /// The flag is read at each construction. Changing logLogMethodsCall affects only objects
        /// created afterwards, and objects built while it is off get no logging sink.
        /// </summary>
        public override void GetPropertiesForNewContext(IConstructionCallMessage ccm)
        {
	        if ( sydanoAppCfg.logLogMethodsCall )
		        ccm.ContextProperties.Add(new LogicCallLoggerProperty());
        }

    
    }

    /// <summary>
    /// Every message gets the "SYDANOExc:" prefix so these exceptions can be told apart in logs.
    /// </summary>
    public sealed class TbaxException : Exception
    {
        /// <summary>
        /// aMessage is a composite format string, filled with aParams before the prefix is added.
        /// </summary>
        public TbaxException(string aMessage, params object[] aParams)
            : base("SYDANOExc:" + string.Format(aMessage, aParams)) { }
        public TbaxException(string aMessage)
            : base("SYDANOExc:" + aMessage) { }
        /// <summary>
        /// Uses the wrapped exception's string form as the message text but does not set it as
        /// InnerException; the two-argument overload below does.
        /// </summary>
        public TbaxException(Exception aException)
            : base("SYDANOExc:" + aException) { }
        public TbaxException(string aMessage, Exception aException)
            : base("SYDANOExc:" + aMessage, aException) { }
    }
}
