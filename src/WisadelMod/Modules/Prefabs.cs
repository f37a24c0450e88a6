/*
 * Builds the body and master prefabs by cloning the game's Commando prefabs and then changing
 * them. CreateBodyPrefab swaps in the character's model and sets up its single hurtbox, after
 * which SetupCharacterModel adds the renderers. CreateDisplayPrefab copies those renderers, so it
 * needs the model already set up. The state machine helpers keep the network and death components'
 * machine arrays in step with the machines on the body. ClearEntityStateMachines empties those
 * arrays, so it belongs before any Add calls, which append to them.
 */
using System;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using WisadelMod.Modules.Characters;
using Object = UnityEngine.Object;

namespace WisadelMod.Modules
{
    public static class Prefabs
    {
        /// <summary>
        /// Clones the game's Commando body, puts the given model in place of its own and sets the
        /// body's names, looks and stats from bodyInfo. The body is registered.
        /// </summary>
        public static GameObject CreateBodyPrefab(GameObject model, BodyInfo bodyInfo)
        {
            // Clones Commando's body under the character's body name, so the clone has Commando's
            // components to reconfigure.
            GameObject newBodyPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), bodyInfo.bodyName);

            ModelLocator modelLocator = newBodyPrefab.GetComponent<ModelLocator>();
            // Removes Commando's own model before the new one takes its place under the model
            // base.
            Object.Destroy(modelLocator.modelTransform.gameObject);
            // The model clone is not registered for networking; the body clone carries that.
            GameObject newModel = PrefabAPI.InstantiateClone(model, model.name, false);
            // Passing false keeps the model's local position, rotation and scale relative to the
            // model base.
            newModel.transform.SetParent(modelLocator.modelBaseTransform, false);
            modelLocator.modelTransform = newModel.transform;
            SetupHurtBoxGroup(newBodyPrefab, newModel);

            CharacterBody bodyComponent = newBodyPrefab.GetComponent<CharacterBody>();
            bodyComponent.baseNameToken = bodyInfo.bodyNameToken;
            bodyComponent.subtitleNameToken = bodyInfo.subtitleNameToken;
            bodyComponent.portraitIcon = bodyInfo.characterPortrait;
            bodyComponent.bodyColor = bodyInfo.bodyColor;
            bodyComponent.defaultCrosshairPrefab = bodyInfo.crosshair;
            bodyComponent.preferredPodPrefab = bodyInfo.podPrefab;
            bodyComponent.baseMaxHealth = bodyInfo.maxHealth;
            bodyComponent.baseRegen = bodyInfo.healthRegen;
            bodyComponent.baseArmor = bodyInfo.armor;
            bodyComponent.baseDamage = bodyInfo.damage;
            bodyComponent.baseJumpCount = bodyInfo.jumpCount;

            Content.AddCharacterBodyPrefab(newBodyPrefab);
            return newBodyPrefab;
        }

        /// <summary>
        /// The model's "MainHurtbox" child becomes the body's only, main hurtbox.
        /// </summary>
        private static void SetupHurtBoxGroup(GameObject bodyPrefab, GameObject model)
        {
            // The model must have a ChildLocator with a child named MainHurtbox, or this line
            // throws.
            GameObject mainHurtbox = model.GetComponent<ChildLocator>().FindChild("MainHurtbox").gameObject;
            // Puts the hurtbox on the precise entity layer, the layer this mod uses for it.
            mainHurtbox.layer = LayerIndex.entityPrecise.intVal;
            HurtBox hurtBox = mainHurtbox.AddComponent<HurtBox>();
            hurtBox.healthComponent = bodyPrefab.GetComponent<HealthComponent>();
            // Marks it as the bullseye, the box used when the body is targeted.
            hurtBox.isBullseye = true;

            HurtBoxGroup hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
            hurtBoxGroup.hurtBoxes = new HurtBox[] { hurtBox };
            hurtBoxGroup.mainHurtBox = hurtBox;
        }

        /// <summary>
        /// Gives the body's model a CharacterModel whose renderers are the children named in
        /// customInfos, each with its material.
        /// </summary>
        public static CharacterModel SetupCharacterModel(GameObject bodyPrefab, CustomRendererInfo[] customInfos)
        {
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            // The model transform is the new model set in CreateBodyPrefab, so the component goes
            // on the character's model.
            CharacterModel characterModel = modelLocator.modelTransform.gameObject.AddComponent<CharacterModel>();
            characterModel.body = bodyPrefab.GetComponent<CharacterBody>();

            ChildLocator childLocator = modelLocator.modelChildLocator;
            characterModel.baseRendererInfos = customInfos.Select(info => new CharacterModel.RendererInfo
            {
                renderer = childLocator.FindChild(info.childName).GetComponent<Renderer>(),
                defaultMaterial = info.material
            }).ToArray();
            return characterModel;
        }

        /// <summary>
        /// The model shown on the select screen, with the body model's renderers.
        /// </summary>
        public static GameObject CreateDisplayPrefab(AssetBundle assetBundle, string displayModelName, GameObject prefab)
        {
            // The clone is named after the body, for example "WisadelBody" gives
            // "WisadelBodyDisplay", and is not registered for networking.
            GameObject displayPrefab = PrefabAPI.InstantiateClone(assetBundle.LoadAsset<GameObject>(displayModelName), prefab.name + "Display", false);
            CharacterModel characterModel = displayPrefab.GetComponent<CharacterModel>() ?? displayPrefab.AddComponent<CharacterModel>();
            // Finds the model's CharacterModel under the body, so SetupCharacterModel must have
            // run first.
            characterModel.baseRendererInfos = prefab.GetComponentInChildren<CharacterModel>().baseRendererInfos;
            return displayPrefab;
        }

        /// <summary>
        /// Clones the game's Commando monster master for the body, without its AI drivers, and
        /// registers it.
        /// </summary>
        public static GameObject CreateBlankMasterPrefab(GameObject bodyPrefab, string masterName)
        {
            // Passing true registers the master clone for networking.
            GameObject masterObject = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster"), masterName, true);
            masterObject.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;

            // With every AI skill driver removed, the master has no driver for its AI.
            foreach (AISkillDriver driver in masterObject.GetComponents<AISkillDriver>())
            {
                Object.Destroy(driver);
            }

            Content.AddMasterPrefab(masterObject);
            return masterObject;
        }

        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
            {
                Object.Destroy(machine);
            }
            // Both arrays are reset so they no longer list the removed machines.
            bodyPrefab.GetComponent<NetworkStateMachine>().stateMachines = new EntityStateMachine[0];
            bodyPrefab.GetComponent<CharacterDeathBehavior>().idleStateMachine = new EntityStateMachine[0];
        }

        /// <summary>
        /// The main machine also carries the body's death and is networked.
        /// </summary>
        public static void AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine entityStateMachine = CreateEntityStateMachine(bodyPrefab, machineName, mainStateType, initialStateType);
            // This machine is the one that enters the death state when the body dies.
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathStateMachine = entityStateMachine;
        }

        /// <summary>
        /// A networked machine in Idle, set back to Idle when the body dies.
        /// </summary>
        public static void AddEntityStateMachine(GameObject bodyPrefab, string machineName)
        {
            EntityStateMachine entityStateMachine = CreateEntityStateMachine(bodyPrefab, machineName, typeof(Idle), typeof(Idle));
            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            // Appended, so each added machine joins the ones already set back to Idle on death.
            deathBehavior.idleStateMachine = deathBehavior.idleStateMachine.Append(entityStateMachine).ToArray();
        }

        private static EntityStateMachine CreateEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine entityStateMachine = bodyPrefab.AddComponent<EntityStateMachine>();
            entityStateMachine.customName = machineName;
            entityStateMachine.mainStateType = new SerializableEntityStateType(mainStateType);
            entityStateMachine.initialStateType = new SerializableEntityStateType(initialStateType);

            NetworkStateMachine networkMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            // Appending registers every created machine for network sync, in creation order.
            networkMachine.stateMachines = networkMachine.stateMachines.Append(entityStateMachine).ToArray();
            return entityStateMachine;
        }
    }
}
