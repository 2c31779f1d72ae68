/*
 * Runs HurtworldTestCharacter at a fixed TickRate, sampling input from TestFPSInputController
 * before each tick. It places a camera pivot by interpolating between eye positions before and
 * after the latest tick. It also recovers a fast-falling character that has no ground beneath it.
 */
using Hurtworld;
using UnityEngine;

#pragma warning disable 1591

namespace Hurtworld
{
    [SDKScript(true)]
    [RequireComponent(typeof (TestFPSInputController))]
    [RequireComponent(typeof (HurtworldTestCharacter))]
    public class HurtworldTestDriver : HurtMonoBehavior
    {
        public Camera Cam;

        public HurtworldTestCharacter Character;
        public TestFPSInputController InputController;

        public int TickRate = 20;

        public void Awake()
        {
            this.Character = GetComponent<HurtworldTestCharacter>();
            InputController = GetComponent<TestFPSInputController>();

            // The camera hangs from this pivot, which Update places at eye height and aims along
            // the input direction.
            this._childRoot = new GameObject("RootPivot").transform;
            this._childRoot.parent = this.transform;

            Cam = Camera.main;

            if (Cam == null)
            {
                GameObject camera = new GameObject("Camera");
                Cam = camera.AddComponent<Camera>();
                Cam.fieldOfView = 60;
            }

            Cam.farClipPlane = 2000;
            Cam.nearClipPlane = 0.17f;
            Cam.transform.parent = _childRoot;
            Cam.transform.localPosition = Vector3.zero;
            Cam.transform.localRotation = Quaternion.identity;
        }

        private float _standingPivot = 1.78f;

        private float _accumulator = 0.0f;

        private Vector3 _fromPosition;
        private Vector3 _toPosition;
        private float _fromTime;
        private float _toTime;

        private Transform _childRoot;

        public void Update()
        {
            // Accumulates frame time and runs whole ticks: at TickRate 20, dt is 0.05, so a 0.12 s
            // frame runs two ticks and carries 0.02 forward.
            float dt = 1/(float)TickRate;
            _accumulator += Time.deltaTime;

            while (_accumulator > dt)
            {
                _fromPosition = transform.position + _standingPivot*Vector3.up;
                _fromTime = Time.time;
                _toTime = Time.time + dt;

                this.Character.InputControls = InputController.SampleInput();
                this.Character.Simulate(dt);
                _toPosition = transform.position + _standingPivot*Vector3.up;
                _accumulator -= dt;
            }

            // The blend factor is 0 in the frame that ran the last tick, and it rises with time
            // until it is clamped at 1 at _toTime.
            Vector3 interpMovement = Vector3.Lerp(_fromPosition, _toPosition, Mathf.InverseLerp(_fromTime, _toTime, Time.time));

            Vector3 dirVect = InputController.GetDirectionVector();

            _childRoot.position = interpMovement;
            _childRoot.rotation = Quaternion.LookRotation(dirVect);

            // When falling faster than 10 units per second, a downward ray from 2 units above
            // looks for anything outside the player layers. If it finds nothing, a second ray from
            // a point built with height 1000 finds the surface, and the character is put 5 above
            // the hit.
            if (Character.State.PreMoveVelocity.y < -10)
            {
                RaycastHit rayHit;
                if (Physics.Raycast(new Ray(transform.position + Vector3.up * 2, Vector3.down), out rayHit, 9999, ~LayerMaskManager.PlayerLayers))
                {
                    return;
                }

                if (Physics.Raycast(new Ray(transform.position.xz().x0z(1000), Vector3.down), out rayHit, 9999, ~LayerMaskManager.PlayerLayers))
                {
                    transform.position = (transform.position.xz().x0z(rayHit.point.y + 5));
                }
            }
        }
    }
}
