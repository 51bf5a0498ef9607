/*
 * Swings the object between its starting rotation and endAngles and back, easing in and out at
 * each end.
 */
using UnityEngine;

public class ObjectRotate : MonoBehaviour
{
    public Vector3 endAngles;
    public float speed = 0.5f;
    Vector3 startAngles;

    private void Start()
    {
        startAngles = transform.eulerAngles;
    }

    void Update()
    {
        // Each sweep lasts 1/speed seconds, which is two seconds at the default 0.5.
        float normal = Mathf.PingPong(Time.time * speed, 1f);
        // Smooth the lerp value
        normal = Mathf.SmoothStep(0f, 1f, normal);

        Vector3 angles = Vector3.Slerp(startAngles, endAngles, normal);
        transform.eulerAngles = angles;
    }
}
