using System;

namespace LycansMods.Shared
{
    /// <summary>
    /// Autorisation centrale du Grimoire hors salle d'attente.
    ///
    /// Les modules déclarent chacun leurs décors éditables, mais l'ouverture
    /// du Grimoire reste bloquée tant que ce drapeau n'est pas actif.
    /// </summary>
    public static class GrimoireEditMode
    {
        private const string Key = "lycans.grimoire.in-game-editing";

        public static bool Enabled
        {
            get
            {
                var value = AppDomain.CurrentDomain.GetData(Key);
                // Only a stored bool true counts; an unset key or a value of any other type reads
                // as false.
                return value is bool && (bool)value;
            }
            set
            {
                AppDomain.CurrentDomain.SetData(Key, value);
            }
        }
    }
}
