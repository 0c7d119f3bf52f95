using System.Collections;
using System.Linq;
using UnityEngine;

public class SymbolResultData
{
    public string name;
    public bool hasSound;
    public bool hasAnimation;
    // What three, four and five equal symbols pay on a line, at a bet of 1.
    public float[] pays;
}

public class ResultItem
{
    public int line;
    // Vector2(row, reel) of each symbol of the win.
    public ArrayList symbolsPositions = new ArrayList();
    public SymbolResultData resultData;
}

public class ResultChecker
{
    public const string CLOUD = "sprites_8";
    private static ResultChecker instance;
    // The rows of each payline, reel by reel: 0 is the top row, 1 the middle and 2 the bottom.
    private static readonly int[][] paylines =
    {
        new[] { 1, 1, 1, 1, 1 }, new[] { 0, 0, 0, 0, 0 }, new[] { 2, 2, 2, 2, 2 }, new[] { 0, 1, 2, 1, 0 },
        new[] { 2, 1, 0, 1, 2 }, new[] { 0, 0, 1, 2, 2 }, new[] { 2, 2, 1, 0, 0 }, new[] { 1, 0, 0, 0, 1 },
        new[] { 1, 2, 2, 2, 1 }, new[] { 0, 1, 1, 1, 0 }, new[] { 2, 1, 1, 1, 2 }, new[] { 1, 0, 1, 2, 1 },
        new[] { 1, 2, 1, 0, 1 }, new[] { 0, 1, 0, 1, 0 }, new[] { 2, 1, 2, 1, 2 }, new[] { 1, 1, 0, 1, 1 },
        new[] { 1, 1, 2, 1, 1 }, new[] { 0, 2, 0, 2, 0 }, new[] { 2, 0, 2, 0, 2 }, new[] { 0, 2, 2, 2, 0 }
    };
    private static readonly float[][] pays =
    {
        new[] { 5f, 10f, 25f }, new[] { 5f, 15f, 30f }, new[] { 10f, 20f, 50f }, new[] { 10f, 25f, 75f },
        new[] { 15f, 40f, 100f }, new[] { 20f, 50f, 150f }, new[] { 25f, 75f, 200f }, new[] { 50f, 150f, 500f },
        new[] { 0f, 0f, 0f }
    };
    private SymbolResultData[] symbols;

    public static ResultChecker Instance
    {
        get
        {
            if (instance == null)
                instance = new ResultChecker();
            return instance;
        }
    }

    private ResultChecker()
    {
        // The cloud has no sound of its own and plays the generic win sound.
        symbols = pays.Select((p, i) => new SymbolResultData { name = "sprites_" + i, hasSound = i != 8, hasAnimation = true, pays = p }).ToArray();
    }

    public SymbolResultData getSymbolResultData(int index)
    {
        return symbols[index];
    }

    public SymbolResultData getSymbolResultData(string name)
    {
        return symbols.First(s => s.name == name);
    }

    /// <summary>
    /// reels[reel][row] are the symbol names in view. On each of the first lines paylines, three or
    /// more equal symbols from the left reel win that symbol's pay times (bet + 1). Clouds pay
    /// nothing on lines; cloudResult holds the position of every cloud in view.
    /// </summary>
    public float processResult(int lines, string[][] reels, float bet, out ArrayList singleWinList, out ArrayList cloudResult)
    {
        float winning = 0;
        singleWinList = new ArrayList();
        cloudResult = new ArrayList();
        for (int reel = 0; reel < reels.Length; reel++)
            for (int row = 0; row < reels[reel].Length; row++)
                if (reels[reel][row] == CLOUD)
                    cloudResult.Add(new Vector2(row, reel));
        for (int line = 0; line < lines; line++)
        {
            string first = reels[0][paylines[line][0]];
            int count = 1;
            while (count < reels.Length && reels[count][paylines[line][count]] == first)
                count++;
            if (count < 3 || first == CLOUD)
                continue;
            ResultItem item = new ResultItem { line = line, resultData = getSymbolResultData(first) };
            for (int reel = 0; reel < count; reel++)
                item.symbolsPositions.Add(new Vector2(paylines[line][reel], reel));
            singleWinList.Add(item);
            winning += item.resultData.pays[count - 3] * (bet + 1);
        }
        return winning;
    }

    /// <summary>
    /// Every tenth spin is a win: one random symbol, never the cloud, on the middle row of the
    /// first three reels. The list holds each wheel's result index, -1 where the wheel is free.
    /// </summary>
    public void getWinResult(int spinCount, int lines, out ArrayList resultList)
    {
        resultList = null;
        if (spinCount % 10 != 0)
            return;
        int symbol = Random.Range(0, symbols.Length - 1);
        resultList = new ArrayList { symbol, symbol, symbol, -1, -1 };
    }
}
