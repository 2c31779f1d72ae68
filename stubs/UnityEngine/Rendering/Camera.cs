// Stand-in for UnityEngine.Camera (Unity engine API): settings kept, projections computed with pinhole maths from the transform and the Screen size, nothing rendered.
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public enum MonoOrStereoscopicEye { Left = 0, Right = 1, Mono = 2 }

		private float? _aspect;

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (var c in FindObjectsOfType<Camera>())
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public int eventMask { get; set; } = -1;
		public Color backgroundColor { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public DepthTextureMode depthTextureMode { get; set; }
		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
		/// <summary>
		/// UsePlayerSettings always reports Forward in this stub, whereas Unity reports the path
		/// that the player settings and hardware actually select.
		/// </summary>
		public RenderingPath actualRenderingPath { get { return renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath; } }
		public bool allowHDR { get; set; }
		public bool allowMSAA { get; set; } = true;
		public bool layerCullSpherical { get; set; }
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public Rect pixelRect
		{
			get { return new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight); }
			set { rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight); }
		}

		private float TargetWidth { get { return Mathf.Max(1, targetTexture != null ? targetTexture.width : Screen.width); } }
		private float TargetHeight { get { return Mathf.Max(1, targetTexture != null ? targetTexture.height : Screen.height); } }

		public float aspect { get { return _aspect ?? (pixelRect.width / Mathf.Max(1f, pixelRect.height)); } set { _aspect = value; } }
		public void ResetAspect() { _aspect = null; }
		/// <summary>
		/// Empty in this stub, so nothing is drawn and targetTexture is never written, unlike
		/// Unity, which renders the camera once.
		/// </summary>
		public void Render() { }

		/// <summary>Viewport (0..1, z = distance along the view axis) of a world point.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfH = HalfHeightAt(local.z), halfW = halfH * aspect;
			return new Vector3(0.5f + 0.5f * local.x / halfW, 0.5f + 0.5f * local.y / halfH, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect p = pixelRect;
			return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
		}

		private Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfH = HalfHeightAt(position.z), halfW = halfH * aspect;
			var local = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return ViewportToWorldPoint(new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z));
		}

		/// <summary>Corners of the view rectangle at distance z, in camera space (bottom-left, top-left, top-right, bottom-right).</summary>
		public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners)
		{
			// The eye argument is ignored here, so every eye gets the mono corners, whereas Unity
			// uses it to choose a stereo eye's projection.
			float halfH = HalfHeightAt(z), halfW = halfH * aspect;
			float x0 = (viewport.xMin - 0.5f) * 2f * halfW, x1 = (viewport.xMax - 0.5f) * 2f * halfW;
			float y0 = (viewport.yMin - 0.5f) * 2f * halfH, y1 = (viewport.yMax - 0.5f) * 2f * halfH;
			outCorners[0] = new Vector3(x0, y0, z); outCorners[1] = new Vector3(x0, y1, z);
			outCorners[2] = new Vector3(x1, y1, z); outCorners[3] = new Vector3(x1, y0, z);
		}

		private float HalfHeightAt(float z)
		{
			return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
		}
	}
}
