// Stand-in for the pack's core mod (mod_core), written for this project: only the part that the
// plug-in relies on. It runs the shared pipelines around PlayerController.Interact and
// PlayerController.CheckPlayerRayCast; nothing else of the core mod is replaced.
using System.Collections.Generic;
using BepInEx;
using LycansMods.Shared;

namespace LycansMods.Core
{
    [BepInPlugin("lycans.core", "Lycans Core (stand-in)", "0.0.0")]
    public class CorePlugin : BaseUnityPlugin
    {
        /// <summary>One data set for every raycast, refilled by Reset on each call.</summary>
        private static readonly IDictionary<string, object> TargetData = PlayerTargetRules.NewData();

        private void Awake()
        {
            // Before steps, the game's own action unless one set Handled, then After steps.
            On.PlayerController.Interact += (orig, self, isPrimary) =>
            {
                IDictionary<string, object> data = InteractRules.NewData(self, isPrimary);
                if (!HookPipeline.RunBefore(InteractRules.Method, data)) orig(self, isPrimary);
                HookPipeline.RunAfter(InteractRules.Method, data);
            };

            // Before steps adjust the range; within it, the game's own answer is the first offer and
            // After steps may offer the target too.
            On.PlayerController.CheckPlayerRayCast += (orig, self, target, distance) =>
            {
                PlayerTargetRules.Reset(TargetData, self, target, distance);
                if (HookPipeline.RunBefore(PlayerTargetRules.Method, TargetData)) return false;
                float[] values = (float[])TargetData["values"];
                if (!(values[0] < values[1])) return false;
                TargetData["offered"] = HookPipeline.Box(orig(self, target, distance));
                HookPipeline.RunAfter(PlayerTargetRules.Method, TargetData);
                return (bool)TargetData["offered"];
            };
            Logger.LogInfo("Pipelines Interact et CheckPlayerRayCast branchés.");
        }
    }
}
