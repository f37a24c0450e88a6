using BepInEx;
using WisadelMod.Modules;
using WisadelMod.Survivors.Wisadel;

namespace WisadelMod
{
    [BepInDependency("com.bepis.r2api")]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class WisadelPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.DORNEVAN.WisadelMod";
        public const string MODNAME = "WisadelMod";
        public const string MODVERSION = "1.0.0";

        /// <summary>
        /// Starts every language token and achievement id of this mod, as in DORNEVAN_WISADEL_.
        /// </summary>
        public const string DEVELOPER_PREFIX = "DORNEVAN";

        public static WisadelPlugin instance;

        /// <summary>
        /// Called by the loader. The survivor registers its content first; the content pack then
        /// hands all of it to the game.
        /// </summary>
        private void Awake()
        {
            instance = this;
            new WisadelSurvivor().Initialize();
            new ContentPacks().Initialize();
        }
    }
}
