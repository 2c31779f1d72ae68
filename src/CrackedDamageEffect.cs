/*
 * Shows crack textures on an entity as one of its fluid effects empties. The server listens for a
 * chosen entity event, measures how empty that effect is and sends the result to the other peers
 * as a byte percentage. Each client turns that value into a frame index, and ProcessBlock uses the
 * index when renderer properties are built. On headless builds both texture arrays are released
 * after proxy resolution.
 */
using UnityEngine;

[SDKScript(InheritOveride = "HurtMonoBehavior")]
public class CrackedDamageEffect : HurtMonoBehavior, IOnChildRenderReceiver, IPostProxyResolutionCallback
{

    private EntityStats _entityStats;

    public EntityFluidEffectKey FluidEffectType;

    public Texture2D[] CrackDiffuseMaps;
    public Texture2D[] CrackNormalMaps;

    public EEntityEventType EventType = EEntityEventType.Damaged;

    private float _lastValue;
    private int _lastFrame = 0;

    private void Awake()
    {
        // Only the server subscribes, so on clients _entityStats stays unset and the value arrives
        // through Q instead.
        if (!uLink.Network.isServer)
        {
            return;
        }

        _entityStats = GetComponent<EntityStats>();
        _entityStats.OnEventPublished += OnOnEventPublished;
    }

    public void OnNetInstantiate()
    {
        _lastValue = 0f;
        _lastFrame = 0;
    }

    private void OnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        var typeEventData = eventData as IEventTypeEventData;
        if (typeEventData != null && typeEventData.EventType == this.EventType)
            Invalidate();
    }

    public void Invalidate()
    {
        // The value is the empty fraction, 0 when the effect is full and 1 when it is drained; the
        // byte cast truncates, so 0.456 is sent as 45.
        var value = 1f - _entityStats.GetFluidEffect(FluidEffectType).GetPercentFull();
        if(uLink.Network.isServer)
            UnreliableRPC("Q", uLink.RPCMode.Others, (byte)(value * 100f));
    }

    [uLink.RPC]
    public void Q(byte byteValue)
    {
        if (uLink.Network.isServer)
        {
            return;
        }

        // Turns the percentage back into a fraction, so 45 becomes 0.45.
        var value = byteValue / 100f;
        UpdateShader(value);
    }

    private void UpdateShader(float value)
    {
        _lastValue = value;
        // With 8 maps and a value of 0.4, RoundToInt(0.4 * 7) gives 3; the clamp keeps the index
        // inside the array, and an empty array gives 0.
        _lastFrame = Mathf.Clamp(Mathf.RoundToInt(_lastValue * (CrackDiffuseMaps.Length - 1)), 0, Mathf.Max(0, CrackDiffuseMaps.Length - 1));
    }

    public void ProcessBlock(MaterialPropertyBlock block)
    {
        // Both arrays are read at the same index, so CrackNormalMaps needs at least as many
        // entries as CrackDiffuseMaps.
        block.SetTexture("_CrackDiffuse", CrackDiffuseMaps[_lastFrame]);
        block.SetTexture("_CrackNormal", CrackNormalMaps[_lastFrame]);
    }

    public void OnPostProxyResolution()
    {
        if (GameManager.Instance.HeadlessBuild)
        {
            for (var i = 0; i < CrackDiffuseMaps.Length; i++)
            {
                // Each entry is set to null after it is destroyed, so the array no longer refers
                // to the destroyed texture.
                CrackDiffuseMaps[i].TryDestroyImmediate();
                CrackDiffuseMaps[i] = null;
            }

            for (var i = 0; i < CrackNormalMaps.Length; i++)
            {
                CrackNormalMaps[i].TryDestroyImmediate();
                CrackNormalMaps[i] = null;
            }
        }
    }
}
