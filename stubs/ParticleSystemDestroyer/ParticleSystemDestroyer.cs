// Stand-in for the effects helper ParticleSystemDestroyer: added to a one-shot particle effect, it
// removes the effect's object once the effect has had its time (Lifetime seconds).
using UnityEngine;

public class ParticleSystemDestroyer : MonoBehaviour
{
    public float Lifetime = 3f;

    private void Start()
    {
        Destroy(gameObject, Lifetime);
    }
}
