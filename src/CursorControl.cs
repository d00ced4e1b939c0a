using System;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Curseur partagé par les panneaux modaux des mods.
    ///
    /// <para>Un compteur de panneaux ouverts évite qu'un panneau écrase l'état d'un autre :
    /// on ne touche au curseur qu'au premier panneau ouvert, et l'état d'avant est restauré
    /// au dernier fermé.</para>
    ///
    /// <para>Partagé entre assemblages via AppDomain, sans dépendance dure.</para>
    /// </summary>
    public static class CursorControl
    {
        private const string CountKey = "lycans.mods.cursor.count";
        private const string PreviousKey = "lycans.mods.cursor.previous";
        /// <summary>
        /// The count is shared through the AppDomain, so every loaded copy of the library locks the
        /// AppDomain itself.
        /// </summary>
        private static readonly object Lock = AppDomain.CurrentDomain;

        /// <summary>Libère le curseur pour un panneau ; l'état d'avant est mémorisé au premier.</summary>
        public static void Request()
        {
            lock (Lock)
            {
                int count = Count;
                if (count == 0)
                {
                    // Stored as {visible, wasLocked}; a Confined lock state is saved as not locked
                    // and comes back as None.
                    AppDomain.CurrentDomain.SetData(PreviousKey, new[] { Cursor.visible, Cursor.lockState == CursorLockMode.Locked });
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                    Log.Info("[CursorControl] Curseur libéré (premier panneau ouvert).");
                }
                AppDomain.CurrentDomain.SetData(CountKey, count + 1);
            }
        }

        /// <summary>Referme un panneau ; l'état d'avant revient au dernier fermé.</summary>
        public static void Release()
        {
            lock (Lock)
            {
                // Clamped at zero, so an extra Release never drives the count negative, though it
                // can restore the cursor early.
                int count = Math.Max(0, Count - 1);
                AppDomain.CurrentDomain.SetData(CountKey, count);
                if (count == 0)
                {
                    // When no state was saved, the cursor is left as it is and only the log runs.
                    if (AppDomain.CurrentDomain.GetData(PreviousKey) is bool[] previous && previous.Length == 2)
                    {
                        Cursor.visible = previous[0];
                        Cursor.lockState = previous[1] ? CursorLockMode.Locked : CursorLockMode.None;
                    }
                    Log.Info("[CursorControl] Curseur restauré (dernier panneau fermé).");
                }
            }
        }

        /// <summary>Vrai tant qu'au moins un panneau demande le curseur.</summary>
        public static bool AnyPanelOpen
        {
            get { return Count > 0; }
        }

        private static int Count
        {
            // A missing or non-int value counts as zero open panels.
            get { return AppDomain.CurrentDomain.GetData(CountKey) is int count ? count : 0; }
        }
    }
}
