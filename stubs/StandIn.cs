// Stand-in for the game's own prefabs and for the host: what only the engine or the game would call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using EntityStates;
using RoR2;
using RoR2.Achievements;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace StandIn
{
    /// <summary>
    /// The game's prefabs that the plug-in loads by key, built in code with only the parts that
    /// the plug-in reads.
    /// </summary>
    public static class GameAssets
    {
        private static readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

        private static readonly Dictionary<string, Func<GameObject>> builders = new Dictionary<string, Func<GameObject>>
        {
            ["Prefabs/CharacterBodies/CommandoBody"] = CommandoBody,
            ["Prefabs/CharacterMasters/CommandoMonsterMaster"] = () => Master("CommandoMonsterMaster", "Prefabs/CharacterBodies/CommandoBody", 2),
            ["Prefabs/CharacterMasters/CommandoMaster"] = () => Master("CommandoMaster", "Prefabs/CharacterBodies/CommandoBody", 0),
            ["Prefabs/NetworkedObjects/SurvivorPod"] = () => Prefab("SurvivorPod"),
            ["Prefabs/Crosshair/StandardCrosshair"] = () => Prefab("StandardCrosshair"),
            ["RoR2/Base/Mage/MageFireboltBasic.prefab"] = () => Projectile("MageFireboltBasic", 60f, 4f, 0.3f),
            ["RoR2/Base/Commando/CommandoGrenadeProjectile.prefab"] = () => Projectile("CommandoGrenadeProjectile", 40f, 1.5f, 0.5f),
            ["RoR2/Base/Engi/EngiTurretBlueprints.prefab"] = EngiTurretBlueprints,
            ["RoR2/Base/Engi/EngiTurretBody.prefab"] = EngiTurretBody,
            ["RoR2/Base/Engi/EngiTurretMaster.prefab"] = EngiTurretMaster,
        };

        public static UnityEngine.Object Load(string key)
        {
            if (!loaded.TryGetValue(key, out GameObject prefab) && builders.TryGetValue(key, out var build)) loaded[key] = prefab = build();
            return prefab;
        }

        private static GameObject Prefab(string name, params Type[] components)
        {
            var prefab = new GameObject(name, true);
            foreach (Type type in components) prefab.AddComponent(type);
            return prefab;
        }

        private static GameObject Child(GameObject parent, string name, Vector3 position, params Type[] components)
        {
            GameObject child = Prefab(name, components);
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = position;
            return child;
        }

        private static HurtBox HurtBox(GameObject model, GameObject body, Type collider)
        {
            GameObject box = Child(model, "HurtBox", Vector3.up, collider, typeof(HurtBox));
            box.layer = LayerIndex.entityPrecise.intVal;
            HurtBox hurtBox = box.GetComponent<HurtBox>();
            hurtBox.healthComponent = body.GetComponent<HealthComponent>();
            return hurtBox;
        }

        private static void Model(GameObject body, GameObject modelBase, GameObject model, HurtBox hurtBox)
        {
            var group = model.GetComponent<HurtBoxGroup>();
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            var locator = body.GetComponent<ModelLocator>();
            locator.modelTransform = model.transform;
            locator.modelBaseTransform = modelBase.transform;
        }

        private static void Machines(GameObject body, string initialState, string weapon)
        {
            EntityStateMachine[] machines = body.GetComponents<EntityStateMachine>();
            machines[0].customName = "Body";
            machines[0].mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            machines[0].initialStateType.typeName = initialState;
            machines[1].customName = weapon;
            machines[1].mainStateType = machines[1].initialStateType = new SerializableEntityStateType(typeof(Idle));
            body.GetComponent<NetworkStateMachine>().stateMachines = machines;
            var death = body.GetComponent<CharacterDeathBehavior>();
            death.deathStateMachine = machines[0];
            death.idleStateMachine = new[] { machines[1] };
        }

        private static GenericSkill Skill(GameObject body, string name, float recharge, string machine)
        {
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.skillName = name;
            def.activationState = new SerializableEntityStateType(typeof(Idle));
            def.activationStateMachineName = machine;
            def.baseRechargeInterval = recharge;
            def.baseMaxStock = def.rechargeStock = def.requiredStock = def.stockToConsume = 1;
            def.fullRestockOnAssign = true;
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.variants = new[] { new SkillFamily.Variant { skillDef = def } };
            GenericSkill skill = body.GetComponent<GenericSkill>();
            skill._skillFamily = family;
            return skill;
        }

        private static GameObject CommandoBody()
        {
            GameObject body = Prefab("CommandoBody", typeof(CharacterBody), typeof(CharacterMotor), typeof(InputBankTest), typeof(CameraTargetParams),
                typeof(ModelLocator), typeof(TeamComponent), typeof(HealthComponent), typeof(SkillLocator), typeof(EntityStateMachine), typeof(EntityStateMachine),
                typeof(NetworkStateMachine), typeof(CharacterDeathBehavior), typeof(CharacterDirection), typeof(SfxLocator), typeof(GenericSkill), typeof(CapsuleCollider));
            GameObject modelBase = Child(body, "ModelBase", Vector3.zero);
            GameObject model = Child(modelBase, "mdlCommandoDualies", Vector3.zero, typeof(CharacterModel), typeof(ChildLocator), typeof(HurtBoxGroup), typeof(Animator));
            HurtBox hurtBox = HurtBox(model, body, typeof(CapsuleCollider));
            Model(body, modelBase, model, hurtBox);
            var characterBody = body.GetComponent<CharacterBody>();
            characterBody.baseNameToken = "COMMANDO_BODY_NAME";
            characterBody.aimOriginTransform = Child(body, "AimOrigin", new Vector3(0f, 1.5f, 0f)).transform;
            characterBody.coreTransform = hurtBox.transform;
            Machines(body, typeof(GenericCharacterMain).FullName, "Weapon");
            body.GetComponent<SkillLocator>().secondary = Skill(body, "CommandoSecondary", 3f, "Weapon");
            return body;
        }

        private static GameObject Master(string name, string bodyKey, int drivers)
        {
            GameObject master = Prefab(name, typeof(CharacterMaster), typeof(Inventory), typeof(MinionOwnership));
            master.GetComponent<CharacterMaster>().bodyPrefab = (GameObject)Load(bodyKey);
            if (drivers > 0) master.AddComponent<BaseAI>();
            for (int i = 0; i < drivers; i++) master.AddComponent<AISkillDriver>();
            return master;
        }

        private static GameObject Projectile(string name, float speed, float lifetime, float radius)
        {
            GameObject projectile = Prefab(name, typeof(ProjectileController), typeof(TeamFilter), typeof(ProjectileDamage), typeof(ProjectileSimple),
                typeof(ProjectileImpactExplosion), typeof(SphereCollider));
            var simple = projectile.GetComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = speed;
            simple.lifetime = lifetime;
            projectile.GetComponent<SphereCollider>().radius = radius;
            projectile.GetComponent<ProjectileImpactExplosion>().blastRadius = 4f;
            return projectile;
        }

        private static GameObject EngiTurretBlueprints()
        {
            GameObject blueprint = Prefab("EngiTurretBlueprints", typeof(BlueprintController));
            GameObject model = Child(blueprint, "mdlEngiTurret", Vector3.zero, typeof(MeshRenderer));
            Child(blueprint, "mdlEngiTurret (1)", Vector3.zero, typeof(MeshRenderer));
            blueprint.GetComponent<BlueprintController>().renderers = new Renderer[] { model.GetComponent<MeshRenderer>() };
            return blueprint;
        }

        private static GameObject EngiTurretBody()
        {
            GameObject body = Prefab("EngiTurretBody", typeof(CharacterBody), typeof(InputBankTest), typeof(ModelLocator), typeof(TeamComponent),
                typeof(HealthComponent), typeof(SkillLocator), typeof(EntityStateMachine), typeof(EntityStateMachine), typeof(NetworkStateMachine),
                typeof(CharacterDeathBehavior), typeof(SfxLocator), typeof(GenericSkill), typeof(CapsuleCollider), typeof(Deployable),
                typeof(SetStateOnHurt), typeof(AkEvent), typeof(AkGameObj));
            GameObject modelBase = Child(body, "ModelBase", Vector3.zero);
            GameObject model = Child(modelBase, "mdlEngiTurret", Vector3.zero, typeof(CharacterModel), typeof(ChildLocator), typeof(HurtBoxGroup),
                typeof(Animator), typeof(AimAnimator), typeof(ModelSkinController));
            Child(model, "TurretArmature", Vector3.zero);
            GameObject mesh = Child(model, "TurretMesh", Vector3.zero);
            Child(model, "TurretShadow", Vector3.zero);
            Model(body, modelBase, model, HurtBox(mesh, body, typeof(BoxCollider)));
            var characterBody = body.GetComponent<CharacterBody>();
            characterBody.baseNameToken = "ENGITURRET_BODY_NAME";
            characterBody.aimOriginTransform = Child(body, "AimOrigin", Vector3.zero).transform;
            Machines(body, typeof(Idle).FullName, "Weapon");
            body.GetComponent<SkillLocator>().primary = Skill(body, "EngiTurretPrimary", 1f, "Weapon");
            return body;
        }

        private static GameObject EngiTurretMaster()
        {
            GameObject master = Master("EngiTurretMaster", "RoR2/Base/Engi/EngiTurretBody.prefab", 2);
            AISkillDriver[] drivers = master.GetComponents<AISkillDriver>();
            drivers[0].customName = "FireAtEnemy";
            drivers[0].skillSlot = SkillSlot.Primary;
            drivers[0].maxDistance = 60f;
            drivers[0].aimType = AISkillDriver.AimType.AtCurrentEnemy;
            drivers[1].customName = "ReturnToLeader";
            drivers[1].skillSlot = SkillSlot.None;
            drivers[1].moveTargetType = AISkillDriver.TargetType.CurrentLeader;
            drivers[1].movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            drivers[1].aimType = AISkillDriver.AimType.MoveDirection;
            drivers[1].buttonPressType = AISkillDriver.ButtonPressType.Abstain;
            return master;
        }
    }

    /// <summary>
    /// The host: loads a plug-in as the loader does, runs the content packs into the catalogs,
    /// spawns bodies, takes the player's input, steps the world and ends runs. What the game shows
    /// (effects, sounds, damage, deaths, unlocks) goes to the log.
    /// </summary>
    public static class Game
    {
        public static readonly List<string> log = new List<string>();
        public static readonly ContentPack content = new ContentPack();
        public static readonly HashSet<string> unlocked = new HashSet<string>();
        public static CharacterBody player;
        private static readonly List<BaseAchievement> achievements = new List<BaseAchievement>();
        private static readonly bool[] held = new bool[4], pressed = new bool[4];
        private static Vector3? aimPoint;
        private static Vector3 move;

        public static event Action<string> onLog;

        internal static void Log(string line)
        {
            log.Add(line);
            onLog?.Invoke(line);
        }

        internal static string Name(Component component) => component.name.Replace("(Clone)", "");

        internal static void Unlock(string unlockable)
        {
            if (unlocked.Add(unlockable)) Log("unlocked " + unlockable);
        }

        /// <summary>
        /// A GameObject gets the plug-in component, so its Awake runs; the frame ends; the content
        /// pack providers run; the achievements are installed for the local user.
        /// </summary>
        public static BaseUnityPlugin LoadPlugin(Type pluginType)
        {
            var plugin = (BaseUnityPlugin)new GameObject(pluginType.Name).AddComponent(pluginType);
            Scene.EndFrame();
            // Unlike the game, which steps each content pack provider over several frames, every
            // provider here runs to its end inside this call; its coroutines are drained at once,
            // nested enumerators are run in turn, other yielded values are skipped, and the
            // argument objects are left at their defaults.
            foreach (IContentPackProvider provider in ContentManager.Collect())
            {
                Drain(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                Drain(provider.GenerateContentPackAsync(new GetContentPackAsyncArgs { output = content }));
                Drain(provider.FinalizeAsync(new FinalizeAsyncArgs()));
            }
            // Achievements are not set up through the game's achievement manager or a user
            // profile: one instance is made for each type in the plug-in's assembly that carries
            // RegisterAchievementAttribute, and only the reward identifier is copied from the
            // attribute.
            foreach (Type type in pluginType.Assembly.GetTypes())
            {
                var register = (RegisterAchievementAttribute)Attribute.GetCustomAttribute(type, typeof(RegisterAchievementAttribute));
                if (register == null) continue;
                var achievement = (BaseAchievement)Activator.CreateInstance(type);
                achievement.unlockableRewardIdentifier = register.unlockableRewardIdentifier;
                achievements.Add(achievement);
            }
            return plugin;
        }

        private static void Drain(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is IEnumerator inner) Drain(inner);
            }
        }

        /// <summary>
        /// Destroys every object in the scene but the plug-in's and forgets the log, the input and
        /// what was unlocked.
        /// </summary>
        public static void Clear()
        {
            foreach (GameObject gameObject in Scene.objects.Where(o => o.inScene && !o.transform.parent && !o.GetComponent<BaseUnityPlugin>())) UnityEngine.Object.Destroy(gameObject);
            Scene.EndFrame();
            log.Clear();
            unlocked.Clear();
            Array.Clear(held, 0, 4);
            Array.Clear(pressed, 0, 4);
            aimPoint = null;
            move = Vector3.zero;
            FollowLocalBody(player = null);
        }

        public static CharacterBody SpawnPlayer(string bodyName, Vector3 position)
        {
            FollowLocalBody(player = Spawn(bodyName, position, TeamIndex.Player));
            return player;
        }

        public static CharacterBody SpawnMonster(string bodyName, Vector3 position) => Spawn(bodyName, position, TeamIndex.Monster);

        private static CharacterBody Spawn(string bodyName, Vector3 position, TeamIndex team)
        {
            // Every spawned body, player or monster, gets a fresh copy of the CommandoMaster
            // prefab with its body prefab swapped. In the game, each body comes from its own
            // master, so here the master has that prefab's components whatever the body is.
            var master = UnityEngine.Object.Instantiate((GameObject)GameAssets.Load("Prefabs/CharacterMasters/CommandoMaster")).GetComponent<CharacterMaster>();
            master.bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName) ?? throw new ArgumentException("no body " + bodyName);
            master.teamIndex = team;
            return master.SpawnBody(position, Quaternion.identity);
        }

        public static CharacterMaster SpawnAi(string masterName, Vector3 position)
        {
            var master = UnityEngine.Object.Instantiate(MasterCatalog.FindMasterPrefab(masterName) ?? throw new ArgumentException("no master " + masterName)).GetComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Monster;
            master.SpawnBody(position, Quaternion.identity);
            return master;
        }

        /// <summary>
        /// The body requirement is checked again only when SpawnPlayer or Clear runs, unlike the
        /// game, which follows each change of the local user's body. A player body that dies or is
        /// replaced any other way keeps the last result.
        /// </summary>
        private static void FollowLocalBody(CharacterBody body)
        {
            foreach (BaseAchievement achievement in achievements)
            {
                BodyIndex required = achievement.LookUpRequiredBodyIndex();
                bool meets = body && required != BodyIndex.None && body.bodyIndex == required;
                if (meets == achievement.meetsBodyRequirement) continue;
                achievement.meetsBodyRequirement = meets;
                if (meets) achievement.OnBodyRequirementMet();
                else achievement.OnBodyRequirementBroken();
            }
        }

        public static void Aim(Vector3 point) => aimPoint = point;

        public static void Move(float x, float z) => move = new Vector3(x, 0f, z);

        /// <summary>
        /// The button is down for one step, then up for one.
        /// </summary>
        public static void Press(SkillSlot slot)
        {
            pressed[(int)slot] = true;
            Step(2);
        }

        public static void Hold(SkillSlot slot, bool down) => held[(int)slot] = down;

        public static void Tick(float seconds) => Step((int)Math.Round(seconds / Time.fixedDeltaTime));

        public static void Step(int frames)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                if (player)
                {
                    InputBankTest bank = player.inputBank;
                    if (aimPoint.HasValue) bank.aimDirection = (aimPoint.Value - bank.aimOrigin).normalized;
                    bank.moveVector = move;
                    for (SkillSlot slot = SkillSlot.Primary; slot <= SkillSlot.Special; slot++) bank.Push(slot, held[(int)slot] || pressed[(int)slot]);
                }
                Array.Clear(pressed, 0, 4);
                Scene.Step();
            }
        }

        public static void EndRun(GameEndingDef ending, int difficultyScaling)
        {
            Log($"run ended: {ending.name} at difficulty {difficultyScaling}");
            Run.GameOver(new RunReport { gameEnding = ending, ruleBook = new RuleBook { difficulty = (DifficultyIndex)(difficultyScaling - 1) } });
        }

        public static List<CharacterBody> Bodies() => Scene.All<CharacterBody>();

        /// <summary>
        /// A body's line for the status: position, health and buffs.
        /// </summary>
        public static string Describe(CharacterBody body) =>
            $"{Name(body)} ({body.teamComponent.teamIndex}) at {body.transform.position} health {Math.Max(body.healthComponent.health, 0f):0.##}/{body.maxHealth:0.##}" +
            $" buffs [{string.Join(", ", body.buffs.Where(b => b.Value > 0).Select(b => b.Key.name))}]";
    }
}
