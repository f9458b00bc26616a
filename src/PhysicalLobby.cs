/*
 * Loads a lobby Level from an asset bundle beside the plugin and uses Harmony patches to make the
 * game run that level as its lobby menu. Awake loads the bundle first and applies the patches only
 * if loading succeeds. The patches make the lobby menu report itself as not a menu level, reroute
 * lobby-menu checks, give it shop-style flashlight handling, revive the player in place of one
 * failed-level change, leave stored health untouched, and start the run from the truck through the
 * lobby page. PhysicalLobbyState.Instance, set when that component wakes, tells several patches
 * they are in the physical lobby.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace PhysicalLobby
{
    [BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
    public class PhysicalLobby : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake; the static patch methods reach the plugin's level and logger through it.
        /// </summary>
        internal static PhysicalLobby Instance { get; private set; } = null!;
        internal new static ManualLogSource Logger => Instance._logger;
        private ManualLogSource _logger => base.Logger;
        internal Harmony? Harmony { get; set; }
        public AssetBundle? loadedBundle;
        public Level? levelFile;

        /// <summary>
        /// The bundle file carries the plugin's display name and sits next to the plugin assembly.
        /// </summary>
        public const string AssetBundleName = MyPluginInfo.PLUGIN_NAME;

        private void Awake()
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            Instance = this;

            Harmony ??= new Harmony("at.zendedex.PhysicalLobby");

            try
            {
                LoadAssetBundle(Path.Join(Path.GetDirectoryName(Info.Location), AssetBundleName));
                LoadAssetsFromBundle();
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message);
                Logger.LogError(e);
                return;
            }
            
            // PatchAll with a type applies only the patch methods declared in that type, so both
            // classes are listed.
            Harmony.PatchAll(typeof(PhysicalLobby));
            Harmony.PatchAll(typeof(PhysGrabStaticLocal));

            Logger.LogInfo($"{Info.Metadata.GUID} v{Info.Metadata.Version} has loaded in {stopwatch.ElapsedMilliseconds}ms!");
        }

        private void LoadAssetBundle(string bundlePath)
        {
            Logger.LogInfo("Loading AssetBundle from " + bundlePath + "..");

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            if (!File.Exists(bundlePath))
                throw new FileNotFoundException("AssetBundle not found! please reinstall the mod.");

            loadedBundle = AssetBundle.LoadFromFile(bundlePath);
            if (!loadedBundle)
                throw new InvalidOperationException("AssetBundle loading failed!");

            Logger.LogInfo($"AssetBundle loaded in {stopwatch.ElapsedMilliseconds}ms!");

            var bundleAssets = loadedBundle.GetAllAssetNames();
            Logger.LogInfo($"found {bundleAssets.Length} assets");
            foreach (var asset in bundleAssets)
                Logger.LogInfo(asset);
        }

        private void LoadAssetsFromBundle()
        {
            if (!loadedBundle)
                throw new InvalidOperationException("AssetBundle not loaded");

            Logger.LogInfo("Loading assets");

            // If the bundle has no "lobby" Level, LoadAsset gives null and the next access throws;
            // Awake catches that and skips patching.
            levelFile = loadedBundle.LoadAsset<Level>("lobby");

            var lobbyPrefab = new PrefabRef
            {
                bundle = loadedBundle,
                resourcePath = "lobby"
            };
            // The level's start rooms are replaced by a single reference to the "lobby" prefab in
            // the same bundle, so the level always spawns that room.
            levelFile.StartRooms.Clear();
            levelFile.StartRooms.Add(lobbyPrefab);

            Logger.LogInfo("Loaded assets");
        }

        [HarmonyPatch(typeof(RunManager), nameof(RunManager.Awake))]
        [HarmonyPostfix]
        public static void ReplaceMain(RunManager __instance)
        {
            // Runs after RunManager.Awake, so the lobby menu level the game loads is the bundle's
            // level.
            __instance.levelLobbyMenu = Instance.levelFile;
        }

        [HarmonyPatch(typeof(MenuPageLobby), nameof(MenuPageLobby.Awake))]
        [HarmonyPrefix]
        public static bool CustomPlayerMenuPatches(MenuPageLobby __instance)
        {
            // The implicit Object-to-bool conversion means the original Awake runs only when the
            // object also carries a MenuPage.
            return __instance.GetComponent<MenuPage>();
        }

        [HarmonyPatch(typeof(MenuPageLobby), nameof(MenuPageLobby.Start))]
        [HarmonyPostfix]
        public static void UnmenuThePageOnLobbyMenu(MenuPageLobby __instance)
        {
            var state = PhysicalLobbyState.Instance;
            // Once the state records the normal UI as hidden, later Start calls do nothing.
            if (state && state.hiddenNormalUi)
                return;
            // Page 8 is the same page index that PhysicalLobbyState toggles with the L key.
            MenuManager.instance?.PageClose((MenuPageIndex)8);

            if (!__instance.gameObject.GetComponent<MenuPage>())
                return;
            // Destroyed only when the lobby page has a MenuPage; the flag is set after the
            // destroy, so a page without a MenuPage leaves it false.
            Object.Destroy(__instance.gameObject);

            if (state)
                state.hiddenNormalUi = true;
        }

        [HarmonyPatch(typeof(TruckScreenText), "GotoNextLevel")]
        [HarmonyPrefix]
        public static bool FixAccidentalLateJoin(TruckScreenText __instance)
        {
            var inst = PhysicalLobbyState.Instance;
            // Outside the physical lobby the truck's original level change runs unchanged.
            if (!inst)
                return true;
            try
            {
                AccessTools.Method(typeof(TruckScreenText), "EngineStartSound").Invoke(__instance, null);
                // The engine sound is played through reflection before the lobby page's
                // ButtonStart runs and the original is skipped; any exception logs and falls back
                // to the original method.
                RunManager.instance.loadLevel = 2;
                inst.gameObject.GetComponent<MenuPageLobby>().ButtonStart();
                return false;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return true;
            }
        }

        [HarmonyPatch(typeof(SemiFunc), "MenuLevel")]
        [HarmonyPrefix]
        public static bool MakeLobbyMenuNotMenuLevel(ref bool __result)
        {
            // In the lobby menu MenuLevel reports false and skips the original, so code asking it
            // treats the lobby as a playable level.
            if (!SemiFunc.RunIsLobbyMenu())
                return true;
            __result = false;
            return false;
        }

        /// <summary>
        /// Looked up once so the transpiler can match and emit these calls.
        /// </summary>
        private static readonly MethodInfo LobbyMenuInfo = AccessTools.Method(typeof(RunManager), nameof(RunManager.IsLobbyMenu));
        private static readonly MethodInfo MenuLevelInfo = AccessTools.Method(typeof(SemiFunc), nameof(SemiFunc.MenuLevel));
        [HarmonyPatch(typeof(PlayerTumble), "Update")]
        [HarmonyPatch(typeof(PlayerTumble), "Start")]
        [HarmonyPatch(typeof(InventorySpot), "LateStart", MethodType.Enumerator)]
        [HarmonyPatch(typeof(ItemUpgradePlayerTumbleWingsLogic), "LateStart", MethodType.Enumerator)]
        [HarmonyPatch(typeof(PlayerHealth), "Awake")]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var found = false;
            foreach (var instr in instructions)
            {
                // Every IsLobbyMenu call becomes a MenuLevel call, which the prefix above turns
                // false in the lobby menu; a miss is logged but the method is left unchanged.
                if (instr.Calls(LobbyMenuInfo))
                {
                    yield return new CodeInstruction(OpCodes.Call, MenuLevelInfo);
                    found = true;
                }
                else
                {
                    yield return instr;
                }
            }
            if (!found)
                Logger.LogError("Couldnt find runislobbymenu in targeted function");
        }

        
        [HarmonyPatch(typeof(PlayerAvatar), "SpawnRPC")]
        [HarmonyPrefix]
        public static bool DontSpawnTwice(PlayerAvatar __instance)
        {
            // Skips SpawnRPC when the avatar has already spawned, so a second spawn call is
            // ignored.
            return !__instance.spawned;
        }
        

        [HarmonyPatch(typeof(FlashlightController), "Update")]
        [HarmonyTranspiler]
        [HarmonyWrapSafe]
        public static IEnumerable<CodeInstruction> PlayerTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            // Only the first RunIsShop call in FlashlightController.Update is swapped; the
            // replacement takes no arguments and returns a bool, so the stack is unchanged.
            var matcher = new CodeMatcher(instructions)
                .SearchForward(ci => ci.Calls(AccessTools.Method(typeof(SemiFunc), nameof(SemiFunc.RunIsShop))));
            matcher
                .Set(OpCodes.Call,
                    AccessTools.Method(typeof(PhysicalLobby), nameof(ShopCheckReplacement)));
            return matcher.InstructionEnumeration();
        }

        public static bool ShopCheckReplacement()
        {
            // The flashlight treats the lobby menu the same as the shop.
            return SemiFunc.RunIsShop() || SemiFunc.RunIsLobbyMenu();
        }

        [HarmonyPatch(typeof(MenuPlayerListed), "Update")]
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> DisableLayout(IEnumerable<CodeInstruction> instructions)
        {
            // Searches from the end for the last read of forceCrown in MenuPlayerListed.Update.
            var matcher = new CodeMatcher(instructions)
                .End()
                .SearchBack(match => match.LoadsField(AccessTools.Field(typeof(MenuPlayerListed), nameof(MenuPlayerListed.forceCrown))));
            // ldfld pops the MenuPlayerListed reference and pushes a bool, so the static call
            // takes that reference as its one argument and leaves the stack the same.
            matcher
                .Set(OpCodes.Call,
                    AccessTools.Method(typeof(PhysicalLobby), nameof(ShouldDisableLayout)));
            return matcher.InstructionEnumeration();
        }

        [HarmonyPatch(typeof(MenuPlayerListed), "Start")]
        [HarmonyPostfix]
        public static void ResetGazePoints(MenuPlayerListed __instance)
        {
            // Focus points move under the grandparent RectTransform so the gaze target below is
            // measured in that space.
            __instance.parentTransform = __instance.transform.parent.parent.GetComponent<RectTransform>();
            __instance.playerHead.focusPoint.SetParent(__instance.parentTransform);
            __instance.playerHead.myFocusPoint.SetParent(__instance.parentTransform);
            // The true argument also finds an inactive parent Canvas; without one, the menu's
            // screen UI size is used.
            var canvas = __instance.GetComponentInParent<Canvas>(true);
            float width, height;
            if (!canvas)
            {
                width = MenuManager.instance.screenUIWidth;
                height = MenuManager.instance.screenUIHeight;
            }
            else
            {
                var rect = canvas.pixelRect;
                width = rect.width;
                height = rect.height;
            }

            // Screen centre is shifted into the parent's space; for a 1920×1080 canvas, parent at
            // (100, 50) and grandparent at (−200, 0): (960, 540) − (100, 50) − (−200, 0) gives
            // (1060, 490, 0).
            __instance.midScreenFocus = new Vector3(width / 2f, height / 2f, 0f) -
                                        __instance.parentTransform.localPosition -
                                        __instance.parentTransform.parent.GetComponent<RectTransform>().localPosition;
        }

        public static bool ShouldDisableLayout(MenuPlayerListed __instance)
        {
            // Whenever the original would read forceCrown, the lobby menu also counts as true.
            return __instance.forceCrown || SemiFunc.RunIsLobbyMenu();
        }

        [HarmonyPatch(typeof(CameraNoPlayerTarget), "Awake")]
        [HarmonyPrefix]
        public static bool DeleteCameraOverridesOnLobbyMenu(CameraMainMenu __instance)
        {
            // In the lobby menu the camera override object is destroyed and its Awake skipped;
            // elsewhere Awake runs normally.
            if (!SemiFunc.RunIsLobbyMenu())
                return true;

            Destroy(__instance.gameObject);
            return false;
        }

        [HarmonyPatch(typeof(RunManager), "Update")]
        [HarmonyTranspiler]
        [HarmonyWrapSafe]
        public static IEnumerable<CodeInstruction> LevelKillTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            // Matches the last ChangeLevel call that takes constants false, true and 0, leaving
            // the cursor on the call instruction.
            var matcher = new CodeMatcher(instructions)
                .End()
                .MatchBack(true, new CodeMatch(OpCodes.Ldc_I4_0),
                    new CodeMatch(OpCodes.Ldc_I4_1),
                    new CodeMatch(OpCodes.Ldc_I4_0),
                    new CodeMatch(OpCodes.Call,
                        AccessTools.Method(typeof(RunManager), nameof(RunManager.ChangeLevel))));
                    
            // The call is swapped in place, so the three pushed constants become the arguments of
            // ChangeLevelReal.
            matcher
                .Set(OpCodes.Call,
                    AccessTools.Method(typeof(PhysicalLobby), nameof(ChangeLevelReal)));
            return matcher.InstructionEnumeration();
        }
        public void ChangeLevelReal(bool _completedLevel, bool _levelFailed,
            RunManager.ChangeLevelType _changeLevelType = RunManager.ChangeLevelType.Normal)
        {
            // In the lobby menu the local player is revived instead of changing level; elsewhere
            // the call passes through unchanged.
            if (SemiFunc.RunIsLobbyMenu())
            {
                PlayerAvatar.instance.Revive(true);
                return;
            }

            RunManager.instance.ChangeLevel(_completedLevel, _levelFailed, _changeLevelType);
        }

        [HarmonyPatch(typeof(StatsManager), "SetPlayerHealth")]
        [HarmonyPrefix]
        public static bool DontSetPlayerHealth()
        {
            // Skips SetPlayerHealth in the lobby menu so the stored health is not overwritten
            // there.
            return !SemiFunc.RunIsLobbyMenu();
        }
    }
}
