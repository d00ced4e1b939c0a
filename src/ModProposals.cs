/*
 * Connects mods to an optional council mod through delegates kept in AppDomain slots, so neither
 * side references the other. The council calls PublishImplementation once to store its submit,
 * vote, decide, close and list delegates. Any mod then calls Submit, Vote, HostDecide,
 * HostCloseVote or List, which fetch and invoke the stored delegate, and do nothing or return an
 * empty list when none is published. Mod and field names cross as FNV-1a ints, and proposal lists
 * cross as rows of boxed primitives and strings rebuilt into ProposalSlot on the reading side.
 */
using System;

namespace LycansMods.Shared
{
    /// <summary>
    /// Proposition de changement de variable d'un mod, soumise au conseil des joueurs.
    ///
    /// Un mod A NE DÉPEND JAMAIS du mod conseil : il appelle Submit sans condition. Si le
    /// conseil n'est pas chargé, la soumission est ignorée.
    /// </summary>
    public readonly struct ProposalSlot
    {
        public readonly int Index;
        public readonly ProposalStatus Status;
        public readonly string ModName;
        public readonly string FieldLabel;
        public readonly float OldValueRaw;
        public readonly float NewValueRaw;
        public readonly int AuthorPlayerId;
        public readonly int VotesFor;
        public readonly int VotesAgainst;

        public ProposalSlot(int index, ProposalStatus status, string modName, string fieldLabel,
            float oldValueRaw, float newValueRaw, int authorPlayerId, int votesFor, int votesAgainst)
        {
            Index = index;
            Status = status;
            ModName = modName;
            FieldLabel = fieldLabel;
            OldValueRaw = oldValueRaw;
            NewValueRaw = newValueRaw;
            AuthorPlayerId = authorPlayerId;
            VotesFor = votesFor;
            VotesAgainst = votesAgainst;
        }
    }

    public static class ModProposals
    {
        /// <summary>
        /// Identifiant réservé du champ qui active/désactive un mod.
        /// </summary>
        public const string EnabledField = "Activé";

        private const string SubmitKey = "lycans.mods.proposals.submit";
        private const string VoteKey = "lycans.mods.proposals.vote";
        private const string DecideKey = "lycans.mods.proposals.decide";
        private const string CloseKey = "lycans.mods.proposals.close";
        private const string ListKey = "lycans.mods.proposals.list";

        /// <summary>Publie l'implémentation du mod conseil.</summary>
        public static void PublishImplementation(
            Action<int, int, float, float> submit,
            Action<int, bool> vote,
            Action<int, bool> hostDecide,
            Action<int> hostCloseVote,
            Func<System.Collections.Generic.IReadOnlyList<ProposalSlot>> list)
        {
            AppDomain.CurrentDomain.SetData(SubmitKey, submit);
            AppDomain.CurrentDomain.SetData(VoteKey, vote);
            AppDomain.CurrentDomain.SetData(DecideKey, hostDecide);
            AppDomain.CurrentDomain.SetData(CloseKey, hostCloseVote);
            // The published list delegate is wrapped into rows whose column order, Index through
            // VotesAgainst, must match the unboxing order in List.
            AppDomain.CurrentDomain.SetData(ListKey, new Func<object[][]>(() =>
            {
                System.Collections.Generic.IReadOnlyList<ProposalSlot> slots = list();
                var rows = new object[slots.Count][];
                for (int i = 0; i < slots.Count; i++)
                {
                    ProposalSlot s = slots[i];
                    // Status goes in as an int, and List casts it back through int before turning
                    // it into ProposalStatus.
                    rows[i] = new object[] { s.Index, (int)s.Status, s.ModName, s.FieldLabel,
                        s.OldValueRaw, s.NewValueRaw, s.AuthorPlayerId, s.VotesFor, s.VotesAgainst };
                }
                return rows;
            }));
        }

        /// <summary>
        /// PublishImplementation always stores a non-null wrapper in this slot, so this is true
        /// from the first publish on, whatever list delegate was passed.
        /// </summary>
        public static bool IsAvailable => AppDomain.CurrentDomain.GetData(ListKey) != null;

        /// <summary>
        /// Soumet un changement au conseil. Identifiants de mod/champ : hash FNV-1a 32 bits,
        /// calculable côté mod A sans référence au mod conseil.
        /// </summary>
        public static void Submit(string modName, string fieldLabel, float oldValueRaw, float newValueRaw)
        {
            // The pattern match fails both on an empty slot and on a delegate of another
            // signature; either way the submission is logged and dropped.
            if (AppDomain.CurrentDomain.GetData(SubmitKey) is Action<int, int, float, float> submit)
            {
                submit(Hash(modName), Hash(fieldLabel), oldValueRaw, newValueRaw);
                return;
            }
            Log.Info("[ModProposals] Submit ignoré : mod_council non chargé.");
        }

        public static void Vote(int slotIndex, bool voteFor)
        {
            // With no published vote delegate the call does nothing and logs nothing.
            if (AppDomain.CurrentDomain.GetData(VoteKey) is Action<int, bool> vote)
            {
                vote(slotIndex, voteFor);
            }
        }

        public static void HostDecide(int slotIndex, bool approve)
        {
            if (AppDomain.CurrentDomain.GetData(DecideKey) is Action<int, bool> decide)
            {
                decide(slotIndex, approve);
            }
        }

        public static void HostCloseVote(int slotIndex)
        {
            if (AppDomain.CurrentDomain.GetData(CloseKey) is Action<int> close)
            {
                close(slotIndex);
            }
        }

        public static System.Collections.Generic.IReadOnlyList<ProposalSlot> List()
        {
            // Without a published implementation this returns an empty array rather than null.
            if (!(AppDomain.CurrentDomain.GetData(ListKey) is Func<object[][]> list))
            {
                return Array.Empty<ProposalSlot>();
            }
            object[][] rows = list();
            var result = new ProposalSlot[rows.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                object[] r = rows[i];
                // Unboxing needs exact types: a column boxed as double instead of float, or an
                // enum instead of int, throws InvalidCastException; the wrapper above boxes the
                // right ones.
                result[i] = new ProposalSlot((int)r[0], (ProposalStatus)(int)r[1], (string)r[2], (string)r[3],
                    (float)r[4], (float)r[5], (int)r[6], (int)r[7], (int)r[8]);
            }
            return result;
        }

        /// <summary>Hash FNV-1a 32 bits — identifiant commun côté mod A et mod B sans dépendance.</summary>
        public static int Hash(string value)
        {
            unchecked
            {
                // Standard FNV-1a offset basis; each UTF-16 char is XORed in and multiplied by the
                // FNV prime, and unchecked lets the product wrap.
                uint hash = 2166136261;
                foreach (char c in value)
                {
                    hash ^= c;
                    hash *= 16777619;
                }
                // Reinterprets the bits as signed: a hash above int.MaxValue comes out negative,
                // and the empty string gives -2128831035.
                return (int)hash;
            }
        }
    }
}
