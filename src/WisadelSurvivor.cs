/*
 * Builds and registers a playable survivor for Risk of Rain 2, along with the turret-like summon
 * that one of its skills places. InitializeCharacter runs every setup step in a fixed order.
 * Effect prefabs are built first, and the projectile builders then read them back out of
 * WisadelStaticValues. The revenant master is cloned before its body so the body can be wired into
 * it. Skill definitions are created per slot, and alternate definitions are parked in
 * WisadelStaticValues for other code to swap in. Two global hooks are attached last: one handles
 * damage dealt by this survivor, and one zeroes the secondary slot's bonus stock after stats are
 * recalculated.
 */
using System.Security;
using System.Security.Permissions;
using BepInEx;
using BepInEx.Configuration;
using RoR2;
using RoR2.Skills;
using RoR2.Projectile;
using RoR2.ContentManagement;
using System.Collections.Generic;
using System;
using UnityEngine;
using WisadelMod.Survivors.Wisadel;
using R2API;

// Needed for EntityState
using EntityStates;
using R2API.Utils;
using WisadelMod.Survivors.Wisadel.SkillStates;
using UnityEngine.Networking;
using WisadelMod.Survivors.Wisadel.Components;
using WisadelMod.Modules;
using WisadelMod.Modules.Characters;
using static WisadelMod.Modules.Skills;
using static WisadelMod.Modules.Prefabs;
using WisadelMod.Modules.Achievements;
using System.Linq;
using UnityEngine.AddressableAssets;
using R2API.Networking;

namespace WisadelMod.Survivors.Wisadel
{
    /// <summary>
    /// The overrides below hand names, stats, renderers and prefab slots to SurvivorBase. The setup
    /// methods then modify the prefabs it exposes.
    /// </summary>
    public class WisadelSurvivor : SurvivorBase<WisadelSurvivor>
    {
        /// <summary>
        /// assetBundle is loaded from this bundle, and every LoadAsset call in this class reads
        /// from it. SetupEffect logs and returns null when a key is missing. Direct LoadAsset calls
        /// just yield null, and the caller fails wherever that null is used.
        /// </summary>
        public override string assetBundleName => "wisadelbundle";

        public override string bodyName => "WisadelBody";

        /// <summary>
        /// The same name is handed to WisadelAI.Init in InitializeCharacterMaster when the AI
        /// master is built.
        /// </summary>
        public override string masterName => "WisadelMonsterMaster";

        public override string modelPrefabName => "mdlWisadel";
        public override string displayPrefabName => "mdlWisadelMenu";

        /// <summary>
        /// Every language token here is made by concatenation, so WISADEL_PREFIX +
        /// "SKILL_BLITZ_NAME" becomes "DORNEVAN_WISADEL_SKILL_BLITZ_NAME". Token strings must match
        /// character for character with the registered language entries.
        /// </summary>
        public const string WISADEL_PREFIX = "DORNEVAN_WISADEL_";

        /// <summary>
        /// Exposes the same prefix to the base class so that its own token lookups line up with the
        /// ones built here.
        /// </summary>
        public override string survivorTokenPrefix => WISADEL_PREFIX;

        //used when building the character info panel on the select screen. 
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = WisadelSurvivor.WISADEL_PREFIX + "NAME",
            subtitleNameToken = WISADEL_PREFIX + "SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texWisadelIcon"),
            bodyColor = Color.red,
            sortPosition = 100f,

            crosshair = Asset.LoadCrosshair("Standard"),
            podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            maxHealth = 110f,
            healthRegen = 1f,
            armor = 0f,

            damage = 12f,

            jumpCount = 1,
        };

        /// <summary>
        /// An expression-bodied property builds a new array and loads the materials again on every
        /// read. The four gun parts share the "matGuns" material, while the body uses its own
        /// material.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos => new CustomRendererInfo[]
            {
                new CustomRendererInfo
                {
                    childName = "BodyModel",
                    material = Materials.LoadMaterial(assetBundle, "matWisadel")
                },
                new CustomRendererInfo
                {
                    childName = "GunChamberModel",
                    material = Materials.LoadMaterial(assetBundle, "matGuns")
                },
                new CustomRendererInfo
                {
                    childName = "GunPistolModel",
                    material = Materials.LoadMaterial(assetBundle, "matGuns")
                },
                new CustomRendererInfo
                {
                    childName = "GunMagModel",
                    material = Materials.LoadMaterial(assetBundle, "matGuns")
                },
                new CustomRendererInfo
                {
                    childName = "GunStockModel",
                    material = Materials.LoadMaterial(assetBundle, "matGuns")
                }
            };

        /// <summary>
        /// Reads the def created by WisadelUnlockables.Init, which is why that call comes first in
        /// InitializeCharacter.
        /// </summary>
        public override UnlockableDef characterUnlockableDef => WisadelUnlockables.characterUnlockableDef;

        /// <summary>
        /// A fresh WisadelItemDisplays is returned on every read, so no display state is kept
        /// between reads.
        /// </summary>
        public override ItemDisplaysBase itemDisplays => new WisadelItemDisplays();

        /// <summary>
        /// The protected set means only this hierarchy can fill this value. Every asset lookup
        /// below depends on it being set before InitializeCharacter's later steps run.
        /// </summary>
        public override AssetBundle assetBundle { get; protected set; }

        /// <summary>
        /// bodyPrefab, prefabCharacterBody and prefabCharacterModel are read by the setup methods
        /// after base.InitializeCharacter. They must be filled by then, or AddComponent and
        /// GetComponent calls on them throw.
        /// </summary>
        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        /// <summary>
        /// Only defers to the base class, which drives InitializeCharacter.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }

        #region survivor
        // this is called from base.Initialize()
        public override void InitializeCharacter()
        {
            // Runs before base.InitializeCharacter so characterUnlockableDef already has a value
            // when the base class reads it.
            WisadelUnlockables.Init();
            base.InitializeCharacter();

            WisadelConfig.Init();
            WisadelStates.Init();
            WisadelTokens.Init();

            // Both modules receive the bundle this survivor loaded rather than loading their own
            // copy.
            WisadelAssets.Init(assetBundle);
            WisadelBuffs.Init(assetBundle);

            // The state machines must exist before InitializeSkills, because the skill defs name
            // the "Body", "Weapon" and "Dawn" machines as their activation machines.
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            InitializeBuffs();
            // Must run before the projectile builders. They copy primaryHitEffect,
            // specialHitEffect and bombExplosionEffect out of WisadelStaticValues into
            // impactEffect, and reversing the order would leave those as null.
            InitializeEffects();
            InitializePrimaryProjectile();
            InitializeUtilityProjectile();
            InitializeSpecialProjectile();
            // The blueprint, master and body steps depend on each other's order.
            // InitializeRevenantBody writes into ShadowOfRevenant.turretMasterPrefab, which is set
            // only by InitializeRevenantMaster, so running the body step first throws a null
            // reference.
            InitializeRevenantBlueprint();
            InitializeRevenantMaster();
            InitializeRevenantBody();

            // AddComponent<WisadelComponent> happens here, and the two hooks attached next use
            // that component to tell this survivor apart from other bodies.
            AdditionalBodySetup();

            // Attached once at the end of setup. Each call adds another subscription, so calling
            // it twice would run both handlers twice per event.
            AddHooks();
        }

        #region per method comments

        #region body

        #region miscellaneous setup
        /// <summary>
        /// Defines the mark debuff. It does not stack, so a body either has the mark or does not
        /// rather than building up a count.
        /// </summary>
        private void InitializeBuffs()
        {
            BuffDef revMarkDebuff = ScriptableObject.CreateInstance<BuffDef>();
            revMarkDebuff.name = "RevenantMark";
            revMarkDebuff.buffColor = Color.white;
            revMarkDebuff.canStack = false;
            revMarkDebuff.isDebuff = true;
            revMarkDebuff.iconSprite = assetBundle.LoadAsset<Sprite>("texPassiveIcon");
            // Registered with content before the reference is published, so any code reading
            // markDebuff gets a def the game already knows about.
            Content.AddBuffDef(revMarkDebuff);

            WisadelStaticValues.markDebuff = revMarkDebuff;
        }

        private void InitializeEffects()
        {
            // The radius argument becomes the prefab's scale in SetupEffect at a rate of one unit
            // of scale per ten units of radius. A radius of 25, for example, gives a scale of 2.5
            // on each axis.
            WisadelStaticValues.markDetonateEffect = SetupEffect("MarkDetonateEffect", true, 1f, WisadelStaticValues.detonateRadius);
            WisadelStaticValues.markDetonateDawnEffect = SetupEffect("MarkDetonateDawnEffect", true, 1f, WisadelStaticValues.detonateDawnRadius);
            // An empty sound and parent=false leave EffectComponent's sound and parenting
            // untouched. Lifetime 1 with timedDestroy means each spawned copy is removed after one
            // second.
            WisadelStaticValues.primaryHitEffect = SetupEffect("BulletHitEffect", true, 1f, WisadelStaticValues.primaryExplosionRadius, "", false);
            WisadelStaticValues.specialHitEffect = SetupEffect("BulletHitBlitzEffect", true, 2f, WisadelStaticValues.specialExplosionRadius, "Play_BlitzHit", false);
            // This effect lives two seconds and plays "Play_BombExplosion" when spawned.
            WisadelStaticValues.bombExplosionEffect = SetupEffect("BombExplosionEffect", true, 2f, WisadelStaticValues.bombExplosionRadius, "Play_BombExplosion", false);     //FUCKED because i need a 1 SECOND VFX TIME AND THATS IT. ANYTHING ELSE BREAKS KAPOW
            // With timedDestroy false, no DestroyOnTimer is added, and the default radius of -1
            // leaves the prefab's scale as authored. The EmitForATime component added further down
            // is the only timing this effect gets.
            WisadelStaticValues.smokeTrailEffect = SetupEffect("SmokeTrailEffect", false);

            //additional rev effects
            WisadelStaticValues.revHitEffect = SetupEffect("RevHitEffect", true);
            // The defaults give these effects a one-second lifetime with no scaling and no sound.
            WisadelStaticValues.revMuzzleEffect = SetupEffect("RevMuzzleEffect", true);
            // The explicit -1f radius skips scaling while still setting a two-second lifetime.
            WisadelStaticValues.revBeamEffect = SetupEffect("RevBeamEffect", true, 2f, -1f);
            WisadelStaticValues.revBlitzBeamEffect = SetupEffect("RevBeamBlitzEffect", true, 2f, -1f);
            WisadelStaticValues.revDeathEffect = SetupEffect("RevDeathEffect", true, 2f, -1f);

            //Effect Drivers!
            ApplyShakeTo(WisadelStaticValues.bombExplosionEffect, 27.5f, 1f, 40f, 0.5f);
            // The special hit shakes a much wider area and for longer than the bomb: radius 100
            // against 27.5, and 0.75 s against 0.5 s.
            ApplyShakeTo(WisadelStaticValues.specialHitEffect, 100f, 1.5f, 50f, 0.75f);

            // GetChild(4) picks the fifth child of the prefab by position. The light-decay curve
            // only works if that child is the one carrying the light. Reordering the prefab's
            // children moves the curve to another object, and having fewer than five children
            // throws.
            ApplyLightDecayTo(WisadelStaticValues.specialHitEffect.transform.GetChild(4).gameObject, 1f);

            // Both beam prefabs get the component, so every spawned beam instance carries it.
            WisadelStaticValues.revBeamEffect.AddComponent<LerpToPos>();
            WisadelStaticValues.revBlitzBeamEffect.AddComponent<LerpToPos>();

            // The smoke trail has no DestroyOnTimer, so this component is the only thing on it
            // that uses a duration.
            EmitForATime smoke = WisadelStaticValues.smokeTrailEffect.AddComponent<EmitForATime>();
            smoke.duration = 0.5f;

            //Mark VFX, just because the icon doesn't look pretty enough
            GameObject markVisual = PrefabAPI.InstantiateClone(assetBundle.LoadAsset<GameObject>("MarkIndicatorEffect"), "MarkIndicatorEffect", false);
            // Billboard keeps the indicator facing the camera. The TemporaryVisualEffect that
            // follows controls the indicator's visual through its first child.
            markVisual.AddComponent<Billboard>();
            markVisual.AddComponent<ShadowsMarkDestroy>();
            TemporaryVisualEffect effect = markVisual.AddComponent<TemporaryVisualEffect>();

            // The prefab must have at least one child. Index 0 is both the visual transform and
            // the object that spins.
            GameObject child = markVisual.transform.GetChild(0).gameObject;
            effect.visualTransform = child.transform;

            Rewired.ComponentControls.Effects.RotateAroundAxis controller = child.AddComponent<Rewired.ComponentControls.Effects.RotateAroundAxis>();
            // With speed set to Slow, the 180 value is the rotation speed in use, and the 360 fast
            // value only matters if speed is switched to Fast.
            controller.speed = Rewired.ComponentControls.Effects.RotateAroundAxis.Speed.Slow;
            controller.slowRotationSpeed = 180f;
            controller.fastRotationSpeed = 360f;
            // Stored without being registered as an effect; other code reads it from
            // WisadelStaticValues.
            WisadelStaticValues.markVisual = markVisual;
        }

        /// <summary>
        /// Loads a prefab, clones it without network registration, and adds an EffectComponent. It
        /// then optionally adds a timed destroy, a scale, a sound and parenting flags, and
        /// registers an EffectDef. On a missing key it returns null, and callers that use the
        /// result straight away, such as the .transform and AddComponent calls in
        /// InitializeEffects, would throw.
        /// </summary>
        private GameObject SetupEffect(string assetKey, bool timedDestroy = false, float lifetime = 1f, float radius = -1f, string sound = "", bool parent = false)
        {
            GameObject pfb = assetBundle.LoadAsset<GameObject>(assetKey);
            // Returns before cloning, so nothing is registered for a missing key.
            if (pfb == null) { Debug.LogError("SetupEffect(): Asset Key '" + assetKey + "' doesn't exist."); return null; }

            // The false argument keeps the clone out of network registration. Effects are spawned
            // through the registered EffectDef instead.
            GameObject clone = PrefabAPI.InstantiateClone(pfb, assetKey, false);
            EffectComponent component = clone.AddComponent<EffectComponent>();
            if (timedDestroy)
            {
                DestroyOnTimer dot = clone.AddComponent<DestroyOnTimer>();
                dot.SetDuration(lifetime);
            }

            // Only a positive radius rescales. Both the -1 default and 0 keep the prefab's own
            // scale.
            if (radius > 0f)
            {
                // Scale grows linearly with radius: a radius of 10 gives 1, 5 gives 0.5 and 40
                // gives 4.
                float mult = radius * 0.1f;
                clone.transform.localScale = new Vector3(mult, mult, mult);
            }

            // The empty string means no sound, so the prefab's own EffectComponent setting stays.
            if (sound != "")
            {
                component.soundName = sound;
            }

            // Both flags are set together, so a parented effect also starts at the referenced
            // transform's position.
            if (parent)
            {
                component.parentToReferencedTransform = true;
                component.positionAtReferencedTransform = true;
            }

            Content.CreateAndAddEffectDef(clone);
            return clone;
        }

        /// <summary>
        /// Adds camera shake to an effect prefab. Callers that leave out duration get 0.15 s.
        /// </summary>
        private void ApplyShakeTo(GameObject obj, float radius, float amplitude, float frequency, float duration = 0.15f)
        {
            ShakeEmitter se = obj.AddComponent<ShakeEmitter>();
            se.wave.amplitude = amplitude;
            se.wave.frequency = frequency;
            se.radius = radius;
            se.duration = duration;
        }

        /// <summary>
        /// The curve runs from full intensity at 0 to zero at 1, and timeMax stretches it over the
        /// given time. With time 1f, the light fades from full to nothing over one second after
        /// spawn.
        /// </summary>
        private void ApplyLightDecayTo(GameObject obj, float time)
        {
            LightIntensityCurve lic = obj.AddComponent<LightIntensityCurve>();
            AnimationCurve ac = new AnimationCurve();
            ac.AddKey(0, 1);
            ac.AddKey(1, 0);
            lic.curve = ac;
            lic.timeMax = time;
        }
        #endregion

        #region projectiles : primary and special 
        /// <summary>
        /// Builds the primary shot by cloning the Mage firebolt prefab. Its visual is swapped for a
        /// custom ghost, and its speed, lifetime, impact effect, blast radius and damage type are
        /// changed.
        /// </summary>
        private void InitializePrimaryProjectile()
        {
            GameObject bulletGhost = PrefabAPI.InstantiateClone(assetBundle.LoadAsset<GameObject>("BulletGhost"), "BulletGhost", false);
            bulletGhost.AddComponent<ProjectileGhostController>();
            // Only trail renderers present in the ghost at this moment are listed. Trails added
            // later would not be detached.
            DetachTrailOnDestroy detach = bulletGhost.AddComponent<DetachTrailOnDestroy>();
            detach.targetTrailRenderers = bulletGhost.GetComponentsInChildren<TrailRenderer>();

            // WaitForCompletion blocks until the Addressables load finishes, so the prefab is
            // ready on the next line.
            GameObject bulletPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Mage/MageFireboltBasic.prefab").WaitForCompletion();
            // clone and modify the mage's Firebolt prefab, turning it into our special bullet attack
            GameObject newBulletProjectile = PrefabAPI.InstantiateClone(bulletPrefab, "WisadelProjectile");

            // projectile controller; ghost prefab is what the projectile looks like
            ProjectileController pc = newBulletProjectile.GetComponent<ProjectileController>();
            // The ghost is only the visual. Collision and damage stay on the firebolt clone.
            pc.ghostPrefab = bulletGhost;

            ProjectileSimple ps = newBulletProjectile.GetComponent<ProjectileSimple>();
            // At 80 units per second for 2.5 s, the shot travels at most 200 units before
            // expiring.
            ps.lifetime = 2.5f;
            ps.desiredForwardSpeed = 80f;

            ProjectileImpactExplosion pie = newBulletProjectile.GetComponent<ProjectileImpactExplosion>();
            // Relies on InitializeEffects having already filled primaryHitEffect.
            pie.impactEffect = WisadelStaticValues.primaryHitEffect;
            pie.blastRadius = WisadelStaticValues.primaryExplosionRadius;

            ProjectileDamage pd = newBulletProjectile.GetComponent<ProjectileDamage>();
            // Overwrites whatever damage type the firebolt carried with Generic.
            pd.damageType.damageType = DamageType.Generic;

            // add our new projectile to the NetworkManager so it gets sent to clients

            WisadelStaticValues.primaryProjectile = newBulletProjectile;
            // Registered so the projectile can be spawned through the game's projectile catalog.
            Modules.Content.AddProjectilePrefab(newBulletProjectile);
        }

        /// <summary>
        /// Same recipe as the primary shot, with a different ghost, effect and radius. A larger
        /// collider is added, and so is the DetonateDawnTag that the damage hook looks for.
        /// </summary>
        private void InitializeSpecialProjectile()
        {
            GameObject bulletGhost = PrefabAPI.InstantiateClone(assetBundle.LoadAsset<GameObject>("BulletGhostBlitz"), "BulletGhostBlitz", false);
            bulletGhost.AddComponent<ProjectileGhostController>();
            DetachTrailOnDestroy detach = bulletGhost.AddComponent<DetachTrailOnDestroy>();
            detach.targetTrailRenderers = bulletGhost.GetComponentsInChildren<TrailRenderer>();

            GameObject bulletPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Mage/MageFireboltBasic.prefab").WaitForCompletion();

            GameObject newBulletProjectile = PrefabAPI.InstantiateClone(bulletPrefab, "WisadelBlitzProjectile");

            ProjectileController pc = newBulletProjectile.GetComponent<ProjectileController>();
            pc.ghostPrefab = bulletGhost;

            ProjectileSimple ps = newBulletProjectile.GetComponent<ProjectileSimple>();
            ps.lifetime = 2.5f;
            ps.desiredForwardSpeed = 80f;

            ProjectileImpactExplosion pie = newBulletProjectile.GetComponent<ProjectileImpactExplosion>();
            pie.impactEffect = WisadelStaticValues.specialHitEffect;
            pie.blastRadius = WisadelStaticValues.specialExplosionRadius;

            ProjectileDamage pd = newBulletProjectile.GetComponent<ProjectileDamage>();
            pd.damageType.damageType = DamageType.Generic;

            // Takes the first SphereCollider found in the hierarchy and widens it to radius 1.
            SphereCollider sc = newBulletProjectile.GetComponentInChildren<SphereCollider>();
            sc.radius = 1f;
            // OnServerDamageDealt checks the damage inflictor for this component. Hits from this
            // projectile therefore reach WisadelComponent with forceDetonate set to true.
            newBulletProjectile.AddComponent<DetonateDawnTag>();

            WisadelStaticValues.specialProjectile = newBulletProjectile;

            WisadelMod.Modules.Content.AddProjectilePrefab(newBulletProjectile);
        }
        #endregion
        #region utility : projectile : bomb
        /// <summary>
        /// Clones Commando's grenade as the utility bomb. It gets a custom ghost and impact effect,
        /// and a BombMarkApplier is added.
        /// </summary>
        private void InitializeUtilityProjectile()
        {
            GameObject bombGhost = PrefabAPI.InstantiateClone(assetBundle.LoadAsset<GameObject>("BombGhost"), "BombGhost", false);
            bombGhost.AddComponent<ProjectileGhostController>();

            GameObject bombPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoGrenadeProjectile.prefab").WaitForCompletion();
            GameObject newBombProjectile = PrefabAPI.InstantiateClone(bombPrefab, "WisadelBomb");

            ProjectileController pc = newBombProjectile.GetComponent<ProjectileController>();
            pc.ghostPrefab = bombGhost;

            ProjectileImpactExplosion pie = newBombProjectile.GetComponent<ProjectileImpactExplosion>();
            pie.impactEffect = WisadelStaticValues.bombExplosionEffect;
            // The radius goes through SetExplosionRadius rather than the blastRadius field used by
            // the bullet projectiles.
            pie.SetExplosionRadius(WisadelStaticValues.bombExplosionRadius);
            newBombProjectile.AddComponent<BombMarkApplier>();

            WisadelStaticValues.bombProjectile = newBombProjectile;
            Content.AddProjectilePrefab(newBombProjectile);
        }
        #endregion

        #region rev : Blueprint, Body and Master

        #region blueprint
        /// <summary>
        /// Clones the Engineer turret blueprint without network registration. The clone is stored
        /// on ShadowOfRevenant.
        /// </summary>
        private void InitializeRevenantBlueprint()
        {
            GameObject engineerBlueprint = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/EngiTurretBlueprints.prefab").WaitForCompletion();
            GameObject newBlueprint = PrefabAPI.InstantiateClone(engineerBlueprint, "RevenantBlueprint", false);
            ShadowOfRevenant.blueprintPrefab = newBlueprint;

            //clear up clampering escess from the engi turret solo "buff station" we won't need
            GameObject toRemove = null;
            // If several children share the name, the last match wins. The Destroy happens after
            // the loop so the transform list is not changed while it is being iterated.
            foreach (Transform tform in newBlueprint.transform)
            {
                if (tform.gameObject.name == "mdlEngiTurret (1)") toRemove = tform.gameObject;
            }
            // If no child has that name, toRemove stays null and nothing is removed.
            if (toRemove != null) GameObject.Destroy(toRemove);

            //taking the model nad sticking it in the blueprint so when we run Summon it'll teleport to the right place
            GameObject revModel = PrefabAPI.InstantiateClone(assetBundle.LoadAsset<GameObject>("RevenantModel"), "Revenant Model", false);
            // SetParent keeps the world position by default, so the local position is zeroed next
            // to seat the model at the blueprint's origin.
            revModel.transform.SetParent(newBlueprint.transform);
            revModel.transform.localPosition = Vector3.zero;

            // Only the first renderer slot is replaced, with the MeshRenderer on the model's first
            // child. Any other entries in the array stay as cloned.
            newBlueprint.GetComponent<BlueprintController>().renderers[0] = revModel.transform.GetChild(0).GetComponent<MeshRenderer>();
        }
        #endregion

        #region master
        /// <summary>
        /// Clones the Engineer turret master with network registration and publishes it on
        /// ShadowOfRevenant. It is registered before InitializeRevenantBody attaches the body to
        /// it.
        /// </summary>
        private void InitializeRevenantMaster()
        {
            #region basic master setup
            GameObject turretMasterPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/EngiTurretMaster.prefab").WaitForCompletion();
            GameObject newMaster = PrefabAPI.InstantiateClone(turretMasterPrefab, "RevenantMaster");

            ShadowOfRevenant.turretMasterPrefab = newMaster;
            Content.AddMasterPrefab(newMaster);
            #endregion

            #region the AI of the master (also the... bodyToSpawn?)
            RoR2.CharacterAI.BaseAI baze = newMaster.GetComponent<RoR2.CharacterAI.BaseAI>();
            // A damp time of zero and a near-unbounded max speed make the AI's aim snap to its
            // target instead of easing toward it.
            baze.aimVectorDampTime = 0f;
            baze.aimVectorMaxSpeed = 100000;

            // The skill drivers are picked by their position in the component list, so index 0 and
            // index 1 depend on the cloned prefab's component order.
            RoR2.CharacterAI.AISkillDriver distanceDriver = newMaster.GetComponents<RoR2.CharacterAI.AISkillDriver>()[0];
            distanceDriver.maxDistance = 80f;
            distanceDriver.enabled = false;

            // The second driver now moves toward the current enemy instead of its original target
            // type.
            RoR2.CharacterAI.AISkillDriver moveToOwner = newMaster.GetComponents<RoR2.CharacterAI.AISkillDriver>()[1];
            moveToOwner.moveTargetType = RoR2.CharacterAI.AISkillDriver.TargetType.CurrentEnemy;
            #endregion
        }
        #endregion

        #region rev : body
        /// <summary>
        /// Clones the Engineer turret body, connects it to the revenant master, and sets its stats.
        /// It then reduces it to one state machine with a custom death state, gives it one primary
        /// skill, and replaces its model and hurtbox with the bundle's revenant model.
        /// </summary>
        private void InitializeRevenantBody()
        {
            #region basic body setup - clone the pref and assign all the relevant things to it
            GameObject turretBodyPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Engi/EngiTurretBody.prefab").WaitForCompletion();
            GameObject newBody = PrefabAPI.InstantiateClone(turretBodyPrefab, "RevenantBody");

            // Needs InitializeRevenantMaster to have run, since turretMasterPrefab is read here.
            ShadowOfRevenant.turretMasterPrefab.GetComponent<CharacterMaster>().bodyPrefab = newBody;
            Content.AddCharacterBodyPrefab(newBody);

            newBody.name = "RevenantBody";

            newBody.AddComponent<RevenantComponent>();
            #endregion

            #region body stats
            CharacterBody cb = newBody.GetComponent<CharacterBody>();
            cb.baseNameToken = WisadelSurvivor.WISADEL_PREFIX + "SKILL_REVENANT_NAME";
            // Setting None clears every flag the turret body had.
            cb.bodyFlags = CharacterBody.BodyFlags.None;
            // Using the game's per-level stat formula, a level 3 revenant has 300 + 80×2 = 460
            // health and 16 + 5×2 = 26 damage.
            cb.baseMaxHealth = 300;
            cb.baseDamage = 16;
            cb.levelMaxHealth = 80;
            cb.levelDamage = 5;
            cb.alwaysAim = true;
            cb.portraitIcon = assetBundle.LoadAsset<Texture>("texRevenantIcon");
            // Translate moves along the transform's local axes, raising the aim origin 2.5 units.
            cb.aimOriginTransform.Translate(new Vector3(0f, 2.5f, 0f));

            //useless unless you want it to not die when you die
            ModelLocator model = newBody.GetComponent<ModelLocator>();
            model.noCorpse = true;
            #endregion

            #region shenanigans to make his de
            //deathstate fuckery, its going wild
            EntityStateMachine body = newBody.GetComponent<EntityStateMachine>();
            // The single remaining body machine now starts in GenericCharacterMain, named here by
            // its type-name string.
            body.initialStateType.typeName = "EntityStates.GenericCharacterMain";

            // Removes the second state machine by position. The death behavior and the
            // NetworkStateMachine below are then pointed only at the first, so neither keeps a
            // reference to the removed one.
            EntityStateMachine.Destroy(newBody.GetComponents<EntityStateMachine>()[1]);
            CharacterDeathBehavior death = newBody.GetComponent<CharacterDeathBehavior>();
            death.deathStateMachine = body;
            // On death, RevDeath runs on the remaining machine.
            death.deathState = new SerializableEntityStateType(typeof(RevDeath));
            // With an empty list, no other machine is put into an idle state when the revenant
            // dies.
            death.idleStateMachine = new EntityStateMachine[0];
            NetworkStateMachine nsm = newBody.GetComponent<NetworkStateMachine>();
            nsm.stateMachines = new EntityStateMachine[] { body };

            //hitbox
            CapsuleCollider col = newBody.GetComponent<CapsuleCollider>();
            col.center = new Vector3(0f, 0.1f, 0f);
            col.height = 3.6f;
            col.radius = 1f;

            // Kept so the new hurtbox created below can report damage to this health component.
            HealthComponent hc = newBody.GetComponent<HealthComponent>();

            // Any hit-driven state changes handled by that component no longer apply to the
            // revenant.
            GameObject.Destroy(newBody.GetComponent<SetStateOnHurt>());

            //destroywise :  rev has been murdered
            SfxLocator sfxl = newBody.GetComponent<SfxLocator>();
            sfxl.deathSound = "Play_RevDestroy";

            //LETS NOT FUCK EVERYTHIN UP
            //THIS LINE ADDED IN LIKE, THE EXTREME ENDGAME TESTING STAGE
            //OTHER PEOPLE WERE REPORTING AKPOSTEVENT IS NULL WOOHOO
            GameObject.Destroy(newBody.GetComponent<AkEvent>());
            GameObject.Destroy(newBody.GetComponent<AkGameObj>());
            #endregion

            #region skill setup and changing specifics

            //wiping out the things we don't need since we're adding our own!
            ClearGenericSkills(newBody);

            //primary skills
            CreateGenericSkillWithSkillFamily(newBody, SkillSlot.Primary, false);

            //NOTE FOR SELF, PRIMARY ACTIVE BY DEFAULT
            SkillDef revShootDef = CreateSkillDef(new SkillDefInfo
            {
                skillName = "RevenantShoot",
                skillNameToken = WisadelSurvivor.WISADEL_PREFIX + "REVENANT_SHOOT_NAME",
                skillDescriptionToken = WisadelSurvivor.WISADEL_PREFIX + "REVENANT_SHOOT_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texPrimaryIcon"),
                activationState = new SerializableEntityStateType(typeof(RevShoot)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = 4f,

                attackSpeedBuffsRestockSpeed = true
            });
            // The primary family holds only RevShoot. It runs on the "Body" machine with a 4 s
            // recharge that attack speed shortens.
            Skills.AddPrimarySkills(newBody, revShootDef);
            newBody.GetComponent<SkillLocator>().primary.rechargeStopwatch = 0f;    //needed because it does not actually come off cooldown at the start of the timer
            #endregion

            #region model fuckery (not guaranteed to be right)

            #region corpse cleanup
            //clearing out unnecessary stuff
            Transform modelChild = newBody.transform.GetChild(0).GetChild(0);

            //there is no need for these
            GameObject.Destroy(modelChild.GetChild(1).gameObject);  //culling
            // Destroy is deferred until the end of the frame, so child indices do not shift
            // between these two calls, and GetChild(2) still means the original third child.
            GameObject.Destroy(modelChild.GetChild(2).gameObject);  //castshadow
            #endregion

            #region model setup
            //replacing the old jank with my own 
            GameObject revModel = PrefabAPI.InstantiateClone(assetBundle.LoadAsset<GameObject>("RevenantModel"), "Revenant Model", false);
            // Parented under the old model root with its local position zeroed, so it sits at that
            // root's origin.
            revModel.transform.SetParent(modelChild);
            revModel.transform.localPosition = Vector3.zero;
            #endregion

            #region Hurtbox and hitbox
            // Child 0 is still the original first child, because the earlier Destroys have not
            // taken effect yet. It is moved to the world position of the model's "Peak" child.
            GameObject debugChild = modelChild.GetChild(0).gameObject;
            debugChild.transform.position = revModel.GetComponent<ChildLocator>().FindChild("Peak").transform.position;

            // The false argument keeps the new object's local transform relative to modelChild.
            GameObject hurtbox = new GameObject("Hurtbox");
            hurtbox.transform.SetParent(modelChild, false);
            BoxCollider hitbox = hurtbox.AddComponent<BoxCollider>();
            // Centered 2 units up with a height of 4, the box spans from the model's origin to 4
            // units above it, and is 2.5 units wide on both horizontal axes.
            hitbox.center = new Vector3(0f, 2f, 0f);
            hitbox.size = new Vector3(2.5f, 4f, 2.5f);
            HurtBox hb = hurtbox.AddComponent<HurtBox>();
            hb.healthComponent = hc;
            // isBullseye marks this box as a target for the game's targeting searches. The
            // EntityPrecise layer on the next line is the layer the game uses for precise hit
            // detection.
            hb.isBullseye = true;
            hurtbox.layer = LayerMask.NameToLayer("EntityPrecise");
            hurtbox.AddComponent<DebugBoxCollider>();
            #endregion

            #region ChildLocator (useless)
            GameObject.Destroy(modelChild.GetComponent<AimAnimator>());
            GameObject.Destroy(modelChild.GetComponent<Animator>());
            GameObject.Destroy(modelChild.GetComponent<ChildLocator>());

            //bye bye a few last things
            CharacterModel characterModel = modelChild.GetComponent<CharacterModel>();
            // Clearing the rule set means no item displays are drawn on the revenant.
            characterModel.itemDisplayRuleSet = null;
            HurtBoxGroup hbg = modelChild.GetComponent<HurtBoxGroup>();
            // This new box becomes the group's only hurtbox and its main hurtbox.
            hbg.hurtBoxes = new HurtBox[] { hb };
            hbg.mainHurtBox = hb;
            ModelSkinController mdc = modelChild.GetComponent<ModelSkinController>();
            // The cloned turret skins are dropped, leaving the controller with none.
            mdc.skins = new SkinDef[0];
            #endregion

            #endregion
        }
        #endregion



        /// <summary>
        /// Loads an asset by GUID through R2API's reference manager. The callback runs with the
        /// loaded result when loading completes, not before this method returns.
        /// </summary>
        public static void Load<T>(string guid, Action<T> callback) where T : UnityEngine.Object
        {
            var reference = new AssetReferenceT<T>(guid);

            var loadHandle = AssetAsyncReferenceManager<T>.LoadAsset(reference, AsyncReferenceHandleUnloadType.AtWill);
            loadHandle.Completed += (handle) => callback(handle.Result);
        }
        #endregion

        /// <summary>
        /// Adds WisadelComponent to the body prefab, and the damage and stat hooks depend on it. It
        /// also hooks the wing particles to an activator and raises the body's turn speed.
        /// </summary>
        private void AdditionalBodySetup()
        {
            AddHitboxes();

            bodyPrefab.AddComponent<WisadelComponent>();

            //Wings! Single Bone - Wings
            ChildLocator mainLocator = prefabCharacterBody.GetComponent<ModelLocator>().modelChildLocator;
            Transform wings = mainLocator.FindChild("Wings");
            // With activeOnAwake false, the wing particles are not started just because the body
            // spawned.
            ParticleSystemActivator fx = wings.gameObject.AddComponent<ParticleSystemActivator>();
            fx.activeOnAwake = false;

            // One slot per direct child of "Wings". A child without a ParticleSystem leaves a null
            // entry in the array.
            ParticleSystem[] allWings = new ParticleSystem[wings.childCount];
            for (int i = 0; i < wings.childCount; i++)
            {
                allWings[i] = wings.GetChild(i).GetComponent<ParticleSystem>();
            }
            fx.particleSystems = allWings;

            CharacterDirection cd = bodyPrefab.GetComponent<CharacterDirection>();
            cd.turnSpeed = 1440f;
        }

        public void AddHitboxes()
        {
        }

        /// <summary>
        /// Rebuilds the body's machines. "Body" starts in SpawnTeleporterState and then runs
        /// GenericCharacterMain. BombAndWeave runs on Body, the primary and secondary run on
        /// "Weapon", and ExplosiveDawn gets the separate "Dawn" machine so it can run while Weapon
        /// is busy.
        /// </summary>
        public override void InitializeEntityStateMachines()
        {
            ClearEntityStateMachines(bodyPrefab);
            //base
            AddMainEntityStateMachine(bodyPrefab, "Body", typeof(GenericCharacterMain), typeof(SpawnTeleporterState));
            AddEntityStateMachine(bodyPrefab, "Weapon");
            //new machine for the new skill
            AddEntityStateMachine(bodyPrefab, "Dawn");
        }

        #region skills
        /// <summary>
        /// Cloned skills are cleared first. Each Add method then creates its slot's skill family
        /// before adding defs, so every slot is created empty before it is filled.
        /// </summary>
        public override void InitializeSkills()
        {
            ClearGenericSkills(bodyPrefab);
            AddPassiveSkill();
            AddEntityStates();
            AddPrimarySkills();
            AddSecondarySkills();
            AddUtiitySkills();
            AddSpecialSkills();
        }

        /// <summary>
        /// Every state type used by the skills and the revenant is registered here, including
        /// RevShoot and RevDeath for the summon.
        /// </summary>
        private void AddEntityStates()
        {
            Content.AddEntityState(typeof(DoubleTap));
            Content.AddEntityState(typeof(Blitz));
            Content.AddEntityState(typeof(ShadowOfRevenant));
            Content.AddEntityState(typeof(RevShoot));
            Content.AddEntityState(typeof(RevDeath));
            Content.AddEntityState(typeof(BombAndWeave));
            Content.AddEntityState(typeof(BlitzAndWeave));
            Content.AddEntityState(typeof(ExplosiveDawn));
        }

        /// <summary>
        /// The passive only supplies the name, description and icon shown on the passive slot.
        /// </summary>
        private void AddPassiveSkill()
        {
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = WisadelSurvivor.WISADEL_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = WisadelSurvivor.WISADEL_PREFIX + "PASSIVE_DESCRIPTION",
                icon = assetBundle.LoadAsset<Sprite>("texPassiveIcon"),
            };
        }

        /// <summary>
        /// DoubleTap is the primary default. It has a 0 s recharge and one stock, so it can be used
        /// again as soon as its state allows.
        /// </summary>
        private void AddPrimarySkills()
        {
            CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary, false);

            SkillDef doubleTapDef = CreateSkillDef(new SkillDefInfo
            {
                skillName = "WisadelDoubleTap",
                skillNameToken = WisadelSurvivor.WISADEL_PREFIX + "SKILL_DOUBLETAP_NAME",
                skillDescriptionToken = WisadelSurvivor.WISADEL_PREFIX + "SKILL_DOUBLETAP_DESCRIPTION",
                keywordTokens = new string[] { WisadelSurvivor.WISADEL_PREFIX + "SKILL_DOUBLETAP_ALT" },
                skillIcon = assetBundle.LoadAsset<Sprite>("texPrimaryIcon"),
                activationState = new SerializableEntityStateType(typeof(DoubleTap)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Any,

                baseRechargeInterval = 0f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = false,

                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false,
            });
            Skills.AddPrimarySkills(bodyPrefab, doubleTapDef);

            // Blitz never recharges by time, because its interval is infinite. Its 5 stocks come
            // from fullRestockOnAssign when it is assigned, or from other code.
            SkillDef blitzDef = CreateSkillDef(new SkillDefInfo
            {
                skillName = "WisadelBlitz",
                skillNameToken = WisadelSurvivor.WISADEL_PREFIX + "SKILL_BLITZ_NAME",
                skillDescriptionToken = WisadelSurvivor.WISADEL_PREFIX + "SKILL_BLITZ_DESCRIPTION",
                keywordTokens = new string[] { "KEYWORD_AGILE" },
                skillIcon = assetBundle.LoadAsset<Sprite>("texPrimaryIcon2"),
                activationState = new SerializableEntityStateType(typeof(Blitz)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,

                baseRechargeInterval = float.PositiveInfinity,
                baseMaxStock = 5,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = false,

                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false,
            });
            // Blitz is not added to the primary family. It is only stored for other code to swap
            // in.
            WisadelStaticValues.primaryOverride = blitzDef;
        }

        /// <summary>
        /// The secondary holds up to 2 charges with a 30 s recharge. stockToConsume is 0, so
        /// activating it needs one charge but does not use it up, and OnRecalculateStats keeps item
        /// bonus stock at zero.
        /// </summary>
        private void AddSecondarySkills()
        {
            CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary, false);

            SkillDef revenantDef = CreateSkillDef(new SkillDefInfo
            {
                skillName = "WisadelShadowOfRevenant",
                skillNameToken = WisadelSurvivor.WISADEL_PREFIX + "SKILL_REVENANT_NAME",
                skillDescriptionToken = WisadelSurvivor.WISADEL_PREFIX + "SKILL_REVENANT_DESCRIPTION",
                keywordTokens = new string[] { WisadelSurvivor.WISADEL_PREFIX + "SKILL_REVENANT_ALT" },
                skillIcon = assetBundle.LoadAsset<Sprite>("texSecondaryIcon"),
                activationState = new SerializableEntityStateType(typeof(ShadowOfRevenant)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,

                baseRechargeInterval = 30f,
                baseMaxStock = 2,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 0,

                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = true,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,

                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = true,
                forceSprintDuringState = false,
            });
            Skills.AddSecondarySkills(bodyPrefab, revenantDef);

            // Instantiate copies the def, so the override keeps every setting, including
            // ShadowOfRevenant as its state, and differs only in its icon.
            SkillDef revenantOverrideDef = UnityEngine.Object.Instantiate(revenantDef);
            revenantOverrideDef.icon = assetBundle.LoadAsset<Sprite>("texSecondaryIcon2");
            WisadelStaticValues.secondaryOverride = revenantOverrideDef;
        }

        /// <summary>
        /// BombAndWeave runs on the Body machine at PrioritySkill and forces sprinting for its
        /// duration.
        /// </summary>
        private void AddUtiitySkills()
        {
            CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility, false);

            SkillDef bombDef = CreateSkillDef(new SkillDefInfo
            {
                skillName = "WisadelBombAndWeave",
                skillNameToken = WisadelSurvivor.WISADEL_PREFIX + "SKILL_BOMB_NAME",
                skillDescriptionToken = WisadelSurvivor.WISADEL_PREFIX + "SKILL_BOMB_DESCRIPTION",
                keywordTokens = new string[] { WisadelSurvivor.WISADEL_PREFIX + "SKILL_BOMB_ALT" },
                skillIcon = assetBundle.LoadAsset<Sprite>("texUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(BombAndWeave)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,

                baseRechargeInterval = 6f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,

                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = false,
                beginSkillCooldownOnSkillEnd = false,

                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = true,
            });
            Skills.AddUtilitySkills(bodyPrefab, bombDef);

            // A copy of the bomb def that keeps its cooldown and stock settings but runs
            // BlitzAndWeave with its own icon.
            SkillDef blitzBombDef = UnityEngine.Object.Instantiate(bombDef);
            blitzBombDef.icon = assetBundle.LoadAsset<Sprite>("texUtilityIcon2");
            blitzBombDef.activationState = new SerializableEntityStateType(typeof(BlitzAndWeave));
            WisadelStaticValues.utilityOverride = blitzBombDef;
        }

        /// <summary>
        /// ExplosiveDawn runs on the Dawn machine, with one charge and a 30 s recharge, and needs a
        /// fresh key press.
        /// </summary>
        private void AddSpecialSkills()
        {
            CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special, false);

            SkillDef dawnDef = CreateSkillDef(new SkillDefInfo
            {
                skillName = "WisadelExplosiveDawn",
                skillNameToken = WisadelSurvivor.WISADEL_PREFIX + "SKILL_DAWN_NAME",
                skillDescriptionToken = WisadelSurvivor.WISADEL_PREFIX + "SKILL_DAWN_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(ExplosiveDawn)),
                activationStateMachineName = "Dawn",
                interruptPriority = InterruptPriority.Skill,

                baseMaxStock = 1,
                baseRechargeInterval = 30f,

                isCombatSkill = true,
                mustKeyPress = true,
            });
            Skills.AddSpecialSkills(bodyPrefab, dawnDef);
        }
        #endregion

        /// <summary>
        /// Adds a skin controller with a single default skin built from the model's base renderer
        /// infos.
        /// </summary>
        public override void InitializeSkins()
        {
            ModelSkinController skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();

            CharacterModel.RendererInfo[] defaultRendererinfos = prefabCharacterModel.baseRendererInfos;

            List<SkinDef> DefaultSkins = new List<SkinDef>();

            SkinDef Default = Modules.Skins.CreateSkinDef("DEFAULT_SKIN",
                assetBundle.LoadAsset<Sprite>("texMainSkin"),
                defaultRendererinfos,
                prefabCharacterModel.gameObject,
                null);

            DefaultSkins.Add(Default);

            skinController.skins = DefaultSkins.ToArray();
        }

        /// <summary>
        /// Builds the AI master for this body under the masterName given above.
        /// </summary>
        public override void InitializeCharacterMaster()
        {
            WisadelAI.Init(bodyPrefab, masterName);
        }

        #region Hooks

        #region Add
        /// <summary>
        /// Both handlers are static, so they fire for every body. Each handler checks for
        /// WisadelComponent before acting.
        /// </summary>
        private void AddHooks()
        {
            On.RoR2.CharacterBody.RecalculateStats += OnRecalculateStats;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }
        #endregion

        #region RoR2events
        //also this is frankly kind of a risky place to both give away detonation passive AND apply mark execution
        private static void OnServerDamageDealt(DamageReport damageReport)
        {
            CharacterBody attackerBody = damageReport.attackerBody;
            CharacterBody victimBody = damageReport.victimBody;
            if (attackerBody == null || victimBody == null) return;

            WisadelComponent component = attackerBody.GetComponent<WisadelComponent>();    //Our Wisadel Component!
            if (component == null) return;

            // Only projectiles carrying DetonateDawnTag, the special shot, force the detonation.
            // Hits from item procs or orbs may carry no inflictor.
            GameObject inflictor = damageReport.damageInfo.inflictor;
            // Unity's implicit bool check also treats a destroyed inflictor as missing, not only a
            // null reference.
            DetonateDawnTag tag = inflictor ? inflictor.GetComponent<DetonateDawnTag>() : null;
            bool forceDetonate = tag != null;

            component.OnDamageDealt(damageReport, forceDetonate);
        }

        /// <summary>
        /// The original stat calculation runs first, and this survivor's adjustment is applied
        /// afterwards.
        /// </summary>
        private static void OnRecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            orig(self);

            if (self.GetComponent<WisadelComponent>() != null)
            {
                // Runs after orig, so any bonus secondary stock granted during the recalculation
                // is reset to 0, and the secondary skill stays at its base maximum of 2.
                self.skillLocator.secondaryBonusStockSkill.SetBonusStockFromBody(0);
            }
        }
        #endregion

        #endregion
        #endregion
        #endregion
        #endregion
    }
}
