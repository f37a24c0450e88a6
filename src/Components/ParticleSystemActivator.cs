/*
 * Starts or stops a fixed set of particle systems together. Awake sets each system's playOnAwake
 * to activeOnAwake and then plays or stops them all. Activate and Deactivate switch the set later
 * and skip any system already in the wanted state.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace WisadelMod.Survivors.Wisadel.Components
{
    public class ParticleSystemActivator : MonoBehaviour
    {
        public bool activeOnAwake = true;
        /// <summary>
        /// The array is empty by default, so with nothing assigned every method does nothing.
        /// </summary>
        public ParticleSystem[] particleSystems = new ParticleSystem[0];

        private void Awake()
        {
            foreach(var system in particleSystems)
            {
                var main = system.main;
                main.playOnAwake = activeOnAwake;
            }

            if (activeOnAwake) Activate();
            else Deactivate();
        }

        public void Activate()
        {
            foreach (var system in particleSystems)
            {
                if (!system.isPlaying)
                    system.Play();
            }
        }

        public void Deactivate()
        {
            foreach (var system in particleSystems)
            {
                if (system.isPlaying)
                    system.Stop();
            }
        }
    }
}
