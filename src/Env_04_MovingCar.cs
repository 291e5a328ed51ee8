/*
 * Moves a car diagonally. Each frame it moves along x by direction times speed and climbs by an
 * eighth of the speed's magnitude. After covering maxDistance it snaps back to x = ±2.67 on a
 * random one of four lanes.
 */
using UnityEngine;

public class Env_04_MovingCar : MonoBehaviour
{
    public float speed;
    private float distance;
    public int direction;
    private float maxDistance = 5;

    void Start()
    {
        float tempX = 2.67f;
        // Lane y is -0.47, 2.82, 6.11 or 9.40. Rounding makes the end lanes half as likely as the
        // middle ones.
        float tempY = Mathf.Round((Random.value * 3f)) * 3.29f - .47f;
        float tempZ = transform.position.z;
        transform.position = new Vector3(tempX * direction, tempY, tempZ);
    }

    void Update()
    {
        if (Mathf.Abs(distance) < maxDistance)
        {
            float step = Time.deltaTime;
            transform.Translate(direction * speed * step, Mathf.Abs(speed / 8f) * step, 0);
            distance += speed * step;
        }
        else
        {
            float tempX = 2.67f;
            float tempY = Mathf.Round((Random.value * 3f)) * 3.29f - .47f;
            float tempZ = transform.position.z;
            transform.position = new Vector3(tempX * direction, tempY, tempZ);
            distance = 0f;
            // After the first reset the limit becomes 5 + 2.67 = 7.67, so only the first trip uses
            // the shorter limit of 5.
            maxDistance = 5f + tempX;
        }
    }
}
