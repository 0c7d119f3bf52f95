using System;
using System.Linq;
using UnityEngine;

namespace minigame
{
    /// <summary>
    /// The pick-a-box mini-game. Game n hides the prizes 100n, 50n, 0 and -50n, shuffled, under the
    /// boxes pick0 to pick3. The first box tapped reveals all four and raises OnWin with the chosen
    /// prize first and the others after it; cancel raises OnCancel.
    /// </summary>
    public class MiniGameObjects : MonoBehaviour
    {
        public delegate void WinAction(float[] amount);
        public static event WinAction OnWin;
        public static event Action OnCancel;

        // The texts on the boxes pick0 to pick3.
        public TextMesh[] boxTextMeshes;
        private int game;
        private float[] prizes;
        private bool picked;

        public void setMiniGame(int game)
        {
            this.game = game;
        }

        public void Init()
        {
            prizes = new float[] { 100 * game, 50 * game, 0, -50 * game };
            MyUtils.shuffleArray(prizes);
            picked = false;
            foreach (TextMesh box in boxTextMeshes)
                box.text = "?";
        }

        public void ShowMiniGame()
        {
            gameObject.SetActive(true);
        }

        public void CloseMiniGame()
        {
            gameObject.SetActive(false);
        }

        void Update()
        {
            string tapped = MyUtils.tappedName();
            int box = Array.IndexOf(boxTextMeshes.Select(t => t.gameObject.name).ToArray(), tapped);
            if (tapped == "cancel")
                OnCancel();
            else if (box >= 0 && !picked)
            {
                picked = true;
                for (int i = 0; i < prizes.Length; i++)
                    boxTextMeshes[i].text = prizes[i] + "";
                OnWin(new[] { prizes[box] }.Concat(prizes.Where((p, i) => i != box)).ToArray());
            }
        }
    }
}
