/*
 * Looks up which controller element is bound to a named input action for the current player, and
 * caches the first button binding it finds. GetMapping returns that element's identifier name and
 * GetMappingAction returns the binding object. Both methods fill the same two dictionaries
 * together, so a lookup through either one serves the other afterwards. Misses and exceptions are
 * not cached, so they are looked up again on every call. Clear empties both caches so that later
 * lookups query the controller maps again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;

public class ControlMappingQuery
{
	public string GetMapping(string actionName)
	{
		string mapping;
		// Only a successful lookup is stored, so a "NO MAPPING" or "ERROR" result leads to a fresh
		// query on the next call.
		if (!this._mappings.TryGetValue(actionName, out mapping))
		{
			try
			{
				// When an action has several button bindings, only the first one in this list is
				// used.
				List<ActionElementMap> buttonMaps = Enumerable.ToList<ActionElementMap>(Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.maps.ButtonMapsWithAction(actionName, true));
				if (buttonMaps.Count > 0)
				{
					ActionElementMap actionElementMap = buttonMaps[0];
					// Both dictionaries are filled in the same step, so they always hold the same
					// keys; the TryGetValue check above keeps Add from meeting a key that already
					// exists.
					this._mappings.Add(actionName, actionElementMap.elementIdentifierName);
					this._mappingActions.Add(actionName, actionElementMap);
					mapping = actionElementMap.elementIdentifierName;
				}
				else
				{
					mapping = "NO MAPPING";
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				mapping = "ERROR";
			}
		}
		return mapping;
	}

	public ActionElementMap GetMappingAction(string actionName)
	{
		ActionElementMap actionElementMap;
		if (!this._mappingActions.TryGetValue(actionName, out actionElementMap))
		{
			try
			{
				// Same query as in GetMapping, so both caches end up with the same first binding
				// whichever method runs first.
				List<ActionElementMap> buttonMaps = Enumerable.ToList<ActionElementMap>(Singleton<GameManager>.Instance.CurrentPlayerInput.controllers.maps.ButtonMapsWithAction(actionName, true));
				if (buttonMaps.Count > 0)
				{
					ActionElementMap firstMap = buttonMaps[0];
					this._mappings.Add(actionName, firstMap.elementIdentifierName);
					this._mappingActions.Add(actionName, firstMap);
					actionElementMap = firstMap;
				}
				else
				{
					// Null stands for "no binding", the counterpart of the "NO MAPPING" string in
					// GetMapping.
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
	/// Drops every cached binding; the argument is not read.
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
