/*
 * Wraps the Facebook SDK's login and app-request dialog, passing each callback on to a static
 * event, and drops the result when nobody subscribes. retrieveFriendsFromUrl then reads the
 * invited ids out of the address the dialog returns.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook;

/// <summary>
/// Signing in with Facebook and inviting Facebook friends.
/// </summary>
public class FacebookRegistration : MonoBehaviour
{
	public static event Action<string, string, string> loginSucceededEvent;
	public static event Action<string> loginFailedEvent;
	public static event Action<string> dialogCompletedEvent;
	public static event Action<string> dialogFailedEvent;

	public bool isFbValid()
	{
		return FB.IsLoggedIn;
	}

	public void RegisterFacebook()
	{
		FB.LogIn(
			(fbid, name, email) => { if (loginSucceededEvent != null) loginSucceededEvent(fbid, name, email); },
			error => { if (loginFailedEvent != null) loginFailedEvent(error); });
	}

	public void InviteFriends(string message)
	{
		FB.AppRequest(message,
			url => { if (dialogCompletedEvent != null) dialogCompletedEvent(url); },
			error => { if (dialogFailedEvent != null) dialogFailedEvent(error); });
	}

	/// <summary>
	/// The invited friends' ids from the dialog's result address ("...&amp;to[0]=1&amp;to[1]=2").
	/// </summary>
	public static List<string> retrieveFriendsFromUrl(string url)
	{
		List<string> friends = new List<string>();
		int query = url.IndexOf('?');
		if (query < 0) return friends;
		foreach (string pair in url.Substring(query + 1).Split('&'))
		{
			string[] kv = pair.Split('=');
			// Only pairs that split into exactly two parts count, so a value containing '=' is
			// dropped; the key is unescaped first, so to%5B0%5D=12 reads as to[0] and adds 12.
			if (kv.Length == 2 && Uri.UnescapeDataString(kv[0]).StartsWith("to[")) friends.Add(Uri.UnescapeDataString(kv[1]));
		}
		return friends;
	}
}
