/*
 * Declares one bool and two float BepInEx config entries. Init is empty, so none is bound and each
 * stays null.
 */
using BepInEx.Configuration;
using WisadelMod.Modules;

namespace WisadelMod.Survivors.Wisadel
{
    public static class WisadelConfig
    {
        public static ConfigEntry<bool> someConfigBool;
        public static ConfigEntry<float> someConfigFloat;
        public static ConfigEntry<float> someConfigFloatWithCustomRange;

        public static void Init()
        {
        }
    }
}
