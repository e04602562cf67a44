/*
 * Plays collision and broken-engine sounds from assigned sources; the collision source is first
 * moved to the hit point.
 */
using UnityEngine;

public class TruckDamageAudio : MonoBehaviour
{
    public AudioSource collisionSource;
    public AudioSource brokenEngineSource;
    public int loudDamage = 20;

    public void PlayCollisionSound(int damage, Vector3 point)
    {
        collisionSource.transform.position = point;
        // Damage 10 with loudDamage 20 gives volume 0.5; any result is clamped to 0.2..1.
        collisionSource.volume = Mathf.Clamp((float)damage / loudDamage, 0.2f, 1f);
        collisionSource.Play();
    }

    public void PlayBrokenEngineSound()
    {
        brokenEngineSource.Play();
    }
}
