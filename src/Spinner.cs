using UnityEngine;

namespace SelvaNex
{
    /// <summary>Turns its object at a steady speed (degrees per second) and bobs it up and down.</summary>
    public class Spinner : MonoBehaviour
    {
        public Vector3 speed = new Vector3(0, 90, 0);
        public float bobAmount, bobSpeed = 1f;
        Vector3 basePos;
        float phase;

        void Start()
        {
            basePos = transform.localPosition;
            phase = Random.value * Mathf.PI * 2f;
        }

        void Update()
        {
            transform.localRotation = transform.localRotation * Quaternion.Euler(speed * Time.deltaTime);
            if (bobAmount != 0f)
                transform.localPosition = basePos + Vector3.up * (Mathf.Sin(Time.time * bobSpeed * Mathf.PI * 2f + phase) * bobAmount);
        }
    }
}
