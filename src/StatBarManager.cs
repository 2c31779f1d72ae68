/*
 * Singleton that owns the focused player's stat bars. On every game-state change it unsubscribes
 * from the old stats and returns all bars to the pool. On entering ClientPlaying, it creates one
 * pooled bar per fluid effect that wants to display one, and subscribes to the stats' events.
 * Those events route alarm-level changes to the matching bar by effect key. Update sorts the bars
 * with StatBarComparer, lets each one Think, stacks the active ones top to bottom and publishes
 * the total height through StatBarMax.
 */
using System.Collections.Generic;
using Rewired.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class StatBarManager : Singleton<StatBarManager> {
    public Vector2Event StatBarMax;
    public GameObject   StatBar;
    public GameObject   HealthBarPrefab;

    private                       EntityStats                                     _stats;
    public                        bool                                            IsAlertBox;
    /// <summary>
    /// _bars holds the sort and layout order, while _barMap finds a bar from an event's effect key;
    /// both are cleared together.
    /// </summary>
    private readonly              List<StatBar>                                   _bars;
    private readonly              Dictionary<EntityFluidEffectKey, StatBar> _barMap;
    private                       StatBarComparer                                 _comparer;
    private                       RectTransform                                   _rectTransform;

    public StatBarManager() {
        this._bars    = new List<StatBar>();
        this._barMap  = new Dictionary<EntityFluidEffectKey, StatBar>();
        this._comparer = new StatBarComparer();
    }

    public override void Awake() {
        base.Awake();
        this._rectTransform = this.GetComponent<RectTransform>();
        Singleton<GameManager>.Instance.OnGameStateChange += this.OnGameStateChange;
    }

    private void OnGameStateChange(EGameState oldState, EGameState newState) {
        // Clearing on every transition keeps bars and the event subscription from a previous
        // session from surviving into the next one.
        this.ClearBars();
        if (newState == EGameState.ClientPlaying) {
            this._stats = Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<EntityStats>();
            this.CreateBars();
        }
    }

    private void ClearBars() {
        if (this._stats != null) {
            this._stats.OnEventPublished -= this.StatsOnEventPublished;
        }

        foreach (var bar in this._bars) {
            Singleton<GameObjectPool>.Instance.ReturnObject(bar.gameObject);
        }

        this._bars.Clear();
        this._barMap.Clear();
    }

    public void Update() {
        this.InvalidatePanel();
    }

    private void InvalidatePanel() {
        // Nothing is laid out until stats exist and are active.
        if (this._stats == null || !this._stats.IsActive()) {
            return;
        }

        this._bars.Sort(this._comparer);
        var yOffset = 0f;

        for (var index = 0; index < this._bars.Count; index++) {
            var bar = this._bars[index];
            // Every bar thinks, but only active ones take up space. Heights of 30 and 60 put the
            // second bar at y = 30 and report a total of 90.
            bar.Think();
            if (bar.isActiveAndEnabled) {
                bar.RectTransform.anchoredPosition = new Vector2(0, yOffset);
                bar.RectTransform.sizeDelta        = new Vector2(this._rectTransform.rect.width, bar.LayoutElement.minHeight);
                yOffset                           += bar.LayoutElement.minHeight;
            }
        }

        StatBarMax.SafeInvoke(new Vector2(0, yOffset));
    }

    private void CreateBars() {
        var effects = this._stats.GetFluidEffects();
        foreach (var pair in effects) {
            var effectValue = pair.Value;
            var key     = effectValue.GetEffectKey();
            
            // Effects without a key are logged and skipped; effects that are not stat-bar effects,
            // or that opt out of display, are skipped silently.
            if (key == null) {
                Debug.LogError("Type is null ");
                continue;
            }

            if (!(effectValue is IFluidEffectStatBar effect)) {
                continue;
            }

            if (!effect.DoesDisplayStatBar()) {
                continue;
            }

            // The health key gets its own prefab, and every other effect gets the generic bar
            // prefab, both taken from the object pool.
            var statBar = Singleton<GameObjectPool>.Instance.GetPooledObject(key != EntityFluidEffectKeyDatabase.Instance.Health? this.StatBar : this.HealthBarPrefab);
            var statBarComponent = statBar.GetComponent<StatBar>();
            statBarComponent.SetBar(effect, key, this.IsAlertBox);
            statBarComponent.transform.SetParent(this.transform);
            this._bars.Add(statBarComponent);
            // A repeated key overwrites the map entry, but both bars stay in _bars.
            this._barMap[key] = statBarComponent;

            // Only health starts visible; the other bars stay stored as hidden until an alert
            // level of 1 or higher un-hides them.
            statBarComponent.gameObject.SetActive(key == EntityFluidEffectKeyDatabase.Instance.Health);
            Singleton<DisabledTransformStore>.Instance.SetStored(statBarComponent.transform, key != EntityFluidEffectKeyDatabase.Instance.Health);
        }

        // The subscription is made only after the map is filled, so every routed event finds its
        // bar.
        this._stats.OnEventPublished += this.StatsOnEventPublished;
    }

    /// <summary>
    /// Marks every bar as hidden. The health bar clears that flag again on its next Think.
    /// </summary>
    public void HideAllBars() {
        for (var i = 0; i < this._bars.Count; i++) {
            Singleton<DisabledTransformStore>.Instance.SetStored(this._bars[i].transform, true);
        }
    }

    /// <summary>
    /// Ignores events that are not alarm-level changes or that carry no source; the source's
    /// LastEffectSource is the key looked up in _barMap.
    /// </summary>
    private void StatsOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData = null) {
        var setAlarm = eventData as EntityEventDataSetAlarmLevel;
        if (setAlarm == null) return;
        if (sourceData == null) return;
        if (this._barMap.TryGetValue(sourceData.LastEffectSource, out var stat)) {
            stat.ChangeAlertLevel(setAlarm.AlarmLevel, setAlarm.AlertString);
        }
    }
}
