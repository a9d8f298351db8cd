// Stand-in for the hook events that the game's hook assembly (MMHOOK, behind On.RoR2.*) gives
// RoR2.ChestRevealer: each hook gets the next one inward as orig, the last hook added outermost
// and the game's own method innermost. Not the hook assembly.
using System.Collections.Generic;

namespace On.RoR2
{
    public static class ChestRevealer
    {
        public delegate void orig_FixedUpdate(global::RoR2.ChestRevealer self);

        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::RoR2.ChestRevealer self);

        public delegate void orig_StaticFixedUpdate();

        public delegate void hook_StaticFixedUpdate(orig_StaticFixedUpdate orig);

        internal static readonly List<hook_FixedUpdate> fixedUpdateHooks = new List<hook_FixedUpdate>();
        internal static readonly List<hook_StaticFixedUpdate> staticFixedUpdateHooks = new List<hook_StaticFixedUpdate>();

        public static event hook_FixedUpdate FixedUpdate
        {
            add { fixedUpdateHooks.Add(value); }
            remove { fixedUpdateHooks.Remove(value); }
        }

        public static event hook_StaticFixedUpdate StaticFixedUpdate
        {
            add { staticFixedUpdateHooks.Add(value); }
            remove { staticFixedUpdateHooks.Remove(value); }
        }

        internal static orig_FixedUpdate chain(orig_FixedUpdate original)
        {
            foreach (hook_FixedUpdate hook in fixedUpdateHooks)
            {
                orig_FixedUpdate inner = original;
                original = self => hook(inner, self);
            }

            return original;
        }

        internal static orig_StaticFixedUpdate chain(orig_StaticFixedUpdate original)
        {
            foreach (hook_StaticFixedUpdate hook in staticFixedUpdateHooks)
            {
                orig_StaticFixedUpdate inner = original;
                original = () => hook(inner);
            }

            return original;
        }
    }
}
