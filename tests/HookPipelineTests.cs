/*
 * Checks how `HookPipeline` runs the steps registered for a method name. Before-steps run in
 * rising priority until one sets the cancel flag in the shared data. Two steps with the same
 * priority on the same method, even in different phases, are both disabled and reported in one
 * conflict message.
 */
using System.Collections.Generic;
using LycansMods.Shared;
using Xunit;

namespace Tests
{
    public class HookPipelineTests : Harness
    {
        [Fact]
        public void StepsRunByRisingPriorityUntilOneCancelsAndClashesAreDisabled()
        {
            var ran = new List<string>();
            // This step cancels by writing `HookPipeline.True` under `CancelKey` in the data
            // shared by all steps, so step c (30) never runs.
            HookPipeline.Register("M", 20, "b", HookPhase.Before, d => { ran.Add("b"); d[HookPipeline.CancelKey] = HookPipeline.True; });
            HookPipeline.Register("M", 10, "a", HookPhase.Before, d => ran.Add("a"));
            HookPipeline.Register("M", 30, "c", HookPhase.Before, d => ran.Add("c"));
            // x and y share priority 5 on method "M", so both are disabled even though x is a
            // before-step and y an after-step.
            HookPipeline.Register("M", 5, "x", HookPhase.Before, d => ran.Add("x"));
            HookPipeline.Register("M", 5, "y", HookPhase.After, d => ran.Add("y"));

            // The data starts with the cancel flag explicitly false.
            var data = new Dictionary<string, object> { { HookPipeline.CancelKey, HookPipeline.False } };
            // `RunBefore` returns true here, after step b has cancelled.
            Assert.True(HookPipeline.RunBefore("M", data));
            HookPipeline.RunAfter("M", data);

            // Only a (10) and b (20) ran. The disabled x was skipped, and `RunAfter` ran nothing
            // because y is disabled too.
            Assert.Equal(new[] { "a", "b" }, ran);
            Assert.Single(HookPipeline.ConflictMessages);
            Assert.Contains("« y »", HookPipeline.ConflictMessages[0]);
            Assert.Contains("« x »", HookPipeline.ConflictMessages[0]);
        }
    }
}
