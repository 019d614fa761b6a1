// Stand-in for the game's own assembly, which can't be had here: not the game, only the members that
// the mods and example/ call. Every method that a mod hooks is declared on the hooked class and kept
// from inlining, so that a Harmony patch on it runs.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Godot;

namespace MegaCrit.Sts2.Core.Bindings.MegaSpine
{
    /// <summary>
    /// Wraps a SpineSprite node.
    /// </summary>
    public class MegaSprite
    {
        private readonly SpineSprite _sprite;

        public MegaSprite(Variant node) => _sprite = (SpineSprite)node.AsGodotObject();

        public Variant SetSkeletonDataRes(MegaSkeletonDataResource data)
        {
            _sprite.SetSkeletonDataRes(data.Resource);
            return default;
        }

        public MegaSkeleton GetSkeleton() => _sprite.Animations == null ? null : new MegaSkeleton();

        public MegaAnimationState GetAnimationState() => new(_sprite);

        public bool HasAnimation(string name) => _sprite.HasAnimation(name);
    }

    public class MegaSkeletonDataResource(Variant resource)
    {
        internal Resource Resource { get; } = resource.AsGodotObject() as Resource;
    }

    public class MegaSkeleton
    {
        public void SetSlotsToSetupPose()
        {
        }
    }

    public class MegaAnimationState(SpineSprite sprite)
    {
        /// <summary>
        /// Null when the skeleton has no animation of that name.
        /// </summary>
        public MegaTrackEntry SetAnimation(string name, bool loop)
        {
            if (!sprite.HasAnimation(name))
            {
                return null;
            }

            sprite.Animation = name;
            sprite.Loop = loop;
            sprite.TrackTime = 0f;
            return new MegaTrackEntry(sprite);
        }

        public void Update(float delta)
        {
            if (sprite.Animation != null)
            {
                sprite.TrackTime += delta;
            }
        }

        /// <summary>
        /// Apply changes nothing in this stub, whereas Spine's AnimationState.apply poses the
        /// skeleton from its current tracks; here only the sprite's fields record what plays.
        /// </summary>
        public void Apply(MegaSkeleton skeleton)
        {
        }
    }

    public class MegaTrackEntry(SpineSprite sprite)
    {
        public void SetMixDuration(float mixDuration) => sprite.MixDuration = mixDuration;

        public void SetTrackTime(float trackTime) => sprite.TrackTime = trackTime;

        public float GetAnimationEnd() => sprite.Animations[sprite.Animation];
    }
}

namespace MegaCrit.Sts2.Core.Logging
{
    public static class Log
    {
        public static void Debug(string text) => Console.WriteLine(text);
    }
}

namespace MegaCrit.Sts2.Core.Modding
{
    /// <summary>
    /// Names the static method that the game calls when it loads the mod.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModInitializerAttribute(string methodName) : Attribute
    {
        public string MethodName { get; } = methodName;
    }
}

namespace MegaCrit.Sts2.Core.Models
{
    public abstract class CharacterModel
    {
    }
}

namespace MegaCrit.Sts2.Core.Models.Characters
{
    public class Ironclad : CharacterModel
    {
    }

    public class Silent : CharacterModel
    {
    }

    public class Defect : CharacterModel
    {
    }

    public class Necrobinder : CharacterModel
    {
    }

    public class Regent : CharacterModel
    {
    }
}

namespace MegaCrit.Sts2.Core.Runs
{
    public class RunState
    {
        public int CurrentActIndex { get; set; }
    }
}

namespace MegaCrit.Sts2.Core.Entities.Players
{
    public class Player
    {
        public Models.CharacterModel Character { get; set; }

        public Runs.RunState RunState { get; set; }
    }
}

namespace MegaCrit.Sts2.Core.Entities.Creatures
{
    /// <summary>
    /// A hero's creature has its player; an enemy's has none.
    /// </summary>
    public class Creature
    {
        public Players.Player Player { get; set; }
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Combat
{
    public class NCreature : Node2D
    {
        public Entities.Creatures.Creature Entity { get; set; }

        public NCreatureVisuals Visuals { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void _Ready()
        {
        }
    }

    public class NCreatureVisuals : Node2D
    {
        public Node2D Body { get; set; }

        public bool HasSpineAnimation => Body?.GetClass() == "SpineSprite";

        public Bindings.MegaSpine.MegaSprite SpineBody => HasSpineAnimation ? new(Body) : null;
    }
}

namespace MegaCrit.Sts2.Core.Nodes.RestSite
{
    public class NRestSiteCharacter : Node2D
    {
        public Entities.Players.Player Player { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void _Ready()
        {
        }
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Screens.Shops
{
    public class NMerchantCharacter : Node2D
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void _Ready()
        {
        }
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Rooms
{
    /// <summary>
    /// The shop: visual i draws player i.
    /// </summary>
    public class NMerchantRoom : Node
    {
        private readonly List<Entities.Players.Player> _players;

        public NMerchantRoom(List<Entities.Players.Player> players)
        {
            _players = players;
            Instance = this;
        }

        public static NMerchantRoom Instance { get; private set; }

        public List<Node2D> PlayerVisuals { get; } = new();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AfterRoomIsLoaded()
        {
        }
    }
}
