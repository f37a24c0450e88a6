/*
 * Turns on the TrailRenderer on the same object when it wakes and turns emission off after
 * duration seconds of fixed time, so the trail already drawn is left to fade.
 */
using UnityEngine;

namespace WisadelMod.Survivors.Wisadel.Components
{
    public class EmitForATime : MonoBehaviour
    {
        public TrailRenderer trail;
        public float duration = 1f;
        public float fixedAge = 0f;

        private void Awake()
        {
            trail = GetComponent<TrailRenderer>();
            trail.emitting = true;
            fixedAge = 0f;
        }

        private void FixedUpdate()
        {
            // Age only counts while the trail emits, so turning emission on again elsewhere stops
            // it on the next fixed step.
            if (trail.emitting)
            {
                fixedAge += Time.fixedDeltaTime;
                if(fixedAge >= duration)
                {
                    trail.emitting = false;
                }
            }
        }
    }
}
