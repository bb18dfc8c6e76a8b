using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Web.Services.Protocols;

namespace lmSubscribe {
	/// <summary>
	/// Settings from the program's App.config, the logons to the two licensing services, and the
	/// event log.
	/// </summary>
	public static class Common {
		public static string hostid;
		public static string userId;
		private static string password;
		private static string licenseServiceUrl;
		private static string entitlementOrderServiceUrl;
		private static bool debug;
		internal static string licenseFolder;
		internal static string lmutil;

		/// <summary>
		/// The products are listed as "code=FNO product name" pairs separated by ';'.
		/// </summary>
		public static void ReadVariables(Product product) {
			KeyValueConfigurationCollection settings =
			    ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
			licenseServiceUrl = settings["LicenseServiceUrl"].Value;
			entitlementOrderServiceUrl = settings["EntitlementOrderServiceUrl"].Value;
			userId = settings["userId"].Value;
			password = settings["password"].Value;
			licenseFolder = settings["licenseFolder"].Value;
			lmutil = settings["lmutil"].Value;
			debug = settings["debug"].Value == "true";
			foreach (string pair in settings["products"].Value.Split(';')) {
				string[] codeAndName = pair.Split(new char[] { '=' }, 2);
				product.fnoProductNames[codeAndName[0].Trim()] = codeAndName[1].Trim();
			}
		}

		public static LicenseService.LicenseService loginLicensing() {
			return login(new LicenseService.LicenseService(), licenseServiceUrl);
		}

		public static EntitlementOrderService.EntitlementOrderService loginEntitlementOrderService() {
			return login(new EntitlementOrderService.EntitlementOrderService(), entitlementOrderServiceUrl);
		}

		/// <summary>
		/// Sets the service's URL and the user's credentials, then checks the logon with one
		/// authenticated request. Returns null when it is refused or the service cannot be reached.
		/// </summary>
		private static T login<T>(T client, string url) where T : SoapHttpClientProtocol {
			client.Url = url;
			client.Credentials = new NetworkCredential(userId, password);
			client.PreAuthenticate = true;
			try {
				WebRequest logon = WebRequest.Create(url);
				logon.Credentials = client.Credentials;
				logon.GetResponse().Close();
				return client;
			} catch (WebException e) {
				Error(global::lmSubscribeService.Properties.Resources.svcDispName, url + ": " + e.Message);
				return null;
			}
		}

		public static void Debug(string module, string message) {
			if (debug)
				EventLog.WriteEntry(module, message, EventLogEntryType.Information);
		}

		public static void Warn(string module, string message) {
			EventLog.WriteEntry(module, message, EventLogEntryType.Warning);
		}

		public static void Error(string module, string message) {
			EventLog.WriteEntry(module, message, EventLogEntryType.Error);
		}
	}
}
