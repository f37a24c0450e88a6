using RoR2;
using UnityEngine;

namespace WisadelMod.Modules.Characters
{
    /// <summary>
    /// A character built from the game's body template and the model in its own asset bundle.
    /// </summary>
    public abstract class CharacterBase<T> where T : CharacterBase<T>
    {
        public static T instance { get; private set; }

        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string modelPrefabName { get; }
        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }

        public virtual void Initialize()
        {
            instance = this as T;
            assetBundle = Asset.LoadAssetBundle(assetBundleName);
            InitializeCharacter();
        }

        /// <summary>
        /// Builds the body, its character model and item displays. The state machines, skills,
        /// skins and master are the character's own to set up.
        /// </summary>
        public virtual void InitializeCharacter()
        {
            bodyPrefab = Prefabs.CreateBodyPrefab(assetBundle.LoadAsset<GameObject>(modelPrefabName), bodyInfo);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            prefabCharacterModel = Prefabs.SetupCharacterModel(bodyPrefab, customRendererInfos);
            characterModelObject = prefabCharacterModel.gameObject;
            itemDisplays.SetItemDisplays(prefabCharacterModel);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();
    }

    /// <summary>
    /// What the body template takes from the character: names, looks and base stats.
    /// </summary>
    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;
        public Texture characterPortrait;
        public Color bodyColor = Color.white;
        public float sortPosition = 100f;
        public GameObject crosshair;
        public GameObject podPrefab;
        public float maxHealth = 100f;
        public float healthRegen = 1f;
        public float armor;
        public float damage = 12f;
        public int jumpCount = 1;
    }

    /// <summary>
    /// A renderer found under childName in the model's ChildLocator, with its material.
    /// </summary>
    public class CustomRendererInfo
    {
        public string childName;
        public Material material;
    }
}
