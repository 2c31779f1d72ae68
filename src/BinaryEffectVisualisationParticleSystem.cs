
/*
 * Pooled visual that drives a particle system. On activation it shapes emission as a box matching
 * a collider or fixed bounds, and each frame it follows the entity's position and rotation. On
 * teardown it stops emitting and returns the object to the pool once every particle has died.
 */
using UnityEngine;

public class BinaryEffectVisualisationParticleSystem : BinaryEffectVisualisationPooledEffect
{

	    
	    public Bounds BoundsOverride;
	    public Vector3 BoundsSizeModifier;
	    public Collider BoundsProvider;

	    public float EmissionRate = 30f;

	    private Bounds _currentBounds;

	    private ParticleSystem _particleEffect;

	
		protected override void Activate()
		{
			base.Activate();
			_particleEffect = ActiveObject.GetComponent<ParticleSystem>();

			if (_particleEffect == null)
			{
				Debug.LogError("Attempted to cast object to FireEffect failed!", ActiveObject);
				return;
			}

			_currentBounds = GetBounds();
			var shapeModule = _particleEffect.shape;
			shapeModule.shapeType = ParticleSystemShapeType.Box;
			shapeModule.box = _currentBounds.size;

			_particleEffect.SetEmissionRate(EmissionRate);
			_particleEffect.EnableEmission(true);
		}


		protected override System.Collections.IEnumerator TearDown()
		{

			// Fields are cleared first so a new Activate can take a fresh pooled object while this
			// one is still fading out.
			var disposingEffect = _particleEffect;
			
			ActiveObject = null;
			_particleEffect = null;
			
			disposingEffect.EnableEmission(false);
			while (disposingEffect.particleCount > 0)
			{
				yield return null;
			}
			Singleton<GameObjectPool>.Instance.ReturnObject(disposingEffect.gameObject);

			IsTearingDown = false;
		}
		
		
		protected override void InstantTearDown()
		{
			Singleton<GameObjectPool>.Instance.ReturnObject(_particleEffect.gameObject);
			ActiveObject = null;
			_particleEffect = null;
			IsTearingDown = false;
		}
	
		protected override void Think()
		{
			// The bounds centre and Offset are local to this transform, so both are rotated by it
			// before being added to its position.
			_particleEffect.transform.position = transform.position + transform.rotation * (_currentBounds.center + Offset);
			_particleEffect.transform.rotation = transform.rotation;
		}

	    private Bounds GetBounds()
	    {
	        var bounds = BoundsOverride;
	        if (BoundsProvider != null)
	        {
	            bounds = BoundsProvider.bounds;
	            // Collider bounds are in world space; subtracting the provider's position makes
	            // the centre relative to it. Expand then grows the size, e.g. (2,1,2) by (1,0,1)
	            // gives (3,1,3).
	            bounds.center -= BoundsProvider.transform.position;
	        }

	        bounds.Expand(BoundsSizeModifier);

	        return bounds;
	    }

	    public void OnDrawGizmosSelected()
	    {
	        var bounds = GetBounds();
	        Gizmos.DrawWireCube(transform.position + bounds.center + Offset, bounds.size);
	    }
	}
