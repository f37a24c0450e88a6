/*
 * Collects everything the mod registers into static lists. The Add and Create methods only append
 * to those lists. ContentPacks hooks the content manager once Initialize is called, and when the
 * game asks for the pack it copies each list into the content pack. Anything added after that copy
 * never reaches the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace WisadelMod.Modules
{
    /// <summary>
    /// Gathers what the mod registers for ContentPacks to hand to the game.
    /// </summary>
    public static class Content
    {
        /// <summary>
        /// Only queues the prefab; the game sees it when GenerateContentPackAsync copies the list.
        /// </summary>
        public static void AddCharacterBodyPrefab(GameObject bodyPrefab) => ContentPacks.bodyPrefabs.Add(bodyPrefab);

        public static void AddMasterPrefab(GameObject masterPrefab) => ContentPacks.masterPrefabs.Add(masterPrefab);

        public static void AddProjectilePrefab(GameObject projectilePrefab) => ContentPacks.projectilePrefabs.Add(projectilePrefab);

        public static void AddSkillDef(SkillDef skillDef) => ContentPacks.skillDefs.Add(skillDef);

        public static void AddSkillFamily(SkillFamily skillFamily) => ContentPacks.skillFamilies.Add(skillFamily);

        public static void AddEntityState(Type entityState) => ContentPacks.entityStates.Add(entityState);

        public static void AddBuffDef(BuffDef buffDef) => ContentPacks.buffDefs.Add(buffDef);

        /// <summary>
        /// Registers the prefab as an effect, so the effect manager can spawn it.
        /// </summary>
        public static void CreateAndAddEffectDef(GameObject effectPrefab) => ContentPacks.effectDefs.Add(new EffectDef(effectPrefab));

        /// <summary>
        /// The identifier becomes the unlockable's cached name, the key the game looks it up by.
        /// </summary>
        public static UnlockableDef CreateAndAddUnlockbleDef(string identifier, string nameToken, Sprite achievementIcon)
        {
            UnlockableDef unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            unlockableDef.cachedName = identifier;
            unlockableDef.nameToken = nameToken;
            unlockableDef.achievementIcon = achievementIcon;
            ContentPacks.unlockableDefs.Add(unlockableDef);
            return unlockableDef;
        }

        /// <summary>
        /// A survivor whose tokens all start with tokenPrefix: NAME, DESCRIPTION, OUTRO_FLAVOR and
        /// OUTRO_FAILURE.
        /// </summary>
        public static void CreateSurvivor(GameObject bodyPrefab, GameObject displayPrefab, Color charColor, string tokenPrefix, UnlockableDef unlockableDef, float sortPosition)
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = charColor;
            // For example, "WisadelBody" gives "Wisadel"; every occurrence of "Body" in the name
            // is removed.
            survivorDef.cachedName = bodyPrefab.name.Replace("Body", "");
            survivorDef.displayNameToken = tokenPrefix + "NAME";
            survivorDef.descriptionToken = tokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = tokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = tokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = sortPosition;
            survivorDef.unlockableDef = unlockableDef;
            ContentPacks.survivorDefs.Add(survivorDef);
        }
    }

    /// <summary>
    /// The game's content pack provider for this mod: hands over everything Content gathered.
    /// </summary>
    internal class ContentPacks : IContentPackProvider
    {
        /// <summary>
        /// Static and shared, so every provider instance hands over the same lists.
        /// </summary>
        public static List<GameObject> bodyPrefabs = new List<GameObject>();
        public static List<GameObject> masterPrefabs = new List<GameObject>();
        public static List<GameObject> projectilePrefabs = new List<GameObject>();
        public static List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public static List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        public static List<SkillFamily> skillFamilies = new List<SkillFamily>();
        public static List<SkillDef> skillDefs = new List<SkillDef>();
        public static List<Type> entityStates = new List<Type>();
        public static List<BuffDef> buffDefs = new List<BuffDef>();
        public static List<EffectDef> effectDefs = new List<EffectDef>();

        /// <summary>
        /// The pack's identifier is the plug-in's unique id.
        /// </summary>
        public string identifier => WisadelPlugin.MODUID;

        public void Initialize()
        {
            // Until this runs, the provider is never offered to the content manager and nothing
            // registered reaches the game.
            ContentManager.collectContentPackProviders += ContentManager_collectContentPackProviders;
        }

        private void ContentManager_collectContentPackProviders(ContentManager.AddContentPackProviderDelegate addContentPackProvider)
        {
            addContentPackProvider(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            // No static content to load; everything was built while the plug-in initialised.
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            ContentPack contentPack = args.output;
            contentPack.identifier = identifier;
            // ToArray takes a snapshot of each list at the moment the pack is generated.
            contentPack.bodyPrefabs.Add(bodyPrefabs.ToArray());
            contentPack.masterPrefabs.Add(masterPrefabs.ToArray());
            contentPack.projectilePrefabs.Add(projectilePrefabs.ToArray());
            contentPack.survivorDefs.Add(survivorDefs.ToArray());
            contentPack.unlockableDefs.Add(unlockableDefs.ToArray());
            contentPack.skillDefs.Add(skillDefs.ToArray());
            contentPack.skillFamilies.Add(skillFamilies.ToArray());
            contentPack.entityStateTypes.Add(entityStates.ToArray());
            contentPack.buffDefs.Add(buffDefs.ToArray());
            contentPack.effectDefs.Add(effectDefs.ToArray());
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            yield break;
        }
    }
}
