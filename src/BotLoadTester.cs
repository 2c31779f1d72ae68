/*
 * Runs the "stockbots" console command every WaitTime seconds after a random 0–30 second start
 * delay, checking every frame while Enabled is false.
 */
using System.Collections;
using UnityEngine;

public class BotLoadTester : HurtMonoBehavior
{
	public bool Enabled = true;
	public float WaitTime = 2.0f;

	private void Awake()
	{
		StartCoroutine( Load() );
	}

	private IEnumerator Load()
	{
		yield return new WaitForSeconds( Random.Range( 0f, 30f ) );


		while( true )
		{
			while( !Enabled )
			{
				yield return null;
			}

			Singleton<ConsoleManager>.Instance.ExecuteCommand( "stockbots" );

			yield return new WaitForSeconds( WaitTime );
		}
	}
}
