using UnityEngine;

namespace WisadelMod.Survivors.Wisadel
{
    public static class WisadelAssets
    {
        /// <summary>
        /// Receives the survivor's asset bundle; nothing reads from it yet.
        /// </summary>
        public static void Init(AssetBundle assetBundle)
        {
        }
    }
}
