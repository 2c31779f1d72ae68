/*
 * A test driver that, once started, sends one of two colored server messages, chosen by Random(),
 * every second for as long as the coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ServerChatSimulator : HurtMonoBehavior
{
	private List<IChatMessage> _messages = new List<IChatMessage>
	{
		new ServerChatMessage("Test message in blue!", Color.blue),
		new ServerChatMessage("Test message in yellow!", Color.yellow)
	};

	public void Start()
	{
		StartCoroutine(Spam());
	}

	private IEnumerator Spam()
	{
		// One WaitForSeconds instance is reused on every loop.
		WaitForSeconds waiter = new WaitForSeconds(1f);
		while (true)
		{
			Singleton<ChatManagerServer>.Instance.SendChatMessage(_messages.Random());
			yield return waiter;
		}
	}
}
