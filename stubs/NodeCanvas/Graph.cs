// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): NodeCanvas.Framework.Graph (an asset of nodes and connections with a
// local blackboard, started and stopped by its user, which advances it itself: nothing here ticks a graph), Node and Connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using NodeCanvas.Framework.Internal;
using UnityEngine;

namespace NodeCanvas.Framework
{
	public abstract class Graph : ScriptableObject, ITaskSystem, ISerializationCallbackReceiver
	{
		///The graph's nodes, connections, tasks and local blackboard as JSON (engine objects in _objectReferences),
		///written and read through the engine's serialisation callbacks, so Instantiate gives a copy with its own nodes.
		[SerializeField] private string _serializedGraph;
		[SerializeField] private List<UnityEngine.Object> _objectReferences;
		[NonSerialized] private List<Node> _nodes = new List<Node>();
		[NonSerialized] private Node _primeNode;
		[NonSerialized] private BlackboardSource _localBlackboard = new BlackboardSource();
		[ThreadStatic] private static Graph _lastSerialized;
		[NonSerialized] private Component _agent;
		[NonSerialized] private IBlackboard _blackboard;

		public List<Node> allNodes { get { return _nodes; } set { _nodes = value; } }
		///The start node (the first node added unless set).
		public Node primeNode { get { return _primeNode; } set { _primeNode = value; } }
		public BlackboardSource localBlackboard { get { return _localBlackboard; } set { _localBlackboard = value; } }
		public Component agent { get { return _agent; } }
		///The blackboard given at start; the local blackboard when useLocalBlackboard.
		public IBlackboard blackboard { get { return useLocalBlackboard ? _localBlackboard : _blackboard; } }
		///Customised: true makes the graph run on its own local blackboard.
		public virtual bool useLocalBlackboard { get { return false; } }
		///Customised: false means the graph advances only when its user drives it (it is not ticked by an owner).
		public bool RegisterForUpdates = true;
		public bool isRunning { get; private set; }

		[Serializable]
		private class GraphData
		{
			public List<Node> nodes;
			public Node primeNode;
			public BlackboardSource localBlackboard;
		}

		public void OnBeforeSerialize() {
			_lastSerialized = this;
			try {
				var references = new List<UnityEngine.Object>();
				var data = new GraphData { nodes = _nodes, primeNode = _primeNode, localBlackboard = _localBlackboard };
				_serializedGraph = ParadoxNotion.Serialization.JSONSerializer.SerializeShared(typeof(GraphData), data, references);
				_objectReferences = references;
			} catch (Exception e) {
				_serializedGraph = null;
				Debug.LogWarning("Graph " + name + " could not be serialised (" + e.Message + "); copies are made in memory");
			}
		}

		public void OnAfterDeserialize() {
			var source = _lastSerialized;
			_lastSerialized = null;
			if (!string.IsNullOrEmpty(_serializedGraph)) {
				try {
					var data = ParadoxNotion.Serialization.JSONSerializer.Deserialize<GraphData>(_serializedGraph, _objectReferences);
					_nodes = data.nodes ?? new List<Node>();
					_primeNode = data.primeNode;
					_localBlackboard = data.localBlackboard ?? new BlackboardSource();
					foreach (var node in _nodes) { if (node != null) { node.graph = this; } }
					return;
				} catch (Exception e) {
					Debug.LogError("Graph " + name + " could not be deserialised: " + e.Message);
				}
			}
			if (source != null && !ReferenceEquals(source, this)) {
				_nodes = source._nodes;
				_primeNode = source._primeNode;
				_localBlackboard = source._localBlackboard;
				UpdateReferences();
			}
		}

		///Makes this graph own its nodes: nodes still shared with another graph are copied (with their connections, tasks and
		///the local blackboard; engine objects stay shared); then the nodes are validated and the tasks get this graph as owner.
		public void UpdateReferences() {
			var foreign = false;
			foreach (var node in _nodes) { if (node != null && !ReferenceEquals(node.graph, this)) { foreign = true; break; } }
			if (foreign) {
				var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
				foreach (var node in _nodes) { if (node != null && node.graph != null) { map[node.graph] = this; } }
				_nodes = (List<Node>)DeepCopy.Copy(_nodes, map);
				_primeNode = (Node)DeepCopy.Copy(_primeNode, map);
				_localBlackboard = (BlackboardSource)DeepCopy.Copy(_localBlackboard, map);
				foreach (var node in _nodes) { if (node != null) { node.graph = this; } }
			}
			Validate();
		}

		void Validate() {
			foreach (var node in _nodes) {
				if (node == null) { continue; }
				node.graph = this;
				node.OnValidate(this);
				foreach (var task in TasksOf(node)) { task.SetOwnerSystem(this); }
				foreach (var connection in node.outConnections) {
					if (connection is ITaskAssignable assignable && assignable.task != null) { assignable.task.SetOwnerSystem(this); }
				}
			}
		}

		static IEnumerable<Task> TasksOf(object o) {
			for (var t = o.GetType(); t != null && t != typeof(object); t = t.BaseType) {
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					var value = field.GetValue(o);
					if (value is Task task) {
						yield return task;
						foreach (var inner in TasksOf(task)) { yield return inner; }
					} else if (value is IList list && !(value is Array)) {
						foreach (var item in list) {
							if (item is Task listed) {
								yield return listed;
								foreach (var inner in TasksOf(listed)) { yield return inner; }
							}
						}
					}
				}
			}
		}

		///Starts the graph with the agent and blackboard; nodes are validated and bound to the blackboard.
		public void StartGraph(Component newAgent, IBlackboard newBlackboard) {
			if (isRunning) { return; }
			_agent = newAgent;
			_blackboard = newBlackboard;
			Validate();
			foreach (var node in _nodes) { if (node != null) { BBParameter.SetBBFields(node, blackboard); } }
			isRunning = true;
			OnGraphStarted();
		}

		public void Stop(bool success = true) {
			if (!isRunning) { return; }
			isRunning = false;
			OnGraphStoped();
		}

		protected virtual void OnGraphStarted() { }
		///Never called, since nothing here ticks a graph; graphs in src override it.
		protected virtual void OnGraphUpdate() { }
		protected virtual void OnGraphStoped() { }

		///Copies an object tree field by field; engine objects (except those in the map) and immutable values are shared.
		static class DeepCopy
		{
			public static object Copy(object source, Dictionary<object, object> map) {
				if (source == null) { return null; }
				object done;
				if (map.TryGetValue(source, out done)) { return done; }
				var type = source.GetType();
				if (type.IsPrimitive || type.IsEnum || source is string || source is decimal || source is UnityEngine.Object
					|| source is Type || source is MemberInfo || source is Delegate || source is Pointer) { return source; }
				if (source is Array array) {
					var copy = (Array)array.Clone();
					map[source] = copy;
					if (!type.GetElementType().IsPrimitive) {
						var index = new int[array.Rank];
						CopyElements(array, copy, index, 0, map);
					}
					return copy;
				}
				var result = RuntimeHelpers.GetUninitializedObject(type);
				if (!type.IsValueType) { map[source] = result; }
				for (var t = type; t != null; t = t.BaseType) {
					foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						field.SetValue(result, Copy(field.GetValue(source), map));
					}
				}
				return result;
			}

			static void CopyElements(Array source, Array target, int[] index, int dim, Dictionary<object, object> map) {
				for (var i = source.GetLowerBound(dim); i <= source.GetUpperBound(dim); i++) {
					index[dim] = i;
					if (dim + 1 < source.Rank) { CopyElements(source, target, index, dim + 1, map); }
					else { target.SetValue(Copy(source.GetValue(index), map), index); }
				}
			}
		}
	}

	[Serializable]
	public abstract class Node
	{
		[SerializeField] private string _name;
		[SerializeField] private List<Connection> _outConnections = new List<Connection>();
		[NonSerialized] private Graph _graph;
		[NonSerialized] private Status _status = Status.Resting;

		///The given name, else the type name.
		public string name { get { return string.IsNullOrEmpty(_name) ? GetType().Name : _name; } set { _name = value; } }
		public Graph graph { get { return _graph; } set { _graph = value; } }
		public List<Connection> outConnections { get { return _outConnections; } }
		public Status status { get { return _status; } protected set { _status = value; } }
		public Component graphAgent { get { return _graph != null ? _graph.agent : null; } }
		public IBlackboard graphBlackboard { get { return _graph != null ? _graph.blackboard : null; } }

		///Called when the node is added to a graph and whenever the graph is validated (on start and on UpdateReferences).
		public virtual void OnValidate(Graph assignedGraph) { }

		public override string ToString() { return name; }
	}

	[Serializable]
	public class Connection
	{
		[SerializeField] private Node _sourceNode;
		[SerializeField] private Node _targetNode;
		[SerializeField] private bool _isDisabled;

		public Node targetNode { get { return _targetNode; } set { _targetNode = value; } }
		public Graph graph { get { return _sourceNode != null ? _sourceNode.graph : null; } }
		public bool isActive { get { return !_isDisabled; } set { _isDisabled = !value; } }
		public Status status { get; set; }
	}
}
