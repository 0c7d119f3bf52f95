using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// One reel. doSpin changes its three symbols at random for spinTime seconds, then stops on random
/// symbols from its strip (with the ResultIndex symbol in the middle row, unless that is -1) and
/// hands the three names, top to bottom, to its listener.
/// </summary>
public class Wheel : MonoBehaviour
{
    public interface OnRotationFinishedListener
    {
        void onRotationFinished(ICollection symbolNames);
    }

    // The reel strip: the sprites a stop is drawn from, with a symbol as often as it should come up.
    public Sprite[] sprites;
    // The three symbols in view, top to bottom, each with a SpriteRenderer and an Animator.
    public GameObject[] symbols = new GameObject[3];
    public float spinTime = 1f;
    public OnRotationFinishedListener RotationFinishedListener { get; set; }
    public int ResultIndex { get; set; } = -1;

    public void doSpin()
    {
        StartCoroutine("spinCoroutine");
    }

    IEnumerator spinCoroutine()
    {
        float stopTime = Time.time + spinTime;
        do
        {
            foreach (GameObject symbol in symbols)
                symbol.GetComponent<SpriteRenderer>().sprite = sprites[Random.Range(0, sprites.Length)];
            yield return null;
        }
        while (Time.time < stopTime);
        if (ResultIndex != -1)
        {
            string name = ResultChecker.Instance.getSymbolResultData(ResultIndex).name;
            symbols[1].GetComponent<SpriteRenderer>().sprite = sprites.First(s => s.name == name);
        }
        RotationFinishedListener.onRotationFinished(symbols.Select(s => s.GetComponent<SpriteRenderer>().sprite.name).ToArray());
    }

    // Positions count in half symbols, so row r is getSymbolAt(2 * r).
    public GameObject getSymbolAt(int position)
    {
        return symbols[position / 2];
    }
}
