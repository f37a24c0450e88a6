/*
 * Marks every body caught in a projectile's impact explosion. Awake subscribes to the
 * ProjectileImpactExplosion on the same object and OnDestroy unsubscribes. On each explosion, and
 * only on the server, each hit body and the blast's attacker body go to
 * WisadelStaticValues.AddMarkTo.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace WisadelMod.Survivors.Wisadel.Components
{
    internal class BombMarkApplier : MonoBehaviour
    {
        private ProjectileImpactExplosion explosion;

        private void Awake()
        {
            explosion = GetComponent<ProjectileImpactExplosion>();
            if (explosion != null) explosion.OnProjectileExplosion += OnExplosion;
            else Debug.LogWarning($"[BombMarkApplier]: No {nameof(ProjectileImpactExplosion)}");
        }

        private void OnDestroy()
        {
            if (explosion != null) explosion.OnProjectileExplosion -= OnExplosion;
        }

        private void OnExplosion(BlastAttack blastAttack, BlastAttack.Result result)
        {
            // Marks are added only on the server, so clients raising this event do nothing.
            if (!NetworkServer.active) return;
            foreach(var hit in result.hitPoints)
            {
                if (hit.hurtBox == null) continue;
                var body = hit.hurtBox.healthComponent?.body;
                if(body != null)
                {
                    // This stays null when the blast has no attacker, and the mark is then added
                    // without a source body.
                    CharacterBody sourceBody = null;
                    if (blastAttack.attacker) sourceBody = blastAttack.attacker.GetComponent<CharacterBody>();
                    WisadelStaticValues.AddMarkTo(body, sourceBody);
                }
            }
        }
    }
}
