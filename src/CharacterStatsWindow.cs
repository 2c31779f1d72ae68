/*
 * On enable, builds one CharacterStatReadout for each of the focused player's stats that is a
 * StandardEntityFluidEffectDisplay flagged for the character window. Readouts are pooled: existing
 * ones are reassigned in order, new ones are instantiated into ScrollList only when the pool is
 * short, and the rest are hidden.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScriptAttribute]
public class CharacterStatsWindow : HurtMonoBehavior
{
    private EntityStats _focusedEntityStats;

    public GameObject StatReadoutTemplate;
    public RectTransform ScrollList;

    private List<CharacterStatReadout> _readouts;

    protected void OnEnable()
    {
        GameObject focusedPlayer = GameManager.Instance.FocusedPlayer;
        if (focusedPlayer == null)
        {
            // Without a focused player, the readouts keep their previous effects.
            Debug.LogError("Attempted to open CharacterSlotsWindow but player was null!");
            return;
        }

        _focusedEntityStats = focusedPlayer.GetComponent<EntityStats>();

        Rebuild();
    }

    private void Rebuild()
    {
        if (this._readouts == null)
        {
            this._readouts = new List<CharacterStatReadout>();
        }

        var effects = _focusedEntityStats.GetFluidEffects();

        int counter = 0;

        var enume = effects.GetEnumerator();

        while (enume.MoveNext())
        {
            var current = enume.Current;

            if (!(current.Value is StandardEntityFluidEffectDisplay))
            {
                continue;
            }

            StandardEntityFluidEffectDisplay fluidEffect = (StandardEntityFluidEffectDisplay)current.Value;

            if (!fluidEffect.GetDisplayInCharacterWindow())
            {
                continue;
            }

            CharacterStatReadout readout;
            // Creates a readout only when every pooled one is in use, so 3 pooled readouts and 5
            // matching stats add two more.
            if (counter >= this._readouts.Count)
            {
                GameObject readoutObject = Instantiate(this.StatReadoutTemplate);
                readoutObject.transform.SetParent(this.ScrollList);
                this._readouts.Add(readoutObject.GetComponent<CharacterStatReadout>());
            }

            readout = this._readouts[counter];
            readout.gameObject.SetActive(true);

            readout.FluidEffect = fluidEffect;

            counter++;
        }

        // With 2 matching stats and 5 pooled readouts, readouts 2 to 4 are hidden.
        for (int i = counter; i < _readouts.Count; i++)
        {
            _readouts[i].gameObject.SetActive(false);
        }
    }
}
