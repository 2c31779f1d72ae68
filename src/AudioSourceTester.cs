/*
 * This is an inspector test harness. Ticking Fire schedules one grouped sound two seconds ahead,
 * and ticking FireRapid schedules twenty, all keyed to this tester.
 */
using UnityEngine;

[SDKScript(Full = true)]
public class AudioSourceTester : HurtMonoBehavior
{
    public bool Fire;
    public bool FireRapid;
    public ImpulseSoundConfig Config;
    public float Distance;
    public float ROF = 13f;

    public AudioSourceTester()
    {
    }

    public void Awake()
    {
        Application.targetFrameRate = 0;
    }

    public void Update()
    {
        if (Fire)
        {
            Fire = false;
            AudioManager.Instance.PlayScheduledWithSoundGroup(Config, Vector3.zero, 2, this);
        }

        if (FireRapid)
        {
            FireRapid = false;
            // Start times step by 1/ROF: with ROF 13 they run from 1 s to about 2.46 s.
            float rofTime = 1f;
            for (int i = 0; i < 20; i++)
            {
                AudioManager.Instance.PlayScheduledWithSoundGroup(Config, Vector3.zero, rofTime, this);
                rofTime += 1f / ROF;
            }
        }
    }
}
