/*
 * Sets a 2D rigidbody's velocity on each physics step from _speed and the input vector that
 * subclasses write. Zero input stops the body.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class Mover : MonoBehaviour
{
    [SerializeField] private float _speed;
    private Rigidbody2D _rb;
    protected Vector3 _currentInput;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody2D>();
    }

    private void FixedUpdate()
    {
        _rb.velocity = _speed * _currentInput * Time.fixedDeltaTime;
    }
}
