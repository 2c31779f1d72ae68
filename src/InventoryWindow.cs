/*
 * On enable, points the child UIStorage at the focused player's Inventory; on disable, clears it.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScriptAttribute(NoMethods = false)]
public class InventoryWindow : HurtMonoBehavior
{
    private UIStorage _uiStorage;

    protected void OnEnable()
    {
        // Looked up on every enable rather than cached once.
        this._uiStorage = GetComponentInChildren<UIStorage>();
        // A missing UIStorage or player only logs, and the UI is left unbound.
        if (_uiStorage == null)
        {
            Debug.LogError("No UIStorage found in InventoryWindow!");
            return;
        }

        GameObject focusedPlayer = GameManager.Instance.FocusedPlayer;
        if (focusedPlayer == null)
        {
            Debug.Log("Attempted to open CharacterWindow but player was null!");
            return;
        }

        this._uiStorage.SetStorage(focusedPlayer.GetComponent<Inventory>(), 36, int.MaxValue);
    }

    protected void OnDisable()
    {
        this._uiStorage.Clear();
    }
}
