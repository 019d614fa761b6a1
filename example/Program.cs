// Plays the game's part and no more: loads a mod as the game does, then readies a combat, a rest site
// and a shop for the heroes given, and prints what each spine sprite shows.
// dotnet run --project example -- <manifest> <act> <hero>...
using System.Reflection;
using System.Text.Json;
using Godot;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.RestSite;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Screens.Shops;
using MegaCrit.Sts2.Core.Runs;

if (args.Length < 3 || !int.TryParse(args[1], out var act))
{
    Console.Error.WriteLine("usage: <manifest> <act> <hero>...");
    return 2;
}

var heroes = args.Skip(2).ToList();
var unknown = heroes.Where(hero => !Game.Heroes.Contains(hero)).ToList();
if (unknown.Count > 0)
{
    Console.Error.WriteLine($"no such hero: {string.Join(", ", unknown)}; the heroes are {string.Join(", ", Game.Heroes)}");
    return 1;
}

Game.LoadMod(args[0]);
var players = heroes.Select(hero => Game.NewPlayer(hero, act)).ToList();
foreach (var player in players)
{
    Game.Print("combat", player, Game.Combat(player));
}

Game.Print("combat", null, Game.Combat(null));
foreach (var player in players)
{
    Game.Print("rest site", player, Game.RestSite(player));
}

var shop = Game.Shop(players, players.Count);
for (var i = 0; i < players.Count; i++)
{
    Game.Print("shop", players[i], shop[i]);
}

return 0;

/// <summary>
/// The game's side of a mod: its loader and the scenes whose nodes the mod's hooks wait on.
/// </summary>
public static class Game
{
    public static readonly string[] Heroes = typeof(CharacterModel).Assembly.GetTypes()
        .Where(type => type.IsSubclassOf(typeof(CharacterModel))).Select(type => type.Name).ToArray();

    /// <summary>
    /// Reads the manifest, loads the pack and the dll that it names, and calls the mod's initializer.
    /// </summary>
    public static Assembly? LoadMod(string manifestPath)
    {
        var dir = Path.GetDirectoryName(Path.GetFullPath(manifestPath))!;
        var manifest = JsonDocument.Parse(File.ReadAllText(manifestPath)).RootElement;
        var id = manifest.GetProperty("id").GetString();
        if (manifest.GetProperty("has_pck").GetBoolean())
        {
            var loaded = ProjectSettings.LoadResourcePack(Path.Combine(dir, id + ".pck"));
            Console.WriteLine($"[game] {(loaded ? "loaded" : "failed to load")} {id}.pck");
        }

        if (!manifest.GetProperty("has_dll").GetBoolean())
        {
            return null;
        }

        var assembly = Assembly.LoadFrom(Path.Combine(dir, id + ".dll"));
        foreach (var type in assembly.GetTypes())
        {
            if (type.GetCustomAttribute<ModInitializerAttribute>() is { } initializer)
            {
                type.GetMethod(initializer.MethodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!.Invoke(null, null);
                Console.WriteLine($"[game] {id}: called {type.FullName}.{initializer.MethodName}");
            }
        }

        return assembly;
    }

    /// <summary>
    /// A player of one of the Heroes, in the act given.
    /// </summary>
    public static Player NewPlayer(string hero, int act)
    {
        var type = typeof(CharacterModel).Assembly.GetType("MegaCrit.Sts2.Core.Models.Characters." + hero)!;
        return new Player { Character = (CharacterModel)Activator.CreateInstance(type)!, RunState = new RunState { CurrentActIndex = act } };
    }

    /// <summary>
    /// A creature of the player's, or an enemy's for null, whose visuals' body is the sprite returned.
    /// </summary>
    public static SpineSprite Combat(Player? player)
    {
        var body = new SpineSprite();
        new NCreature { Entity = new Creature { Player = player }, Visuals = new NCreatureVisuals { Body = body } }._Ready();
        return body;
    }

    public static SpineSprite RestSite(Player player)
    {
        var sprite = new SpineSprite();
        var character = new NRestSiteCharacter { Player = player };
        character.AddChild(sprite);
        character._Ready();
        return sprite;
    }

    /// <summary>
    /// A shop with the given number of merchant characters, siblings in player order, each drawing
    /// its player with the sprite returned at its index.
    /// </summary>
    public static List<SpineSprite> Shop(List<Player> players, int visuals)
    {
        var room = new NMerchantRoom(players);
        var sprites = new List<SpineSprite>();
        for (var i = 0; i < visuals; i++)
        {
            var character = new NMerchantCharacter();
            sprites.Add(new SpineSprite());
            character.AddChild(sprites[i]);
            room.AddChild(character);
            room.PlayerVisuals.Add(character);
        }

        room.PlayerVisuals.ForEach(character => character._Ready());
        room.AfterRoomIsLoaded();
        return sprites;
    }

    public static void Print(string scene, Player? player, SpineSprite sprite)
    {
        var who = player?.Character.GetType().Name ?? "enemy";
        var shows = sprite.SkeletonDataRes == null ? "its own art" : sprite.SkeletonDataRes.ResourcePath;
        var plays = sprite.Animation == null ? "no animation" : $"{sprite.Animation}{(sprite.Loop ? " looping" : "")} at {sprite.TrackTime:0.00}s";
        Console.WriteLine($"{scene}, {who}: {shows}, {plays}");
    }
}
