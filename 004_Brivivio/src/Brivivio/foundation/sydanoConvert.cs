namespace Brivivio.foundation {
	using System;

	public sealed class sydanoConvert {
		public static int toInt32(object aVal) {
			return Convert.ToInt32(aVal);
		}
		public static int toInt32(object aVal, int aDefault) {
			if (aVal == null) return aDefault;
			if (aVal == DBNull.Value) return aDefault;
			return toInt32(aVal.ToString(), aDefault);
		}
		public static int toInt32(string aVal) {
			return Convert.ToInt32(aVal);
		}
		public static int toInt32(string aVal, int aDefault) {
			if (!isNumber(aVal)) return aDefault;
			int aResult;
			if (!int.TryParse(aVal, out aResult)) return aDefault;
			return aResult;
		}

		public static double toDouble(string aVal) {
			return Convert.ToDouble(aVal);
		}
		public static double toDouble(string aVal, double aDefault) {
			if (!isNumber(aVal)) return aDefault;
			double aResult;
			if (!double.TryParse(aVal, out aResult)) return aDefault;
			return aResult;
		}

		/// <summary>
		/// Strings pass when every char is a digit, '.', '+' or '-' in any order. So "1-2" passes
		/// here and is then rejected by TryParse, while "1e3" and " 5" are rejected.
		/// </summary>
		public static bool isNumber(object aObject) {
			if (aObject == null) { return false; }
			if (aObject is int) { return true; }
			if (aObject is float) { return true; }
			if (aObject is decimal) { return true; }
			if (aObject is double) { return true; }
			if (aObject is bool) { return false; }
			string astrValToTest = toString(aObject);
			if (astrValToTest == "") { return false; }
			foreach (char c in astrValToTest)
				if (!char.IsNumber(c) && c != '.' && c != '+' && c != '-') return false;
			return true;
		}

		public static string toString(object aVal) {
			if (aVal == null) return string.Empty;
			if (aVal == DBNull.Value) return string.Empty;
			return aVal.ToString();
		}
		/// <summary>
		/// Quotes are doubled but no enclosing quotes are added, booleans become 0 or 1, and a null
		/// aVal throws.
		/// </summary>
		public static string toString4CSV(object aVal) {
			Type t = aVal.GetType();

			if (t == typeof(int) || t == typeof(float) || t == typeof(double)) {
				return aVal.ToString();
			} else if (t == typeof(string)) {
				return aVal.ToString().Replace("\"", "\"\"");
			} else if (t == typeof(DateTime)) {
				return ((DateTime)aVal).ToString("yyyy-MM-dd HH:mm:ss");
			} else if (t == typeof(bool)) {
				if (!(bool)aVal) return "0";
				return "1";
			} else if (t == typeof(DBNull)) {
				return String.Empty;
			}
			return aVal.ToString();
		}
	}
}
