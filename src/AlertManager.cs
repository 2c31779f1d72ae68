/*
 * Sends localized alerts from the server to clients over uLink RPCs and shows them in the alert
 * panel on the receiving client. Each ...Server method runs on the server and targets one player
 * or all others. Its matching [RPC] method runs on the client, translates the key where needed and
 * passes the text to AlertPanelManager.
 */
using uLink;

public class AlertManager : Singleton<AlertManager>
{
    public AlertManager()
    {
    }

    public void GenericTextNotificationServer(string key, NetworkPlayer player)
    {
        // Sending to the server's own player is skipped; the client-side handlers also return
        // early when running on the server.
        if (player == NetworkPlayer.server)
        {
            return;
        }

        RPC("GenericTextClient", player, key);
    }

    public void ComplexTextNotificationServer(NetworkPlayer player, string key, params string[] args)
    {
        if (player == NetworkPlayer.server)
        {
            return;
        }
        // With no arguments there is nothing to format, so the plain text path is used instead.
        if (args == null || args.Length == 0)
        {
            this.GenericTextNotificationServer(key, player);
        }
        else
        {
            this.RPC("ComplexTextClient", player, new object[] { key, args });
        }
    }

    public void GenericTextNotificationServer(string key)
    {
        RPC("GenericTextClient", RPCMode.Others, key);
    }

    public void ItemReceivedServer(ItemObject item, int count, NetworkPlayer player)
    {
        RPC("ItemReceivedClient", player, item.ItemId, count);
    }

    [RPC]
    public void ComplexTextClient(string key, string[] args)
    {
        if (Network.isServer)
        {
            return;
        }
        // The translated key is the format string that SafeFormat fills from args, e.g. "{0}
        // joined" with ["X"] gives "X joined".
        string format = LocalizationUtilities.TryTranslation(key);
        Singleton<AlertPanelManager>.Instance.GenericTextAlert(format.SafeFormat(args), 0);
    }

    [RPC]
    public void GenericTextClient(string text)
    {
        if (Network.isServer)
        {
            return;
        }
        Singleton<AlertPanelManager>.Instance.GenericTextAlert(text, 0);
    }

    [RPC]
    public void ItemReceivedClient(int itemID, int count)
    {
        ItemObject item = Singleton<GlobalItemManager>.Instance.GetItem(itemID, true);
        Singleton<AlertPanelManager>.Instance.ItemReceivedAlert(item, count);
    }

    public void ParameterisedAlertServer(string key, string parameter, NetworkPlayer player)
    {
        if (player == NetworkPlayer.server)
        {
            return;
        }

        RPC("RPCParameterisedAlertServer", player, key, parameter);
    }

    [RPC]
    public void RPCParameterisedAlertServer(string key, string parameter)
    {
        if (Network.isServer)
        {
            return;
        }

        var format = LocalizationUtilities.TryTranslation(key);
        // Single-parameter form of ComplexTextClient: the translation must contain {0} for the
        // parameter to appear.
        Singleton<AlertPanelManager>.Instance.GenericTextAlert(string.Format(format, parameter), 0);
    }
}
