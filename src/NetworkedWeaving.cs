using System;
using System.Reflection.Emit;
using LycansMods.Shared;

namespace LycansMods.Shared
{
    /// <summary>
    /// Lit/écrit un champ <c>[Networked]</c> à partir d'un pointeur vers ses mots réseau.
    /// </summary>
    public static unsafe class NetworkedWeaving
    {
        public static unsafe bool GetBool(int* ptr, int word)
        {
            return *CheckedPtr(ptr, word) != 0;
        }

        public static unsafe void SetBool(int* ptr, int word, bool value)
        {
            *CheckedPtr(ptr, word) = value ? 1 : 0;
        }

        public static unsafe int GetInt(int* ptr, int word)
        {
            return *CheckedPtr(ptr, word);
        }

        public static unsafe void SetInt(int* ptr, int word, int value)
        {
            *CheckedPtr(ptr, word) = value;
        }

        public static unsafe float GetFloat(int* ptr, int word)
        {
            // The word's bits are read as a float, not converted from an int.
            return *(float*)CheckedPtr(ptr, word);
        }

        public static unsafe void SetFloat(int* ptr, int word, float value)
        {
            *(float*)CheckedPtr(ptr, word) = value;
        }

        /// <summary>
        /// Les champs <c>Networked</c> ne sont valides qu'<b>après Spawned()</b> : un accès
        /// plus tôt est une erreur explicite.
        /// </summary>
        private static unsafe int* CheckedPtr(int* ptr, int word)
        {
            if (ptr == null)
            {
                throw new InvalidOperationException(
                    "Champ réseau lu avant Spawned() : les propriétés [Networked] " +
                    "ne sont valides qu'une fois l'objet spawn.");
            }
            return ptr + word;
        }
    }
}
