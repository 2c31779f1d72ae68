/*
 * Shows a networked player's floating name, with their clan tag, above them. Name, clan and death
 * state arrive through the uLink RPCs. UpdateName and SetDead redraw at once, while SetProxyClan
 * waits for the next SlowUpdate, which also picks up distance and local clan changes. The
 * rich-text string is rebuilt only when the name, tag, colour or clan-mate status differs from the
 * cached _last* fields.
 */
using System;
using System.Text;
using UnityEngine;
using uLink;

public class DisplayProxyName : SlowUpdater
{
    public string Name = "";

    private Transform _cameraTransform;
    public EntityReferenceCache RefCache;
    public float DistanceToDisplay = 30f;
    public float DistanceToFade = 20f;
    private StringBuilder _builder;

    /// <summary>
    /// The _last* fields hold the inputs of the last built string, so an unchanged call skips the
    /// string formatting.
    /// </summary>
    private string _lastClan;
    private string _lastName;
    public Clan Clan;
    private Color _lastClanColor;
    private bool _lastIsClanMate;

    public void Awake()
    {
        _cameraTransform = Singleton<WorldCamera>.Instance.Camera.transform;
        RefCache = GetComponent<EntityReferenceCache>();
    }

    public override void OnNetInstantiate()
    {
        Name = String.Empty;
        Clan = null;
        base.OnNetInstantiate();
    }

    public override float SlowUpdate(float tickSizes)
    {
        ShowFloatingText();
        return 5;
    }

    private bool _isDead;

    public void ShowFloatingText()
    {
        if (RefCache.RenderManager.NameRenderer == null)
            return;

        // A non-null local clan is required, so two players without clans don't count as clan
        // mates.
        var clanMate = SingletonSlowUpdater<ClanManager>.Instance.LocalClan != null && SingletonSlowUpdater<ClanManager>.Instance.LocalClan == Clan;

        if (!_isDead)
        {
            float distanceToDisplay = DistanceToDisplay;
            float distanceToFade = DistanceToDisplay;
            // Clan mates stay visible eight times further away: with the default 30, the range
            // becomes 240.
            if (clanMate)
            {
                distanceToDisplay *= 8;
                distanceToFade *= 8;
            }

            bool hasClan = Clan != null;
            string name = String.IsNullOrEmpty(Name) ? "No Name" : Name;
            string clanTag = !hasClan ? String.Empty : Clan.ClanTag;
            Color clanColor = !hasClan ? Color.white : Clan.ClanColor;

            if (name != _lastName || clanTag != _lastClan || _lastClanColor != clanColor || _lastIsClanMate != clanMate)
            {
                string str;

                if (hasClan)
                {
                    // The tag is drawn in the clan colour, then the name in green for clan mates
                    // or white for others, as Unity rich text.
                    str = String.Format("[<color=#{0}>{1}</color>] <color=#{2}>{3}</color>", clanColor.GetHexCode(), clanTag,
                                               !clanMate ? "FFFFFF" : "22FF44", name);
                }
                else
                {
                    str = name;
                }

                RefCache.RenderManager.NameRenderer.DisplayText.text = str;

                _lastName = name;
                _lastClan = clanTag;
                _lastClanColor = clanColor;
                _lastIsClanMate = clanMate;
            }

            RefCache.RenderManager.NameRenderer.DisplayText.enabled = true;
            var distance = Vector3.Distance(transform.position, _cameraTransform.position);
            // The alpha falls from 1 once the distance passes distanceToDisplay, over a span of
            // distanceToFade. It is then scaled by 0.8 when applied.
            float a = 1f - Mathf.Clamp((distance - distanceToDisplay) / distanceToFade, 0f, 1f);

            // Past distanceToFade the whole name canvas is switched off, not just faded.
            RefCache.RenderManager.NameRenderer.CanvasContainter.SetActive(distance <= distanceToFade);
            RefCache.RenderManager.NameRenderer.DisplayText.color = Color.white.WithAlpha(a*0.8f);
        }
        else
        {
            RefCache.RenderManager.NameRenderer.DisplayText.enabled = false;
        }
    }

    [uLink.RPC]
    public void SetProxyClan(int clanNetworkViewId)
    {
        // An id of 0 clears the clan, and so does an id whose view cannot be found.
        if (clanNetworkViewId == 0)
        {
            Clan = null;
            return;
        }

        var networkView = Singleton<HNetworkManager>.Instance.FindView(new HNetworkViewID(clanNetworkViewId));

        if (networkView == null)
        {
            Clan = null;
            return;
        }

        Clan = networkView.GetComponent<Clan>();
    }

    [uLink.RPC]
    public void UpdateName(string playerName)
    {
        // Only clients show names, so the server ignores name updates.
        if (uLink.Network.isServer)
            return;

        if (String.IsNullOrEmpty(playerName))
        {
            // An empty name is still stored after logging, and ShowFloatingText then displays "No
            // Name".
            UnityEngine.Debug.LogError(String.Format("Tried to set player name for {0} but it was null or empty.", gameObject.name), gameObject);
        }

        Name = playerName;
        
        ShowFloatingText();
    }

    [uLink.RPC]
    public void SetDead(bool isDead)
    {
        // While the player is dead the text is disabled, and the cached string is kept for when
        // they return.
        _isDead = isDead;
        ShowFloatingText();
    }
}
