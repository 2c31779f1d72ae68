/*
 * Drives the respawn screen for a survival player, which switches between a character
 * customisation panel and a list of spawn options. The server pushes state through
 * ReadFromServerStream: it opens the window if needed and records whether the player is dead. For
 * a dead player it also fills in the death message, the bed-spawn countdown, the amber stock and
 * the spawn name. Think re-derives the button labels and availability from those cached fields on
 * every call, so the countdown and buyback price keep moving without new server data. Button
 * clicks and ConfirmCustomisation only send requests through PlayerSpawnManagerClient; the spawn
 * itself is decided elsewhere.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScript(InheritOveride = "SpawnWindowBase", Full = true)]
public class SpawnWindowSurvival : SpawnWindowBase {
    public Text Header;
    public Text DeathInfo;
    public RectTransform OptionsContainer;
    public Button BedSpawnButton;
    public Button RandomSpawnButton;
    public Button BuybackButton;
    public Text BuybackCostText;
    public RectTransform CustomisationContainer;
    public PlayerMeshDefaultsPicker Picker;
    public Text ConfirmCustomisationText;
    public enum EWindowState {
        Customisation,
        Spawns,
    }

    /// <summary>
    /// Zoom enumerator from ZoomOverTime. Think advances it by calling MoveNext directly, and
    /// OnClose stops it; non-null means a zoom is still running.
    /// </summary>
    private System.Collections.IEnumerator _zoomCoroutine;
    private bool                           _hasSpawn;
    /// <summary>
    /// Local Time.time at which the bed spawn unlocks, converted from server time in
    /// ReadFromServerStream; 0 when there is no spawn.
    /// </summary>
    private float                          _timeSpawnAvailable;
    private int                            _amberStock;
    private string                         _spawnName;

    public EWindowState WindowState { get; private set; }
    public bool IsDead { get; private set; }

    public void OpenCustomisation() {
        WindowState = EWindowState.Customisation;
        CustomisationContainer.gameObject.SetActive(true);
        OptionsContainer.gameObject.SetActive(false);
    }

    public void OpenSpawnlist() {
        CustomisationContainer.gameObject.SetActive(false);
        OptionsContainer.gameObject.SetActive(true);
        WindowState = EWindowState.Spawns;
    }

    /// <summary>
    /// A living player is asking to enter the world, so the server is asked to spawn the entity. A
    /// dead player has finished customising, so the picker's configuration is synced and the spawn
    /// list is shown.
    /// </summary>
    public void ConfirmCustomisation() {
        if (!IsDead) {
            PlayerSpawnManagerClient.Instance.RequestPlayerEntitySpawn();
        } else {
            Picker.SyncConfiguration();
            OpenSpawnlist();
        }
    }
    
    /// <summary>
    /// Calls ScrollToPosition once per step for frameCount steps, yielding between them. Clearing
    /// the field at the end tells Think to stop advancing it.
    /// </summary>
    private System.Collections.IEnumerator ZoomOverTime(MapWindow mw, Vector3 pos, int frameCount = 100) {
        for (var i = 0; i < frameCount; i++) {
            mw.ScrollToPosition(pos, false);
            yield return null;
        }
        _zoomCoroutine = null;
    }

    protected override void OnOpen() {
        // Listeners are removed before being added so that reopening the window does not stack
        // handlers, which would send the same RPC several times per click.
        BedSpawnButton.onClick.RemoveAllListeners();
        BuybackButton.onClick.RemoveAllListeners();
        RandomSpawnButton.onClick.RemoveAllListeners();
        BedSpawnButton.onClick.AddListener(RespawnAtBed);
        BuybackButton.onClick.AddListener(RespawnBuyback);
        RandomSpawnButton.onClick.AddListener(RespawnRandom);
        base.OnOpen();

        if (IsDead) {
            OpenSpawnlist();
        } else {
            OpenCustomisation();
        }
    }
    protected void RespawnAtBed() {
        // Each button sends its option as an int to the server; the server decides whether the
        // spawn is allowed.
        PlayerSpawnManagerClient.Instance.RPC("RPCSpawnOption", uLink.RPCMode.Server, (int)PlayerSpawnManager.ESpawnOption.Bed);
    }
    protected void RespawnBuyback() {
        PlayerSpawnManagerClient.Instance.RPC("RPCSpawnOption", uLink.RPCMode.Server, (int)PlayerSpawnManager.ESpawnOption.Buyback);
    }
    protected void RespawnRandom() {
        PlayerSpawnManagerClient.Instance.RPC("RPCSpawnOption", uLink.RPCMode.Server, (int)PlayerSpawnManager.ESpawnOption.Random);
    }

    public override bool ShouldLockInput() {
        return IsOpen;
    }

    protected override void OnClose() {
        // Turns the world camera back on and abandons any zoom still in progress, so nothing keeps
        // scrolling the map after close.
        Singleton<WorldCamera>.Instance.Camera.enabled = true;
        if(_zoomCoroutine != null) {
            this.StopCoroutine(_zoomCoroutine);
            _zoomCoroutine = null;
        }
    }

    /// <summary>
    /// The read order must match what the server writes. It is an optional mesh-setup flag and
    /// value, then the dead flag. If dead, it continues with a reason key and a has-spawn flag, and
    /// if that flag is set, amber stock, a time value and a spawn name key.
    /// </summary>
    public override void ReadFromServerStream(uLink.BitStream stream) {
        if (stream.ReadBoolean()) {
            Picker.SetConfiguration(stream.Read<PlayerMeshSetup>());
        }
        
        if (!IsOpen) {
            Open();
        }
        IsDead = stream.ReadBoolean();
        
        if (IsDead) {
            var reason = stream.ReadString();
            var msg    = LocalizationUtilities.TryTranslation("UI/Spawn Window/On Death Message");
            var died   = LocalizationUtilities.TryTranslation(reason);
            DeathInfo.text = string.Format(msg, died);
            
            _hasSpawn = stream.ReadBoolean();
            if (_hasSpawn) {
                _amberStock = stream.ReadInt32();
                var deathTime = stream.ReadSingle();
                // Converts the server-time value into local time by adding its offset from the
                // current server time to Time.time. For example, a read value of 1060, server time
                // 1000 and Time.time 50 give an unlock time of 110.
                _timeSpawnAvailable = Time.time + (deathTime - (float)uLink.NetworkTime.serverTime);

                _spawnName = LocalizationUtilities.TryTranslation(stream.ReadString());
            } else {
                // With no spawn, these defaults make UpdateButtons hide both the bed and the
                // buyback buttons.
                _amberStock          = 0;
                _timeSpawnAvailable  = 0;
                _spawnName           = "Unknown";
            }
            UpdateButtons();
            
            OpenSpawnlist();
        } else {
            OpenCustomisation();
        }
        
    }

    /// <summary>
    /// Rebuilds the bed and buyback buttons from the cached spawn fields. Once timeLeft reaches
    /// zero, the bed button is clickable and labelled with just the spawn name. Before that, it is
    /// disabled and shows the remaining seconds through the localized SecondsFormat string,
    /// rounded, so 12.6 seconds left shows 13.
    /// </summary>
    private void UpdateButtons() {

        if (_hasSpawn) {
            float timeLeft = _timeSpawnAvailable - Time.time;
            BedSpawnButton.gameObject.SetActive(true);

            if (timeLeft <= 0) {
                BedSpawnButton.GetComponentInChildren<Text>().text = _spawnName;
                BuybackButton.gameObject.SetActive(false);
                BedSpawnButton.interactable                        = true;
            } else {
                    
                string seconds = LocalizationUtilities.TryTranslation("Misc/SecondsFormat").SafeFormat(Mathf.RoundToInt(timeLeft));
                BedSpawnButton.GetComponentInChildren<Text>().text = _spawnName + " (" + seconds + ")";

                BuybackButton.gameObject.SetActive(true);
                BedSpawnButton.interactable                        = false;
                // A negative amber stock hides buyback entirely. Otherwise the cost comes from the
                // time left, and the button is clickable only when the stock covers that cost.
                if (_amberStock >= 0) {
                    var buybackCost = BedMachineServer.CalculateBuybackCost(timeLeft);

                    var buybackLabel = string.Format("{0}: {1}/{2} {3}",
                                             LocalizationUtilities.TryTranslation("UI/Buyback"), _amberStock,
                                             buybackCost,
                                             LocalizationUtilities.TryTranslation(Singleton<RuntimeAssetManager>
                                                                                     .Instance.RefList.AmberItem
                                                                                     .GetNameKey()));
                    BuybackButton.GetComponentInChildren<Text>().text = buybackLabel;
                    BuybackButton.interactable                        = buybackCost <= _amberStock;
                } else {
                    BuybackButton.gameObject.SetActive(false);
                }
            }                
        } else {
            BedSpawnButton.gameObject.SetActive(false);
            BuybackButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sends the raw index as the spawn option; it is not range-checked here.
    /// </summary>
    public void SelectSpawnOption(int index) {
        PlayerSpawnManagerClient.Instance.RPC("RPCSpawnOption", uLink.RPCMode.Server, index);
    }

    public void OnDisconnect() {
	    Singleton<MainMenuEvents>.Instance.Disconnect();
    }

    /// <summary>
    /// Runs the button refresh and one zoom step per call. A living player is forced back to the
    /// customisation panel each time. The confirm label reads "Spawn" when alive and "Choose Spawn
    /// Location" when dead.
    /// </summary>
    public override void Think() {
        UpdateButtons();

        if (_zoomCoroutine != null) {
            _zoomCoroutine.MoveNext();
        }

        if (!IsDead) {
            OpenCustomisation();
            ConfirmCustomisationText.text = LocalizationUtilities.TryTranslation("UI/Spawn Window/Spawn").ToUpperInvariant();
        } else {
            ConfirmCustomisationText.text = LocalizationUtilities.TryTranslation("UI/Spawn Window/Choose Spawn Location").ToUpperInvariant();
        }
        
        // Re-applies panel visibility so that it always matches WindowState, even if something
        // else toggled the containers.
        switch (WindowState) {
            case EWindowState.Customisation: OpenCustomisation(); break;
            case EWindowState.Spawns: OpenSpawnlist(); break;
        }
    }
}
