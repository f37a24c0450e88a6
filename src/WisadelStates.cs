/*
 * Init has an empty body, so no entity states are set up here.
 */
namespace WisadelMod.Survivors.Wisadel
{
    public static class WisadelStates
    {
        public static void Init()
        {
        }
    }
}
