/*
 * Runs the example program as a separate `dotnet` process for every play. Each test makes a fresh
 * temporary data folder, optionally holding a saved Guest with given credits. It feeds the
 * commands to the program's standard input and cuts the whole output on "== " into screens.
 * Helpers read labelled numbers from a screen and rebuild the visible reels from its "reels: "
 * lines. They also recompute the payout with `ResultChecker.Instance`, so a shown win is checked
 * against the rules rather than a fixed number. Tests that expect exact reels or prizes depend on
 * the seed passed as the program's last argument.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Each part of the game, played through the example program as a player would.
public class PlayTests
{
    // A new player's data folder; with credits given, a Guest who has played before and holds them.
    private static string Folder(float? credits = null)
    {
        // A unique temporary folder per call keeps saved data from one test out of every other.
        string folder = Directory.CreateTempSubdirectory("slots").FullName;
        if (credits != null)
            File.WriteAllText(Path.Combine(folder, "playerprefs.txt"), "User\tGuest\nGuest.PlayerPrefsFirstTime\tFalse\nGuest.Credits\t" + credits + "\n");
        return folder;
    }

    // Plays the commands, split by ';', and gives the screens: [1] is the start, then one a command.
    private static string[] Play(string folder, int seed, string commands)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        // The arguments are the program next to the test binaries, the data folder and the seed,
        // in that order.
        foreach (string argument in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), folder, seed + "" })
            start.ArgumentList.Add(argument);
        using Process process = Process.Start(start);
        // All commands go in at once; closing the input afterwards lets the program reach the end
        // of its input so that `ReadToEnd` can return.
        process.StandardInput.Write(commands.Replace(';', '\n') + "\n");
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // Index 0 is whatever precedes the first marker, so screens[1] is the start and
        // screens[n+1] follows the nth command: for "tap spin;wait 2", screens[2] follows the tap
        // and screens[3] the wait.
        return output.Split("== ");
    }

    private static float Value(string screen, string name)
    {
        // Only whole numbers after the label are captured, so "credits 999 |" gives 999; if the
        // label is absent, the group is empty and `float.Parse` throws.
        return float.Parse(Regex.Match(screen, name + @" (-?\d+)").Groups[1].Value);
    }

    // The symbols in view, reels[reel][row].
    private static string[][] Reels(string screen)
    {
        // Each "reels: " line is one row, top first; `Substring(7)` drops the prefix.
        string[][] rows = screen.Split('\n').Where(l => l.StartsWith("reels: ")).Select(l => l.Substring(7).Split(' ')).ToArray();
        // Transposes rows into five reels, so rows[1][4] becomes reels[4][1]; every row must have
        // at least five symbols.
        return Enumerable.Range(0, 5).Select(reel => rows.Select(row => row[reel]).ToArray()).ToArray();
    }

    // What the reels in view pay on the lines at the bet, by the game's own rules.
    private static float Pay(string screen, int lines, float bet)
    {
        // The rules take the bet less one, so a shown bet of 1 is passed as 0.
        return ResultChecker.Instance.processResult(lines, Reels(screen), bet - 1, out _, out _);
    }

    private static string Repeat(string command, int times)
    {
        return string.Join(";", Enumerable.Repeat(command, times));
    }

    [Fact]
    public void StartGivesANewGuest1000CreditsAndALaterRunTheSavedOnes()
    {
        string folder = Folder();
        Assert.StartsWith("start\ncredits 1000 |", Play(folder, 1, "tap bonus")[1]);
        Assert.Contains("User\tGuest", File.ReadAllText(Path.Combine(folder, "playerprefs.txt")));
        // The first run's bonus of 250 was saved, so the second run starts from 1000 + 250.
        Assert.StartsWith("start\ncredits 1250 |", Play(folder, 1, "")[1]);
    }

    [Fact]
    public void SpinTakesTheBetStopsTheReelsLeftToRightAndCountsUpTheWin()
    {
        // Screens: [2] after the tap, [3] and [4] after each 1.1 s wait, and [5] after the
        // count-up time.
        string[] screens = Play(Folder(), 1, "tap spin;wait 1.1;wait 1.1;wait 2");
        Assert.Contains("credits 999 |", screens[2]);
        string stopped = screens[4];
        float paid = Value(stopped, "paid");
        Assert.True(paid > 0);
        Assert.Equal(Pay(stopped, 1, 1), paid);
        Assert.Contains("paylines: 1\n", stopped);
        // The first reel has already stopped at screens[3] while the last one is still moving.
        Assert.Equal(Reels(stopped)[0], Reels(screens[3])[0]);
        Assert.NotEqual(Reels(stopped)[4], Reels(screens[3])[4]);
        Assert.Equal(999 + paid, Value(screens[5], "credits"));
        // A tap during the count-up finishes it, and here starts the next spin.
        Assert.Equal(999 + paid - 1, Value(Play(Folder(), 1, "tap spin;wait 2.4;tap spin")[4], "credits"));
    }

    [Fact]
    public void BetOneStepsUpToWhatCreditsAndLinesAllowThenBackToOne()
    {
        string[] screens = Play(Folder(), 1, Repeat("tap betone", 5));
        // From bet 1, five taps climb to the cap of 5 and wrap to 1; `Skip(2)` drops the leading
        // piece and the start screen.
        Assert.Equal(new float[] { 2, 3, 4, 5, 1 }, screens.Skip(2).Select(s => Value(s, "bet")));
        // With only 3 credits on one line, the bet wraps after 3 instead.
        screens = Play(Folder(3), 1, Repeat("tap betone", 3));
        Assert.Equal(new float[] { 2, 3, 1 }, screens.Skip(2).Select(s => Value(s, "bet")));
    }

    [Fact]
    public void BetMaxPlaysTwentyLinesAtTheLargestAffordableBet()
    {
        // 1000 credits allow bet 5 on 20 lines, taking 100; with 30 credits, only bet 1 fits,
        // taking 20 and leaving 10.
        Assert.Contains("credits 900 | bet 5 | lines 20 | total bet 100", Play(Folder(), 1, "tap betmax")[2]);
        string[] screens = Play(Folder(30), 1, "tap betmax;wait 4");
        Assert.Contains("credits 10 | bet 1 | lines 20 | total bet 20", screens[2]);
        Assert.Equal(10 + Pay(screens[3], 20, 1), Value(screens[3], "credits"));
    }

    [Fact]
    public void LinesStepFromOneToTwentyAndBackShownForTwoSeconds()
    {
        // The 19th tap reaches 20 lines (screens[20]) and the 20th wraps to 1 (screens[21]); the
        // lines stay shown at 1.9 s (screens[22]) and are gone at 2.1 s (screens[23]).
        string[] screens = Play(Folder(), 1, Repeat("tap no_lines", 20) + ";wait 1.9;wait 0.2");
        Assert.Contains("lines 20 | total bet 20", screens[20]);
        Assert.Contains("paylines: " + string.Join(" ", Enumerable.Range(1, 20)) + "\n", screens[20]);
        Assert.Contains("lines 1 | total bet 1", screens[21]);
        Assert.Contains("paylines: 1\n", screens[22]);
        Assert.Contains("paylines: \n", screens[23]);
    }

    [Fact]
    public void PaytableSlidesInAndOutOnATapOrBack()
    {
        // Odd screens from [3] come after each 2 s wait: open after the first tap, closed after
        // the second, open again, then closed by back.
        string[] screens = Play(Folder(), 1, "tap paytable;wait 2;tap paytable;wait 2;tap paytable;wait 2;back;wait 2");
        Assert.Contains("paytable at x 0.00", screens[3]);
        Assert.DoesNotContain("paytable", screens[5]);
        Assert.Contains("paytable at x 0.00", screens[7]);
        Assert.DoesNotContain("paytable", screens[9]);
    }

    [Fact]
    public void SoundTurnsOffAndOnAndIsKept()
    {
        string folder = Folder();
        Assert.Contains("sound button: audio_on", Play(folder, 1, "tap audio")[2]);
        string[] screens = Play(folder, 1, "tap audio");
        // The second run starts in the state the first run left, so the setting was saved in the
        // folder.
        Assert.Contains("sound button: audio_on", screens[1]);
        Assert.Contains("sound button: audio_off", screens[2]);
    }

    [Fact]
    public void MenuOpensOnLeaderBlocksTheGameAndClosesOnBack()
    {
        // Screens: [2] the menu, [3] a spin tap while it is open, [4] back, and [5] a spin tap
        // once it is closed.
        string[] screens = Play(Folder(), 1, "tap leader;tap spin;back;tap spin");
        Assert.Contains("menu:", screens[2]);
        Assert.Contains("credits 1000 |", screens[3]);
        Assert.DoesNotContain("menu:", screens[4]);
        Assert.Contains("credits 999 |", screens[5]);
    }

    [Fact]
    public void FreeCoinsBonusCountsDownAndPaysEachLevelInTurn()
    {
        string folder = Folder();
        string[] screens = Play(folder, 1, "tap bonus;wait 1;tap bonus");
        Assert.Contains("credits 1250 | bet 1 | lines 1 | total bet 1 | paid 250\nBONUS READY", screens[2]);
        // One second into the hour-long wait, the timer reads 59:5x.
        Assert.Matches(@"\nBONUS 59:5\d\n", screens[3]);
        Assert.Contains("credits 1250 |", screens[4]);
        string prefs = Path.Combine(folder, "playerprefs.txt");
        // After the first 250, each ready bonus pays the next level, and after 1000 it returns to
        // 250.
        foreach (int paid in new[] { 500, 750, 1000, 250 })
        {
            // An hour has passed.
            File.WriteAllText(prefs, Regex.Replace(File.ReadAllText(prefs), @"Guest\.LastTime\t\d+", "Guest.LastTime\t0"));
            Assert.Contains("paid " + paid + "\n", Play(folder, 1, "tap bonus")[2]);
        }
    }

    [Fact]
    public void ThreeCloudsGiveTenFreeSpinsThatPayTripleWithTheButtonsAway()
    {
        string[] screens = Play(Folder(), 13, "tap spin;wait 2.1;wait 3;wait 13;wait 40");
        // The spin that starts the round pays once; the round's last spin wins 25 and is tripled.
        Assert.Contains("paid 15\n", screens[3]);
        Assert.Contains("9 Free Spins Left | Win 0 x3", screens[3]);
        Assert.Equal(15, Pay(screens[3], 1, 1));
        // 1000 less the bet of 1, plus the 15 won.
        Assert.Contains("credits 1014 |", screens[4]);
        Assert.Contains("game buttons hidden", screens[4]);
        Assert.Contains("4 Free Spins Left", screens[5]);
        Assert.Equal(25, Pay(screens[6], 1, 1));
        // 1014 plus 75, the 25 tripled, so the free spins took no bet from the credits.
        Assert.Contains("credits 1089 | bet 1 | lines 1 | total bet 1 | paid 75\n", screens[6]);
        Assert.Contains("0 Free Spins Left | Win 25 x3", screens[6]);
        Assert.DoesNotContain("game buttons hidden", screens[6]);
    }

    // Seed 1 hides 0, -150, 300 and 150 under the boxes; a loss never takes the credits below 0.
    [Theory]
    [InlineData(0, 0)]
    [InlineData(1, -150)]
    [InlineData(2, 300)]
    [InlineData(3, 150)]
    public void MiniGameComesOnTheFifthSpinAndItsPickWinsLosesOrPaysNothing(int box, float prize)
    {
        // Starting with 20 credits, the -150 box drives the total below zero; spin k's tap is
        // screens[2k] and its wait is screens[2k+1], so the pick comes at [12] and the two 3 s
        // waits at [13] and [14].
        string[] screens = Play(Folder(20), 1, Repeat("tap spin;wait 4", 5) + ";tap pick" + box + ";wait 3;wait 3");
        Assert.DoesNotContain("mini-game", screens[9]);
        Assert.Contains("mini-game: ? ? ? ? | cancel", screens[11]);
        float before = Value(screens[11], "credits");
        // A win is counted up in steps of about a twelfth of it.
        if (prize > 0)
            Assert.InRange(Value(screens[13], "credits") - before, prize / 3, prize - 1);
        Assert.Equal(Math.Max(0, before + prize), Value(screens[14], "credits"));
        Assert.DoesNotContain("mini-game", screens[14]);
    }

    [Theory]
    [InlineData("tap cancel")]
    [InlineData("back")]
    public void MiniGameClosesOnCancelOrBack(string command)
    {
        // Screens[12] follows the cancel or back, and screens[13] the next spin, which takes the
        // usual 1.
        string[] screens = Play(Folder(), 1, Repeat("tap spin;wait 4", 5) + ";" + command + ";tap spin");
        Assert.DoesNotContain("mini-game", screens[12]);
        Assert.Equal(Value(screens[12], "credits") - 1, Value(screens[13], "credits"));
    }

    [Fact]
    public void NoCreditsOpensTheMenuAndAMessageClosedAfterTwoSeconds()
    {
        // Screens: [2] the tap with no credits, [3] after 0.1 s with the message shown, and [4]
        // after two more seconds, with the menu left open.
        string[] screens = Play(Folder(0), 1, "tap spin;wait 0.1;wait 2");
        Assert.Contains("menu:", screens[2]);
        Assert.Contains("message: No credits! / No credits available in game, get more credits.", screens[3]);
        Assert.DoesNotContain("message:", screens[4]);
        Assert.Contains("menu:", screens[4]);
    }

    [Fact]
    public void BackWithNothingOpenAsksToExitNoClosesYesQuits()
    {
        string[] screens = Play(Folder(), 1, "back;tap exit_no;tap spin;back;tap exit_yes;tap spin");
        Assert.Contains("exit dialog", screens[2]);
        Assert.DoesNotContain("exit dialog", screens[3]);
        Assert.Contains("credits 999 |", screens[4]);
        Assert.EndsWith("the game has quit\n", screens[6]);
        // The last tap comes after quitting and produces no screen, so only indexes 0 to 6 exist.
        Assert.Equal(7, screens.Length);
    }

    [Fact]
    public void AdRewardAddsItsPointsAndShowsTheMessage()
    {
        string[] screens = Play(Folder(), 1, "tap leader;ad 50;wait 0.6;wait 2");
        Assert.Contains("credits 1050 |", screens[3]);
        Assert.Contains("message: 50 / credits have been added to your account", screens[3]);
        // The menu shows the reward's points once the message has appeared.
        Assert.Contains("menu: 50\n", screens[4]);
        Assert.DoesNotContain("message:", screens[5]);
    }

    [Fact]
    public void LosingFocusSavesTheDataAndFocusBackReadsIt()
    {
        string folder = Folder();
        Play(folder, 1, "tap bonus;focus off");
        File.Delete(Path.Combine(folder, "playerprefs.txt"));
        // The credits survive deleting `playerprefs.txt`: 1250 from the bonus, less 1 for the
        // spin, so what focus off saved is kept apart from that file.
        Assert.Contains("credits 1249 |", Play(folder, 1, "tap spin")[2]);
    }
}
