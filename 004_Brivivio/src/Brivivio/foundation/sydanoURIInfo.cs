using System;

namespace Brivivio.foundation {
	public class sydanoURIInfo {
		public static string getAppName(string aURI) {
			var pth = aURI.Replace("//", "/").Split('/');
			return pth[pth.Length - 2];
		}

		public static string getVRoot(string aURI) {
			var pth = aURI.Split('/');
			string domain = pth[0];
			for (var i = 1; i < pth.Length - 1; i++) {
				domain = domain + "/" + pth[i];
			}
			return domain + "/";
		}

		public static string getDomain(string aURI) {
			if (string.IsNullOrEmpty(aURI)) { return string.Empty; }
			return aURI.Replace("//", "/").Split('/')[1];
		}
	}
}
