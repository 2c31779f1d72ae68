// Stand-in for UnityEngine.AI (NavMesh, NavMeshPath, NavMeshPathStatus, NavMeshObstacle) and the NavMeshComponents package's NavMeshSurface: no navigation mesh is baked; the world stand-in is flat and physics queries hit nothing, so a path is the straight line from source to target.
using System.Collections.Generic;

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

	public sealed class NavMeshPath
	{
		public Vector3[] corners { get; internal set; } = new Vector3[0];
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;

		/// <summary>On flat open ground the path is complete, its corners the source and the target.</summary>
		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.corners = new[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}

	public sealed class NavMeshObstacle : Behaviour
	{
		public bool carving { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 center { get; set; }
	}

	public class NavMeshSurface : MonoBehaviour
	{
		private static readonly List<NavMeshSurface> _active = new List<NavMeshSurface>();
		public static List<NavMeshSurface> activeSurfaces { get { return _active; } }
		protected void OnEnable() { if (!_active.Contains(this)) _active.Add(this); }
		protected void OnDisable() { _active.Remove(this); }

		/// <summary>Nothing to bake: a finished operation.</summary>
		public AsyncOperation UpdateNavMeshPartial(Bounds bounds) { return new AsyncOperation(); }
	}
}
