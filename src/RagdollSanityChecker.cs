/*
 * Returns a ragdoll to the GameObjectPool once DestroyInTime runs down after enabling, or at once
 * if any position axis passes 20000 units. It registers with the LoadBalancer on enable, asking
 * for 0.1 thinks per second, and deregisters on disable.
 */
using UnityEngine;

/// <summary>
/// Ensures ragdolls cleanup eventually
/// </summary>

public class RagdollSanityChecker : HurtMonoBehavior, ISlowUpdatable
{
  public float DestroyInTime = 15f;
  private float _timeLeft = -1f;

  private const float PositionLimit = 20000f;

  private Transform _transform;

  private void Awake()
  {
    this._transform = this.transform;
  }

  public float GetThinksPerSecond()
  {
    return 0.1f;
  }

  public float SlowUpdate(float tickSizes)
  {
    if (this._timeLeft > 0f)
    {
      // The elapsed tick is subtracted from the countdown; a timer already at or below zero is not
      // counted again.
      this._timeLeft -= tickSizes;
      if (this._timeLeft <= 0f)
        Singleton<GameObjectPool>.Instance.ReturnObject(this.gameObject);
    }
    Vector3 position = this._transform.position;
    float maxAxis = Mathf.Abs(position.x);
    maxAxis = Mathf.Max(Mathf.Abs(position.y), maxAxis);
    maxAxis = Mathf.Max(Mathf.Abs(position.z), maxAxis);
    if (maxAxis > PositionLimit)
    {
      Singleton<GameObjectPool>.Instance.ReturnObject(this.gameObject);
      return 20f;
    }
    return 3f;
  }

  public MonoBehaviour GetBehavior()
  {
    return this;
  }

  private void OnEnable()
  {
    this._timeLeft = this.DestroyInTime;
    Singleton<LoadBalancer>.Instance.RegisterItem(this);
  }

  private void OnDisable()
  {
    if (!Singleton<LoadBalancer>.HasInstance())
      return;
    Singleton<LoadBalancer>.Instance.DeRegisterItem(this);
  }
}
