using System;
using System.Collections.Generic;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Une portée commune pour les sources de bruit : chaque bruit émis a une
    /// position, un rayon et une échéance ; des zones de silence peuvent être
    /// publiées.
    /// </summary>
    public static class SoundFieldHooks
    {
        // List<(Vector3 Position, float Radius, float Until)>: a tuple of types that every copy of
        // this library shares, so each copy reads the same list. A struct, so List.Remove matches
        // by value and takes out the first entry with the same position, radius and expiry time.
        private const string NoiseKey = "lycans.sound.noises";
        private const string SilenceKey = "lycans.sound.silence";

        public static void EmitNoise(Vector3 position, float radius, float until)
        {
            // Until is an absolute time compared with the now passed to IsNoiseNear, so both must
            // use the same clock.
            Noises().Add((position, radius, until));
        }

        /// <summary>La source du bruit audible à ce point (la plus proche), ou false.</summary>
        public static bool IsNoiseNear(Vector3 position, float now, out Vector3 source)
        {
            source = default(Vector3);
            var nearest = float.MaxValue;
            // Loops over a copy so expired noises can be removed from the shared list during the
            // loop.
            foreach (var noise in Noises().ToArray())
            {
                // Expired noises are pruned only here, when a query runs. A noise stays audible at
                // exactly now == Until.
                if (now > noise.Until)
                {
                    Noises().Remove(noise);
                    continue;
                }

                var distance = Vector3.Distance(position, noise.Position);
                // Inclusive radius: a listener exactly at the radius hears it. The closest source
                // wins.
                if (distance <= noise.Radius && distance < nearest)
                {
                    nearest = distance;
                    source = noise.Position;
                }
            }
            // The sentinel value stays unchanged only when no noise was in range.
            return nearest < float.MaxValue;
        }

        public static void PublishSilence(Func<Vector3, bool> inside)
        {
            AppDomain.CurrentDomain.SetData(SilenceKey, inside);
        }

        public static bool IsSilent(Vector3 position)
        {
            var inside = AppDomain.CurrentDomain.GetData(SilenceKey) as Func<Vector3, bool>;
            // With no published function, no position is silent.
            return inside != null && inside(position);
        }

        private static List<(Vector3 Position, float Radius, float Until)> Noises()
        {
            var noises = AppDomain.CurrentDomain.GetData(NoiseKey) as List<(Vector3 Position, float Radius, float Until)>;
            if (noises != null)
            {
                return noises;
            }

            noises = new List<(Vector3 Position, float Radius, float Until)>();
            AppDomain.CurrentDomain.SetData(NoiseKey, noises);
            return noises;
        }
    }
}
