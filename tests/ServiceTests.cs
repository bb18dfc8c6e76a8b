/*
 * Tests that run the worker classes against LicensingServices.Program on a local port. License
 * files and the event log are kept in folders under the working directory. The fixture starts the
 * services once, serving a copy of their data in which this machine's host id replaces a
 * placeholder. Each test's constructor empties both folders, then writes license files, calls the
 * code and checks return values, files and logged messages. Parallel runs are switched off because
 * all tests share these folders, an environment variable and App.config.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using lmSubscribe;
using lmSubscribe.LicenseService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lmSubscribeService.Tests {
	/// <summary>
	/// The licensing services' stand-in, at the address of this project's App.config, with its
	/// data's host id set to this machine's.
	/// </summary>
	public class LicensingServicesStandIn : IDisposable {
		private HttpListener listener;

		public LicensingServicesStandIn() {
			// The settings must be read first, because Command.hostid runs the lmutil path they
			// supply.
			Common.ReadVariables(new Product());
			// This lets fulfillments queried by this machine's host id match entries in the data.
			File.WriteAllText("licensing-data.xml", File.ReadAllText("../../../../stubs/LicensingServices/data.xml").Replace("THIS-HOST", Command.hostid));
			listener = LicensingServices.Program.Start("http://localhost:8086/", "licensing-data.xml");
		}

		public void Dispose() {
			// Stopping the listener makes GetContext throw, which ends the serving thread.
			listener.Stop();
		}
	}

	/// <summary>
	/// Runs with the settings of this project's App.config; each test starts with an empty license
	/// folder and event log.
	/// </summary>
	public class ServiceTests : IClassFixture<LicensingServicesStandIn> {
		private static readonly string eventLog = Path.GetFullPath("eventlog");

		public ServiceTests() {
			foreach (string folder in new[] { "licenses", eventLog })
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			Directory.CreateDirectory("licenses");
			// Mono's local event log keeps entries as files under this folder, so deleting the
			// folder clears the log.
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + eventLog);
		}

		internal static string[] LogMessages() {
			// The folder may not exist until something is logged, so an empty array is returned
			// then.
			if (!Directory.Exists(eventLog))
				return new string[0];
			return new EventLog("Application").Entries.Cast<EventLogEntry>().Select(e => e.Message).ToArray();
		}

		internal static void WriteLicense(string productcode, params string[] lines) {
			File.WriteAllLines(Path.Combine("licenses", productcode + ".lic"), lines);
		}

		internal static string Expiry(int daysFromToday) {
			// Produces the day-month-year form that LicenseFile parses, with a three-letter
			// English month.
			return DateTime.Today.AddDays(daysFromToday).ToString("d-MMM-yyyy",
			    System.Globalization.CultureInfo.InvariantCulture);
		}

		private class Service : lmSubscribeService {
			public Thread Worker {
				// Reads the private worker thread by reflection, so renaming that field breaks
				// this helper.
				get { return (Thread)typeof(lmSubscribeService).GetField("threadProgram",
				    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this); }
			}
			public void Start() { OnStart(new string[0]); }
			public void End() { OnStop(); }
		}

		[Fact]
		public void ServiceRunsTheCheckOnStartAndStopsOnStop() {
			WriteLicense("PRODA", "INCREMENT fa vendor 1.0 " + Expiry(4) + " 1 SIGN=0");
			Service service = new Service();
			service.Start();
			// Polls every 100 ms, up to 300 times (about 30 s), until the worker's check logs the
			// 4 days of PRODA's only line.
			for (int i = 0; (i < 300) && !LogMessages().Contains("returning difference in days as 4"); i++)
				Thread.Sleep(100);
			Assert.Contains("returning difference in days as 4", LogMessages());
			Assert.True(service.Worker.IsAlive);
			service.End();
			Assert.True(service.Worker.Join(5000));
		}

		[Fact]
		public void AfterANightlyPassTheNextIsAt2331TheFollowingDay() {
			mainThread worker = new mainThread();
			System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			// At 23:40 the next 23:31 falls on the following day: 23 h 51 min ahead, 85,860,000
			// ms.
			typeof(mainThread).GetField("dtNow", flags).SetValue(worker, new DateTime(2026, 12, 13, 23, 40, 0));
			Assert.Equal((23 * 3600 + 51 * 60) * 1000, typeof(mainThread).GetMethod("sleepMillisecondsTo2331", flags).Invoke(worker, null));
		}

		[Fact]
		public void InstalledProductsAreThoseWithALicenseFile() {
			WriteLicense("PRODA", "INCREMENT fa vendor 1.0 permanent 1 SIGN=0");
			Product product = new Product();
			Common.ReadVariables(product);
			Assert.Equal(new[] { "PRODA" }, product.FindInstalledProducts());
			Assert.Equal("Product A", product.getFNOProductName("PRODA"));
		}

		[Fact]
		public void DayCountIsTheSoonestDatedLineCombinedWithTheRunningValue() {
			// f1 is permanent and f2's year 0 is no valid date, so both are skipped. The trailing
			// backslashes join f3 and f4 to their next lines, leaving 20 and 7 days, and f4's
			// upper-case month still parses.
			WriteLicense("PRODA",
			    "FEATURE f1 vendor 1.0 permanent 1 SIGN=0",
			    "INCREMENT f2 vendor 1.0 1-jan-0 1 SIGN=0",
			    "INCREMENT f3 vendor 1.0 " + Expiry(20) + " 1 \\",
			    "    SIGN=0",
			    "FEATURE f4 vendor \\",
			    "    1.0 " + Expiry(7).ToUpperInvariant() + " 1 SIGN=0");
			Common.ReadVariables(new Product());
			LicenseFile licensefile = new LicenseFile("PRODA", DateTime.Now);
			// A start of 0 takes 20, then 7. A start of 3 is smaller than both. A start of 30
			// falls to 20, then 7. PRODB has no file, so its 12 comes back unchanged.
			Assert.Equal(7, licensefile.getDifferenceInDays(0));
			Assert.Equal(3, licensefile.getDifferenceInDays(3));
			Assert.Equal(7, licensefile.getDifferenceInDays(30));
			Assert.Equal(12, new LicenseFile("PRODB", DateTime.Now).getDifferenceInDays(12));
		}

		[Fact]
		public void CleanupRemovesTheOldFileAndWriteStoresEveryLicenseText() {
			WriteLicense("PRODA", "INCREMENT old vendor 1.0 permanent 1 SIGN=0");
			Common.ReadVariables(new Product());
			LicenseFile licensefile = new LicenseFile("PRODA", DateTime.Now);
			licensefile.Cleanup();
			Assert.False(File.Exists(Path.Combine("licenses", "PRODA.lic")));
			licensefile.Write(new[] {
				new advancedFmtLCResponseDataType { upgradedFulfillmentInfo = new[] {
					new advancedFulfillmentLCInfoType { licenseText = "A" },
					new advancedFulfillmentLCInfoType { licenseText = "B" } } },
				new advancedFmtLCResponseDataType { upgradedFulfillmentInfo = new[] {
					new advancedFulfillmentLCInfoType { licenseText = "C" } } } });
			Assert.Equal(new[] { "A", "B", "C" }, File.ReadAllLines(Path.Combine("licenses", "PRODA.lic")));
		}
	
		[Fact]
		public void CheckSkipsAProductWithoutFulfillmentAndLeavesTheRefusedLicensesUnchanged() {
			WriteLicense("PRODA", "INCREMENT fa vendor 1.0 " + Expiry(9) + " 1 SIGN=0");
			WriteLicense("PRODB", "INCREMENT fb vendor 1.0 " + Expiry(6) + " 1 SIGN=0");
			string[] before = Directory.GetFiles("licenses").Select(File.ReadAllText).ToArray();
			// The test expects 6, the smaller count of the two files. It also expects the files to
			// stay unchanged, because Renew refuses every renewal.
			Assert.Equal(6, new mainThread().CheckLicense());
			Assert.Equal(before, Directory.GetFiles("licenses").Select(File.ReadAllText).ToArray());
			string[] log = LogMessages();
			int skipped = Array.IndexOf(log, Properties.Resources.ErrorMsg2 + "PRODB");
			Assert.True(skipped >= 0);
			Assert.True(Array.IndexOf(log, "Found the entitlement as ENT-100 and the fulfillment as FID-1002") > skipped);
			Assert.Contains("Specifying a valid date did not work either", log);
		}

		[Fact]
		public void WrongPasswordGivesADayCountOfZero() {
			WriteLicense("PRODA", "INCREMENT fa vendor 1.0 " + Expiry(9) + " 1 SIGN=0");
			System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(
			    System.Configuration.ConfigurationUserLevel.None);
			string password = config.AppSettings.Settings["password"].Value;
			// With this saved, the logon GET gets a 401, so Common.login logs an error and returns
			// null. The finally block restores the password for later tests.
			config.AppSettings.Settings["password"].Value = "wrong";
			config.Save();
			try {
				Assert.Equal(0, new mainThread().CheckLicense());
				Assert.Contains(Properties.Resources.ErrorMsg1, LogMessages());
			} finally {
				config.AppSettings.Settings["password"].Value = password;
				config.Save();
			}
		}
	}
}
