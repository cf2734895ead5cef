using System;
using UnityEngine;

public static class BuildVersion
{
	private static string sRevision = null;
	public static string Revision { get { if (sRevision == null) Load(); return sRevision; } }

	private static string sClientVersion = null;
	public static string ClientVersion { get { if (sClientVersion == null) Load(); return sClientVersion; } }

	private static int sBuildNumber = 0;
	public static int BuildNumber { get { if (sBuildNumber == 0) Load(); return sBuildNumber; } }

	private static string sLocalBuildNumber = "0.0.0";
	// Assuming that all the versions that devs run locally are either at 0.0.0, we don't want to
	// check for newer versions here since they won't valid anyways.
	public static bool isLocalBuild { get { return ClientVersion == sLocalBuildNumber; } }

	private static void Load()
	{
		// Local build defaults
		sRevision = "(Local Build)";
		sClientVersion = sLocalBuildNumber;

		// Load revision number
		TextAsset revision = Resources.Load<TextAsset>("REVISION");
		if (revision != null && revision.text.Contains("P4_REVISION:"))
		{
			string str = revision.text.Substring(revision.text.IndexOf("P4_REVISION:") + "P4_REVISION:".Length);
			int index = str.IndexOf("\n");
			if (index > 0)
				str = str.Substring(0, index);
			sRevision = str.TrimEnd('\r', '\n');
		}

		// Load client version
		if (revision != null && revision.text.Contains("CLIENT_VERSION:"))
		{
			string str = revision.text.Substring(revision.text.IndexOf("CLIENT_VERSION:") + "CLIENT_VERSION:".Length);
			int index = str.IndexOf("\n");
			if (index > 0)
				str = str.Substring(0, index);
			sClientVersion = str.Trim(new char[]{'\r', '\n', ' '});
		}

		// Load build number if defined
		sBuildNumber = 1;
		if (revision != null && revision.text.Contains("BUILD_NUMBER:"))
		{
			string str = revision.text.Substring(revision.text.IndexOf("BUILD_NUMBER:") + "BUILD_NUMBER:".Length);
			int index = str.IndexOf("\n");
			if (index > 0)
				str = str.Substring(0, index);
			sBuildNumber = int.Parse(str.Trim(new char[]{'\r', '\n', ' '}));
		}
	}
}
