using Brivivio.foundation;

namespace Brivivio.resourceFinders {

    public abstract class TbaxStringsManager
    {
        protected TbaxResourceSet resSet;
        public abstract string doFindStr(string aIdCat, string aIdString, string aIdOpW, string aIdRole, string aIdClassOwner,
            int aCtxLevel, string aStrDefault);
        public abstract System.Data.DataSet getCSStrings();
        public abstract void saveClientSideString(string aCat, string aIdStr, string aVal);
        public abstract void saveServerSideString(string aCat, string aIdStr,
            object aIdOpW, object aIdRole, string aIdClassOwner, int aLvl, string aVal);
        /// <summary>
        /// The set is assigned before the cache is loaded, so loadStrsInCache implementations can
        /// use resSet.
        /// </summary>
        public void setResSet(TbaxResourceSet aResSet)
        {
            resSet = aResSet;
            loadStrsInCache();
        }
        public abstract void loadStrsInCache();

    }

}
