/*
 * Moves the object along x at a speed chosen anew each pass until it has covered maxDistance. It
 * then jumps to a random start further out and picks a new speed, lane and travel limit.
 */
using UnityEngine;

public class Env_03_FastMovingTrain : MonoBehaviour
{
    public float speed;
    private float bufferSpeed;
    private float distance;
    public int direction;
    private float bufferxpos;
    private float bufferypos;
    private float maxDistance = 50;

    void Start()
    {
        bufferSpeed = speed;
        bufferxpos = transform.position.x;
        bufferypos = transform.position.y;
    }

    void Update()
    {
        if (Mathf.Abs(distance) < maxDistance)
        {
            float step = Time.deltaTime;
            transform.Translate(direction * bufferSpeed * step, 0, 0);
            distance += (bufferSpeed * step);
        }
        else
        {
            // The new speed is speed minus a whole number from 0 to 6; for example, a speed of 20
            // gives 14 to 20.
            bufferSpeed = speed - Mathf.Round((Random.value * 6f));
            float tempX = Mathf.Abs(bufferxpos) + Random.value * 50;
            // The lane is the starting y plus 0, 1, 2 or 3 steps of 3.29.
            float tempY = bufferypos + Mathf.Round((Random.value * 3f)) * 3.29f;
            float tempZ = transform.position.z;
            transform.position = new Vector3(tempX * direction, tempY, tempZ);
            distance = 0f;
            // The travel limit reaches 35 past the new start; for example, tempX 60 gives 95.
            maxDistance = 35f + tempX;
        }
    }
}
