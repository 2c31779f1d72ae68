/*
 * Adds and removes input event delegates on one cached Rewired player, and loads saved keyboard
 * and mouse maps from configuration, merging in default bindings the saved maps lack. Each entry
 * point except GetAllActionIds first calls TryUpdatePlayer, which fetches the player from
 * GameManager once and keeps it for later calls. That lookup throws when no input player exists
 * yet, so setup and loading must wait until GameManager has one.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;


public static class InputUtilites
{
    /// <summary>
    /// Set on the first successful lookup and not reset afterwards.
    /// </summary>
    static Player _player;

    public static void SetupBindings(this List<InputBinding> bindings)
    {
        for (int i = 0; i < bindings.Count; i++)
        {
            bindings[i].SetupBinding();
        }
    }

    public static void SetupBinding(this InputBinding inputBinding)
    {
        TryUpdatePlayer();
        // The delegate is keyed by callback, update loop, event type and action name; teardown
        // must pass the same four values to remove it.
        _player.AddInputEventDelegate(inputBinding.Callback, inputBinding.UpdateLoop, inputBinding.EventType, inputBinding.ActionName);
    }

    public static void TeardownBindings(this List<InputBinding> bindings)
    {
        for (int i = 0; i < bindings.Count; i++)
        {
            bindings[i].TeardownBinding();
        }
    }

    public static void TeardownBinding(this InputBinding inputBinding)
    {
        // Any exception, including the throw from TryUpdatePlayer, is swallowed, so teardown
        // without an input player simply does nothing.
        try
        {
            TryUpdatePlayer();
            _player.RemoveInputEventDelegate(inputBinding.Callback, inputBinding.UpdateLoop, inputBinding.EventType, inputBinding.ActionName);
        }
        catch (Exception)
        {
        }
    }

    static void TryUpdatePlayer()
    {
        if (_player != null)
        {
            return;
        }

        _player = Singleton<GameManager>.Instance.CurrentPlayerInput;
        if (_player == null)
        {
            throw new Exception("Failed to find Input Player!");
        }
    }

    public static void LoadInputMappingFromPreferences()
    {
        TryUpdatePlayer();

        if (ConfigurationManager.HasKey("HWConfig_InputBehaviour"))
        {
            // The saved input behavior replaces behavior 0 of player 0 only when a saved string
            // exists.
            ReInput.mapping.GetInputBehavior(0, 0).ImportXmlString(ConfigurationManager.GetString("HWConfig_InputBehaviour", string.Empty));
        }

        if (ConfigurationManager.HasKey("HWConfig_KeyboardMapping"))
        {
            var keyboardController = ReInput.controllers.Keyboard;
            // A fresh map for category 0, layout 0, serving as the source of default bindings
            // compared with the saved map.
            var controllerMapInstance = ReInput.mapping.GetControllerMapInstance(keyboardController, 0, 0);
            bool wasModified = false;
            var savedControllerMap = ControllerMap.CreateFromXml(ControllerType.Keyboard, ConfigurationManager.GetString("HWConfig_KeyboardMapping", string.Empty));

            // Each default binding whose action the saved map lacks is added unless its element is
            // taken there: a newly defaulted action whose key the user has given to another action
            // is skipped with a warning.
            foreach (var actionMapping in controllerMapInstance.AllMaps)
            {
                if (savedControllerMap.ContainsAction(actionMapping.actionId))
                {
                    continue; // Already has this action mapped
                }

                var actionName = ReInput.mapping.GetAction(actionMapping.actionId).descriptiveName;

                if (savedControllerMap.DoesElementAssignmentConflict(actionMapping))
                {
                    Debug.LogWarning(string.Format("Attempted to assign new default keybinding '{0}' to '{1}' but it was already assigned to something else.", actionName, actionMapping.keyCode));
                    continue; // Conflict
                }

                var newAssignment = new ElementAssignment(savedControllerMap.controllerType, actionMapping.elementType, actionMapping.elementIdentifierId, actionMapping.axisRange, actionMapping.keyCode, actionMapping.modifierKeyFlags, actionMapping.actionId, actionMapping.axisContribution, actionMapping.invert);

                savedControllerMap.CreateElementMap(newAssignment); // Create the element map so it can be reverted
                wasModified = true;
                Debug.Log(string.Format("Added new default mapping for {0} ({1})", actionName, actionMapping.keyCode));
            }

            // The saved map, merged or not, is installed on the player for keyboard category 0.
            _player.controllers.maps.AddMap(ControllerType.Keyboard, 0, savedControllerMap);

            if (wasModified)
            {
                // Save it to player prefs so it doesn't happen again
                ConfigurationManager.SetString("HWConfig_KeyboardMapping", savedControllerMap.ToXmlString());
            }
        }

        if (ConfigurationManager.HasKey("HWConfig_MouseMapping"))
        {
            var mouseController = ReInput.controllers.Mouse;
            var controllerMapInstance = ReInput.mapping.GetControllerMapInstance(mouseController, 0, 0);
            bool wasModified = false;
            var savedControllerMap = ControllerMap.CreateFromXml(ControllerType.Mouse, ConfigurationManager.GetString("HWConfig_MouseMapping", string.Empty));

            // Same merge as the keyboard block, applied to the mouse map.
            foreach (var actionMapping in controllerMapInstance.AllMaps)
            {
                if (savedControllerMap.ContainsAction(actionMapping.actionId))
                {
                    continue; // Already has this action mapped
                }

                var actionName = ReInput.mapping.GetAction(actionMapping.actionId).descriptiveName;

                if (savedControllerMap.DoesElementAssignmentConflict(actionMapping))
                {
                    Debug.LogWarning(string.Format("Attempted to assign new default keybinding '{0}' to '{1}' but it was already assigned to something else.", actionName, actionMapping.keyCode));
                    continue; // Conflict
                }

                var newAssignment = new ElementAssignment(savedControllerMap.controllerType, actionMapping.elementType, actionMapping.elementIdentifierId, actionMapping.axisRange, actionMapping.keyCode, actionMapping.modifierKeyFlags, actionMapping.actionId, actionMapping.axisContribution, actionMapping.invert);

                savedControllerMap.CreateElementMap(newAssignment); // Create the element map so it can be reverted
                wasModified = true;
                Debug.Log(string.Format("Added new default mapping for {0} ({1})", actionName, actionMapping.keyCode));
            }

            _player.controllers.maps.AddMap(ControllerType.Mouse, 0, savedControllerMap);

            if (wasModified)
            {
                // Save it to player prefs so it doesn't happen again
                ConfigurationManager.SetString("HWConfig_MouseMapping", savedControllerMap.ToXmlString());
            }
        }
    }

    /// <summary>
    /// Returns a list of all the rewired action ids. Result is cachable
    /// </summary>
    /// <returns></returns>
    public static List<int> GetAllActionIds()
    {
        List<int> actionIds = new List<int>();
        var actions = ReInput.mapping.Actions;
        for (int i = 0; i < actions.Count; i++)
        {
            // Ids follow the order ReInput lists the actions.
            actionIds.Add(actions[i].id);
        }

        return actionIds;
    }
}
