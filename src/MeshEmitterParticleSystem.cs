/*
 * Emits particles on demand from a particle system whose automatic emission is turned off at wake.
 * EmitFromPoint scatters them around a point and EmitFromMesh over a mesh placed by this object's
 * transform. Both scale count and start size by the source's size, using the inspector's Vector2
 * ranges.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class MeshEmitterParticleSystem : HurtMonoBehavior
{
  public Vector2 ScaleBounds = new Vector2(1f, 1f);
  public Vector2 CountScale = new Vector2(1f, 1f);
  public Vector2 StartSizeScale = new Vector2(1f, 1f);
  public Vector3 StartVelocityAdditive = new Vector3(0f, 0f, 0f);

  private ParticleSystem _particleSystem;
  private float Amount;
  private Transform _transform;

  private void Awake()
  {
    this._particleSystem = this.GetComponent<ParticleSystem>();

    // The configured emission rate becomes Amount, the base count per call, and is then zeroed so
    // particles appear only through the Emit calls below.
    this.Amount = this._particleSystem.GetEmissionRate();
    this._particleSystem.SetEmissionRate(0f);
    this._transform = this.transform;
  }

  public void EmitFromPoint( Vector3 point )
  {
    float scale = 1f;
    scale *= this.transform.lossyScale.x;

    // InverseLerp clamps to 0..1: ScaleBounds (1, 5) and scale 3 give 0.5, CountScale (1, 3) then
    // gives 2, and Amount 10 yields 20 particles; the int cast drops any fraction.
    float normalized = Mathf.InverseLerp(this.ScaleBounds.x, this.ScaleBounds.y, scale);
    int emitAmount = (int)(this.Amount * Mathf.Lerp(this.CountScale.x, this.CountScale.y, normalized));
    float startSizeScale = Mathf.Lerp(this.StartSizeScale.x, this.StartSizeScale.y, normalized);
    for (int index = 0; index < emitAmount; index++)
    {
      // Each particle starts within 0.3 units of the point, moving in a random direction scaled by
      // the start speed plus StartVelocityAdditive.
      this._particleSystem.Emit(
        new ParticleSystem.EmitParams()
        {
          position = point + Random.insideUnitSphere * 0.3f,
          velocity = Random.insideUnitSphere * this._particleSystem.main.startSpeedMultiplier + this.StartVelocityAdditive,
          startSize = this._particleSystem.main.startSizeMultiplier * startSizeScale,
          startLifetime = this._particleSystem.main.startLifetimeMultiplier,
          startColor = this._particleSystem.main.startColor.Evaluate(0f)
        }
        , 1
        );
    }
  }

  public void EmitFromMesh( Mesh shape )
  {
    Vector3 playerVec = this._transform.position - CameraManager.Instance.transform.position;
    // Comparing squared distance with 20 * 20 skips emission beyond 20 units from the camera
    // manager without taking a square root.
    if(playerVec.sqrMagnitude > 20f * 20f) {
      return;
    }

    // The mesh bounding box diagonal times the world x scale is the size fed to ScaleBounds.
    float scale = shape.bounds.size.magnitude;
    scale *= this.transform.lossyScale.x;

    float normalized = Mathf.InverseLerp(this.ScaleBounds.x, this.ScaleBounds.y, scale);
    int emitAmount = (int)(this.Amount * Mathf.Lerp(this.CountScale.x, this.CountScale.y, normalized));
    float startSizeScale = Mathf.Lerp(this.StartSizeScale.x, this.StartSizeScale.y, normalized);

    Mesh mesh = shape;
    Vector3[] verticies = mesh.vertices;
    int[] triangles = mesh.triangles;

    emitAmount = Mathf.Min(emitAmount, 250);
    Matrix4x4 localToWorldMatrix = this._transform.localToWorldMatrix;

    for (int index = 0; index < emitAmount; index++)
    {
      // Every triangle index is equally likely, whatever the triangle's area.
      int triangleIndex = Random.Range(0, triangles.Length / 3);
      int verticeOne = triangles[triangleIndex * 3];
      int verticeTwo = triangles[triangleIndex * 3 + 1];
      int verticeThree = triangles[triangleIndex * 3 + 2];

      Vector3 pointOne = verticies[verticeOne];
      Vector3 pointTwo = verticies[verticeTwo];
      Vector3 pointThree = verticies[verticeThree];

      float alphaOne = Random.Range(0f, 1f);
      float alphaTwo = Random.Range(0f, 1f);
      float alphaThree = Random.Range(0f, 1f);
      float alphaSum = alphaOne + alphaTwo + alphaThree;

      // Dividing by the sum makes the weights add to 1, so the blended point lies inside the
      // triangle before the matrix moves it to world space.
      alphaOne /= alphaSum;
      alphaTwo /= alphaSum;
      alphaThree /= alphaSum;

      Vector3 position = pointOne * alphaOne + pointTwo * alphaTwo + pointThree * alphaThree;
      position = localToWorldMatrix.MultiplyPoint(position);

      Color startColor = this._particleSystem.main.startColor.Evaluate(0f);
      
      this._particleSystem.Emit(
        new ParticleSystem.EmitParams()
        {
          position = position,
          velocity = Random.insideUnitSphere * this._particleSystem.main.startSpeedMultiplier + this.StartVelocityAdditive,
          startSize = this._particleSystem.main.startSizeMultiplier * startSizeScale,
          startLifetime = this._particleSystem.main.startLifetimeMultiplier,
          startColor = startColor
        }
        , 1
        );
    }
  }
}
