/*
 * Sends messages to a chat webhook as a form post. Its payload field holds JSON built from the
 * default options, with text set to the message prefixed by the server name and key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class SlackPoster : Singleton<SlackPoster>
{
	public const string PostURL = "https://hooks.slack.com/services/YOUR_WORKSPACE_ID/YOUR_CHANNEL_ID/YOUR_WEBHOOK_TOKEN";
	public string OverridePostURL;
	public string optionsJson;

	private Dictionary<string, object> _defaultOption;
	private float _lastSend = 0f;

	public SlackPoster() 
	{
		OverridePostURL = PostURL;

		if (string.IsNullOrEmpty(optionsJson))
		{
			_defaultOption = new Dictionary<string, object>();
		}
		else
		{
			_defaultOption = MiniJSON.Json.Deserialize(optionsJson) as Dictionary<string, object>;
		}
	}

	public void Post(string message)
	{
		StartCoroutine(PostAsync(message));
	}
	
	public IEnumerator PostAsync(string message)
	{
		message = string.Format("Server: {0} PrivateKey: {1} M: {2}", Singleton<GameManager>.Instance.ServerConfig.GameName, Singleton<GameManager>.Instance.PrivateServerKey, message);
		// Records the send start in real time since startup, read back through lastSend.
		_lastSend = Time.realtimeSinceStartup;
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/x-www-form-urlencoded");
		
		var form = new WWWForm();

		if (_defaultOption.ContainsKey("text"))
		{
			// The shared options dictionary is reused, so each post overwrites the previous text
			// entry.
			_defaultOption["text"] = message;
		}
		else
		{
			_defaultOption.Add("text", message);
		}

		form.AddField("payload", MiniJSON.Json.Serialize(_defaultOption));

		var www = new WWW(OverridePostURL, form.data, headers);

		// Yielding the request keeps the coroutine alive until it completes.
		yield return www;
	}

	public float lastSend { get { return _lastSend; } }
}
