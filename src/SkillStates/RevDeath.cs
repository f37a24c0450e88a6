/*
 * Death state that spawns the death effect at the body's position and destroys the body's game
 * object immediately, then destroys the model as well when the state exits.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using WisadelMod.Modules;
using EntityStates;

namespace WisadelMod.Survivors.Wisadel.SkillStates
{
    public class RevDeath : GenericCharacterDeath
    {
        public override void OnEnter()
        {
            base.OnEnter();
            EffectManager.SpawnEffect(WisadelStaticValues.revDeathEffect, new EffectData
            {
                origin = transform.position,
            }, true);
            Destroy(base.gameObject);
        }

        public override void OnExit()
        {
            DestroyModel();
            base.OnExit();
        }
    }
}
