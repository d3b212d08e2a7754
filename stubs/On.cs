// Stand-in for the generated hook assemblies (On.*): each hooked method of the game's stand-in runs
// through every hook added to its event, the last added outermost, with orig the game's own body.
using System;
using Body = RoR2.CharacterBody;
using FlamethrowerState = EntityStates.Mage.Weapon.Flamethrower;
using JetpackOnState = EntityStates.Mage.JetpackOn;

namespace On
{
    internal static class HookChain
    {
        internal static void Run<T>(Action<Action<T>, T> hooks, T self, Action<T> orig)
        {
            Action<T> call = orig;
            foreach (Action<Action<T>, T> hook in hooks?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                Action<T> inner = call;
                call = target => hook(inner, target);
            }
            call(self);
        }
    }
}

namespace On.RoR2
{
    public static class CharacterBody
    {
        public static event Action<Action<Body>, Body> FixedUpdate;

        internal static void RunFixedUpdate(Body self, Action<Body> orig) => HookChain.Run(FixedUpdate, self, orig);
    }
}

namespace On.EntityStates.Mage
{
    public static class JetpackOn
    {
        public static event Action<Action<JetpackOnState>, JetpackOnState> OnEnter;
        public static event Action<Action<JetpackOnState>, JetpackOnState> OnExit;

        internal static void RunOnEnter(JetpackOnState self, Action<JetpackOnState> orig) => HookChain.Run(OnEnter, self, orig);

        internal static void RunOnExit(JetpackOnState self, Action<JetpackOnState> orig) => HookChain.Run(OnExit, self, orig);
    }
}

namespace On.EntityStates.Mage.Weapon
{
    public static class Flamethrower
    {
        public static event Action<Action<FlamethrowerState>, FlamethrowerState> OnEnter;
        public static event Action<Action<FlamethrowerState>, FlamethrowerState> OnExit;

        internal static void RunOnEnter(FlamethrowerState self, Action<FlamethrowerState> orig) => HookChain.Run(OnEnter, self, orig);

        internal static void RunOnExit(FlamethrowerState self, Action<FlamethrowerState> orig) => HookChain.Run(OnExit, self, orig);
    }
}
