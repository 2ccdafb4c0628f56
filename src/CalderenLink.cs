using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using SerializeUtils;

/// <summary>
/// Collects pushed stats and posts them in batches to the stats service at the address given to
/// Startup: when a batch is full, when SendInterval seconds have passed since the last post, on
/// Flush and on quit. Posts run in the background; a failed post is logged and its batch dropped.
/// </summary>
public class CalderenLink : MonoBehaviour
{
	private const int MaxBatch = 32;
	private const float SendInterval = 30f;

	private static readonly HttpClient client = new HttpClient();

	private string url;
	private string gameTag;
	private StatPacket pending = new StatPacket();
	private float timer;
	private Task posting;

	public void Startup(string url, string gameTag)
	{
		this.url = url;
		this.gameTag = gameTag;
		DontDestroyOnLoad(gameObject);
	}

	public void GotInt(string key, int value)
	{
		pending.Add(key, value);
		if (pending.Count >= MaxBatch)
			Flush();
	}

	public void GotString(string key, string value)
	{
		pending.Add(key, value);
		if (pending.Count >= MaxBatch)
			Flush();
	}

	public void Flush()
	{
		timer = 0f;
		if (pending.Count == 0)
			return;

		string body = pending.Encode(gameTag);
		pending = new StatPacket();
		Post(body);
	}

	private void Post(string body)
	{
		string target = url;
		Task sent = client.PostAsync(target, new StringContent(body, Encoding.UTF8, "application/json")).ContinueWith(task => {
			if (task.IsFaulted)
				Debug.LogWarning("Stats upload to " + target + " failed: " + task.Exception.GetBaseException().Message);
			else if (!task.Result.IsSuccessStatusCode)
				Debug.LogWarning("Stats upload to " + target + " failed: " + (int)task.Result.StatusCode);
		});
		// Posts still in flight are kept together, so quitting waits for all of them.
		posting = posting == null || posting.IsCompleted ? sent : Task.WhenAll(posting, sent);
	}

	void Update()
	{
		timer += Time.unscaledDeltaTime;
		if (timer >= SendInterval)
			Flush();
	}

	void OnApplicationQuit()
	{
		Flush();
		// The program ends after quit, so the posts in flight are waited for (a few seconds at most).
		if (posting != null)
			posting.Wait(TimeSpan.FromSeconds(5));
	}
}
