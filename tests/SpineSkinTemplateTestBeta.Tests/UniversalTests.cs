/*
 * Runs the skin mod through Game as the game would, and checks which skin and animation each
 * readied sprite ends with and what the mod logged. The static constructor points Console output
 * at a shared StringWriter before it writes both packs and loads the mod, so every assertion on
 * Log can see the mod's messages, and StartLog keeps only what that first load printed. Each pack
 * entry lists one animation per line as a name and a length, which the stub SpineSprite turns into
 * its Animations; blank text builds no skeleton.
 */
using Godot;
using MegaCrit.Sts2.Core.Entities.Players;

/// <summary>
/// Loads the mod once as the game does, with a pack of skins that list animations, then readies the
/// game's nodes so that its hooks run.
/// </summary>
public class UniversalTests
{
    /// <summary>
    /// Every test shares this writer, so a test that searches it also sees everything logged before
    /// it ran.
    /// </summary>
    private static readonly StringWriter Log = new();
    private static readonly string StartLog;

    static UniversalTests()
    {
        Console.SetOut(Log);
        // This pack's only entry is blank; the fallback test loads it only after deleting the
        // Universal pack.
        Pack.Write("SpineSkinTemplate_TestBeta.pck", ("res://spineskins/beta.tres", ""));
        Pack.Write(
            "SpineSkinTemplate_Universal.pck",
            ("res://spineskins/ironclad/skeleton.tres", "Idle 1\nidle 1\nidle_loop 2"),
            ("res://spineskins/silent/skeleton.tres", "Idle 1\nidle 1"),
            ("res://spineskins/defect_skin.tres", "Idle 1"),
            ("res://spineskins/necro/skeleton.tres", ""),
            ("res://spineskins/regent/skeleton.tres", "attack 1"),
            ("res://spineskins/rest_site_defect_skin.tres", "idle 1"),
            ("res://spineskins/merchant_defect_skin.tres", "idle_loop 1"),
            ("res://spineskins/merchant_regent_skin.tres", "Idle 1"));
        // The packs are written only here, so the fallback test's deletions and overwrites stay in
        // effect for the rest of the run.
        Load();
        StartLog = Log.ToString();
    }

    private static void Load() => Game.LoadMod(Path.Combine(AppContext.BaseDirectory, "SpineSkinTemplateTestBeta.json"));

    private static Player Hero(string name) => Game.NewPlayer(name, 0);

    [Fact]
    public void Start_LoadsTheUniversalPackBeforeTheTestBetaOne_AndInstallsEveryHook()
    {
        Assert.Contains("loaded pck: " + Path.Combine(AppContext.BaseDirectory, "SpineSkinTemplate_Universal.pck"), StartLog);
        Assert.DoesNotContain("patch skip", StartLog);
        Assert.Contains("SpineSkinTemplate_Universal initialized.", StartLog);
    }

    [Fact]
    public void Start_FallsBackToTheTestBetaPack_AndLogsABrokenOrMissingPack()
    {
        var universal = Path.Combine(AppContext.BaseDirectory, "SpineSkinTemplate_Universal.pck");
        var beta = Path.Combine(AppContext.BaseDirectory, "SpineSkinTemplate_TestBeta.pck");
        // The steps depend on their order: with Universal gone, TestBeta is loaded; once TestBeta
        // holds plain text, the stub's zip read fails and LoadResourcePack returns false; once it
        // is deleted too, no pack is left.
        File.Delete(universal);
        Load();
        Assert.Contains("loaded pck: " + beta, Log.ToString());

        File.WriteAllText(beta, "not a pack");
        Load();
        Assert.Contains("failed to load pck: " + beta, Log.ToString());

        File.Delete(beta);
        Load();
        Assert.Contains("[SpineSkinTemplate_Universal] pck not found.", Log.ToString());
    }

    [Fact]
    public void Combat_HeroPlaysItsSkinsIdleLoopFromTheStart()
    {
        var sprite = Game.Combat(Hero("Ironclad"));

        Assert.Equal("res://spineskins/ironclad/skeleton.tres", sprite.SkeletonDataRes.ResourcePath);
        // A zero track time and a zero mix mean the loop starts from its first frame without
        // blending.
        Assert.Equal(("idle_loop", true, 0f, 0f), (sprite.Animation, sprite.Loop, sprite.TrackTime, sprite.MixDuration));
    }

    [Fact]
    public void Combat_TakesIdleBeforeIdleCapitalised_AndLogsWhatIsMissing()
    {
        // The tests expect idle_loop first, then idle, then Idle: Silent's skin lists idle and
        // Idle and gets idle, while Defect's lists only Idle.
        Assert.Equal("idle", Game.Combat(Hero("Silent")).Animation);
        Assert.Equal("Idle", Game.Combat(Hero("Defect")).Animation);

        // Regent's skin lists only attack, so the data is set but no animation plays.
        var regent = Game.Combat(Hero("Regent"));
        Assert.Equal("res://spineskins/regent/skeleton.tres", regent.SkeletonDataRes.ResourcePath);
        Assert.Null(regent.Animation);
        Assert.Contains("idle animation not found for: res://spineskins/regent/skeleton.tres", Log.ToString());

        // Necro's entry is blank, so the stub's GetSkeleton returns null.
        Game.Combat(Hero("Necrobinder"));
        Assert.Contains("skeleton is null after set data: res://spineskins/necro/skeleton.tres", Log.ToString());

        // The rest-site path is built from the hero's name in lower case, and the pack has no
        // entry for Necrobinder.
        Assert.Null(Game.RestSite(Hero("Necrobinder")).SkeletonDataRes);
        Assert.Contains("skin resource not found: res://spineskins/rest_site_necrobinder_skin.tres", Log.ToString());
    }

    [Fact]
    public void EnemyAndHeroWithoutASkin_KeepTheirArt()
    {
        Assert.Null(Game.Combat(null).SkeletonDataRes);
        // The pack has no rest-site entry for Ironclad.
        Assert.Null(Game.RestSite(Hero("Ironclad")).SkeletonDataRes);
    }

    [Fact]
    public void RestSite_EverySpineSpriteChildGetsTheHerosSkin()
    {
        var sprite = Game.RestSite(Hero("Defect"));

        Assert.Equal("res://spineskins/rest_site_defect_skin.tres", sprite.SkeletonDataRes.ResourcePath);
        Assert.Equal("idle", sprite.Animation);
    }

    [Fact]
    public void Shop_VisualIShowsPlayerIsMerchantSkin_AndExtraVisualsKeepTheirArt()
    {
        // Four visuals for three players: index 1 is Ironclad, which has no merchant skin, and
        // index 3 has no player at all.
        var sprites = Game.Shop([Hero("Defect"), Hero("Ironclad"), Hero("Regent")], 4);

        Assert.Equal(
            ["res://spineskins/merchant_defect_skin.tres", null, "res://spineskins/merchant_regent_skin.tres", null],
            sprites.Select(s => s.SkeletonDataRes?.ResourcePath));
        Assert.Equal("idle_loop", sprites[0].Animation);
    }
}
