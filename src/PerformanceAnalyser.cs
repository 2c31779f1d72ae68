/*
 * Records a per-frame CSV trace of the focused player's position, rotation and velocity alongside
 * a smoothed frame rate. The FPSCounter and PlayerTracker are updated every frame even when
 * Enabled is false. Only file output depends on the flag, which is read in Start, Update and
 * OnDestroy. The file is opened in Start, written one Snapshot line per Update, and closed in
 * OnDestroy.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public class PerformanceAnalyser : HurtMonoBehavior
{
    public bool Enabled;
    public string OutPathLocal = "dump.csv";

    private string _randString = string.Empty;

    private string _outPath;
    private FPSCounter _fpsCounter;
    private TextWriter _outStream;

    private GameObject _player;

    private PlayerTracker _playerTracker;

    private void Start()
    {
        _fpsCounter = new FPSCounter();
        _playerTracker = new PlayerTracker();

        if (!Enabled)
        {
            return;
        }
        
        // Combines the current short time, with colons replaced by dashes, and a random float, so
        // that each run's file name differs.
        _randString = DateTime.Now.ToShortTimeString().Replace(':', '-') + UnityEngine.Random.value;

        // Plain string concatenation: dataPath, then the random part, then OutPathLocal, with no
        // separator added.
        _outPath = Application.dataPath + _randString + OutPathLocal;
        _outStream = new StreamWriter(_outPath);
    }

    private void Update()
    {
        _fpsCounter.Update();
        _playerTracker.Update();

        if (!Enabled)
        {
            return;
        }
        
        var snapshot = new Snapshot(_playerTracker.PlayerPosition, 
            _playerTracker.PlayerRotation, _playerTracker.PlayerVelocity, _fpsCounter.FPS);

        // One line per frame with ten invariant-culture numbers in the order position, Euler
        // rotation, velocity, FPS.
        _outStream.WriteLine(snapshot.Serialise());
    }

    private void OnDestroy()
    {
        if (!Enabled)
        {
            return;
        }

        _outStream.Close();
    }

    #region Classes

    /// <summary>
    /// Averages over windows: frames and elapsed time accumulate until the time passes
    /// FPSUpdateInterval, then FPS is set to frames divided by time. Example: 31 frames over 0.51 s
    /// gives about 60.8. FPS stays 0 until the first window ends.
    /// </summary>
    public class FPSCounter
    {
        public float FPSUpdateInterval = 0.5f;
        public float FPS;

        private float _accum;
        private int _frames;

        public void Update()
        {
            _accum += Time.deltaTime;
            _frames++;

            if (_accum > FPSUpdateInterval)
            {
                FPS = _frames / _accum;
                _accum = 0;
                _frames = 0;
            }
        }
    }

    public class PlayerTracker
    {
        public Vector3 PlayerPosition;
        public Vector3 PlayerRotation;
        public Vector3 PlayerVelocity;

        private GameObject _playerGameObject;

        public void Update()
        {
            // The first call only picks up FocusedPlayer and returns. Values stay at zero until a
            // later frame finds a player, and the lookup is retried while it's null.
            if (_playerGameObject == null)
            {
                _playerGameObject = GameManager.Instance.FocusedPlayer;
                return;
            }

            PlayerPosition = _playerGameObject.transform.position;
            PlayerRotation = _playerGameObject.transform.rotation.eulerAngles;
            PlayerVelocity = _playerGameObject.GetComponentByInterface<CharacterMotorSimple>().CurrentVelocity;
        }
    }

    public struct Snapshot
    {
        private Vector3 _playerPosition;
        private Vector3 _playerRotation;
        private Vector3 _playerVelocity;
        private readonly float _frameRate;

        public Snapshot(Vector3 playerPosition, Vector3 playerRotation, Vector3 playerVelocity, float frameRate)
        {
            _playerPosition = playerPosition;
            _playerRotation = playerRotation;
            _playerVelocity = playerVelocity;
            _frameRate = frameRate;
        }

        public string Serialise()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}",
                _playerPosition.x, _playerPosition.y, _playerPosition.z,
                _playerRotation.x, _playerRotation.y, _playerRotation.z,
                _playerVelocity.x, _playerVelocity.y, _playerVelocity.z,
                _frameRate);
        }
    }

    #endregion
}
