using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Rôles étendus : rôles supplémentaires au-delà des rôles du jeu, stockés par index de joueur.
    ///
    /// Le pont passe par l'AppDomain : l'implémentation publie get/set (Func/Action &lt;int,int&gt;) et le
    /// nombre de sièges ; les mods y inscrivent l'affichage de leurs rôles et leurs rôles secondaires.
    /// </summary>
    public static class ExtendedRoles
    {
        private const string GetKey = "lycans.mods.roles.get";
        private const string SetKey = "lycans.mods.roles.set";   // Action<int,int>
        private const string SlotCountKey = "lycans.mods.roles.slotcount"; // int
        private const string DisplayKey = "lycans.mods.roles.display"; // Dictionary<int,object[]>(trad,color,wolfSide,matesFn,suffixFn)

        private static bool IsDebugPanelRole(ExtendedRole role)
        {
            // Snake is the only role hidden from the debug panel; it is still registered and
            // displayable.
            return role != ExtendedRole.Snake;
        }

        /// <summary>Implémentation : publie get/set, stockés adaptés en Func/Action &lt;int,int&gt;, et le
        /// nombre de sièges.</summary>
        public static void PublishImplementation(Func<int, ExtendedRole> get, Action<int, ExtendedRole> set, int slotCount)
        {
            // Stored as int delegates so that mods built against another copy of the ExtendedRole
            // enum can still call them.
            AppDomain.CurrentDomain.SetData(GetKey, new Func<int, int>(index => (int)get(index)));
            AppDomain.CurrentDomain.SetData(SetKey, new Action<int, int>((index, role) => set(index, (ExtendedRole)role)));
            AppDomain.CurrentDomain.SetData(SlotCountKey, slotCount);
        }

        /// <summary>Une implémentation est-elle publiée ?</summary>
        public static bool IsAvailable
        {
            // Checks only the get slot; Set relies on its own null check.
            get { return AppDomain.CurrentDomain.GetData(GetKey) != null; }
        }

        /// <summary>Sièges réservés aux rôles étendus (0 si indisponible).</summary>
        public static int SlotCount
        {
            // An is-int check guards against an unset slot or another type; unpublished gives 0.
            get { return AppDomain.CurrentDomain.GetData(SlotCountKey) is int ? (int)AppDomain.CurrentDomain.GetData(SlotCountKey) : 0; }
        }

        /// <summary>Rôle étendu d'un index (None si indisponible).</summary>
        public static ExtendedRole Get(int playerIndex)
        {
            Func<int, int> get = AppDomain.CurrentDomain.GetData(GetKey) as Func<int, int>;
            // The integer is cast back to the enum with no range check, so values unknown to this
            // enum pass through.
            return get == null ? ExtendedRole.None : (ExtendedRole)get(playerIndex);
        }

        public static ExtendedRole Get(PlayerController player)
        {
            return player == null ? ExtendedRole.None : Get(player.Index);
        }

        /// <summary>
        /// Annuaire des affichages de rôles étendus : clé de traduction, couleur, camp (wolfTeam = le
        /// rôle est des Loups), showMates et suffix optionnels.
        /// </summary>
        public static void RegisterDisplay(ExtendedRole role, string translationKey, Color color, bool wolfTeam,
                                           Func<bool> showMates = null, Func<string> suffix = null)
        {
            // Slot order is translationKey, color, wolfTeam, showMates, suffix; TryGetDisplay
            // casts by position, so a re-registration must keep the types.
            Displays()[(int)role] = new object[] { translationKey, color, wolfTeam, showMates, suffix };
        }

        /// <summary>Affichage d'un rôle étendu, s'il est enregistré.</summary>
        public static bool TryGetDisplay(ExtendedRole role, out string translationKey, out Color color,
                                         out bool wolfTeam, out Func<bool> showMates, out Func<string> suffix)
        {
            object[] e;
            if (Displays().TryGetValue((int)role, out e))
            {
                translationKey = (string)e[0];
                // Color is a struct stored boxed; unboxing it needs the exact Color type.
                color = (Color)e[1];
                wolfTeam = (bool)e[2];
                showMates = (Func<bool>)e[3];
                suffix = (Func<string>)e[4];
                return true;
            }
            translationKey = null;
            color = Color.white;
            wolfTeam = false;
            showMates = null;
            suffix = null;
            return false;
        }

        /// <summary>Rôles étendus enregistrés, dans l'ordre d'id, hors rôles exclus du panneau de debug.</summary>
        public static System.Collections.Generic.IReadOnlyList<ExtendedRole> RegisteredRoles()
        {
            // Sorting by the numeric id gives a stable order whatever the registration order was.
            return Displays().Keys.OrderBy(i => i).Select(i => (ExtendedRole)i).Where(IsDebugPanelRole).ToArray();
        }

        /// <summary>Le joueur joue-t-il dans le camp Loup ? (loup du jeu, ou rôle étendu du camp Loup)</summary>
        public static bool IsWolfTeam(PlayerController player)
        {
            if (player == null) return false;
            // A native wolf counts as Wolf without any display lookup; an extended role counts
            // only if its display is registered with wolfTeam true.
            if (player.Role == PlayerController.PlayerRole.Wolf) return true;
            string trad; Color color; bool wolf; Func<bool> mates; Func<string> suffix;
            return TryGetDisplay(Get(player), out trad, out color, out wolf, out mates, out suffix) && wolf;
        }

        private static Dictionary<int, object[]> Displays()
        {
            Dictionary<int, object[]> d = AppDomain.CurrentDomain.GetData(DisplayKey) as Dictionary<int, object[]>;
            if (d != null) return d;
            d = new Dictionary<int, object[]>();
            AppDomain.CurrentDomain.SetData(DisplayKey, d);
            return d;
        }

        /// <summary>Camp d'un rôle SECONDAIRE.</summary>
        public enum SecondaryCamp { Village, Wolves, All }

        private const string SecondaryGetKey = "lycans.mods.roles.secondary.get";
        private const string SecondarySetKey = "lycans.mods.roles.secondary.set";
        private const string SecondaryDefsKey = "lycans.mods.roles.secondary.defs";   // Dictionary<int,object[2]> {camp, enabledFn}

        /// <summary>Les rôles SECONDAIRES ont un registre distinct du rôle principal.</summary>
        public static void RegisterSecondary(ExtendedRole role, SecondaryCamp camp, Func<bool> enabled)
        {
            // The camp is stored as an int for the same cross-assembly reason as the roles.
            SecondaryDefinitions()[(int)role] = new object[] { (int)camp, enabled };
        }

        public static Dictionary<int, object[]> SecondaryDefinitions()
        {
            Dictionary<int, object[]> d = AppDomain.CurrentDomain.GetData(SecondaryDefsKey) as Dictionary<int, object[]>;
            if (d != null) return d;
            d = new Dictionary<int, object[]>();
            AppDomain.CurrentDomain.SetData(SecondaryDefsKey, d);
            return d;
        }

        /// <summary>Rôles secondaires enregistrés, dans l'ordre d'id.</summary>
        public static System.Collections.Generic.IReadOnlyList<ExtendedRole> RegisteredSecondaryRoles()
        {
            return SecondaryDefinitions().Keys.OrderBy(i => i).Select(i => (ExtendedRole)i).ToArray();
        }

        /// <summary>Implémentation des rôles secondaires (get/set par index de joueur).</summary>
        public static void PublishSecondary(Func<int, int> get, Action<int, int> set)
        {
            AppDomain.CurrentDomain.SetData(SecondaryGetKey, get);
            AppDomain.CurrentDomain.SetData(SecondarySetKey, set);
        }

        /// <summary>Rôle secondaire d'un joueur (Villager = aucun / non publié).</summary>
        public static ExtendedRole GetSecondary(PlayerController player)
        {
            // Villager stands for "no secondary role", so a secondary role equal to Villager
            // cannot be told apart from none.
            if (player == null) return ExtendedRole.Villager;
            var get = AppDomain.CurrentDomain.GetData(SecondaryGetKey) as Func<int, int>;
            return get == null ? ExtendedRole.Villager : (ExtendedRole)get(player.Index);
        }

        /// <summary>Le joueur joue-t-il ce rôle (principal OU secondaire) ?</summary>
        public static bool Has(PlayerController player, ExtendedRole role)
        {
            // True when either the main or the secondary role matches; with role == Villager this
            // is true for any player without a secondary role.
            return player != null && (Get(player) == role || GetSecondary(player) == role);
        }

        public static void SetSecondary(int playerIndex, ExtendedRole role)
        {
            Action<int, int> set = AppDomain.CurrentDomain.GetData(SecondarySetKey) as Action<int, int>;
            // Silent when unpublished, unlike Set, which logs a warning.
            if (set != null) set(playerIndex, (int)role);
        }

        /// <summary>Attribue un rôle étendu à un index de joueur.</summary>
        public static void Set(int playerIndex, ExtendedRole role)
        {
            Action<int, int> set = AppDomain.CurrentDomain.GetData(SetKey) as Action<int, int>;
            if (set != null)
                set(playerIndex, (int)role);
            else
                Log.Warning("[ExtendedRoles] Set ignoré : mod_roles non chargé.");
        }
    }
}
