/*
 * Sways the camera's yaw back and forth around its starting rotation as a sine of time. With speed
 * 0.5 and maxAngle 2 it swings ±2 degrees, completing a cycle every 4π ≈ 12.6 seconds.
 */
using UnityEngine;

public class MainMenuCamera : MonoBehaviour
{
    [Header("Настройки движения")]
    [Tooltip("Скорость покачивания (чем меньше, тем медленнее)")]
    public float speed = 0.5f;

    [Tooltip("Максимальный угол отклонения в градусах (держите маленьким, например 1-3)")]
    public float maxAngle = 2f;

    private Vector3 startRotation;

    void Start()
    {
        startRotation = transform.eulerAngles;
    }

    void Update()
    {
        float rotation = Mathf.Sin(Time.time * speed) * maxAngle;

        transform.eulerAngles = new Vector3(startRotation.x, startRotation.y + rotation, startRotation.z);
    }
}
