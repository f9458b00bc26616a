// Stand-in for the HarmonyX members the plug-in calls that Lib.Harmony lacks; each hands on to
// Lib.Harmony, which does the patching.
using System.Reflection;

namespace HarmonyLib
{
    [AttributeUsage(AttributeTargets.Method)]
    public class HarmonyWrapSafe : Attribute { }

    public static class HarmonyX
    {
        // Patches each method of the type by each of its [HarmonyPatch] attributes, as a prefix,
        // postfix or transpiler by its marks.
        public static void PatchAll(this Harmony harmony, Type type)
        {
            foreach (var method in AccessTools.GetDeclaredMethods(type))
            foreach (var patch in method.GetCustomAttributes<HarmonyPatch>())
            {
                var target = AccessTools.Method(patch.info.declaringType, patch.info.methodName);
                if (patch.info.methodType == MethodType.Enumerator)
                    target = AccessTools.EnumeratorMoveNext(target);
                var patchMethod = new HarmonyMethod(method);
                harmony.Patch(target,
                    method.IsDefined(typeof(HarmonyPrefix)) ? patchMethod : null,
                    method.IsDefined(typeof(HarmonyPostfix)) ? patchMethod : null,
                    method.IsDefined(typeof(HarmonyTranspiler)) ? patchMethod : null);
            }
        }

        public static CodeMatcher SearchBack(this CodeMatcher matcher, Func<CodeInstruction, bool> predicate) =>
            matcher.SearchBackwards(predicate);

        public static CodeMatcher MatchBack(this CodeMatcher matcher, bool useEnd, params CodeMatch[] matches) =>
            useEnd ? matcher.MatchEndBackwards(matches) : matcher.MatchStartBackwards(matches);
    }
}
