/*
 * Stops emission of this object's particle system Delay plus Duration seconds after each enable,
 * letting live particles finish; a non-positive Duration schedules nothing.
 */
using UnityEngine;

public class SpawnDurationRuntime : MonoBehaviour
{
    public float Delay;
    public float Duration;
    private ParticleSystem ps;

    private void Awake()
    {
        ps = GetComponent<ParticleSystem>();
    }

    private void OnEnable()
    {
        if (Duration > 0) Invoke("StopEmission", Delay + Duration);
    }

    private void StopEmission()
    {
        if (ps != null) ps.Stop(false, ParticleSystemStopBehavior.StopEmitting);
    }
}
