// The host's part of the slot machine, in place of the Unity scene and player: it builds the scene
// that UiController's fields name, loads it through Engine, then reads commands from standard input
// and prints the screen after each. Arguments: the data folder and the random seed.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using dialogrequest;
using minigame;

/// <summary>
/// Holds the scene objects that BuildScene makes and PrintScreen reads, shared as static fields by
/// Main and its helpers for one run.
/// </summary>
public static class Program
{
    private static UiController ui;
    private static Wheel[] wheels;
    private static ShowPayLines payLines;
    private static MiniGameObjects miniGame;
    /// <summary>
    /// Every tappable object, in the order it was made; Button appends to it and takes each one's
    /// place from its length, and Tap looks a button up here by name.
    /// </summary>
    private static GameObject[] buttons;

    public static void Main(string[] args)
    {
        // Keeps "wait 0.5" and the printed numbers using a dot as the decimal sign, whatever the
        // machine's locale is.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // PlayerPrefs and SlotsPreferences keep their files in this folder, so it has to be set
        // and exist before anything reads a preference.
        Application.persistentDataPath = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Slots");
        Directory.CreateDirectory(Application.persistentDataPath);
        // The shown game code draws its random numbers from UnityEngine.Random and time is
        // simulated, so the same seed with the same commands replays the same spins.
        UnityEngine.Random.InitState(args.Length > 1 ? int.Parse(args[1]) : Environment.TickCount);
        // The scene is built before Load because AwakeActive does nothing until loaded, so every
        // Awake runs once, with all of UiController's fields already assigned.
        BuildScene();
        Engine.Load();
        // This first frame runs every active behaviour's Start and one Update, and moves time on
        // by 0.02 s.
        Engine.Frame();
        Engine.Send("OnApplicationFocus", true);
        PrintScreen("start");
        string line;
        // The loop stops on quit, at the end of input, or once the game has called
        // Application.Quit, for example through exit_yes; that last case is checked before the
        // next line is read.
        while (!Engine.quitting && (line = Console.ReadLine()) != null)
        {
            // Words are split on single spaces, so "tap  spin" with two spaces gives an empty
            // argument, and Tap then reports nothing to tap.
            string[] words = line.Trim().Split(' ');
            string argument = words.Length > 1 ? words[1] : "";
            double number;
            // wait runs seconds / 0.02 frames, rounded half to even: wait 1 runs 50 frames and
            // wait 0.01 runs none. The ad command casts to int, so "ad 12.9" pays 12. The focus
            // and ad commands run no frame.
            if (words[0] == "quit")
                break;
            else if (words[0] == "tap")
                Tap(argument);
            else if (words[0] == "back")
                Engine.Press(KeyCode.Escape);
            else if (words[0] == "wait" && double.TryParse(argument, out number))
                Engine.Run(number);
            else if (words[0] == "focus" && (argument == "on" || argument == "off"))
                Engine.Send("OnApplicationFocus", argument == "on");
            else if (words[0] == "ad" && double.TryParse(argument, out number))
                UnityAdsExample.Instance.PointsCallback((int)number);
            else
            {
                // Unknown or malformed commands, such as "wait abc", print this help, run no frame
                // and skip the screen.
                Console.WriteLine("commands: tap NAME, back, wait SECONDS, focus on|off, ad POINTS, quit");
                continue;
            }
            PrintScreen(line.Trim());
        }
        if (Engine.quitting)
            Console.WriteLine("the game has quit");
    }

    /// <summary>
    /// Only buttons that are active in the hierarchy can be found, so a pick button inside a hidden
    /// mini-game cannot be tapped.
    /// </summary>
    private static void Tap(string name)
    {
        // If two active buttons share a name, the first one made wins.
        GameObject button = buttons.FirstOrDefault(b => b.name == name && b.activeInHierarchy);
        if (button == null)
            Console.WriteLine("nothing to tap here: " + name);
        else
            Engine.Tap(Camera.main.WorldToScreenPoint(button.transform.position));
    }

    private static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        GameObject made = new GameObject(name);
        made.transform.parent = parent;
        made.SetActive(active);
        return made;
    }

    private static TextMesh Text(string name, Transform parent = null, string text = "")
    {
        TextMesh mesh = Make(name, parent).AddComponent<TextMesh>();
        mesh.text = text;
        return mesh;
    }

    // A button is a sprite with a collider, each at a place of its own.
    private static GameObject Button(string name, Transform parent)
    {
        GameObject button = Make(name, parent);
        // The x position is taken before Append, so button n sits at x = 2n; 1 by 1 colliders two
        // units apart never overlap, so a tap hits just one button.
        button.transform.position = new Vector3(buttons.Length * 2f, -10f, 0f);
        button.AddComponent<SpriteRenderer>();
        button.AddComponent<Collider2D>();
        buttons = buttons.Append(button).ToArray();
        return button;
    }

    /// <summary>
    /// Loads name + 0 up to name + (count - 1). Each sprite's name is its path, such as
    /// "sprites_3", which is the name ResultChecker and Wheel match.
    /// </summary>
    private static Sprite[] Sprites(string name, int count)
    {
        return Enumerable.Range(0, count).Select(i => Resources.Load<Sprite>(name + i)).ToArray();
    }

    /// <summary>
    /// buttons is reset first because Button appends to it.
    /// </summary>
    private static void BuildScene()
    {
        buttons = new GameObject[0];
        ui = Make("slots").AddComponent<UiController>();
        ui.GameButtons = Make("game_buttons");
        // These five are parented under game_buttons, so hiding that object makes them untappable.
        // The audio, leader and bonus-bar buttons have no parent.
        foreach (string name in new[] { UiController.B_SPIN, UiController.B_BETONE, UiController.B_BETMAX, UiController.B_LINES, UiController.B_PAYTABLE })
            Button(name, ui.GameButtons.transform);
        foreach (string name in new[] { UiController.B_AUDIO, UiController.B_LEADER, UiController.BAR_BONUS })
            Button(name, null);
        ui.soundButton = buttons.First(b => b.name == UiController.B_AUDIO);
        ui.audioOnSprite = Resources.Load<Sprite>("audio_on");
        ui.audioOffSprite = Resources.Load<Sprite>("audio_off");
        ui.payTableButtonImage = Resources.Load<Sprite>("paytable_button");
        ui.backToGameButtonImage = Resources.Load<Sprite>("back_to_game_button");
        ui.paytableButton = buttons.First(b => b.name == UiController.B_PAYTABLE).GetComponent<SpriteRenderer>();
        ui.paytableButton.sprite = ui.payTableButtonImage;
        ui.paytableObject = Make("paytable_screen", null, false);
        ui.paytableObject.transform.position = new Vector3(12f, 0f, 0f);
        ui.creditTextMesh = Text("credits");
        ui.betTextMesh = Text("bet", null, "1");
        ui.paidTextMesh = Text("paid", null, "0");
        ui.totalBetTextMesh = Text("total_bet", null, "1");
        ui.linesTextMesh = Text("lines");
        ui.freeSpinsTextMesh = Text("free_spins");
        ui.freeSpinsWinningsMesh = Text("free_spins_winnings");
        ui.bonusTextMesh = Text("bonus_text");
        ui.ambienceAudioSource = Make("ambience").AddComponent<AudioSource>();
        ui.coinParticles = Make("coins", null, false).AddComponent<ParticleSystem>();
        // Clips 0 to 8 follow the symbol names sprites_0 to sprites_8.
        ui.winAudioClips = Enumerable.Range(0, 9).Select(i => Resources.Load<AudioClip>("sounds/symbols/sprites_" + i)).ToArray();
        // Each reel's strip holds the cloud once and every other symbol twice, so three clouds come
        // on about one spin in twenty. The reels stop left to right.
        Sprite[] symbols = Sprites("sprites_", 9);
        // That makes 17 sprites: sprites_0 to sprites_7 twice each and sprites_8 once.
        Sprite[] strip = symbols.Take(8).Concat(symbols).ToArray();
        wheels = new Wheel[5];
        for (int i = 0; i < wheels.Length; i++)
        {
            wheels[i] = Make("reel" + i).AddComponent<Wheel>();
            wheels[i].sprites = strip;
            // The reels spin for 1, 1.25, 1.5, 1.75 and 2 seconds, which is 50 to 100 frames.
            wheels[i].spinTime = 1f + 0.25f * i;
            for (int row = 0; row < 3; row++)
            {
                wheels[i].symbols[row] = Make("symbol" + row, wheels[i].transform);
                // The starting faces avoid the cloud and differ by reel; for example, reel 1
                // starts with sprites_3, sprites_4 and sprites_5.
                wheels[i].symbols[row].AddComponent<SpriteRenderer>().sprite = symbols[(3 * i + row) % 8];
                wheels[i].symbols[row].AddComponent<Animator>();
            }
            ui.reelObjects[i] = wheels[i].gameObject;
        }
        payLines = Make("paylines").AddComponent<ShowPayLines>();
        // Named payline1 to payline20, so PrintScreen's Substring(7) drops "payline" and leaves
        // the number, such as "12".
        payLines.lines = Enumerable.Range(0, 20).Select(i => Make("payline" + (i + 1), payLines.transform, false)).ToArray();
        payLines.lineNumbers = Enumerable.Range(0, 20).Select(i => Make("line_number" + (i + 1), payLines.transform, false)).ToArray();
        ui.linesObject = payLines.gameObject;
        ui.bonusLevelsSprites = Sprites("bonus_level_", 4);
        ui.bonusLevelNumberSprites = Sprites("bonus_level_number_", 4);
        ui.bonusCoinsObjectBottom = Make("bonus_coins_bottom").transform;
        ui.bonusLevelObjectPooler = Make("bonus_level").AddComponent<NewObjectPoolerScript>();
        ui.bonusLevelNumberRenderer = Make("bonus_level_number").AddComponent<SpriteRenderer>();
        ui.bonusLevelImageObject = Make("bonus_ready", null, false);
        AppsDialogRequest menu = Make("menu_dialog", null, false).AddComponent<AppsDialogRequest>();
        menu.winningsTextMesh = Text("menu_winnings", menu.transform);
        ui.menuDialogRequest = menu.gameObject;
        ui.messageDialog = Make("message_dialog", null, false).AddComponent<MessageDialog>();
        ui.messageDialog.titleTextMesh = Text("message_title", ui.messageDialog.transform);
        ui.messageDialog.messageTextMesh = Text("message_text", ui.messageDialog.transform);
        ui.messageDialog.blurBackground = Make("message_blur", ui.messageDialog.transform, false);
        miniGame = Make("mini_game", null, false).AddComponent<MiniGameObjects>();
        // Each box is a button with its TextMesh on the same object, so its name, pick0 to pick3,
        // is what MiniGameObjects matches against the tapped name.
        miniGame.boxTextMeshes = Enumerable.Range(0, 4).Select(i => Button("pick" + i, miniGame.transform).AddComponent<TextMesh>()).ToArray();
        Button("cancel", miniGame.transform);
        ui.miniGameObject = miniGame.gameObject;
        ui.exitDialogComponent = Make("exit_dialog", null, false).AddComponent<ExitDialog>();
        ui.exitDialogComponent.uiController = ui;
        Button("exit_yes", ui.exitDialogComponent.transform);
        Button("exit_no", ui.exitDialogComponent.transform);
    }

    /// <summary>
    /// Reads only texts, sprite names and active flags, so it shows the state the game left after
    /// the last frame.
    /// </summary>
    private static void PrintScreen(string command)
    {
        Console.WriteLine("== " + command);
        Console.WriteLine("credits " + ui.creditTextMesh.text + " | bet " + ui.betTextMesh.text + " | lines " + ui.linesTextMesh.text
            + " | total bet " + ui.totalBetTextMesh.text + " | paid " + ui.paidTextMesh.text);
        Console.WriteLine(ui.bonusTextMesh.text);
        if (ui.freeSpinsTextMesh.text != "")
            Console.WriteLine(ui.freeSpinsTextMesh.text + " | " + ui.freeSpinsWinningsMesh.text);
        for (int row = 0; row < 3; row++)
            Console.WriteLine("reels: " + string.Join(" ", wheels.Select(w => w.getSymbolAt(2 * row).GetComponent<SpriteRenderer>().sprite.name)));
        // activeSelf is read directly, so a line counts as shown even while its parent is off.
        Console.WriteLine("paylines: " + string.Join(" ", payLines.lines.Where(l => l.activeSelf).Select(l => l.name.Substring(7))));
        Console.WriteLine("sound button: " + ui.soundButton.GetComponent<SpriteRenderer>().sprite.name);
        if (ui.paytableObject.activeSelf)
            Console.WriteLine("paytable at x " + ui.paytableObject.transform.position.x.ToString("0.00"));
        if (ui.menuDialogRequest.activeSelf)
            Console.WriteLine("menu: " + ui.menuDialogRequest.GetComponent<AppsDialogRequest>().winningsTextMesh.text);
        if (ui.messageDialog.gameObject.activeSelf)
            Console.WriteLine("message: " + ui.messageDialog.Title + " / " + ui.messageDialog.Message);
        if (miniGame.gameObject.activeSelf)
            Console.WriteLine("mini-game: " + string.Join(" ", miniGame.boxTextMeshes.Select(t => t.text)) + " | cancel");
        if (ui.exitDialogComponent.gameObject.activeSelf)
            Console.WriteLine("exit dialog: exit_yes | exit_no");
        if (!ui.GameButtons.activeSelf)
            Console.WriteLine("game buttons hidden");
    }
}
