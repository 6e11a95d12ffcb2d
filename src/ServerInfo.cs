using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A zone in the server list: its servers' addresses, their load, and how fast the nearest one
/// answers; tapping it connects to the fastest.
/// </summary>
public class ServerInfo : MonoBehaviour
{
	public int zone;
	public CapacityScript speed;
	public CapacityScript capacity;
	public SpriteText updatedText;
	public ServerList serverList;

	public int serverPingSpeed = 100000;
	public bool pingedOnce;
	public bool serverDown;

	private readonly List<string> ips = new List<string>();
	private float updatedAt;

	// The address that answered fastest, else the first; null when the zone has none.
	private string fastest;

	public string GetIp()
	{
		if (ips.Count == 0) return null;
		return fastest ?? ips[0];
	}

	public void AddIp(string ip)
	{
		if (!ips.Contains(ip)) ips.Add(ip);
	}

	public void ClearIps()
	{
		ips.Clear();
		fastest = null;
	}

	public void InvokePinger()
	{
		StopCoroutine("PingAll");
		StartCoroutine("PingAll");
	}

	private System.Collections.IEnumerator PingAll()
	{
		int best = 100000;
		foreach (string ip in ips.ToArray())
		{
			Ping ping = new Ping(ip);
			while (!ping.isDone) yield return null;
			if (ping.time >= 0 && ping.time < best)
			{
				best = ping.time;
				fastest = ip;
			}
		}
		pingedOnce = true;
		serverPingSpeed = best;
		// Under 100 ms is fast, under 250 ms middling; no answer leaves the gauge empty.
		if (speed != null) speed.Capacity = best < 100 ? CapacityScript.CapacityEnum.Full : best < 250 ? CapacityScript.CapacityEnum.Half : best < 100000 ? CapacityScript.CapacityEnum.Little : CapacityScript.CapacityEnum.Empty;
	}

	public void updateTime()
	{
		updatedAt = Time.realtimeSinceStartup;
	}

	void Update()
	{
		if (updatedText != null) updatedText.Text = LanguageScript.Instance.getLanguage("Updated") + Mathf.FloorToInt(Time.realtimeSinceStartup - updatedAt) + LanguageScript.Instance.getLanguage("SecondsAgo");
	}

	public void Pressed()
	{
		if (!serverDown && GetIp() != null) serverList.ConnectTo(GetIp(), false);
	}
}
