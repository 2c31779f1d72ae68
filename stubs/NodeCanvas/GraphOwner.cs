// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): NodeCanvas.Framework.GraphOwner / GraphOwner<T>, a component holding a graph.
using UnityEngine;

namespace NodeCanvas.Framework
{
	public abstract class GraphOwner : MonoBehaviour
	{
	}

	public abstract class GraphOwner<T> : GraphOwner where T : Graph
	{
		[SerializeField] private T _graph;

		///The graph this owner holds.
		public T behaviour { get { return _graph; } set { _graph = value; } }
	}
}
