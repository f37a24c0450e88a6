/*
 * Extends character setup with the select-screen display model and the survivor def, both built
 * once the body exists.
 */
using RoR2;
using UnityEngine;

namespace WisadelMod.Modules.Characters
{
    /// <summary>
    /// A character that is also a survivor: its display model and survivor def.
    /// </summary>
    public abstract class SurvivorBase<T> : CharacterBase<T> where T : SurvivorBase<T>
    {
        public abstract string masterName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter()
        {
            base.InitializeCharacter();
            // Must come after the base call, because the display copies renderer infos from the
            // body's character model built there.
            displayPrefab = Prefabs.CreateDisplayPrefab(assetBundle, displayPrefabName, bodyPrefab);
            // Uses the body's color as set from bodyInfo, and the sort position from bodyInfo.
            Content.CreateSurvivor(bodyPrefab, displayPrefab, prefabCharacterBody.bodyColor, survivorTokenPrefix, characterUnlockableDef, bodyInfo.sortPosition);
        }
    }
}
