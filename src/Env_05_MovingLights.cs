/*
 * Sways the object about z. Each frame it adds 10·sin(angle)·deltaTime degrees to the z rotation
 * while angle advances by 1.4. It starts at random either tilted -3 with angle 0 or tilted +3 with
 * angle 180.
 */
using UnityEngine;

public class Env_05_MovingLights : MonoBehaviour
{
    private float angle;
    private float speed;


    private void Start()
    {
        if (Random.value < 0.5f)
        {
            gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -3));
            angle = 0;
        }
        else
        {
            gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 3));
            angle = 180;
        }
    }

    private void Update()
    {
        // Wrapping angle keeps it from growing without bound and leaves its sine unchanged.
        if (angle > 360)
        {
            angle -= 360;
        }

        var step = Time.deltaTime;
        speed = 10f * Mathf.Sin((angle * Mathf.PI) / 180) * step;
        gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, gameObject.transform.rotation.eulerAngles.z + speed));
        angle += 1.4f;
    }
}
