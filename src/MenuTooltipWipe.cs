/*
 * Fills the shared tooltip for a server list row with its last wipe, next wipe and connection
 * address, all read from the parent ServerListEntry found in Start.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;

public class MenuTooltipWipe : MenuTooltip
{
    private ServerListEntry _entry;

    private void Start()
    {
        _entry = GetComponentInParent<ServerListEntry>();
    }

    protected override void SetData()
    {
        Manager.SetPosition(transform.position.xy() + new UnityEngine.Vector2(0, -28));

        var lastWipe = GetUTCOffset(_entry.Game.LastWipe);
        var nextWipe = GetUTCOffset(_entry.Game.NextWipe);
        var address = _entry.Game.GetConnectionAddressString();

        var locNextWipe = "UI/Server Browser/Next Wipe".TryTranslation();
        var locLastWipe = "UI/Server Browser/Last Wipe".TryTranslation();

        Manager.SetString($"{locLastWipe}:\t{lastWipe}\n{locNextWipe}:\t{nextWipe}\n{address}");
    }

    /// <summary>
    /// Negative input gives "-". Otherwise the absolute gap to now is treated as seconds, so a wipe
    /// 3600 seconds away in either direction shows as one hour.
    /// </summary>
    private string GetUTCOffset(int utc)
    {
        if (utc < 0)
        {
            return "-";
        }
        var offset = DateTimeX.ToUtcInt(DateTime.UtcNow);
        var secondsDiff = utc - offset;
        secondsDiff = Math.Abs(secondsDiff);
        var timeSpan = new TimeSpan(0, 0, 0, secondsDiff);
        return timeSpan.ToApproximateStringDetailed();
    }
}
