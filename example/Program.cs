// The start: does the host's part and no more. It loads the plug-ins as BepInEx does, spawns the
// stand-in game's session (this machine is the host), then reads one action a line from standard
// input and prints what the game shows after each. Action words: see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static GameSession session;
    /// <summary>
    /// Default roster: a players line replaces it, but only lines read before the first game action
    /// decide who is in the session.
    /// </summary>
    static List<string> names = new List<string> { "Alice", "Bob", "Carol" };
    static string localName;

    static void Main()
    {
        // The plug-ins load before the session exists, since Run starts it lazily. Types of the
        // first assembly are scanned before those of the second.
        Chainloader.Load(Assembly.Load("LycansMod.ResetVote"), Assembly.Load("LycansMods.Core"));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped without being echoed. Every other
            // line is echoed trimmed.
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            Console.WriteLine("> " + line.Trim());
            // A failing action prints its exception and the loop reads on. Nothing is shown while
            // no session exists, so players and local lines given before the start print only
            // their echo.
            try { Run(w); if (session != null) Show(); }
            catch (Exception e) { Console.WriteLine("! " + e); }
        }
    }

    static void Run(string[] w)
    {
        string arg = w.Length > 1 ? w[1] : null;
        if (w[0] == "players") { names = w.Skip(1).ToList(); return; }
        // Before the start, local only records the name. Once the session exists, local falls
        // through to the switch and changes the controlled player instead.
        if (w[0] == "local" && session == null) { localName = arg; return; }
        if (session == null)
            session = GameSession.Start(names, Math.Max(0, names.FindIndex(n => n == localName)));
        switch (w[0])
        {
            case "local": session.SetLocal(Find(arg)); session.Frame(false, false); break;
            case "vote": session.OpenVote(arg != null ? float.Parse(arg) : 60f); session.Frame(false, false); break;
            case "aim":
                // The word nobody clears the target, and the optional third word defaults to 1.
                session.Aim(arg == "nobody" ? null : Find(arg), w.Length > 2 ? float.Parse(w[2]) : 1f);
                session.Frame(false, false);
                break;
            case "primary": session.Frame(true, false); break;
            case "secondary": session.Frame(false, true); break;
            case "wait": session.Wait(float.Parse(arg)); break;
            case "send": session.Local.Rpc_VoteForPlayer(Find(arg).Ref); session.Frame(false, false); break;
            case "kill": Find(arg).IsDead = true; session.Frame(false, false); break;
            case "f1": StandIn.PressKey(KeyCode.F1); session.Frame(false, false); break;
            case "click":
                // Buttons are counted from 1 in PanelItems order, the same numbering Show prints.
                // A number past the last button makes ElementAt throw, and Main reports it.
                PanelItems().OfType<Button>().ElementAt(int.Parse(arg) - 1).onClick.Invoke();
                session.Frame(false, false);
                break;
            default: throw new ArgumentException("unknown action: " + w[0]);
        }
    }

    static PlayerController Find(string name)
    {
        return session.Player(name) ?? throw new ArgumentException("no player named " + name);
    }

    static void Show()
    {
        GameUI ui = session.Game.gameUI;
        // Null while the vote timer has not been started, which prints an empty number.
        float? left = session.Game.VoteTimer.RemainingTime(session.Runner);
        Console.WriteLine("  you are " + session.Local.PlayerData.Username + " | state " + GameManager.State.Current +
            (session.Game.CanVote ? " (vote open, " + left?.ToString("0.#") + " s left)" : "") +
            " | prompt: " + (ui.Interaction == "" ? "-" : ui.Interaction) + " | your vote: " + (ui.YourVote == "" ? "-" : ui.YourVote));
        Console.WriteLine("  skip shown: " + (ui.SkipVoteShown ? "yes" : "no") + " | skipped: " + ui.SkippedVotes);
        foreach (PlayerController p in session.Players)
        {
            int count;
            ui.VotesCount.TryGetValue(p.Ref.PlayerId, out count);
            PlayerController voted = PlayerRegistry.GetPlayer((Fusion.PlayerRef)p.IdVoted);
            // A player counts as faced only when p's forward vector lies within 0.01 of the unit
            // direction to them. Otherwise ahead is printed.
            PlayerController faced = session.Players.FirstOrDefault(o => o != p &&
                Vector3.Distance(p.transform.forward, Direction(p, o)) < 0.01f);
            // IdVoted -2 is printed as skip. Any other id for which GetPlayer gives null prints
            // none, and dead players get no count.
            Console.WriteLine("  " + p.PlayerData.Username + (p.IsDead ? " (dead)" : "") + ": vote " +
                (p.IdVoted == -2 ? "skip" : voted != null ? voted.PlayerData.Username : "none") + (p.IsDead ? "" : ", count " + count) +
                (p.IsVoting ? ", voting pose" : "") + ", faces " + (faced != null ? faced.PlayerData.Username : "ahead"));
        }
        // n counts buttons only, so the printed numbers match the index that click takes.
        int n = 0;
        foreach (Component c in PanelItems())
            Console.WriteLine(c is Button b ? "  [" + ++n + "] " + b.GetComponentInChildren<TextMeshProUGUI>().text
                : "  | " + ((TextMeshProUGUI)c).text.Replace("\n", "\n  | "));
    }

    static Vector3 Direction(PlayerController from, PlayerController to)
    {
        Vector3 d = to.transform.position - from.transform.position;
        // Scales the offset to length 1. For example, an offset of (3, 0, 4) has magnitude 5 and
        // becomes (0.6, 0, 0.8).
        return d * (1f / d.magnitude);
    }

    /// <summary>The open options panel's texts and buttons, in the order they are laid out.</summary>
    static IEnumerable<Component> PanelItems()
    {
        Canvas panel = UnityEngine.Object.FindObjectsOfType<Canvas>().FirstOrDefault(c => c.name == "LycansModConfig");
        return panel == null ? Enumerable.Empty<Component>() : Walk(panel.transform);
    }

    static IEnumerable<Component> Walk(Transform t)
    {
        // A button ends the descent, so the text inside it is not listed on its own; Show reads it
        // through GetComponentInChildren instead.
        if (t.GetComponent<Button>() is Button b) { yield return b; yield break; }
        if (t.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI text) yield return text;
        // Depth-first: a node's own text comes before its children's, and children are taken in
        // transform order.
        foreach (Transform child in t) foreach (Component c in Walk(child)) yield return c;
    }
}
