/*
 * Replaces the Spine skeleton data of player characters in combat, at the merchant and at the rest
 * site with custom .tres resources chosen by character type. Init applies the Harmony postfixes
 * below, and each one runs after its node's _Ready. Each postfix finds the player's character type
 * and asks the matching getter for a resource, exiting quietly if none is registered or loads.
 * Otherwise it wraps the Spine node in a MegaSprite, swaps the skeleton data and starts a looping
 * animation. The three getters share one pattern: a per-type cache of loaded resources in front of
 * a path table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.RestSite;
using MegaCrit.Sts2.Core.Nodes.Screens.Shops;
using MegaSprite = MegaCrit.Sts2.Core.Bindings.MegaSpine.MegaSprite;

namespace Test.Scripts;

[ModInitializer("Init")]
public static class Entry
{
    /// <summary>
    /// Harmony ID that groups every patch this mod applies.
    /// </summary>
    private const string HarmonyId = "sts2.teltalor.spineskintemplate";

    // Register your custom character skins by mapping character type to skeleton .tres resource path
    private static readonly Dictionary<Type, string> CharacterSkinPaths = new()
    {
        [typeof(Ironclad)] = "res://spineskins/ironclad/skeleton.tres",
        [typeof(Silent)]   = "res://spineskins/silent/skeleton.tres",
    };

    // Register custom merchant skin .tres paths per character
    private static readonly Dictionary<Type, string> MerchantSkinPaths = new()
    {
    };

    // Register custom rest site skin .tres paths per character
    private static readonly Dictionary<Type, string> RestSiteSkinPaths = new()
    {
    };

    // Cache loaded resources so we don't reload every time
    private static readonly Dictionary<Type, Resource> SkinCache = new();
    private static readonly Dictionary<Type, Resource> MerchantSkinCache = new();
    private static readonly Dictionary<Type, Resource> RestSiteSkinCache = new();

    /// <summary>
    /// Called through the ModInitializer attribute, which names this method. PatchAll scans this
    /// assembly for the HarmonyPatch classes nested here and applies them all.
    /// </summary>
    public static void Init()
    {
        new Harmony(HarmonyId).PatchAll();
    }

    private static Resource? GetSkinData(Type characterType)
    {
        // A cached entry is reused only while its Godot object is still valid. If it was freed,
        // the path is loaded again and the cache entry is overwritten.
        if (SkinCache.TryGetValue(characterType, out var cached) && GodotObject.IsInstanceValid(cached))
            return cached;

        // A type with no registered path returns null, and the postfix that asked then leaves the
        // original skin in place.
        if (!CharacterSkinPaths.TryGetValue(characterType, out var path))
            return null;

        // CacheMode.Reuse lets Godot return an already loaded resource for the same path instead
        // of reading the file again.
        var resource = ResourceLoader.Load<Resource>(path, null, ResourceLoader.CacheMode.Reuse);
        if (resource == null)
            return null;

        SkinCache[characterType] = resource;
        return resource;
    }

    /// <summary>
    /// Same lookup as GetSkinData, but against the merchant path table and its own cache.
    /// </summary>
    private static Resource? GetMerchantSkinData(Type characterType)
    {
        if (MerchantSkinCache.TryGetValue(characterType, out var cached) && GodotObject.IsInstanceValid(cached))
            return cached;

        if (!MerchantSkinPaths.TryGetValue(characterType, out var path))
            return null;

        var resource = ResourceLoader.Load<Resource>(path, null, ResourceLoader.CacheMode.Reuse);
        if (resource == null)
            return null;

        MerchantSkinCache[characterType] = resource;
        return resource;
    }

    /// <summary>
    /// Same lookup as GetSkinData, but against the rest site path table and its own cache.
    /// </summary>
    private static Resource? GetRestSiteSkinData(Type characterType)
    {
        if (RestSiteSkinCache.TryGetValue(characterType, out var cached) && GodotObject.IsInstanceValid(cached))
            return cached;

        if (!RestSiteSkinPaths.TryGetValue(characterType, out var path))
            return null;

        var resource = ResourceLoader.Load<Resource>(path, null, ResourceLoader.CacheMode.Reuse);
        if (resource == null)
            return null;

        RestSiteSkinCache[characterType] = resource;
        return resource;
    }

    [HarmonyPatch(typeof(NCreature), "_Ready")]
    private static class NCreature_Ready_Patch
    {
        private static void Postfix(NCreature __instance)
        {
            // Creatures with no player, such as enemies, are left unchanged.
            Player? player = __instance.Entity?.Player;
            if (player == null)
                return;

            Type charType = player.Character.GetType();
            Resource? skinData = GetSkinData(charType);
            if (skinData == null)
                return;

            // Idle skin (combat)
            NCreatureVisuals? visuals = __instance.Visuals;
            // Only bodies driven by Spine animation can take the new skeleton data.
            if (visuals?.Body == null || !visuals.HasSpineAnimation) return;

            var sprite = new MegaSprite(visuals.Body);
            _ = sprite.SetSkeletonDataRes(new MegaSkeletonDataResource(skinData));
            // After the swap, idle_loop is started looping if the new skeleton defines it;
            // otherwise this patch sets no animation.
            if (sprite.HasAnimation("idle_loop"))
            {
                sprite.GetAnimationState().SetAnimation("idle_loop", loop: true);
            }
        }
    }

    [HarmonyPatch(typeof(NMerchantCharacter), "_Ready")]
    private static class NMerchantCharacter_Ready_Patch
    {
        private static void Postfix(NMerchantCharacter __instance)
        {
            NMerchantRoom? merchantRoom = NMerchantRoom.Instance;
            if (merchantRoom == null)
                return;

            // The merchant room keeps its players in a private field, which is read here through
            // Harmony's Traverse reflection.
            var players = Traverse.Create(merchantRoom).Field("_players")
                .GetValue<List<Player>>();
            if (players == null)
                return;

            // The node's position among its siblings is taken as the player's slot. For example,
            // the merchant character at index 1 gets players[1], and an index past the end of the
            // list is skipped.
            int index = __instance.GetIndex();
            if (index >= players.Count)
                return;

            Type charType = players[index].Character.GetType();
            Resource? skinData = GetMerchantSkinData(charType);
            if (skinData == null)
                return;

            // Only the first child is checked, and it must be a SpineSprite.
            Node spineChild = __instance.GetChild(0);
            if (spineChild?.GetClass() != "SpineSprite")
                return;

            var sprite = new MegaSprite(spineChild);
            _ = sprite.SetSkeletonDataRes(new MegaSkeletonDataResource(skinData));
            // relaxed_loop is preferred and idle_loop is the fallback; if the skeleton has
            // neither, no animation is set.
            if (sprite.HasAnimation("relaxed_loop"))
            {
                sprite.GetAnimationState().SetAnimation("relaxed_loop", loop: true);
            }
            else if (sprite.HasAnimation("idle_loop"))
            {
                sprite.GetAnimationState().SetAnimation("idle_loop", loop: true);
            }
        }
    }

    [HarmonyPatch(typeof(NRestSiteCharacter), "_Ready")]
    private static class NRestSiteCharacter_Ready_Patch
    {
        private static void Postfix(NRestSiteCharacter __instance)
        {
            Type? charType = __instance.Player?.Character?.GetType();
            if (charType == null)
                return;

            Resource? skinData = GetRestSiteSkinData(charType);
            if (skinData == null)
                return;

            // Act index 0, 1 and 2 each pick their own loop. Any other index, or a null player or
            // run state, falls back to overgrowth_loop.
            string anim = __instance.Player?.RunState?.CurrentActIndex switch
            {
                0 => "overgrowth_loop",
                1 => "hive_loop",
                2 => "glory_loop",
                _ => "overgrowth_loop"
            };

            // Every SpineSprite among the Node2D children is reskinned, not only the first one.
            foreach (var child in __instance.GetChildren().OfType<Node2D>())
            {
                if (child.GetClass() != "SpineSprite") continue;

                var sprite = new MegaSprite(child);
                _ = sprite.SetSkeletonDataRes(new MegaSkeletonDataResource(skinData));

                // If the act loop is missing from the new skeleton, idle_loop is tried instead.
                if (!sprite.HasAnimation(anim))
                {
                    if (sprite.HasAnimation("idle_loop")) anim = "idle_loop";
                }

                if (sprite.HasAnimation(anim))
                {
                    var entry = sprite.GetAnimationState().SetAnimation(anim, loop: true);
                    // The track starts at a random point within the animation. For example, with a
                    // 2 s animation and Randf returning 0.25, the loop starts at 0.5 s.
                    entry?.SetTrackTime(entry.GetAnimationEnd() * GD.Randf());
                }
            }
        }
    }
}
