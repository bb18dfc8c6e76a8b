using System.Diagnostics;

namespace lmSubscribe {
	/// <summary>
	/// Commands of the license manager's lmutil.
	/// </summary>
	public static class Command {
		/// <summary>
		/// This machine's INTERNET host id, from "lmutil lmhostid -internet -n", without the
		/// "INTERNET=" prefix.
		/// </summary>
		public static string hostid {
			get {
				ProcessStartInfo startInfo = new ProcessStartInfo(Common.lmutil, "lmhostid -internet -n");
				startInfo.UseShellExecute = false;
				startInfo.RedirectStandardOutput = true;
				using (Process lmutil = Process.Start(startInfo)) {
					string output = lmutil.StandardOutput.ReadToEnd().Trim();
					lmutil.WaitForExit();
					return output.Replace("INTERNET=", "");
				}
			}
		}
	}
}
