using System;
using Brivivio.Foundation;
namespace Brivivio.BusinessMetaObjects
{
	/// <summary>
	/// A exception for xpCollectionObject algorithms (a business framework). You can treat XPException within the XPathApplication framework,
	/// generating special treatment for internal exceptions.
	/// </summary>
	public sealed class XPCAssertException : System.Exception
    {
      /// <summary>
      /// Override Constructor
      /// </summary>
      /// <param name="message">The message string to add</param>
      public XPCAssertException(String message) : base(message)
		{}
	}
    
    /// <summary>
    /// XPF Contants for normalized by algorithms, errors, results and actions
    /// </summary>
    public sealed class XPFConstants
    {
        /// <summary>
        /// Parameter for indicate use the template given
        /// </summary>
        public const bool ForceUseTheTemplate = true;
        /// <summary>
        /// Parameter for indicate don't use the template given
        /// </summary>
        public const bool DontForceUseTheTemplate = false;
    }
}
