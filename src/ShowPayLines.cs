using UnityEngine;

/// <summary>
/// Shows the paylines and marks their numbers. lines[i] is payline i (0 is the middle row) and
/// lineNumbers[i] its number, i + 1.
/// </summary>
public class ShowPayLines : MonoBehaviour
{
    public GameObject[] lines;
    public GameObject[] lineNumbers;

    public void setLines(int count)
    {
        for (int i = 0; i < lines.Length; i++)
            lines[i].SetActive(i < count);
        showLineNumbers(count);
    }

    public void showLineNumbers(int count)
    {
        for (int i = 0; i < lineNumbers.Length; i++)
            lineNumbers[i].SetActive(i < count);
    }

    public void showLine(int line, System.Collections.ArrayList symbolTransforms, int reelCount)
    {
        lines[line].SetActive(true);
    }

    public void clearLines()
    {
        foreach (GameObject line in lines)
            line.SetActive(false);
    }
}
