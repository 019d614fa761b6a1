/*
 * Replaces the Spine skeleton data on player characters in combat and at rest sites by attaching
 * Harmony postfixes to the _Ready methods of two game node types. Apply resolves each target type
 * by trying a fully qualified name and then a short name. If the type or method cannot be found,
 * it logs a debug message and skips that patch. Each postfix walks the node's objects by
 * reflection to the player's character object and uses that object's runtime class name as the key
 * into SkinPathRegistry. It then hands the resulting path to SkinApplyHelper. Apply must run
 * before those nodes become ready, because a postfix only affects _Ready calls made after
 * patching.
 */
namespace SpineSkinTemplateTestBeta.Scripts
{
    internal static class CombatAndRestSitePatches
    {
        public static void Apply(HarmonyLib.Harmony harmony)
        {
            // Each target lists the full name first; ResolveType returns the first name that
            // resolves, so the short name is only a fallback.
            TryPatch(harmony,
                ["MegaCrit.Sts2.Core.Nodes.Combat.NCreature", "NCreature"],
                "_Ready",
                nameof(NCreature_Ready_Postfix));

            TryPatch(harmony,
                ["MegaCrit.Sts2.Core.Nodes.RestSite.NRestSiteCharacter", "NRestSiteCharacter"],
                "_Ready",
                nameof(NRestSiteCharacter_Ready_Postfix));
        }

        /// <summary>
        /// Checks for a missing type or method before calling Patch, so one target that cannot be
        /// resolved does not stop the other patch in Apply. A missing postfix returns without any
        /// log, unlike the other two failures.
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

            // The postfix is found by the name Apply supplies through nameof, so it matches a
            // static method of this class.
            var postfix = HarmonyLib.AccessTools.Method(typeof(CombatAndRestSitePatches), postfixMethodName);
            if (postfix == null)
            {
                return;
            }

            harmony.Patch(targetMethod, postfix: new HarmonyLib.HarmonyMethod(postfix));
        }

        /// <summary>
        /// Tries each name in order and returns the first type AccessTools.TypeByName finds, or
        /// null when none matches or the array is empty.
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

        private static void NCreature_Ready_Postfix(object __instance)
        {
            // Reads Entity, then Player, then Character by reflection. Each step is
            // null-conditional, so a missing property or a null value ends the chain with null
            // instead of throwing.
            var entity = HarmonyLib.AccessTools.Property(__instance.GetType(), "Entity")?.GetValue(__instance);
            var player = entity == null ? null : HarmonyLib.AccessTools.Property(entity.GetType(), "Player")?.GetValue(entity);
            var character = player == null ? null : HarmonyLib.AccessTools.Property(player.GetType(), "Character")?.GetValue(player);
            // The key is the simple class name: a character of type X.Ironclad gives "Ironclad". A
            // null or blank name returns before any sprite lookup.
            var characterTypeName = character?.GetType().Name;
            if (string.IsNullOrWhiteSpace(characterTypeName))
            {
                return;
            }

            // A name with no entry yields a null path, and TryApplyToMegaSprite then returns
            // without changing the sprite.
            var skinPath = SkinPathRegistry.GetCombatSkinPath(characterTypeName);
            var megaSprite = SkinApplyHelper.TryGetCreatureMegaSprite(__instance);
            SkinApplyHelper.TryApplyToMegaSprite(megaSprite, skinPath);
        }

        /// <summary>
        /// Unlike the combat postfix, this one does not return early on a missing character. The
        /// empty string falls to the default arm of GetRestSiteSkinPath and gives null, which
        /// TryApplyToMegaSprite ignores.
        /// </summary>
        private static void NRestSiteCharacter_Ready_Postfix(object __instance)
        {
            if (__instance is not Godot.Node node)
            {
                return;
            }

            var player = HarmonyLib.AccessTools.Property(__instance.GetType(), "Player")?.GetValue(__instance);
            var character = player == null ? null : HarmonyLib.AccessTools.Property(player.GetType(), "Character")?.GetValue(player);
            var characterTypeName = character?.GetType().Name;
            var skinPath = SkinPathRegistry.GetRestSiteSkinPath(characterTypeName ?? string.Empty);

            // Only direct children are checked, and every child whose engine class is SpineSprite
            // gets the same skin, so two such children are both changed.
            foreach (var child in node.GetChildren())
            {
                if (child is not Godot.Node2D node2D)
                {
                    continue;
                }

                // Comparing the engine class name keeps only Spine sprite nodes among the Node2D
                // children.
                if (node2D.GetClass() != "SpineSprite")
                {
                    continue;
                }

                var megaSprite = new MegaCrit.Sts2.Core.Bindings.MegaSpine.MegaSprite(node2D);
                SkinApplyHelper.TryApplyToMegaSprite(megaSprite, skinPath);
            }
        }
    }
}
