using System;
using Brivivio.foundation;

namespace Brivivio.DAL {
 public class sydanoIDDAL {
    public static int activate;
    /// <summary>
    /// Runs on first use of the class, for example reading activate.
    /// </summary>
    static sydanoIDDAL() {
        sydanoAppCfg.registerGetTypeMethod (getType);
    } //static constructor

    //Delegate: for async schema builder
    public static Type getType (string aTypeName) {
        return Type.GetType (aTypeName);
    } //getType
 } //sydanoIDDAL
} //ns Brivivio
