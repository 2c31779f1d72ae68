/*
 * Holds a per-cell float map as an asset, together with the grid that turns cell numbers into
 * world positions. The grid is built on demand from GridSize times a scale multiplier, and it is
 * rebuilt whenever that product changes or ApplyGridScale is called. LevelMapData stores only
 * positive values and sets Dirty whenever it changes.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
[CreateAssetMenu(menuName ="Level/Spatial Map")]
[SDKScript(Full = true)]
public class SpatialMap : ScriptableObject
{
    
    private GridManagerInt __gridManager;
    private float _gridScaleMultiplier = 1;
    public float GridSize = 10;

    public GridManagerInt GridManager
    {
        get
        {
            // Comparing the cached size with GridSize times the multiplier means an edited
            // GridSize takes effect on the next access.
            if (__gridManager == null || !Mathf.Approximately(__gridManager.GRID_SIZE,GridSize*_gridScaleMultiplier)) __gridManager = new GridManagerInt(GridSize,_gridScaleMultiplier);
            return __gridManager;
        }
    }

    public LevelMapData Data = new LevelMapData();

    public void ApplyGridScale(float scale)
    {
        _gridScaleMultiplier = scale;
        __gridManager = new GridManagerInt(GridSize,_gridScaleMultiplier);
    }

    [Serializable]
    [SDKScript(Exclude = true)]
    public class LevelMapData : CompositionDictionary<int,float>, IPaintable
    {
        public LevelMapData()
        {
        }

        
        public void SetValue(int cell, float val)
        {
            // Zero and negative values delete the cell, so every stored value is positive and
            // missing cells read back as 0 through GetValue.
            if (val <= 0)
            {
                RemoveCell(cell);
                return;
            }
            // Near-equal writes, within 0.0001, are ignored so they do not set Dirty.
            if (ContainsKey(cell) && Math.Abs(this[cell] - val) < 0.0001f) return;
            this[cell] = val;
            Dirty = true;
        }

        public IEnumerator<KeyValuePair<int, float>> AllValues()
        {
            return GetEnumerator();
        }

        public void RemoveCell(int cell)
        {
            if (Remove(cell))
            {
                Dirty = true;
            }
        }

        public bool Dirty { get; set; }

        public float GetValue(int cell)
        {
            float returnVal;
            if (TryGetValue(cell, out returnVal))
            {
                return returnVal;
            }
            return 0;
        }

        public void TranslateAll(int cellOffset)
        {
            // Keys and values are copied before the dictionary is cleared. Shifting every key by
            // the same offset maps them one to one, so no entries collide.
            List<int> KeyCopy = GetKeys();
            List<float> ValueCopy = GetValues();
            WorkingDictionary.Clear();
            for(int i=0; i<ValueCopy.Count; i++)
            {
                int key = KeyCopy[i];
                float value = ValueCopy[i];
                WorkingDictionary[key + cellOffset] = value;
            }
            Dirty = true;
        }

        public int GetRandomCell()
        {
            return WorkingDictionary.RandomKey();
        }
    }

}
