using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;

public class ControlMappingQuery
{
	/// <summary>
	/// Returns the name of the first button bound to the action; successful lookups are cached
	/// until Clear.
	/// </summary>
	public string GetMapping(string actionName)
	{
		string text;
		if (!this._mappings.TryGetValue(actionName, out text))
		{
			try
			{
				// Includes disabled maps; only the first binding found is used.
				List<ActionElementMap> list = Enumerable.ToList<ActionElementMap>(Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.maps.ButtonMapsWithAction(actionName, true));
				if (list.Count > 0)
				{
					ActionElementMap actionElementMap = list[0];
					this._mappings.Add(actionName, actionElementMap.elementIdentifierName);
					this._mappingActions.Add(actionName, actionElementMap);
					text = actionElementMap.elementIdentifierName;
				}
				else
				{
					// Missing and failed lookups are not cached, so they are retried on every
					// call.
					text = "NO MAPPING";
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				text = "ERROR";
			}
		}
		return text;
	}

	/// <summary>
	/// Shares both caches with GetMapping, so a lookup by either method fills both.
	/// </summary>
	public ActionElementMap GetMappingAction(string actionName)
	{
		ActionElementMap actionElementMap;
		if (!this._mappingActions.TryGetValue(actionName, out actionElementMap))
		{
			try
			{
				List<ActionElementMap> list = Enumerable.ToList<ActionElementMap>(Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.maps.ButtonMapsWithAction(actionName, true));
				if (list.Count > 0)
				{
					ActionElementMap actionElementMap2 = list[0];
					this._mappings.Add(actionName, actionElementMap2.elementIdentifierName);
					this._mappingActions.Add(actionName, actionElementMap2);
					actionElementMap = actionElementMap2;
				}
				else
				{
					actionElementMap = null;
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				actionElementMap = null;
			}
		}
		return actionElementMap;
	}

	/// <summary>
	/// The argument is ignored; call after rebinding so stale names are not returned.
	/// </summary>
	public void Clear(string s = "")
	{
		this._mappingActions.Clear();
		this._mappings.Clear();
	}

	public ControlMappingQuery()
	{
	}

	private readonly Dictionary<string, string> _mappings = new Dictionary<string, string>();

	private readonly Dictionary<string, ActionElementMap> _mappingActions = new Dictionary<string, ActionElementMap>();
}
