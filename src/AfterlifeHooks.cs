/*
 * Collects Afterlife pages and sections from any mod in shared AppDomain lists and forwards
 * currency calls to delegates set by Publish. Each page or section is a Hashtable with the keys
 * id, fr, en, build and refresh; sections also have order. Duplicate ids are not checked. Points,
 * TrySpend, Award and Selected fetch their delegate on every call, so they work as soon as Publish
 * runs. Until then they return 0, false, nothing or null.
 */
using System;
using System.Collections;
using UnityEngine;

namespace LycansMods.Shared
{
    /// <summary>
    /// Pages et sections de l'Afterlife, ajoutées par chaque mod, et accès à
    /// la devise publiée par le mod qui la tient.
    /// </summary>
    public static class AfterlifeHooks
    {
        private const string PagesKey = "lycans.afterlife.pages";
        private const string SectionsKey = "lycans.afterlife.sections";
        private const string PointsKey = "lycans.afterlife.points";
        private const string SpendKey = "lycans.afterlife.spend";
        private const string AwardKey = "lycans.afterlife.award";
        private const string SelectedKey = "lycans.afterlife.selected";

        public static void AddPage(string id, string fr, string en,
            Action<Transform> build, Action refresh = null)
        {
            Pages().Add(new Hashtable {
                { "id", id }, { "fr", fr }, { "en", en },
                { "build", build }, { "refresh", refresh }
            });
        }

        /// <summary>
        /// Une section de l'écran ; <paramref name="order"/> les range.
        /// </summary>
        public static void AddSection(string id, string fr, string en,
            Action<Transform> build, Action refresh = null, int order = 100)
        {
            // Sections are appended in call order; order is only stored, and defaults to 100.
            Sections().Add(new Hashtable {
                { "id", id }, { "fr", fr }, { "en", en },
                { "build", build }, { "refresh", refresh }, { "order", order }
            });
        }

        public static ArrayList Sections() { return List(SectionsKey); }
        public static ArrayList Pages() { return List(PagesKey); }
        /// <summary>
        /// Creates and stores the list on first use, so registering before anything reads it works.
        /// </summary>
        private static ArrayList List(string key)
        {
            ArrayList list = AppDomain.CurrentDomain.GetData(key) as ArrayList;
            if (list == null) { list = new ArrayList(); AppDomain.CurrentDomain.SetData(key, list); }
            return list;
        }

        public static int Points(PlayerController player)
        {
            // A null player skips the lookup and yields 0, the same value as an unpublished
            // currency.
            Func<PlayerController, int> get = player != null
                ? AppDomain.CurrentDomain.GetData(PointsKey) as Func<PlayerController, int> : null;
            return get != null ? get(player) : 0;
        }

        public static bool TrySpend(PlayerController player, int cost)
        {
            if (player != null)
            {
                Func<PlayerController, int, bool> spend =
                    AppDomain.CurrentDomain.GetData(SpendKey) as Func<PlayerController, int, bool>;
                // False both when the spend fails and when no spender is published, so callers
                // cannot tell these apart.
                if (spend != null) return spend(player, cost);
            }
            return false;
        }

        public static void Award(PlayerController player, int points)
        {
            if (player != null)
            {
                Action<PlayerController, int> award =
                    AppDomain.CurrentDomain.GetData(AwardKey) as Action<PlayerController, int>;
                // Points awarded to a null player, or with no award delegate published, are
                // dropped silently.
                if (award != null) award(player, points);
            }
        }

        public static PlayerController Selected
        {
            get
            {
                Func<PlayerController> get =
                    AppDomain.CurrentDomain.GetData(SelectedKey) as Func<PlayerController>;
                return get != null ? get() : null;
            }
        }

        /// <summary>
        /// Points, dépense, gain et joueur sélectionné, publiés par le mod qui
        /// tient la devise.
        /// </summary>
        public static void Publish(Func<PlayerController, int> points,
            Func<PlayerController, int, bool> spend, Action<PlayerController, int> award,
            Func<PlayerController> selected)
        {
            // Each delegate is stored under its own key; passing null for one disables just that
            // call.
            AppDomain.CurrentDomain.SetData(PointsKey, points);
            AppDomain.CurrentDomain.SetData(SpendKey, spend);
            AppDomain.CurrentDomain.SetData(AwardKey, award);
            AppDomain.CurrentDomain.SetData(SelectedKey, selected);
        }
    }
}
