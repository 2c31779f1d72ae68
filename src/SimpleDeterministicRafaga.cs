/*
 * Moves a child transform along a looping flight path computed only from server network time, so
 * every client derives the same position. Update places the child and turns it along the path.
 * Every 5 seconds a coroutine toggles Flap and rechecks whether the camera is within LodRange.
 * While out of range, Update leaves the child alone.
 */
using UnityEngine;
using System.Collections;

public class SimpleDeterministicRafaga : HurtMonoBehavior {

	public Transform Rafaga;
	public bool Debug;
	
	public double NetworkTimeOffset = 0.01;
	public float CircleRadius = 100f;
	public float HeightVariance = 50f;
	public float Speed = 0.2f;
	public float HeightFrequency = 0.1f;
	public float CircleFrequency = 0.1f;
	public float CircleVariance = 100f;
	public float GizmoPredictionLength = 10000f;
	public float GizmoPredictionStep = 100f;
	public Vector2 ScaleLimits;

    public float LodRange = 700f;
	
	private Animator _animator;
	private bool _flapping = false;
	private Vector3 _nextPos;
	
	private void Start () {
        _animator = Rafaga.GetComponentInChildren<Animator>();

        StartCoroutine(SlowUpdate());

	    Rafaga.transform.localScale = Vector3.one * Random.Range(ScaleLimits.x, ScaleLimits.y);
            
        // Without a CameraManager the camera is never cached. SlowUpdate then never tests the
        // range, and _isInRange keeps its serialized value.
        if (!Singleton<CameraManager>.HasInstance())
        {
            return;
        }

	    var camera = Singleton<WorldCamera>.Instance.Camera;
	    if (camera != null)
	        _cameraTransform = camera.transform;
    }

	private float _currentTime = 0f;

    [SerializeField]
    private bool _isInRange;

    private Transform _cameraTransform;

	// Update is called once per frame
	private void Update () {
        if (!uLink.Network.isClient)
            return;
	    
	    // Time advances even when out of range, so the periodic range check uses the current path
	    // position.
	    this._currentTime = (float) uLink.NetworkTime.serverTime;
		
		if (!uLink.Network.isClient || !_isInRange)
			return;

		var point = GetPosition(_currentTime);
		// The look target is the path point NetworkTimeOffset seconds ahead, which is 0.01 s by
		// default.
		_nextPos = transform.position + GetPosition(_currentTime + NetworkTimeOffset);
		Rafaga.transform.localPosition = point;
		Rafaga.transform.LookAt(_nextPos);
	}

    private IEnumerator SlowUpdate()
    {
        var wait = new WaitForSeconds(5);
        while (true)
        {
            if (uLink.Network.isServer || !Rafaga || !_cameraTransform)
            {
                yield return wait;
                continue;
            }

            _animator.SetBool("Flap", _flapping);

            _isInRange = Vector3.Distance(transform.position + GetPosition(_currentTime), _cameraTransform.position) < LodRange;

            yield return wait;

            // The flag is toggled after the wait, so Flap alternates every 5 seconds.
            _flapping = !_flapping;
        }
    }

	private Vector3 GetPosition(double time)
	{
		// With the defaults, rot = 0.2 / (2π·100) ≈ 0.00032 radians per second, so one lap takes
		// about 19,700 s of server time.
		var rot = Speed / (2f * Mathf.PI * CircleRadius);
		var clock = (float)(time * rot);

		// With the defaults, the radius wobbles between 0 and 200 and the height between 0 and 50.
		var xzRadius = CircleRadius + Mathf.Sin(clock * CircleFrequency) * CircleVariance;
		var height = ((Mathf.Cos(clock * HeightFrequency) / 2f) + 0.5f) * HeightVariance;
		return new Vector3(Mathf.Cos(clock) * xzRadius, height, Mathf.Sin(clock) * xzRadius);
	}
	
	void OnDrawGizmos()
	{
		if (Rafaga == null || !Debug)
			return;
		
		Gizmos.color = Color.red;
		Gizmos.DrawLine(Rafaga.transform.position, Rafaga.transform.position + Rafaga.transform.forward * 5);
		Gizmos.color = Color.blue;

		Gizmos.DrawWireSphere(transform.position, 1);

		var lastPos = Vector3.zero;
		
		// By default this draws the path 0.01·10000 = 100 s ahead in 1 s steps. The first point is
		// joined to itself.
		for (var gizmoTime = _currentTime;
			gizmoTime < _currentTime + NetworkTimeOffset*GizmoPredictionLength;
			gizmoTime += (float)NetworkTimeOffset*GizmoPredictionStep)
		{
			var point = transform.position + GetPosition(gizmoTime);

			if (lastPos == Vector3.zero)
				lastPos = point;

			Gizmos.DrawLine(point, lastPos);

			lastPos = point;
		}

		Gizmos.color = Color.green;
		Gizmos.DrawCube(_nextPos, Vector3.one * 0.1f);


		Gizmos.color = Color.white;
	}
}
