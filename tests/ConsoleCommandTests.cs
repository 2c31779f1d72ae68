using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ConsoleCommandTests
{
    
    public ConsoleCommandTests(ITestOutputHelper o) { }
    class W { public void WriteLine(string s) { File.AppendAllText("/tmp/hb/cct_probe.txt", s + "\n"); } }
    W _out2 = new W();

    [Fact]
    public void Probe()
    {
        using (var server = new HeadlessServer())
        {
            server.Frames(3);
            foreach (var c in new[] { "version", "dumpcmdargs", "servername t", "maxplayers 10", "ban 123", "unban 123", "unban 55", "addadmin 42", "ban 42",
                "bogus x", "friendlyfire", "friendlyfire 1", "timelock 8 20", "kick 1 x", "adminmessage hi", "greetingmessage",
                "greetingmessage Hello There", "mapurl http://X", "daylength 5", "checkid", "dumpleaks", "unloadassets", "dumploadbalancer", "playerid",
                "deletepreference Foo", "deleteprefs", "maxplayers 500", "connectionqueuesize 400", "sendbuffersize 1000", "networkloglevel debug",
                "structuredecayfrequency 10", "savepath \"C:/My Saves/\"", "savepath ./", "quit 60", "cancelquit" })
            {
                var lines = server.Run(c);
                _out2.WriteLine("> " + c + "\n   " + string.Join("\n   ", lines));
            }
            _out2.WriteLine("maxplayers=" + server.Game.ServerConfig.MaxPlayers + " q=" + server.Game.ServerConfig.ConnectionQueueSize);
            int n = server.Log.Count;
            server.Frames(40);
            _out2.WriteLine(string.Join("\n", server.Log.Skip(n)));
            _out2.WriteLine("quit=" + Application._quitRequested);
            var h = server.Run("host 12871");
            server.Frames(60);
            _out2.WriteLine(string.Join("\n", server.Log.Skip(n)));
            _out2.WriteLine("quit=" + Application._quitRequested + " state=" + server.Game.GameState);
        }
    }
}
