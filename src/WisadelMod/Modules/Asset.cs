/*
 * Small helpers that load assets and build skins. One loads a bundle from disk beside the plug-in,
 * one takes a crosshair prefab from the game's legacy resources, one loads a material from a
 * bundle and one fills a new skin def.
 */
using System.IO;
using RoR2;
using UnityEngine;

namespace WisadelMod.Modules
{
    internal static class Asset
    {
        /// <summary>
        /// Loads the bundle from the AssetBundles folder beside the plug-in.
        /// </summary>
        internal static AssetBundle LoadAssetBundle(string bundleName)
        {
            // WisadelPlugin.instance must already be set. With the plug-in at dir/Wisadel.dll and
            // the name "x", the path is dir/AssetBundles/x.
            return AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(WisadelPlugin.instance.Info.Location), "AssetBundles", bundleName));
        }

        internal static GameObject LoadCrosshair(string crosshairName)
        {
            // "Standard" is loaded from "Prefabs/Crosshair/StandardCrosshair".
            return LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
        }
    }

    internal static class Materials
    {
        public static Material LoadMaterial(AssetBundle assetBundle, string materialName) => assetBundle.LoadAsset<Material>(materialName);
    }

    internal static class Skins
    {
        internal static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos, GameObject root, UnlockableDef unlockableDef)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            // The skin name doubles as its language token, so the token must be registered under
            // that exact name.
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rendererInfos = defaultRendererInfos;
            skinDef.rootObject = root;
            skinDef.unlockableDef = unlockableDef;
            return skinDef;
        }
    }
}
