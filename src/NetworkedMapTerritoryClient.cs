/*
 * Client half of a territory marker. On network instantiation it builds a
 * TerritoryControlMapComponent from a prefab under the map's component manager and registers it as
 * a low-level scalable, so zoom changes reach it. The SyncData RPC resolves the owning clan from a
 * view id and pushes its name, tag, colour and state into that component.
 */
using UnityEngine;
using Object = UnityEngine.Object;
using uLink;

[SDKScript]
public class NetworkedMapTerritoryClient : HurtMonoBehavior
{
    public GameObject MapComponentPrefab;

    private TerritoryControlMapComponent _mapComponent;
    private MapWindow _window;

    public void Awake()
    {
        _window = WindowManager.GetWindow<MapWindow>(false);
    }

    private void OnNetInstantiate()
    {
        var componentObject = Object.Instantiate(MapComponentPrefab);
        _mapComponent = componentObject.GetComponent<TerritoryControlMapComponent>();
        componentObject.transform.SetParent(_window.ComponentManager.transform);
        componentObject.SetActive(true);
        _mapComponent.SetInitialData(_window, transform.position);
        _mapComponent.enabled = true;
        _window.ComponentManager.AddLowLevelComponent(_mapComponent);
    }

    [RPC]
    public void SyncData(HNetworkViewID viewId, bool isUnderAttack, float pointAccumulator, bool hasLoot)
    {
        if (viewId.isUnassigned)
        {
            // An unassigned view means no owner, so the component shows "Unclaimed" in grey and
            // loot is forced to false.
            _mapComponent.UpdateData("Unclaimed", string.Empty, Color.grey, isUnderAttack, pointAccumulator, false);
            return;
        }

        var view = Singleton<HNetworkManager>.Instance.FindView(viewId);
        if (view == null)
        {
            // An unknown view leaves the previous display unchanged.
            return;
        }

        var clan = view.GetComponent<Clan>();
        _mapComponent.UpdateData(clan.ClanName, clan.ClanTag, clan.ClanColor, isUnderAttack, pointAccumulator, hasLoot);
    }

    public void OnNetDestroy()
    {
        if (_mapComponent != null)
        {
            // Unregisters it from the scalable list and destroys the instantiated GameObject.
            _window.ComponentManager.RemoveLowLevelComponent(_mapComponent);
            Destroy(_mapComponent.gameObject);
        }
    }
}
