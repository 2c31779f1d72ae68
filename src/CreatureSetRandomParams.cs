/*
 * Runs only on clients: a coroutine randomizes animator parameters every 0.5 s, firing RandomTail
 * about half the time and RandomEye about 60% of the time, and setting RandomHead to 0, 1 or 2.
 * Flooring a value from 0 to 2.2 gives 2 only for values of 2 or more. While the animator is
 * disabled, it checks only every 10 s.
 */
using System.Collections;
using UnityEngine;


public class CreatureSetRandomParams : HurtMonoBehavior
{
    private WaitForSeconds _yeildAmount;

    private Animator _animator;

    private WaitForSeconds _slowYield;

    public void Start()
    {
        // The yield objects are created once and reused by every loop iteration.
        _yeildAmount = _yeildAmount ?? new WaitForSeconds(0.5f);
        _slowYield = _slowYield ?? new WaitForSeconds(10f);
        _animator = _animator ?? GetComponentInChildren<Animator>();
        if (uLink.Network.isClient)
        {
            StartCoroutine(AssignRandoms());
        }
    }

    public IEnumerator AssignRandoms()
    {
        while (true)
        {
            if (!_animator.enabled)
            {
                yield return _slowYield;
                continue;
            }
            if (UnityEngine.Random.value > 0.5f)
            {
                _animator.SetTrigger("RandomTail");
            }
            if (UnityEngine.Random.value > 0.4f)
            {
                _animator.SetTrigger("RandomEye");
            }
            _animator.SetInteger("RandomHead", Mathf.FloorToInt(UnityEngine.Random.Range(0f, 2.2f)));
            yield return _yeildAmount;
        }
    }

    public void OnDestroy()
    {
    }
}
