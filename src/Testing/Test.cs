/*
 * Defines a test asset holding a list of commands, the network context it may run in, a capped
 * log, and the level bounds that commands sample from. BeginExecution checks the context, creates
 * or reuses a hidden executer object, and starts every command as a coroutine with the asset as
 * context. Commands are not serialized by Unity directly; instead they round-trip through
 * CommandsJson rows, each holding a type name and JSON text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ParadoxNotion.Serialization;
using UnityEngine;

namespace Testing
{
    [CreateAssetMenu(menuName = "Testing/New Test")]
    public class Test : ScriptableObject, ISerializationCallbackReceiver
    {
        public enum ETestContext
        {
            Server,
            Client,
            ServerOrClient,
            Offline
        }

        [HideInInspector]
        public string Status { get; set; }

        public ETestContext Context;

        /// <summary>
        /// Unity does not serialize this list; OnBeforeSerialize and OnAfterDeserialize copy it to
        /// and from CommandsJson.
        /// </summary>
        [NonSerialized, ReorderableList, ParadoxNotion.Design.AllowDerived]
        public List<ITestCommand> Commands = new List<ITestCommand>();

        [HideInInspector]
        public List<DerivedComponentJsonDataRow> CommandsJson = new List<DerivedComponentJsonDataRow>();

        private struct LogEntry
        {
            public DateTime Time;
            public string String;

            public override string ToString()
            {
                return string.Format("{0} : {1}", Time.ToShortTimeString(), String);
            }
        }

        private readonly List<LogEntry> _logs = new List<LogEntry>();

        /// <summary>
        /// Appends an entry and drops the oldest once there are more than MaxLogs (50). It then
        /// rebuilds _logCache newest first, so GetLog returns a prebuilt string.
        /// </summary>
        public void Log(string log)
        {
            _logs.Add(new LogEntry()
            {
                String = log,
                Time = DateTime.Now
            });

            while (_logs.Count > MaxLogs)
            {
                _logs.RemoveAt(0);
            }

            LogBuilder.Length = 0;

            for (int i = _logs.Count - 1; i >= 0; i--)
            {
                LogBuilder.AppendLine(_logs[i].ToString());
            }

            _logCache = LogBuilder.ToString();
        }

        /// <summary>
        /// Shared by every Test instance; Log clears and refills it within a single call.
        /// </summary>
        private static readonly StringBuilder LogBuilder = new StringBuilder();

        private string _logCache;

        private const int MaxLogs = 50;

        public string GetLog()
        {
            return _logCache;
        }

        public bool OverrideBounds = false;
        [ParadoxNotion.Design.ShowIf("OverrideBounds")]
        public Bounds BoundsOverride;

        public bool CanExectute()
        {
            switch (Context)
            {
                case ETestContext.Server:
                    return uLink.Network.isServer;
                case ETestContext.Client:
                    return uLink.Network.isClient;
                case ETestContext.ServerOrClient:
                    return uLink.Network.isServer || uLink.Network.isClient;
                case ETestContext.Offline:
                    // Offline is allowed only outside play mode.
                    return !Application.isPlaying;
            }

            return false;
        }

        public TestExecuter LiveObject
        {
            get; private set;
        }

        public void BeginExecution()
        {
            if (!CanExectute())
            {
                Debug.LogError("Unable to start test execution!");
                return;
            }

            // The executer is created once per asset and then reused; DontSave keeps its object
            // out of saved scenes.
            if (!LiveObject)
            {
                var newGo = new GameObject(name + "_tester");
                LiveObject = newGo.AddComponent<TestExecuter>();
                newGo.hideFlags = HideFlags.DontSave;
            }

            LiveObject.Execute(this);
        }

        public void OnBeforeSerialize()
        {
            CommandsJson.Clear();

            for (int i = 0; i < Commands.Count; i++)
            {
                ITestCommand command = Commands[i];

                // Null commands are kept as null rows, so list positions are preserved on reload.
                if (command == null)
                {
                    CommandsJson.Add(null);
                    continue;
                }

                var type = command.GetType();

                var row = new DerivedComponentJsonDataRow()
                {
                    AssemblyQualifiedName = type.AssemblyQualifiedName
                };

                // The JSON text is written along with the row's SerializedObjects list, which is
                // handed back to Deserialize on load.
                row.JsonText = JSONSerializer.Serialize(type, command, false, row.SerializedObjects);

                CommandsJson.Add(row);
            }
        }

        public Vector3 GetRandomPointOnLevel(bool onGround = true)
        {
            Bounds b = GetBounds();

            // Picks a uniform point inside the bounds. With onGround set, it casts down from 500
            // units above that point and uses the first hit, keeping the raw point if nothing is
            // hit.
            Vector3 result = (b.min + new Vector3(b.size.x*UnityEngine.Random.value, b.size.y*UnityEngine.Random.value,
                b.size.z*UnityEngine.Random.value));

            RaycastHit hit;

            if (onGround)
            {
                if (Physics.Raycast(new Ray(result + Vector3.up*500, Vector3.down), out hit))
                    result = hit.point;
            }

            return result;
        }

        public Bounds GetBounds()
        {
            if (OverrideBounds)
                return BoundsOverride;

            var lrr = LevelSingleton<LevelRootRegister>.LevelInstance;

            return new Bounds(lrr.CenterOfMap, lrr.Size);
        }

        public void OnAfterDeserialize()
        {
            Commands.Clear();

            for (int i = 0; i < CommandsJson.Count; i++)
            {
                var row = CommandsJson[i];

                // Rows with a missing or empty type name load as null commands.
                if (row == null || string.IsNullOrEmpty(row.AssemblyQualifiedName))
                {
                    Commands.Add(null);
                    continue;
                }

                var type = Type.GetType(row.AssemblyQualifiedName);

                Commands.Add((ITestCommand) JSONSerializer.Deserialize(type, row.JsonText, row.SerializedObjects));
            }
        }

        /// <summary>
        /// A command is a coroutine that receives the owning test as context plus optional
        /// arguments, such as the spawned GameObject that SpawnPrefab passes to OnSpawn.
        /// </summary>
        public interface ITestCommand
        {
            IEnumerator Execute(Test context, params object[] args);
        }
    }
}
