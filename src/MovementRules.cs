/*
 * Gives steps run before and after the movement method a typed view of one shared dictionary.
 * NewData allocates the dictionary with a three-float array, and Reset refills it in place for
 * each call. MovementContext reads those keys, and X, Y and Speed write straight into the array,
 * so a change made by one step is seen by every later step and by the caller reading the array.
 * Before and After register the step with HookPipeline, wrapping each call in a new context over
 * the same dictionary.
 */
using System.Collections.Generic;

namespace LycansMods.Shared
{
    /// <summary>
    /// Vue typée du contexte de <c>CharacterMovementHandler.FixedUpdateNetwork</c>. Même
    /// discipline que <see cref="PlayerScaleRules"/> : les clés du dictionnaire partagé
    /// portent les valeurs.
    /// </summary>
    public sealed class MovementContext
    {
        /// <summary>
        /// The dictionary is held, not copied, so every write through this context lands in the
        /// caller's data.
        /// </summary>
        private readonly System.Collections.Generic.IDictionary<string, object> _data;

        internal MovementContext(System.Collections.Generic.IDictionary<string, object> data)
        {
            _data = data;
        }

        /// <summary>
        /// Cast on each access; a dictionary not made by NewData has no "values" key and throws
        /// KeyNotFoundException.
        /// </summary>
        private float[] Values => (float[])_data["values"];

        public PlayerController Player => (PlayerController)_data["player"];
        public CharacterMovementHandler Handler => (CharacterMovementHandler)_data["handler"];

        /// <summary>Axe d'entrée horizontal.</summary>
        public float X
        {
            get => Values[0];
            set => Values[0] = value;
        }

        /// <summary>Axe d'entrée vertical.</summary>
        public float Y
        {
            get => Values[1];
            set => Values[1] = value;
        }

        /// <summary>Vitesse de déplacement.</summary>
        public float Speed
        {
            get => Values[2];
            set => Values[2] = value;
        }

        /// <summary>
        /// Vrai si le joueur vient d'être téléporté.
        /// </summary>
        public bool Teleported => (bool)_data["teleported"];

        public bool Cancel
        {
            get => HookPipeline.IsCancelled(_data);
            // Written under the same "cancel" key that Reset clears and IsCancelled reads.
            set => _data["cancel"] = HookPipeline.Box(value);
        }
    }

    /// <summary>
    /// Portées qui s'exécutent autour de <c>CharacterMovementHandler.FixedUpdateNetwork</c>.
    /// </summary>
    public static class MovementRules
    {
        public const string Method = "CharacterMovementHandler.FixedUpdateNetwork";

        public static void Before(int priority, string owner,
            System.Action<MovementContext> step)
        {
            // The context is a thin wrapper, built anew for each invocation over the shared
            // dictionary.
            HookPipeline.Register(Method, priority, owner, HookPhase.Before,
                data => step(new MovementContext(data)));
        }

        public static void After(int priority, string owner,
            System.Action<MovementContext> step)
        {
            HookPipeline.Register(Method, priority, owner, HookPhase.After,
                data => step(new MovementContext(data)));
        }

        public static System.Collections.Generic.IDictionary<string, object> NewData()
        {
            // Only the array is created here; the other keys appear on the first Reset, so reading
            // Player or Teleported before it throws.
            return new System.Collections.Generic.Dictionary<string,
                object>
            {
                ["values"] = new float[3]
            };
        }

        public static void Reset(System.Collections.Generic.IDictionary<string, object> data,
            CharacterMovementHandler handler, PlayerController player,
            float x, float y, float speed, bool teleported)
        {
            data["handler"] = handler;
            data["player"] = player;
            data["teleported"] = HookPipeline.Box(teleported);
            // Cleared on each Reset, so a cancel set during one call does not carry into the next.
            data["cancel"] = HookPipeline.False;

            // The same array is refilled instead of replaced, so nothing is allocated per call.
            float[] values = (float[])data["values"];
            values[0] = x;
            values[1] = y;
            values[2] = speed;
        }
    }
}
