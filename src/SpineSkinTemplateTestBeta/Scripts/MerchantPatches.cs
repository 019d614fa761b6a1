/*
 * Reskins player characters in the merchant room by attaching a Harmony postfix to the room's
 * AfterRoomIsLoaded method. The target type is resolved as in the combat patches: full name first,
 * then short name. The postfix reads the room's _players field and PlayerVisuals property by
 * reflection and pairs them by index, so the i-th visual is taken to show the i-th player. For
 * each pair it maps the character's class name to a path through
 * SkinPathRegistry.GetMerchantSkinPath. It then applies that path to the visual's first child
 * through SkinApplyHelper.
 */
namespace SpineSkinTemplateTestBeta.Scripts
{
    internal static class MerchantPatches
    {
        public static void Apply(HarmonyLib.Harmony harmony)
        {
            TryPatch(
                harmony,
                ["MegaCrit.Sts2.Core.Nodes.Rooms.NMerchantRoom", "NMerchantRoom"],
                "AfterRoomIsLoaded",
                nameof(NMerchantRoom_AfterRoomIsLoaded_Postfix));
        }

        /// <summary>
        /// Logs and returns when the type or method is missing; a missing postfix name returns
        /// without a log.
        /// </summary>
        private static void TryPatch(HarmonyLib.Harmony harmony, string[] targetTypeNames, string targetMethodName, string postfixMethodName)
        {
            var targetType = ResolveType(targetTypeNames);
            if (targetType == null)
            {
                MegaCrit.Sts2.Core.Logging.Log.Debug(
                    $"[SpineSkinTemplate_Universal] patch skip, target type not found: {string.Join(" | ", targetTypeNames)}");
                return;
            }

            var targetMethod = HarmonyLib.AccessTools.Method(targetType, targetMethodName);
            if (targetMethod == null)
            {
                MegaCrit.Sts2.Core.Logging.Log.Debug(
                    $"[SpineSkinTemplate_Universal] patch skip, method not found: {targetType.FullName}.{targetMethodName}");
                return;
            }

            var postfix = HarmonyLib.AccessTools.Method(typeof(MerchantPatches), postfixMethodName);
            if (postfix == null)
            {
                return;
            }

            harmony.Patch(targetMethod, postfix: new HarmonyLib.HarmonyMethod(postfix));
        }

        /// <summary>
        /// Returns the first name, in order, that resolves to a type, or null.
        /// </summary>
        private static System.Type? ResolveType(string[] names)
        {
            foreach (var name in names)
            {
                var t = HarmonyLib.AccessTools.TypeByName(name);
                if (t != null)
                {
                    return t;
                }
            }

            return null;
        }

        private static void NMerchantRoom_AfterRoomIsLoaded_Postfix(object __instance)
        {
            var roomType = __instance.GetType();
            var playersRaw = HarmonyLib.AccessTools.Field(roomType, "_players")?.GetValue(__instance);
            // The IList pattern accepts any list or array. A missing field, a non-list value or an
            // empty list ends the postfix.
            if (playersRaw is not System.Collections.IList players || players.Count == 0)
            {
                return;
            }

            var playerVisualsRaw = HarmonyLib.AccessTools.Property(roomType, "PlayerVisuals")?.GetValue(__instance);
            if (playerVisualsRaw is not System.Collections.IList playerVisuals || playerVisuals.Count == 0)
            {
                return;
            }

            // Stops at the shorter list. With 3 visuals and 2 players, only indices 0 and 1 are
            // processed and the third visual stays unchanged.
            for (var i = 0; i < playerVisuals.Count && i < players.Count; i++)
            {
                var visualNode = playerVisuals[i] as Godot.Node;
                if (visualNode == null)
                {
                    continue;
                }

                var player = players[i];
                if (player == null)
                {
                    continue;
                }

                var character = HarmonyLib.AccessTools.Property(player.GetType(), "Character")?.GetValue(player);
                var characterTypeName = character?.GetType().Name;
                // A null character gives the empty string, which matches no case and yields null.
                // Checking the path here skips the node lookups for characters that have no entry.
                var skinPath = SkinPathRegistry.GetMerchantSkinPath(characterTypeName ?? string.Empty);
                if (string.IsNullOrWhiteSpace(skinPath))
                {
                    continue;
                }

                // Only the first child is used as the Spine node. If it is missing or not a
                // Node2D, this player is skipped and later children are not searched.
                if (visualNode.GetChildCount() <= 0)
                {
                    continue;
                }

                var spineNode = visualNode.GetChild(0) as Godot.Node2D;
                if (spineNode == null)
                {
                    continue;
                }

                // The wrapper is created around the node already in the scene, so the skin is
                // applied to what is displayed.
                var megaSprite = new MegaCrit.Sts2.Core.Bindings.MegaSpine.MegaSprite(spineNode);
                SkinApplyHelper.TryApplyToMegaSprite(megaSprite, skinPath);
            }
        }
    }
}
