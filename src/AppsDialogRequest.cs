using System;
using System.Collections;
using UnityEngine;

namespace dialogrequest
{
    /// <summary>
    /// The menu dialog. StartWinningsCounter counts its text up from 0 to the points just earned.
    /// </summary>
    public class AppsDialogRequest : MonoBehaviour
    {
        public TextMesh winningsTextMesh;

        public void StartWinningsCounter(int points)
        {
            StopCoroutine("WinningsCounterCoroutine");
            StartCoroutine("WinningsCounterCoroutine", points);
        }

        IEnumerator WinningsCounterCoroutine(int points)
        {
            // About 25 steps of at least 1, one a frame.
            int step = Math.Max(1, points / 25);
            for (int shown = 0; shown < points; shown += step)
            {
                winningsTextMesh.text = shown + "";
                yield return null;
            }
            winningsTextMesh.text = points + "";
        }
    }
}
