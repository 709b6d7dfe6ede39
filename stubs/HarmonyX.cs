/*
 * Stand-in for HarmonyX, the loader's fork of Harmony, which no registry serves: only its
 * UnpatchSelf, which Lib.Harmony lacks, handed on to Lib.Harmony's UnpatchAll for this instance.
 */
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
