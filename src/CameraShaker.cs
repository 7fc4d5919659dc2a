/*
 * Shakes this transform briefly whenever the assigned character reports damage. It offsets local X
 * and Y randomly each frame, then restores the start position.
 */
using System.Collections;
using UnityEngine;

public class CameraShaker : MonoBehaviour
{
    [Header("Настройки")]
    [SerializeField] private Character _playerCharacter; // Перетащи сюда своего персонажа
    [SerializeField] private float _shakeDuration = 0.2f;
    [SerializeField] private float _shakeMagnitude = 0.1f; // Размер вибрации

    private Coroutine _shakeCoroutine;
    private Vector3 _originalLocalPosition;

    /// <summary>
    /// Subscription follows the enabled state, so a disabled shaker gets no damage callbacks.
    /// </summary>
    private void OnEnable()
    {
        if (_playerCharacter != null)
            _playerCharacter.OnDamageTaken += HandleDamageTaken;
    }

    private void OnDisable()
    {
        if (_playerCharacter != null)
            _playerCharacter.OnDamageTaken -= HandleDamageTaken;
    }

    private void HandleDamageTaken(Character character, int damageAmount, DamageType damageType)
    {
        // Если уже трясет - перезапускаем тряску (жесткий фидбек)
        if (_shakeCoroutine != null)
        {
            StopCoroutine(_shakeCoroutine);
            // ShakeRoutine records its start position, so restarting from a shaken position would
            // make that offset the new rest point.
            transform.localPosition = _originalLocalPosition;
        }

        _shakeCoroutine = StartCoroutine(ShakeRoutine(_shakeDuration, _shakeMagnitude));
    }

    private IEnumerator ShakeRoutine(float duration, float magnitude)
    {
        // Запоминаем стартовую позицию камеры
        _originalLocalPosition = transform.localPosition;

        float elapsed = 0f;

        while (elapsed < duration)
        {
            // Рандомим смещение по X и Y
            float x = Random.Range(-1f, 1f) * magnitude;
            // With magnitude 0.1, each axis moves up to 0.1 units either way; Z stays fixed.
            float y = Random.Range(-1f, 1f) * magnitude;

            transform.localPosition = new Vector3(
                _originalLocalPosition.x + x,
                _originalLocalPosition.y + y,
                _originalLocalPosition.z);

            elapsed += Time.deltaTime;
            yield return null;
        }

        // Возвращаем камеру на место
        transform.localPosition = _originalLocalPosition;
        _shakeCoroutine = null;
    }
}
