// Stand-in for the Facebook sign-in and invite dialog: it signs in only an identity that the host or a
// test handed it, and otherwise fails; the invite dialog invites the friends the host named.
using System;
using System.Collections.Generic;

namespace Facebook
{
	public static class FB
	{
		static string[] identity;
		static readonly List<string> friendsToInvite = new List<string>();

		public static bool IsLoggedIn { get; private set; }

		/// <summary>The host or a test hands the identity the next sign-in gets.</summary>
		public static void HandIdentity(string id, string name, string email)
		{
			identity = new[] { id, name, email };
		}

		/// <summary>The host or a test picks the friends the next invite dialog sends to.</summary>
		public static void PickFriends(params string[] ids)
		{
			friendsToInvite.Clear();
			friendsToInvite.AddRange(ids);
		}

		public static void LogIn(Action<string, string, string> succeeded, Action<string> failed)
		{
			if (identity == null) { IsLoggedIn = false; failed("Login cancelled"); return; }
			IsLoggedIn = true;
			succeeded(identity[0], identity[1], identity[2]);
		}

		/// <summary>Answers with the dialog's result address, which names each invited friend.</summary>
		public static void AppRequest(string message, Action<string> completed, Action<string> failed)
		{
			if (!IsLoggedIn) { failed("Not logged in"); return; }
			string url = "fbconnect://success?request=1";
			for (int i = 0; i < friendsToInvite.Count; i++) url += "&to%5B" + i + "%5D=" + Uri.EscapeDataString(friendsToInvite[i]);
			completed(url);
		}
	}
}
