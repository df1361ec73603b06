// Stand-in for Stick Fight: The Game's own classes that the plug-in reads and patches.
// Players are plain objects; nothing moves, fights or renders.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class PlayerActions {
    public InControl.InputDevice Device;
}

/// <summary>The input device the game hands its bots.</summary>
public class BotDevice : InControl.InputDevice { }

public class Controller : MonoBehaviour {
    public int playerID;
    public bool isAI;
    public PlayerActions PlayerActions;

    // The game moves the body's colliders to its slot's layer here; no physics in this stand-in.
    public void SetCollision(bool collide) { }
}

public class CharacterStats : MonoBehaviour {
    public int wins, kills, deaths;
}

public class CharacterInformation : MonoBehaviour {
    public Material myMaterial;
}

public class Weapons : MonoBehaviour { }

public class SetColorWhenDamaged : MonoBehaviour {
    public Color startColor;
}

public static class MatchmakingHandler {
    public static bool IsNetworkMatch;
}

public class GameManager : MonoBehaviour {
    public static GameManager Instance;
    public static bool stillInMenu;
    public TextMeshProUGUI winText;

    void Awake() { Instance = this; }
}

public class WinCounterUI : MonoBehaviour {
    /// <summary>What the counter shows, one text a slot.</summary>
    public readonly string[] texts = new string[4];

    public void RefreshWinTexts() {
        for (int i = 0; i < texts.Length; i++) texts[i] = "";
        foreach (Controller c in ControllerHandler.Instance.players) texts[c.playerID] = c.GetComponent<CharacterStats>().wins.ToString();
    }
}

public class ControllerHandler : MonoBehaviour {
    public static ControllerHandler Instance;
    public List<Controller> players = new List<Controller>();
    /// <summary>One material a slot.</summary>
    public Material[] colors;

    void Awake() { Instance = this; }

    /// <summary>Builds a player in the next slot by count, as the game does; null when four are in.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Controller CreatePlayer(InControl.InputDevice inputDevice, bool keyBoard) {
        if (players.Count >= 4) return null;
        int id = players.Count;
        GameObject player = new GameObject("Player");
        Controller c = player.AddComponent<Controller>();
        c.playerID = id;
        c.PlayerActions = new PlayerActions { Device = inputDevice };
        player.AddComponent<CharacterStats>();
        player.AddComponent<CharacterInformation>().myMaterial = colors[id];
        GameObject body = new GameObject("Body");
        body.transform.SetParent(player.transform, false);
        body.AddComponent<SpriteRenderer>().color = colors[id].color;
        body.AddComponent<LineRenderer>().sharedMaterial = colors[id];
        players.Add(c);
        return c;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemovePlayer(Controller player) {
        players.Remove(player);
        Object.Destroy(player.gameObject);
    }
}
