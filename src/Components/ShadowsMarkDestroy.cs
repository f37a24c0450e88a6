/*
 * Destroys an effect object once the body it is parented to no longer has the mark debuff. Start
 * links to the CharacterBody on the direct parent, and FixedUpdate checks that buff.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace WisadelMod.Survivors.Wisadel.Components
{
    internal class ShadowsMarkDestroy : MonoBehaviour
    {
        public RoR2.CharacterBody body;

        private void Start()
        {
            Transform parent = transform.GetParent();
            if(parent != null)
            {
                body = parent.GetComponent<RoR2.CharacterBody>();
            }
            if(body == null) Debug.LogWarning("[ShadowsMarkEffect]: Not linked to buff.");
        }

        private void FixedUpdate()
        {
            // With no linked body, this never destroys the object.
            if (body != null && !body.HasBuff(WisadelStaticValues.markDebuff)) Destroy(this.gameObject);
        }
    }
}
