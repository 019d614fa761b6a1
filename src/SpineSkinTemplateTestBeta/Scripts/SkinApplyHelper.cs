/*
 * Finds a creature's Spine sprite by reflection and swaps its skeleton data for a resource loaded
 * by path. It then restarts an idle animation so the new skeleton shows at once. The combat,
 * rest-site and merchant patches all apply skins through TryApplyToMegaSprite. It returns silently
 * on a null sprite or blank path, and logs before returning when the resource or the resulting
 * skeleton is null.
 */
namespace SpineSkinTemplateTestBeta.Scripts
{
    internal static class SkinApplyHelper
    {
        /// <summary>
        /// Checked in this order, and the first name the sprite has is used, so "idle_loop" wins
        /// over "idle".
        /// </summary>
        private static readonly string[] PreferredIdleAnimations = ["idle_loop", "idle", "Idle"];

        /// <summary>
        /// Tries the node's SpineController property first, then Visuals.SpineBody. The value must
        /// already be a MegaSprite to pass the pattern check; null is returned when neither path
        /// yields one.
        /// </summary>
        public static MegaCrit.Sts2.Core.Bindings.MegaSpine.MegaSprite? TryGetCreatureMegaSprite(object creatureNode)
        {
            var type = creatureNode.GetType();

            var spineControllerProp = HarmonyLib.AccessTools.Property(type, "SpineController");
            if (spineControllerProp?.GetValue(creatureNode) is MegaCrit.Sts2.Core.Bindings.MegaSpine.MegaSprite direct)
            {
                return direct;
            }

            var visualsProp = HarmonyLib.AccessTools.Property(type, "Visuals");
            var visuals = visualsProp?.GetValue(creatureNode);
            if (visuals != null)
            {
                var spineBodyProp = HarmonyLib.AccessTools.Property(visuals.GetType(), "SpineBody");
                if (spineBodyProp?.GetValue(visuals) is MegaCrit.Sts2.Core.Bindings.MegaSpine.MegaSprite body)
                {
                    return body;
                }
            }

            return null;
        }

        public static void TryApplyToMegaSprite(MegaCrit.Sts2.Core.Bindings.MegaSpine.MegaSprite? megaSprite, string? skinPath)
        {
            if (megaSprite == null || string.IsNullOrWhiteSpace(skinPath))
            {
                return;
            }

            Godot.Resource skelRes = Godot.ResourceLoader.Load(skinPath);
            if (skelRes == null)
            {
                MegaCrit.Sts2.Core.Logging.Log.Debug(
                    $"[SpineSkinTemplate_TestBeta] skin resource not found: {skinPath}");
                return;
            }

            // The skeleton is read after the new data is set. A null skeleton stops the method
            // before it touches any animation.
            megaSprite.SetSkeletonDataRes(new MegaCrit.Sts2.Core.Bindings.MegaSpine.MegaSkeletonDataResource(skelRes));

            var skeleton = megaSprite.GetSkeleton();
            if (skeleton == null)
            {
                MegaCrit.Sts2.Core.Logging.Log.Debug(
                    $"[SpineSkinTemplate_TestBeta] skeleton is null after set data: {skinPath}");
                return;
            }

            var animState = megaSprite.GetAnimationState();
            var applied = false;
            foreach (var anim in PreferredIdleAnimations)
            {
                if (!megaSprite.HasAnimation(anim))
                {
                    continue;
                }

                // Loops the animation. Zero mix duration and zero track time start it at its first
                // frame with no blend from the previous animation.
                var entry = animState.SetAnimation(anim, true);
                entry?.SetMixDuration(0f);
                entry?.SetTrackTime(0f);
                applied = true;
                break;
            }

            // With no matching idle animation, only a log is written; the pose reset below still
            // runs.
            if (!applied)
            {
                MegaCrit.Sts2.Core.Logging.Log.Debug(
                    $"[SpineSkinTemplate_TestBeta] idle animation not found for: {skinPath}");
            }

            // Resetting slots, advancing by 0 seconds and applying the state poses the skeleton
            // immediately rather than on a later update.
            skeleton.SetSlotsToSetupPose();
            animState.Update(0f);
            animState.Apply(skeleton);
        }
    }
}
