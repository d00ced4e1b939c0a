/*
 * Lets mods scale a player by registering Before steps under PlayerController.Scale that multiply
 * into one shared float array. Slot 0 holds the overall factor, slot 1 an instant flag read as
 * true above 0.5, and slots 2 to 4 the x, y and z coefficients. Run resets the slots to neutral
 * values, runs every registered step through HookPipeline, then reads the results. Because the
 * steps only multiply, the final product does not depend on their order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Portées qui s'exécutent sur <c>PlayerController.Scale</c> : chacune multiplie le
    /// facteur global ou les coefficients par axe, cumulés entre toutes les portées.
    /// </summary>
    public static class PlayerScaleRules
    {
        public const string Method = "PlayerController.Scale";

        /// <summary>
        /// Multiplicateur scalaire. Avec <paramref name="instantShrink"/>, tout facteur
        /// différent de 1 demande un changement instantané.
        /// </summary>
        public static void Factor(int priority, string owner, System.Func<PlayerController,
            float> factor, bool instantShrink = false)
        {
            // Two factors of 0.5 and 1.2 give 0.5 × 1.2 = 0.6 in slot 0.
            HookPipeline.Register(Method, priority, owner, HookPhase.Before,
                data =>
                {
                    float[] values = (float[])data["values"];
                    float multiplier = factor((PlayerController)data["player"]);
                    values[0] *= multiplier;
                    // Approximately allows float noise around 1; any other multiplier sets the
                    // flag, and nothing in a run clears it again.
                    if (instantShrink && !UnityEngine.Mathf.Approximately(multiplier, 1f))
                    {
                        values[1] = 1f;
                    }
                });
        }

        /// <summary>
        /// Un coefficient par axe, cumulé sur les trois.
        /// </summary>
        public static void Axes(int priority, string owner,
            System.Func<PlayerController, UnityEngine.Vector3> axes)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.Before, data =>
            {
                float[] values = (float[])data["values"];
                // Arrays shorter than five skip the per-axis step entirely; NewData makes five.
                if (values.Length < 5)
                {
                    return;
                }
                UnityEngine.Vector3 coefficients = axes((PlayerController)data["player"]);
                values[2] *= coefficients.x;
                values[3] *= coefficients.y;
                values[4] *= coefficients.z;
            });
        }

        public static System.Collections.Generic.IDictionary<string, object> NewData()
        {
            return new System.Collections.Generic.Dictionary<string, object>
            {
                ["values"] = new float[5]
            };
        }

        public static float Run(System.Collections.Generic.IDictionary<string, object> data,
            PlayerController player, out bool instant)
        {
            UnityEngine.Vector3 axes;
            // Same run, with the per-axis result dropped.
            return Run(data, player, out instant, out axes);
        }

        public static float Run(System.Collections.Generic.IDictionary<string, object> data,
            PlayerController player, out bool instant, out UnityEngine.Vector3 axes)
        {
            data["player"] = player;
            data["cancel"] = HookPipeline.False;

            float[] values = (float[])data["values"];
            // Neutral start: with no steps registered, Run returns 1 with instant false and axes
            // (1, 1, 1).
            values[0] = 1f;
            values[1] = 0f;
            for (int i = 2; i < values.Length; i++)
            {
                values[i] = 1f;
            }
            HookPipeline.RunBefore(Method, data);

            // The flag is stored as a float 0 or 1, so 0.5 separates the two.
            instant = values[1] > 0.5f;
            // An array shorter than five yields unit axes instead of reading past its end.
            axes = values.Length >= 5
                ? new UnityEngine.Vector3(values[2], values[3], values[4])
                : UnityEngine.Vector3.one;
            return values[0];
        }
    }
}
