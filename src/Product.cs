using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace lmSubscribe {
	/// <summary>
	/// The products named in the settings, each with its product name in the licensing services.
	/// </summary>
	public class Product {
		internal Dictionary<string, string> fnoProductNames = new Dictionary<string, string>();

		/// <summary>
		/// A product counts as installed when its license file is in the license folder.
		/// </summary>
		public List<string> FindInstalledProducts() {
			return fnoProductNames.Keys.Where(productcode => File.Exists(LicenseFile.PathOf(productcode))).ToList();
		}

		public string getFNOProductName(string productcode) {
			return fnoProductNames[productcode];
		}
	}
}
