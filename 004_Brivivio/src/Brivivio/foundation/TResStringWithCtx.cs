using Brivivio.foundation;

namespace Brivivio.foundation {
	public struct TResStringWithCtx {
		public string str;
		public int lvl;
		public TResStringWithCtx(string aStr, string aLvl) {
			str = aStr;
			// 0 is passed to sydanoConvert.toInt32 as the fallback level.
			lvl = sydanoConvert.toInt32(aLvl, 0);
		}
	}
}
