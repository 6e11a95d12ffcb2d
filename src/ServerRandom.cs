using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The quick-play entry of the server list: the servers outside the zones; tapping it connects to
/// the one that answers fastest.
/// </summary>
public class ServerRandom : MonoBehaviour
{
	public ServerList serverList;
	public SpriteText updatedText;
	public bool serverDown;

	private readonly List<string> ips = new List<string>();
	private string fastest;
	private float updatedAt;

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
		int best = int.MaxValue;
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
	}

	public void updateTime()
	{
		updatedAt = Time.realtimeSinceStartup;
	}

	void Update()
	{
		if (updatedText != null) updatedText.Text = "Updated: " + Mathf.FloorToInt(Time.realtimeSinceStartup - updatedAt) + "s ago";
	}

	public void Pressed()
	{
		if (serverDown || ips.Count == 0) return;
		serverList.ConnectTo(fastest ?? ips[Random.Range(0, ips.Count)], false);
	}
}
