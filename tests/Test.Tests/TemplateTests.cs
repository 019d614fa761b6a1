/*
 * Checks the template mod by readying nodes and reading their sprites, after the static
 * constructor has loaded the mod once and filled its skin tables by reflection. Register writes
 * into private static Dictionary<Type, string> fields on Test.Scripts.Entry, so a missing field or
 * a different field type throws inside the static constructor and makes every test in the class
 * fail. The patches from that single load stay in place for every test.
 */
using System.Reflection;
using Godot;
using HarmonyLib;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Nodes.Combat;

/// <summary>
/// Loads the mod once as the game does, with a pack of skins that list animations and with the shop
/// and rest-site entries that the template's author would register, then readies the game's nodes.
/// </summary>
public class TemplateTests
{
    static TemplateTests()
    {
        Pack.Write(
            "Test.pck",
            ("res://spineskins/ironclad/skeleton.tres", "idle_loop 1"),
            ("res://merchant/defect.tres", "idle_loop 1\nrelaxed_loop 1"),
            ("res://merchant/regent.tres", "idle_loop 1"),
            ("res://rest/defect.tres", "idle_loop 1\novergrowth_loop 2\nhive_loop 3\nglory_loop 4"),
            ("res://rest/regent.tres", "idle_loop 5"));
        // LoadMod returns null when the manifest's has_dll is false. The null-forgiving operators
        // only silence warnings, so a missing dll or type surfaces as an exception when Register
        // first uses entry.
        var entry = Game.LoadMod(Path.Combine(AppContext.BaseDirectory, "Test.json"))!.GetType("Test.Scripts.Entry")!;
        Register(entry, "MerchantSkinPaths", typeof(Defect), "res://merchant/defect.tres");
        Register(entry, "MerchantSkinPaths", typeof(Regent), "res://merchant/regent.tres");
        Register(entry, "RestSiteSkinPaths", typeof(Defect), "res://rest/defect.tres");
        Register(entry, "RestSiteSkinPaths", typeof(Regent), "res://rest/regent.tres");
    }

    private static void Register(Type entry, string dictionary, Type hero, string path)
    {
        var paths = (Dictionary<Type, string>)entry.GetField(dictionary, BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        paths[hero] = path;
    }

    private static Player Hero(string name, int act = 0) => Game.NewPlayer(name, act);

    [Fact]
    public void Start_AppliesTheThreePatchesUnderTheModsId()
    {
        // Filtering by owner counts only the patches that were applied under the mod's Harmony id.
        var patched = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains("sts2.teltalor.spineskintemplate"));

        Assert.Equal(
            ["NCreature._Ready", "NMerchantCharacter._Ready", "NRestSiteCharacter._Ready"],
            patched.Select(m => m.DeclaringType!.Name + "." + m.Name).Order());
    }

    [Fact]
    public void Combat_RegisteredHeroGetsItsSkinLoadedOnce_PlayingIdleLoop()
    {
        var first = Game.Combat(Hero("Ironclad"));
        var second = Game.Combat(Hero("Ironclad"));

        Assert.Equal("res://spineskins/ironclad/skeleton.tres", first.SkeletonDataRes.ResourcePath);
        // The stub ResourceLoader builds a new Resource on every load, so getting the same
        // instance back means the mod stored the first one and reused it.
        Assert.Same(first.SkeletonDataRes, second.SkeletonDataRes);
        Assert.Equal(("idle_loop", true), (second.Animation, second.Loop));
    }

    [Fact]
    public void Combat_EnemyUnregisteredHeroUnloadableSkinAndNonSpineBody_ChangeNothing()
    {
        Assert.Null(Game.Combat(null).SkeletonDataRes);
        Assert.Null(Game.Combat(Hero("Defect")).SkeletonDataRes);
        // Defect has no combat skin registered, and Test.pck has no combat entry for Silent.
        Assert.Null(Game.Combat(Hero("Silent")).SkeletonDataRes);

        // A plain Node2D body is not a SpineSprite, and a missing body is null. These two calls
        // pass as long as they do not throw.
        new NCreature { Entity = new Creature { Player = Hero("Ironclad") }, Visuals = new NCreatureVisuals { Body = new Node2D() } }._Ready();
        new NCreature { Entity = new Creature { Player = Hero("Ironclad") }, Visuals = new NCreatureVisuals() }._Ready();
    }

    [Fact]
    public void Shop_MerchantTakesThePlayerAtItsIndex_PreferringRelaxedLoop()
    {
        // Index 0 is Ironclad, which has no merchant entry, and index 3 has no player. Defect's
        // skin lists both relaxed_loop and idle_loop, and relaxed_loop is expected.
        var sprites = Game.Shop([Hero("Ironclad"), Hero("Defect"), Hero("Regent")], 4);

        Assert.Equal(
            [null, "res://merchant/defect.tres", "res://merchant/regent.tres", null],
            sprites.Select(s => s.SkeletonDataRes?.ResourcePath));
        Assert.Equal(("relaxed_loop", true), (sprites[1].Animation, sprites[1].Loop));
        Assert.Equal("idle_loop", sprites[2].Animation);
    }

    [Fact]
    public void RestSite_PlaysTheActsLoopFromARandomPoint()
    {
        var sprite = Game.RestSite(Hero("Defect", 1));

        Assert.Equal("res://rest/defect.tres", sprite.SkeletonDataRes.ResourcePath);
        Assert.Equal(("hive_loop", true), (sprite.Animation, sprite.Loop));
        // Act 1 maps to hive_loop, which has a length of 3 in the pack, so the random start must
        // fall inside that length.
        Assert.InRange(sprite.TrackTime, float.Epsilon, 3f);
    }

    [Fact]
    public void RestSite_MapsEachActToItsLoop_FallingBackToIdleLoop()
    {
        // Acts 0, 1 and 2 map to overgrowth, hive and glory. Act 5 is expected to give
        // overgrowth_loop, the same as act 0.
        Assert.Equal(
            ["overgrowth_loop", "hive_loop", "glory_loop", "overgrowth_loop"],
            new[] { 0, 1, 2, 5 }.Select(act => Game.RestSite(Hero("Defect", act)).Animation));
        // Regent's rest skin lists only idle_loop, so the act's loop is missing and idle_loop is
        // used instead.
        Assert.Equal("idle_loop", Game.RestSite(Hero("Regent", 2)).Animation);
    }
}
