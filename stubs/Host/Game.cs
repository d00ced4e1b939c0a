// Stand-in for the game's own classes (global namespace and Managers), written for this project:
// plain vote mechanics, a UI that keeps what it was told to show, and the objects the code reads.
using System;
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class GameState : NetworkBehaviour
{
    public enum EGameState { Waiting, Loading, Start, RoundStart, Meeting, Vote, VOTING = Vote }
    public EGameState Current { get; set; }
}

public enum InputActionName { ActionButton, SecondaryActionButton }

public class GameManager : NetworkBehaviour
{
    public static GameManager Instance { get; private set; }
    public static GameState State { get; set; }
    public static LightingManager LightingManager { get; set; }
    public static GameState.EGameState LocalGameState { get { return State != null ? State.Current : GameState.EGameState.Waiting; } }

    public GameUI gameUI;
    public List<Item> spawnableItemPrefabs = new List<Item>();
    public bool CanVote { get; set; }
    public TickTimer VoteTimer { get; set; }
    public bool IsFinished { get; set; }
    public int Score { get; set; }
    public int MaxScore { get; set; }
    /// <summary>Stand-in only: how many transitions were asked for.</summary>
    public static int TransitionsSent;

    private void Awake() { On.GameManager.CallAwake(this, self => Instance = self); }
    public override void Spawned() { On.GameManager.CallSpawned(this, self => { }); }

    /// <summary>Day/night transition, sent by the host; the lighting flips at the end of its fade.</summary>
    public static void Rpc_Transition(NetworkRunner runner) { TransitionsSent++; }

    /// <summary>When every living player has voted, the vote closes in 3 s.</summary>
    public void CheckSkipVote()
    {
        bool all = true;
        PlayerRegistry.ForEach(p => { if (!p.IsDead && p.IdVoted == -1) all = false; });
        if (all) VoteTimer = TickTimer.CreateFromSeconds(Runner, 3f);
    }
}

/// <summary>Keeps what it was told to show, so that it can be printed.</summary>
public class GameUI : MonoBehaviour
{
    public GameObject actionShortcut;
    public Image hungerProgressMask;
    public string YourVote = "";
    public string Interaction = "";
    public bool SkipVoteShown;
    public int SkippedVotes;
    public readonly Dictionary<int, int> VotesCount = new Dictionary<int, int>();

    public void UpdateYourVote(string text) { YourVote = text; }
    public void ShowSkipVote(bool show) { SkipVoteShown = show; }
    public void UpdatePlayerVotesCount(PlayerRef player, int count) { VotesCount[player.PlayerId] = count; }
    public void UpdateSkippedVotesCount(int count) { SkippedVotes = count; }
    public void HideInteraction() { Interaction = ""; }

    /// <summary>The localized text of the key, with the argument in its {0}.</summary>
    public void UpdateInteraction(string key, Color color, InputActionName action, string argument)
    {
        Interaction = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI Text", key), argument);
    }
}

public class NetworkPlayerData : NetworkBehaviour
{
    public string Username { get; set; }
}

public class PlayerController : NetworkBehaviour
{
    public enum PlayerRole { Villager, Wolf }

    public static PlayerController Local { get; private set; }
    public GameObject _targetObject;
    private int _idVoted = -1;

    public int Index { get; set; }
    public PlayerRef Ref { get; set; }
    public bool IsDead { get; set; }
    public PlayerRole Role { get; set; }
    public bool IsVoting { get; private set; }
    public NetworkPlayerData PlayerData { get { return GetComponent<NetworkPlayerData>(); } }

    /// <summary>Player id voted for, -2 skipped, -1 none; each change raises OnVoteChanged.</summary>
    public int IdVoted
    {
        get { return _idVoted; }
        set
        {
            if (_idVoted == value) return;
            _idVoted = value;
            On.PlayerController.CallOnVoteChanged(new Changed<PlayerController>(this), OwnOnVoteChanged);
        }
    }

    public override void Spawned() { if (HasInputAuthority) Local = this; }

    public void UpdateVoting(bool voting) { IsVoting = voting; }

    public void Rpc_VoteForPlayer(PlayerRef voted)
    {
        On.PlayerController.CallRpc_VoteForPlayer(this, voted, (self, v) => self.IdVoted = v.PlayerId);
    }

    public void Rpc_SkipVote() { IdVoted = -2; }

    public void CheckLocalInputs() { On.PlayerController.CallCheckLocalInputs(this, self => { }); }

    /// <summary>The game's own primary action during the vote: a first vote for the aimed player.</summary>
    public void Interact(bool isPrimary)
    {
        On.PlayerController.CallInteract(this, isPrimary, (self, primary) =>
        {
            PlayerController target = self._targetObject != null ? self._targetObject.GetComponentInParent<PlayerController>() : null;
            if (!primary || target == null || !VoteOpen(self)) return;
            GameManager.Instance.gameUI.UpdateYourVote(target.PlayerData.Username);
            self.Rpc_VoteForPlayer(target.Ref);
        });
    }

    /// <summary>The game offers a living other player while one has not voted yet.</summary>
    public bool CheckPlayerRayCast(PlayerController target, float distance)
    {
        return On.PlayerController.CallCheckPlayerRayCast(this, target, distance, (self, t, d) =>
        {
            if (t.IsDead || t == self || !VoteOpen(self)) return false;
            GameManager.Instance.gameUI.UpdateInteraction("UI_VOTE_FOR", Color.white, InputActionName.ActionButton, t.PlayerData.Username);
            return true;
        });
    }

    private static bool VoteOpen(PlayerController self)
    {
        return GameManager.State.Current == GameState.EGameState.Vote && GameManager.Instance.CanVote && self.IdVoted == -1;
    }

    /// <summary>The game's own display: the new vote is added to the counts; the skip button goes once voted.</summary>
    private static void OwnOnVoteChanged(Changed<PlayerController> changed)
    {
        PlayerController player = changed.Behaviour;
        GameUI ui = GameManager.Instance.gameUI;
        player.UpdateVoting(player.IdVoted >= 0);
        if (player.IdVoted >= 0)
        {
            int count;
            ui.VotesCount.TryGetValue(player.IdVoted, out count);
            ui.UpdatePlayerVotesCount((PlayerRef)player.IdVoted, count + 1);
        }
        else if (player.IdVoted == -2) ui.UpdateSkippedVotesCount(ui.SkippedVotes + 1);
        if (player.HasInputAuthority) ui.ShowSkipVote(player.IdVoted == -1);
    }
}

public class PlayerRegistry : NetworkBehaviour
{
    public static PlayerRegistry Instance { get; private set; }
    private readonly List<PlayerController> _players = new List<PlayerController>();

    private void Awake() { Instance = this; }

    public static void ForEach(Action<PlayerController> action)
    {
        if (Instance == null) return;
        foreach (PlayerController p in Instance._players.ToArray()) if (p != null) action(p);
    }

    public static PlayerController GetPlayer(PlayerRef player)
    {
        if (Instance == null) return null;
        return Instance._players.Find(p => p != null && p.Ref == player);
    }

    /// <summary>Stand-in only: what the game does when a player joins.</summary>
    public void Add(PlayerController player) { _players.Add(player); }
}

public class SoundBank
{
    public Dictionary<string, AudioClip> dictionary = new Dictionary<string, AudioClip>();
}

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }
    public SoundBank soundBank = new SoundBank();
    private void Awake() { Instance = this; }
}

public class LightingManager : NetworkBehaviour
{
    public float _localTimeOfDay = 12f;
    public bool IsTransition { get; set; }
    public bool IsNight { get; set; }
}

public class Item : NetworkBehaviour { }
public class Effect : NetworkBehaviour { }
public class CharacterMovementHandler : NetworkBehaviour { }

public class Loot : NetworkBehaviour
{
    public int ScoreValue { get; set; }
    public int HungerValue { get; set; }
}

namespace Managers
{
    public class InputManager : MonoBehaviour
    {
        public static InputManager Instance { get; private set; }
        public bool PrimaryActionJustPressed { get; set; }
        public bool SecondaryActionJustPressed { get; set; }
        private void Awake() { Instance = this; }
    }
}

/// <summary>
/// Stand-in only: the game's session as the start and the tests run it. This machine is the host;
/// one process plays every player, the local one being the one whose inputs are read.
/// </summary>
public class GameSession
{
    public NetworkRunner Runner { get; private set; }
    public GameManager Game { get; private set; }
    public List<PlayerController> Players { get; } = new List<PlayerController>();
    public GameObject Aimed { get; private set; }
    public float AimDistance { get; private set; }

    /// <summary>Loads the game's text table, then spawns the game manager and the players (on a circle).</summary>
    public static GameSession Start(IList<string> names, int localIndex)
    {
        var table = LocalizationSettings.StringDatabase.LoadTable("UI Text");
        table.AddEntry("UI_VOTE_SKIP", "Skip");
        table.AddEntry("UI_VOTE_FOR", "Vote for {0}");
        var session = new GameSession();
        session.Runner = new GameObject("NetworkRunner").AddComponent<NetworkRunner>();
        session.Runner.LocalPlayer = new PlayerRef(localIndex + 1);
        new GameObject("AudioManager").AddComponent<AudioManager>();
        new GameObject("InputManager").AddComponent<Managers.InputManager>();

        var uiObject = new GameObject("GameUI", typeof(RectTransform), typeof(Canvas));
        GameUI ui = uiObject.AddComponent<GameUI>();
        ui.actionShortcut = new GameObject("ActionShortcut", typeof(RectTransform));
        ui.actionShortcut.transform.SetParent(uiObject.transform, false);
        ui.actionShortcut.AddComponent<TMPro.TextMeshProUGUI>().font = new TMPro.TMP_FontAsset { name = "GameFont" };
        var hunger = new GameObject("HungerMask", typeof(RectTransform));
        hunger.transform.SetParent(uiObject.transform, false);
        ui.hungerProgressMask = hunger.AddComponent<Image>();

        var game = new GameObject("GameManager", typeof(NetworkObject));
        GameManager.State = game.AddComponent<GameState>();
        GameManager.LightingManager = game.AddComponent<LightingManager>();
        PlayerRegistry registry = game.AddComponent<PlayerRegistry>();
        session.Game = game.AddComponent<GameManager>();
        session.Game.gameUI = ui;
        for (int i = 0; i < names.Count; i++)
        {
            var go = new GameObject("Player " + names[i], typeof(NetworkObject), typeof(NetworkPlayerData));
            go.GetComponent<NetworkPlayerData>().Username = names[i];
            double angle = 2 * Math.PI * i / names.Count;
            go.transform.position = new Vector3((float)Math.Sin(angle) * 3f, 0f, (float)Math.Cos(angle) * 3f);
            PlayerController player = go.AddComponent<PlayerController>();
            player.Index = i;
            player.Ref = new PlayerRef(i + 1);
            registry.Add(player);
            session.Players.Add(player);
        }
        session.Runner.Attach(game.GetComponent<NetworkObject>(), PlayerRef.None);
        foreach (PlayerController p in session.Players) session.Runner.Attach(p.GetComponent<NetworkObject>(), p.Ref);
        return session;
    }

    public PlayerController Local { get { return PlayerController.Local; } }

    public PlayerController Player(string name)
    {
        return Players.Find(p => string.Equals(p.PlayerData.Username, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Another player's inputs are read from now on; their your-vote box starts empty.</summary>
    public void SetLocal(PlayerController player)
    {
        Runner.LocalPlayer = player.Ref;
        Game.gameUI.YourVote = "";
        player.Spawned();
    }

    /// <summary>The vote opens: no one has voted, every count is zero, skip is offered.</summary>
    public void OpenVote(float seconds)
    {
        GameManager.State.Current = GameState.EGameState.Vote;
        Game.CanVote = true;
        Game.VoteTimer = TickTimer.CreateFromSeconds(Runner, seconds);
        foreach (PlayerController p in Players) p.IdVoted = -1;
        Game.gameUI.VotesCount.Clear();
        Game.gameUI.SkippedVotes = 0;
        Game.gameUI.ShowSkipVote(true);
    }

    public void Aim(PlayerController target, float distance)
    {
        Aimed = target != null ? target.gameObject : null;
        AimDistance = distance;
    }

    /// <summary>
    /// A frame of the local player: the raycast on the aimed player, the local inputs, then the
    /// action when a key was pressed with a target set; then the engine's frame.
    /// </summary>
    public void Frame(bool primary, bool secondary)
    {
        PlayerController me = Local;
        Game.gameUI.HideInteraction();
        me._targetObject = null;
        PlayerController aimed = Aimed != null ? Aimed.GetComponent<PlayerController>() : null;
        if (aimed != null && me.CheckPlayerRayCast(aimed, AimDistance)) me._targetObject = Aimed;
        Managers.InputManager.Instance.PrimaryActionJustPressed = primary;
        Managers.InputManager.Instance.SecondaryActionJustPressed = secondary;
        me.CheckLocalInputs();
        if ((primary || secondary) && me._targetObject != null) me.Interact(primary);
        Managers.InputManager.Instance.PrimaryActionJustPressed = false;
        Managers.InputManager.Instance.SecondaryActionJustPressed = false;
        StandIn.RunFrame();
    }

    /// <summary>Time passes; the vote closes when its timer runs out.</summary>
    public void Wait(float seconds)
    {
        StandIn.AdvanceTime(seconds);
        if (GameManager.State.Current == GameState.EGameState.Vote && Game.VoteTimer.Expired(Runner))
        {
            Game.CanVote = false;
            GameManager.State.Current = GameState.EGameState.Start;
        }
        Frame(false, false);
    }
}
