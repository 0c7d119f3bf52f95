/*
 * Calls the game's rule objects directly, in the test process. `ResultChecker.Instance` supplies
 * line payouts, cloud positions and every-tenth-spin forced wins. `SlotsPreferences.Instance`
 * keeps stored values separate for each user. `Pay` builds a grid from three rows of symbol
 * numbers, top to bottom, in the reels[reel][row] shape `processResult` expects. Its bet is the
 * game's bet less one.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules that play rests on: what a spin pays, when a win is forced, and whose values are read.
public class RuleTests
{
    private static float Pay(int lines, float bet, string top, string middle, string bottom, out ArrayList wins, out ArrayList clouds)
    {
        // Each number becomes a sprite name such as "sprites_7".
        string[][] rows = new[] { top, middle, bottom }.Select(r => r.Split(' ').Select(s => "sprites_" + s).ToArray()).ToArray();
        string[][] reels = Enumerable.Range(0, 5).Select(reel => rows.Select(row => row[reel]).ToArray()).ToArray();
        return ResultChecker.Instance.processResult(lines, reels, bet, out wins, out clouds);
    }

    [Fact]
    public void LinesPayThreeOrMoreEqualSymbolsFromTheLeftTimesTheBetOnPlayedLinesOnly()
    {
        ArrayList wins, clouds;
        // Line 1 (middle) has five 7s, line 2 (top) three 0s that a fourth symbol breaks.
        Assert.Equal(500f, Pay(1, 0, "0 0 0 1 0", "7 7 7 7 7", "2 3 4 5 6", out wins, out clouds));
        // Line index 0 is the middle row and index 1 the top row.
        Assert.Equal(0, ((ResultItem)wins[0]).line);
        Assert.Equal(5, ((ResultItem)wins[0]).symbolsPositions.Count);
        // Adding the top line adds 5 for its three 0s, giving 505.
        Assert.Equal(505f, Pay(2, 0, "0 0 0 1 0", "7 7 7 7 7", "2 3 4 5 6", out wins, out clouds));
        Assert.Equal(3, ((ResultItem)wins[1]).symbolsPositions.Count);
        // Positions read (row, reel): the third matched symbol is on the top row, reel 2.
        Assert.Equal(new Vector2(0, 2), ((ResultItem)wins[1]).symbolsPositions[2]);
        // Four of a kind at a bet of 3 (passed as 2); two of a kind pays nothing.
        Assert.Equal(225f, Pay(1, 2, "0 1 2 3 4", "6 6 6 6 1", "2 3 4 5 6", out wins, out clouds));
        Assert.Equal(0f, Pay(20, 0, "0 1 2 3 4", "5 5 6 7 1", "2 3 4 5 6", out wins, out clouds));
        Assert.Empty(wins);
    }

    [Fact]
    public void CloudsPayNothingOnLinesAndEveryOneInViewIsListed()
    {
        ArrayList wins, clouds;
        // Symbol 8 is the cloud: one on top, five in the middle and one at the bottom make 7.
        Assert.Equal(0f, Pay(20, 0, "8 1 2 3 4", "8 8 8 8 8", "2 3 4 5 8", out wins, out clouds));
        Assert.Empty(wins);
        Assert.Equal(7, clouds.Count);
        Assert.Contains(new Vector2(2, 4), clouds.Cast<Vector2>());
        Pay(1, 0, "0 1 2 3 4", "5 5 6 7 1", "2 3 4 5 6", out wins, out clouds);
        // The cloud list is returned even when no cloud is in view.
        Assert.NotNull(clouds);
    }

    [Fact]
    public void EveryTenthSpinForcesANonCloudSymbolOnTheMiddleRowOfTheFirstThreeReels()
    {
        ArrayList result;
        for (int spin = 0; spin < 200; spin++)
        {
            // Spins 0, 10, 20 and so on force a result, giving 20 forced spins out of 200.
            ResultChecker.Instance.getWinResult(spin, 1, out result);
            if (spin % 10 != 0)
                Assert.Null(result);
            else
            {
                Assert.InRange((int)result[0], 0, 7);
                // The first three reels share one symbol from 0 to 7; the last two hold -1.
                Assert.Equal(new object[] { result[0], result[0], result[0], -1, -1 }, result.Cast<object>());
            }
        }
    }

    [Fact]
    public void EachUserKeepsValuesOfTheirOwn()
    {
        // A fresh data folder keeps values saved by other runs out of this test.
        Application.persistentDataPath = Directory.CreateTempSubdirectory("slots").FullName;
        SlotsPreferences preferences = SlotsPreferences.Instance;
        preferences.switchUser("Ann");
        preferences.Credits = 20.5f;
        preferences.MiniGameOrder = new[] { 3, 1, 2 };
        preferences.switchUser("Bob");
        // A user without saved values gets the default 1000 credits and no mini-game order.
        Assert.Equal(1000f, preferences.Credits);
        Assert.Null(preferences.MiniGameOrder);
        preferences.switchUser("Ann");
        Assert.Equal(20.5f, preferences.Credits);
        Assert.Equal(new[] { 3, 1, 2 }, preferences.MiniGameOrder);
    }
}
