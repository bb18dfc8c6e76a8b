using System;
using System.Globalization;
using System.IO;
using lmSubscribe.LicenseService;

namespace lmSubscribe {
	/// <summary>
	/// A product's license file, &lt;license folder&gt;/&lt;product code&gt;.lic.
	/// </summary>
	public class LicenseFile {
		private string path;
		private DateTime now;

		public LicenseFile(string productcode, DateTime now) {
			path = PathOf(productcode);
			this.now = now;
		}

		internal static string PathOf(string productcode) {
			return Path.Combine(Common.licenseFolder, productcode + ".lic");
		}

		/// <summary>
		/// Combines the running value with the days left to the soonest expiry of the file's
		/// FEATURE and INCREMENT lines: the smaller of the two, where 0 means none seen yet.
		/// Permanent lines, and a year of 0, have no expiry.
		/// </summary>
		public int getDifferenceInDays(int days) {
			if (!File.Exists(path))
				return days;
			string text = File.ReadAllText(path).Replace("\\\r\n", " ").Replace("\\\n", " ");
			foreach (string line in text.Split('\n')) {
				string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				DateTime expiry;
				if ((fields.Length < 5) || ((fields[0] != "FEATURE") && (fields[0] != "INCREMENT")) ||
				    !DateTime.TryParseExact(fields[4], "d-MMM-yyyy", CultureInfo.InvariantCulture,
				        DateTimeStyles.None, out expiry))
					continue;
				int left = (expiry - now.Date).Days;
				if ((days == 0) || (left < days))
					days = left;
			}
			return days;
		}

		public void Cleanup() {
			File.Delete(path);
		}

		public void Write(advancedFmtLCResponseDataType[] lcDataArray) {
			using (StreamWriter writer = new StreamWriter(path)) {
				foreach (advancedFmtLCResponseDataType lcData in lcDataArray)
					foreach (advancedFulfillmentLCInfoType info in lcData.upgradedFulfillmentInfo)
						writer.WriteLine(info.licenseText);
			}
		}
	}
}
