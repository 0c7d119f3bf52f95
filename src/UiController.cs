/*
 * Drives a five-reel slot machine screen. Taps are hit-tested against 2D colliders and routed by
 * collider name to bet, line, spin, sound, paytable and bonus actions. A spin takes the total bet
 * from SlotsPreferences credits and starts every wheel with an index from ResultChecker. Each
 * wheel reports back through onRotationFinished, and once all reels have stopped the result is
 * scored. Winnings are stored at once and then counted up on screen by coroutines, and free spins
 * or a mini game may follow. The shared flags isRunning and dialogShown gate input, and a
 * once-per-second timer drives the timed credit bonus.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Advertisements;
using dialogrequest;
using playgames;
using minigame;

public class UiController : MonoBehaviour, Wheel.OnRotationFinishedListener
{
    public float slideMagnitudeX;
    public float slideMagnitudeY;
    /// <summary>
    /// ProcessHit switches on collider.gameObject.name, so these strings must equal the names of
    /// the button GameObjects carrying the colliders.
    /// </summary>
    public const string B_AUDIO = "audio";
    public const string B_BETMAX = "betmax";
    public const string B_BETONE = "betone";
    public const string BAR_BONUS = "bonus";
    public const string B_LEADER = "leader";
    public const string B_SPIN = "spin";
    public const string B_LINES = "no_lines";
    public const string B_PAYTABLE = "paytable";
    public Sprite payTableButtonImage;
    public Sprite backToGameButtonImage;
    public GameObject paytableObject;
    public ParticleSystem coinParticles;
    public SpriteRenderer paytableButton;
    public GameObject soundButton;
    public GameObject tapjoyObject;
    public GameObject miniGameObject;
    public GameObject linesObject;
    public GameObject menuDialogRequest;
    public MessageDialog messageDialog;
    /// <summary>
    /// reelObjects must have at most five entries, because wheels and reelsResult are both sized
    /// five; its Length is also the count onRotationFinished waits for before scoring.
    /// </summary>
    public GameObject[] reelObjects = new GameObject[5];
    public TextMesh creditTextMesh;
    public TextMesh betTextMesh;
    public TextMesh paidTextMesh;
    public TextMesh totalBetTextMesh;
    public TextMesh linesTextMesh;
    public TextMesh freeSpinsTextMesh;
    public TextMesh freeSpinsWinningsMesh;
    public TextMesh bonusTextMesh;
    public GameObject GameButtons;
    public AudioClip[] winAudioClips;
    public Sprite audioOffSprite;
    public Sprite audioOnSprite;
    public Sprite[] bonusLevelsSprites;
    public Sprite[] bonusLevelNumberSprites;
    public Transform bonusCoinsObjectBottom;
    public NewObjectPoolerScript bonusLevelObjectPooler;
    public SpriteRenderer bonusLevelNumberRenderer;
    public GameObject bonusLevelImageObject;
    public ExitDialog exitDialogComponent;
    public AudioSource ambienceAudioSource;
    private String playLink;
    private int reelCount;
    /// <summary>
    /// Symbol names per reel for the current spin, stored in the order the stop callbacks arrive.
    /// </summary>
    private string[][] reelsResult;
    private AudioSource buttonSource;
    private AudioSource reelSpinSource;
    /// <summary>
    /// Bet per line; totalBetSum is always recomputed as betSum * linesCount before it is shown or
    /// deducted.
    /// </summary>
    private float betSum = 1f;
    private float totalBetSum = 1f;
    /// <summary>
    /// Part of the current win not yet counted into the credit display; it goes negative while a
    /// mini game loss is counted down.
    /// </summary>
    private float mWinning;
    private float winningsAdded;
    /// <summary>
    /// True from startGame until the win count finishes or no win occurs; while set, the bet, line,
    /// paytable and spin buttons do nothing.
    /// </summary>
    private bool isRunning;
    private bool minigameShown;
    private int spinCount;
    /// <summary>
    /// Credit figure shown during a count-up or count-down, seeded with the stored credits from
    /// before the win was applied.
    /// </summary>
    private float initialCredits;
    private Wheel[] wheels = new Wheel[5];
    /// <summary>
    /// Active paylines, kept in the range 1..20 by the lines button and set to 20 by bet max.
    /// </summary>
    private int linesCount = 1;
    /// <summary>
    /// While true, ProcessHit ignores all taps; the back key is then the only way to close mini
    /// game or menu from here.
    /// </summary>
    public bool dialogShown;
    /// <summary>
    /// Upper limit for the per-line bet.
    /// </summary>
    private float maxBet = 5f;
    private SlotsServerRequest request;
    private int adCounter;
    private MiniGameObjects miniGameObjComponent;
    /// <summary>
    /// Result array from the mini game; only element 0, the signed credit change, is read.
    /// </summary>
    private float[] miniGameWinnings;
    private AudioSource stopSource;
    private AudioSource winSource;
    private AudioSource loseSource;
    /// <summary>
    /// Holds one AudioSource per winAudioClips index: the clip's own source or the shared
    /// winSource. WinLinesCoroutine indexes it by the symbol number parsed from a result name.
    /// </summary>
    private ArrayList symbolSounds = new ArrayList();
    private AppsDialogRequest menuDialogComponent;
    private ShowPayLines showPayLines;
    private float initialPayTableXPos;
    private float initialButtonsYPosition;
    private float initialFreeCreditBarXPosition;
    /// <summary>
    /// Free spins still to be started; while above zero, button taps are ignored.
    /// </summary>
    private int noFreeSpins;
    /// <summary>
    /// Running total won in the current free spin round, including the tripling.
    /// </summary>
    private float amountFreeSpins;
    /// <summary>
    /// Set when the last free spin has been started, so the following checkFreeSpin brings the
    /// buttons back instead of spinning again.
    /// </summary>
    private bool closeFreeSpins;
    /// <summary>
    /// Countdown for a mini game that fell due during free spins; checkShowMiniGame shows it on the
    /// second call after free spins end.
    /// </summary>
    private int toShowMiniGame;
    /// <summary>
    /// Wait before the next automatic free spin, long enough for the winning lines to be shown
    /// once.
    /// </summary>
    private float nextSpinDelay;
    /// <summary>
    /// Number of bonus level sprites already stacked by freeCoinsTimerCoroutine.
    /// </summary>
    private int lastBonusLevelCount;
    private float bottomFreeCoinsLevelElementPos;
    private static string ENABLE_LOGGING_ANDROID = "enable_logging";

    void Awake()
    {
        updateCamera();
        // Activating and then deactivating the menu lets its components run their Awake once while
        // it stays hidden.
        menuDialogRequest.SetActive(true);
        menuDialogRequest.SetActive(false);
        showPayLines = linesObject.GetComponent<ShowPayLines>();
        menuDialogComponent = menuDialogRequest.GetComponent<AppsDialogRequest>();
        // Keeps the device screen from dimming during play.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        request = gameObject.GetComponent<SlotsServerRequest>();
        AndroidAdMobController.Instance.LoadAds();
        miniGameObjComponent = miniGameObject.GetComponent<MiniGameObjects>();
        MiniGameObjects.OnWin += new MiniGameObjects.WinAction(HandleOnWin);
        MiniGameObjects.OnCancel += new Action(HandleCancelMiniGame);
        isRunning = false;
        // Shows the stored credit figure.
        creditTextMesh.text = SlotsPreferences.Instance.Credits + "";
        for (int i = 0; i < reelObjects.Length; i++)
        {
            // Each wheel calls back into onRotationFinished when it stops.
            wheels[i] = reelObjects[i].GetComponent<Wheel>();
            wheels[i].RotationFinishedListener = this;
        }
        reelsResult = new string[5][];
        buttonSource = AddAudio("sounds/button", false, true, 1f);
        reelSpinSource = AddAudio("sounds/spin", false, true, 1f);
        SpriteRenderer renderer = soundButton.GetComponent<SpriteRenderer>();
        // Sound 0 means muted, since playSound plays only at 1; the button then shows
        // audioOnSprite.
        if(SlotsPreferences.Instance.Sound == 0)
        {
            renderer.sprite = audioOnSprite;
            ambienceAudioSource.Stop();
        }
        else
        {
            renderer.sprite = audioOffSprite;
            ambienceAudioSource.Play();
        }
        // Rest positions that the paytable and button slide coroutines animate back to.
        initialPayTableXPos = paytableObject.transform.position.x;
        initialButtonsYPosition = GameButtons.transform.position.y;
        updateCredits();
        // Starting height for stacking bonus level sprites, restored when the bonus cycle wraps.
        bottomFreeCoinsLevelElementPos = bonusCoinsObjectBottom.transform.position.y;
    }

    /// <summary>
    /// Cancelling ends the mini game with no credit change and resumes any pending free spin
    /// sequence.
    /// </summary>
    private void HandleCancelMiniGame()
    {
        isRunning = false;
        dialogShown = false;
        miniGameObjComponent.CloseMiniGame();
        checkFreeSpin();
    }

    /// <summary>
    /// Handles the mini game result. The sign of amount[0] picks the path. In both animated paths
    /// the stored credits change at once and only the display is counted. For example, a win of 250
    /// starts ScoreMiniGameCoroutine, a loss of 500 subtracts 500 and clamps at zero, and 0 closes
    /// the game immediately.
    /// </summary>
    void HandleOnWin(float[] amount)
    {
        dialogShown = false;
        miniGameWinnings = amount;
        if(amount[0]>0)
        {
            initialCredits = SlotsPreferences.Instance.Credits;
            SlotsPreferences.Instance.Credits += amount[0];
            StartCoroutine("ScoreMiniGameCoroutine");
        }
        else
            if (amount[0] < 0)
            {
                initialCredits = SlotsPreferences.Instance.Credits;
                SlotsPreferences.Instance.Credits += amount[0];
                if(SlotsPreferences.Instance.Credits < 0)
                    SlotsPreferences.Instance.Credits = 0;
                StartCoroutine("DecScoreMiniGameCoroutine");
            }
            else
            {
                mWinning = 0;
                updateCredits();
                miniGameObjComponent.CloseMiniGame();
                isRunning = false;
                checkFreeSpin();
            }
    }

    void OnApplicationPause(bool pauseStatus)
    {
    }

    /// <summary>
    /// Scales the orthographic size by the viewport-rect aspect divided by the screen aspect. For a
    /// full 1×1 rect on a 1920×1080 screen, that is 1 / 1.777, so the size is multiplied by 0.5625.
    /// </summary>
    void updateCamera()
    {
        Camera cam = Camera.main;
        float targetaspect = cam.rect.width / cam.rect.height;
        float windowaspect = (float)Screen.width / Screen.height;
        cam.orthographicSize = cam.orthographicSize * (targetaspect / windowaspect);
    }

    /// <summary>
    /// Counts a mini game loss down on screen after 1.5 s, playing the lose sound.
    /// </summary>
    IEnumerator DecScoreMiniGameCoroutine()
    {
        float soundDuration = 1.358f;
        yield return new WaitForSeconds(1.5f);
        // Free spins are resumed before the counting starts, so the two run side by side.
        checkFreeSpin();
        if(loseSource == null)
            loseSource = AddAudio("sounds/lose", false, true, 1f);
        playSound(loseSource);
        miniGameObjComponent.CloseMiniGame();
        mWinning = miniGameWinnings[0];
        // Each step removes |loss| × 0.02 / 1.358 credits every 0.01 s. For a loss of 500 that is
        // 7.36, truncated to 7, so the loop ends after 72 steps.
        int decreaseAmount = (int)(Math.Abs(mWinning) * 0.02f / soundDuration);
        if(decreaseAmount < 1)
            decreaseAmount = 1;
        while(mWinning < 0)
        {
            mWinning += decreaseAmount;
            initialCredits -= decreaseAmount;
            creditTextMesh.text = initialCredits + "";
            yield return new WaitForSeconds(0.01f);
        }
        // The display is finally reset to the stored credits, so any excess from the last step
        // does not remain.
        updateCredits();
        isRunning = false;
    }

    /// <summary>
    /// Counts a mini game win up on screen after 1.5 s, first showing it in the paid field.
    /// </summary>
    IEnumerator ScoreMiniGameCoroutine()
    {
        yield return new WaitForSeconds(1.5f);
        checkFreeSpin();
        miniGameObjComponent.CloseMiniGame();
        playSound(winSource);
        // The win is added to any amount still pending in mWinning rather than replacing it.
        mWinning += miniGameWinnings[0];
        paidTextMesh.text = mWinning + "";
        yield return new WaitForSeconds(0.9f);
        float noCalls = 12.5f;
        // The win is spread over roughly 12.5 steps 0.08 s apart. For example, 250 gives a step of
        // 20, and the loop runs 13 times until mWinning drops to -10.
        int increaseAmount = (int)(Math.Abs(mWinning) / noCalls);
        if(increaseAmount < 1)
            increaseAmount = 1;
        while(mWinning > 0.1)
        {

            mWinning -= increaseAmount;
            initialCredits += increaseAmount;
            winningsAdded += 1f;
            creditTextMesh.text = initialCredits + "";
            yield return new WaitForSeconds(0.08f);
        }
        updateCredits();
        isRunning = false;
    }

    void Start()
    {
        // On first launch, the guest user is selected and the flag cleared, so this runs once.
        if(SlotsPreferences.Instance.PlayerPrefsFirstTime)
        {
            SlotsPreferences.Instance.switchUser("Guest");
            SlotsPreferences.Instance.User = "Guest";
            SlotsPreferences.Instance.PlayerPrefsFirstTime = false;
        }
        if(SlotsPreferences.Instance.HasLogInGplus)
            GameManager.Instance.Authenticate();
        showPayLines.showLineNumbers(linesCount);
        linesTextMesh.text = linesCount + "";
        winSource = AddAudio("sounds/symbols/sprites_8", false, true, 1f);
        // Index i of winAudioClips must match the symbol index used by ResultChecker, because
        // symbolSounds is later read by symbol number.
        for(int i=0; i < winAudioClips.Count(); i++)
        {
            if(ResultChecker.Instance.getSymbolResultData(i).hasSound)
                symbolSounds.Add(AddAudio(winAudioClips[i], false, true, 1f));
            else
                symbolSounds.Add(winSource);
        }
        // Runs for the object's lifetime, updating the bonus bar every second.
        StartCoroutine("freeCoinsTimerCoroutine");
        // FreeCoinsIndex stays in 0..3 through the modulo in GiveCreditBonus, so this array needs
        // four sprites.
        bonusLevelNumberRenderer.sprite = bonusLevelNumberSprites[SlotsPreferences.Instance.FreeCoinsIndex];
        UnityAdsExample.Instance.PointsCallback = HandleTapPointsEarned;
    }

    /// <summary>
    /// Saves external data when focus is lost and reads it back when focus returns.
    /// </summary>
    void OnApplicationFocus(bool resumed)
    {
        if (!resumed)
            SlotsPreferences.Instance.saveExternalData();
        else
            SlotsPreferences.Instance.tryReadExternalData();
    }

    /// <summary>
    /// Adds earned points to the stored credits and shows a message that closes after 2 s. If the
    /// menu dialog is visible, it also runs its own winnings counter.
    /// </summary>
    public void HandleTapPointsEarned(int points)
    {
        if(menuDialogComponent.gameObject.activeInHierarchy)
            menuDialogComponent.StartWinningsCounter(points);
        SlotsPreferences.Instance.Credits += points;
        updateCredits();
        showMessage("credits have been added to your account",string.Empty+points,MessageDialog.MessageType.OK);
        StartCoroutine("closeCreditsMessage");
    }

    public void HandleSpendTapPointsSucceeded(int points)
    {
    }

    private void resolveTapJoyPoints(int points)
    {
    }

    void Update()
    {

        if (Input.GetMouseButtonDown(0))
        {
            // Converts the click to a world point at z 0; the topmost collider there, if any,
            // selects the action by its name.
            Vector3 wp = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
            Vector2 touchPos = new Vector2(wp.x, wp.y);
            Collider2D collider = Physics2D.OverlapPoint(touchPos);
            if (collider != null)
            {
                ProcessHit(collider);
            }
        }
        processBackPress();
    }

    /// <summary>
    /// The back key works by priority: it hides an open paytable, otherwise closes an open dialog,
    /// cancelling the mini game if that is the one shown. With nothing open, it opens the exit
    /// dialog and blocks taps.
    /// </summary>
    void processBackPress()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (paytableObject.activeInHierarchy)
                hidePayTable();
            else
                if (dialogShown)
                {
                    if(miniGameObjComponent.gameObject.activeInHierarchy)
                        HandleCancelMiniGame();
                    else
                        removeHUD();
                }
                else
                {
                    adCounter += 1;
                    exitDialogComponent.gameObject.SetActive(true);
                    dialogShown = true;
                }
        }
    }

    public void setDialogShown(bool shown)
    {
        dialogShown = shown;
    }

    void ProcessHit(Collider2D collider)
    {
        // While a dialog is open, every tap is ignored.
        if(dialogShown)
            return;
        showPayLines.clearLines();
        StopCoroutine("WinLinesCoroutine");
        //if a payline is active - hit => end the animation and show the minigame if is the case
        if(mWinning > 0 && isRunning)
        {
            if(!minigameShown)
                checkShowMiniGame();
            // The tap then goes on to its button, so a spin tap can start the next spin at once.
            // The spin case's mini game check stops that if a mini game has just opened.
            StopCreditTransfer();
        }
        if (paytableObject.activeInHierarchy)
            hidePayTable();
        showPayLines.clearLines();
        // During free spins, taps only clear lines and stop a count; every button is ignored.
        if(noFreeSpins > 0)
            return;
        switch (collider.gameObject.name)
        {
            case BAR_BONUS:
                {
                    GiveCreditBonus();
                    break;
                }
            case B_BETONE:
                {
                    if (!isRunning)
                    {
                        // The highest affordable per-line bet: maxBet if credits cover it on all
                        // lines, otherwise credits / linesCount truncated. With 12 credits on 5
                        // lines, the limit is 2.
                        float condition = SlotsPreferences.Instance.Credits >= maxBet * linesCount ? maxBet : (int)(SlotsPreferences.Instance.Credits / linesCount);
                        if (condition == 0)
                        {
                            checkRefill();
                            betSum = 0;
                        }
                        else
                            betSum += betSum < condition ? 1 : -condition + 1;
                        totalBetSum = betSum * linesCount;
                        playSound(buttonSource);
                        betTextMesh.text = betSum + "";
                        totalBetTextMesh.text = totalBetSum + "";
                    }
                    break;
                }
            case B_BETMAX:
                {
                    
                    if (!isRunning)
                    {
                        // Bet max forces all 20 lines and the highest affordable bet, then spins
                        // at once if that bet is above zero. With 60 credits, 60 < 5 × 20, so the
                        // bet is 60 / 20 = 3 and the total is 60.
                        linesCount = 20;//score as if max lines
                        showPayLines.showLineNumbers(linesCount);
                        betSum = SlotsPreferences.Instance.Credits >= maxBet * linesCount ? maxBet : (int)(SlotsPreferences.Instance.Credits / linesCount);
                        totalBetSum = betSum * linesCount;
                        checkRefill();
                        playSound(buttonSource);
                        betTextMesh.text = betSum + "";
                        totalBetTextMesh.text = totalBetSum + "";
                        linesTextMesh.text = linesCount + "";
                        if (totalBetSum > 0)
                            if (SlotsPreferences.Instance.Credits - totalBetSum >= 0)
                            if (!miniGameObject.activeInHierarchy)
                            {
                                playSound(buttonSource);
                                paidTextMesh.text = "0";
                                if (paytableObject.activeInHierarchy)
                                    hidePayTable();
                                startGame();
                                // Credits are taken after startGame; the result does not depend on
                                // them, as it comes from SpinCount and linesCount.
                                SlotsPreferences.Instance.Credits -= totalBetSum;
                                creditTextMesh.text = SlotsPreferences.Instance.Credits + "";
                            }
                    }
                    break;
                }
            case B_SPIN:
                {
                    if (!isRunning)
                    {
                        // At exactly zero credits, the menu opens to offer more before the bet is
                        // checked.
                        checkRefill();
                        // An unaffordable bet is cut to what credits allow per line. For example,
                        // 15 credits with 10 lines at bet 2 become bet 1, total 10.
                        if (SlotsPreferences.Instance.Credits - totalBetSum < 0)
                        {
                            betSum = (int)( SlotsPreferences.Instance.Credits / linesCount);
                            totalBetSum = betSum * linesCount;
                            betTextMesh.text = betSum + "";
                            totalBetTextMesh.text = totalBetSum + "";
                        }
                        // A bet left at zero is raised to 1 when credits still cover one per line.
                        // Otherwise the total stays 0 and no spin starts; for example, 5 credits
                        // with 10 lines does not spin.
                        if (betSum == 0 && SlotsPreferences.Instance.Credits >= linesCount)
                        {
                            betSum = 1;
                            totalBetSum = betSum * linesCount;
                            betTextMesh.text = betSum + "";
                            totalBetTextMesh.text = totalBetSum + "";
                        }
                        if (totalBetSum > 0)
                        {
                            if (!miniGameObject.activeInHierarchy)
                            {
                                paidTextMesh.text = "0";
                                playSound(buttonSource);
                                if (paytableObject.activeInHierarchy)
                                    hidePayTable();
                                startGame();
                                SlotsPreferences.Instance.Credits -= totalBetSum;
                                creditTextMesh.text = SlotsPreferences.Instance.Credits + "";
                            }
                        }
                    }
                    break;
                }
            case B_AUDIO:
                {
                    toggleSound(collider);
                    playSound(buttonSource);
                    break;
                }
            case B_LEADER:
                {
                    playSound(buttonSource);
                    showMenuDialog();
                    break;
                }
            case B_PAYTABLE:
                {
                    if (!isRunning)
                    {
                        playSound(buttonSource);
                        if (paytableObject.activeInHierarchy)
                            hidePayTable();
                        else
                            showPayTable();
                    }
                    break;
                }
            case B_LINES:
                {
                    if (!isRunning)
                    {
                        playSound(buttonSource);
                        linesCount = (linesCount + 1) % 21;
                        if (totalBetSum <= SlotsPreferences.Instance.Credits)
                            linesCount = linesCount != 0 ? linesCount : 1;
                        else
                            linesCount = 1;
                        totalBetSum = linesCount * betSum;
                        StopCoroutine("hideLines");
                        // Restarting hideLines means the preview clears 2 s after the last tap,
                        // not the first.
                        StartCoroutine("hideLines");
                        linesTextMesh.text = linesCount + "";
                        showPayLines.setLines(linesCount);
                        totalBetTextMesh.text = totalBetSum + "";
                    }
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// Pays the timed bonus only when checkFreeCoinsPeriod reports the period over; otherwise it
    /// returns 0.
    /// </summary>
    public float GiveCreditBonus()
    {
        int stage;
        if (checkFreeCoinsPeriod(out stage))
        {
            playSound(buttonSource);
            bonusLevelImageObject.SetActive(false);
            // The bonus grows with the index: 250, 500, 750, 1000, then the index wraps and it
            // starts again at 250.
            float bonusSum = (250 * (SlotsPreferences.Instance.FreeCoinsIndex + 1));
            SlotsPreferences.Instance.FreeCoinsIndex = (short)((SlotsPreferences.Instance.FreeCoinsIndex + 1) % 4);
            bonusLevelNumberRenderer.sprite = bonusLevelNumberSprites[SlotsPreferences.Instance.FreeCoinsIndex];
            SlotsPreferences.Instance.Credits += bonusSum;
            updateCredits();
            paidTextMesh.text = bonusSum + "";
            coinParticles.gameObject.SetActive(true);
            coinParticles.maxParticles = (int)bonusSum;
            coinParticles.Play();
            StartCoroutine("closeParticles");
            // Storing the current time in milliseconds restarts the recharge period.
            SlotsPreferences.Instance.LastTime = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
            // The stacked sprite count jumps to the new index's base, so the timer continues
            // stacking from the next tier.
            lastBonusLevelCount = SlotsPreferences.Instance.FreeCoinsIndex * 8;
            // After the fourth bonus, the index wraps to 0, so the stacked sprites are returned to
            // the pool and the stack anchor goes back to its start.
            if (SlotsPreferences.Instance.FreeCoinsIndex == 0)
            {
                bonusLevelObjectPooler.ClearPooledObject();
                bonusCoinsObjectBottom.transform.position = new Vector3(bonusCoinsObjectBottom.transform.position.x, bottomFreeCoinsLevelElementPos, bonusCoinsObjectBottom.transform.position.z);
            }
            return bonusSum;
        }
        return 0;
    }

    IEnumerator hideLines()
    {
        yield return new WaitForSeconds(2F);
        showPayLines.clearLines();
    }

    /// <summary>
    /// Stopping by name cancels a slide in progress, so a reverse tap takes over smoothly.
    /// </summary>
    private void showPayTable()
    {
        StopCoroutine("paytableCoroutine");
        paytableButton.sprite = backToGameButtonImage;
        paytableObject.SetActive(true);
        StartCoroutine("paytableCoroutine",1);
    }

    private void hidePayTable()
    {
        StopCoroutine("paytableCoroutine");
        paytableButton.sprite = payTableButtonImage;
        StartCoroutine("paytableCoroutine",-1);
    }

    /// <summary>
    /// Direction 1 slides the paytable to x = 0; any other value slides it back to its rest x and
    /// deactivates it. Each frame covers 10% of the remaining distance. From x = 10, that takes 51
    /// frames to get within 0.05, then the position snaps. The loops expect the rest x to be right
    /// of zero.
    /// </summary>
    IEnumerator paytableCoroutine(int direction)
    {
        if(direction > 0)
        {
            while(paytableObject.transform.position.x > 0.05)
            {
                Vector3 pos = paytableObject.transform.position;
                pos.x = Mathf.Lerp(pos.x, 0, 0.1f);
                paytableObject.transform.position = pos;
                yield return null;
            }
            paytableObject.transform.position = new Vector3(0f, paytableObject.transform.position.y, paytableObject.transform.position.z);
        }
        else
        {
            while(paytableObject.transform.position.x < initialPayTableXPos - 0.05)
            {
                Vector3 pos = paytableObject.transform.position;
                pos.x = Mathf.Lerp(pos.x, initialPayTableXPos, 0.1f);
                paytableObject.transform.position = pos;
                yield return null;
            }
            paytableObject.transform.position = new Vector3(initialPayTableXPos, paytableObject.transform.position.y, paytableObject.transform.position.z);
            paytableObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each second, this refreshes the bonus text and stack. levelStage is the period's elapsed
    /// eighths, 0..8. Adding FreeCoinsIndex × 8 gives the level count. For example, at index 1,
    /// halfway through, the count is 12; if 8 were stacked, four sprites of tier 1 are added.
    /// </summary>
    IEnumerator freeCoinsTimerCoroutine()
    {
        while(true)
        {
            int levelStage = 0;
            if(checkFreeCoinsPeriod(out levelStage))
                if(!bonusLevelImageObject.activeInHierarchy)
                    bonusLevelImageObject.SetActive(true);
            int currentLevelCount = SlotsPreferences.Instance.FreeCoinsIndex * 8 + levelStage;
            if(currentLevelCount > lastBonusLevelCount)
            {
                for(int i=lastBonusLevelCount;i< currentLevelCount;i++)
                {
                    // Every eight levels share one sprite, so bonusLevelsSprites needs four
                    // entries for levels up to 31.
                    int j = i / 8;
                    GameObject go = bonusLevelObjectPooler.GetPooledObject();
                    go.SetActive(true);
                    go.transform.position = bonusCoinsObjectBottom.position;
                    go.transform.rotation = Quaternion.identity;
                    ((SpriteRenderer)go.GetComponent<Renderer>()).sprite = bonusLevelsSprites[j];
                    // Each sprite is placed at the anchor, and the anchor then moves up by that
                    // sprite's height, so sprites stack without gaps.
                    bonusCoinsObjectBottom.position = new Vector3(go.transform.position.x, go.transform.position.y + ((SpriteRenderer)go.GetComponent<Renderer>()).bounds.size.y, go.transform.position.z);
                }
                lastBonusLevelCount = currentLevelCount;
            }
            yield return new WaitForSeconds(1f);
        }
    }
    
    /// <summary>
    /// Direction 1 activates the game buttons and slides them up to rest. Otherwise they slide 20
    /// units down and are deactivated. Lerp factors of 0.06 and 0.04 set the speed.
    /// </summary>
    IEnumerator uiFreeSpinsCoroutine(int direction)
    {
        float buttonsOffset = 20f;
        if(direction > 0)
        {
            GameButtons.SetActive(true);
            while(GameButtons.transform.position.y < initialButtonsYPosition - 0.06f)
            {
                Vector3 pos = GameButtons.transform.position;
                pos.y = Mathf.Lerp(pos.y, initialButtonsYPosition, 0.06f);
                GameButtons.transform.position = pos;
                yield return null;
            }
            GameButtons.transform.position = new Vector3(GameButtons.transform.position.x, initialButtonsYPosition, GameButtons.transform.position.z);
        }
        else
        {
            while(GameButtons.transform.position.y > initialButtonsYPosition - buttonsOffset + 0.04f)
            {
                Vector3 pos = GameButtons.transform.position;
                pos.y = Mathf.Lerp(pos.y, initialButtonsYPosition - buttonsOffset, 0.04f);
                GameButtons.transform.position = pos;
                yield return null;
            }
            GameButtons.transform.position = new Vector3(GameButtons.transform.position.x,  initialButtonsYPosition - buttonsOffset, GameButtons.transform.position.z);
            GameButtons.SetActive(false);
        }
    }

    private void showMenuDialog()
    {
        menuDialogRequest.SetActive(true);
        dialogShown = true;
    }

    private void toggleSound(Collider2D collider)
    {
        SpriteRenderer renderer = collider.GetComponent<SpriteRenderer>();
        // Flips Sound between 0 and 1. Unmuting during a spin restarts the reel sound, since
        // playReelSpin was silent while muted.
        SlotsPreferences.Instance.Sound = (SlotsPreferences.Instance.Sound + 1) % 2;
        if(SlotsPreferences.Instance.Sound == 0)
        {
            renderer.sprite = audioOnSprite;
            if(reelSpinSource.isPlaying)
                reelSpinSource.Stop();
            ambienceAudioSource.Stop();
        }
        else
        {
            if(isRunning)
                playReelSpin();
            ambienceAudioSource.Play();
            renderer.sprite = audioOffSprite;
        }
    }

    /// <summary>
    /// The persisted SpinCount and linesCount select the outcome. resultList gives one index per
    /// wheel, and -1 is passed to every wheel when no list comes back.
    /// </summary>
    private void startGame()
    {
        spinCount++;
        reelCount = 0;
        isRunning = true;
        playReelSpin();
        ArrayList resultList;
        ResultChecker.Instance.getWinResult(SlotsPreferences.Instance.SpinCount, linesCount, out resultList);
        for (int i = 0; i < wheels.Count(); i++)
        {
            if (resultList != null)
                wheels[i].ResultIndex = (int)resultList[i];
            else
                wheels[i].ResultIndex = -1;
            wheels[i].doSpin();
        }
        SlotsPreferences.Instance.SpinCount += 1;
        // The counter restarts at 0 past 100,000,000; checkMiniGame reads this persisted value.
        if(SlotsPreferences.Instance.SpinCount > 100000000)
            SlotsPreferences.Instance.SpinCount = 0;
    }

    private void playReelSpin()
    {
        // Stopping first makes the spin sound restart from its beginning.
        if(reelSpinSource.isPlaying)
            reelSpinSource.Stop();
        playSound(reelSpinSource);
    }

    /// <summary>
    /// Each call adds a new AudioSource component to this GameObject, so callers keep the returned
    /// source and create it only once.
    /// </summary>
    private AudioSource AddAudio(AudioClip clip, bool loop, bool playAwake, float vol)
    {
        AudioSource newAudio = gameObject.AddComponent<AudioSource>();
        newAudio.clip = clip;
        newAudio.loop = loop;
        newAudio.playOnAwake = playAwake;
        newAudio.volume = vol;
        return newAudio;
    }

     private AudioSource AddAudio(String clipName, bool loop, bool playAwake, float vol)
    {
        // The path is relative to a Resources folder; a missing clip yields a null clip.
        AudioClip clip = Resources.Load<AudioClip>(clipName);
        AudioSource newAudio = gameObject.AddComponent<AudioSource>();
        newAudio.clip = clip;
        newAudio.loop = loop;
        newAudio.playOnAwake = playAwake;
        newAudio.volume = vol;
        return newAudio;
    }

    public void playSound(AudioSource soundSource)
    {
        // Only Sound 1 plays; PlayDelayed(0) starts at once.
        if (SlotsPreferences.Instance.Sound == 1)
        {
            soundSource.PlayDelayed(0f);
        }
    }

    public void removeHUD()
    {
        menuDialogRequest.SetActive(false);
        dialogShown = false;
    }

    private void loggedIn(bool isLogged)
    {
        updateCredits();
    }

    public void updateCredits()
    {
        creditTextMesh.text = SlotsPreferences.Instance.Credits + "";
    }

    /// <summary>
    /// Ends any count-up or count-down and the win-line display. The stored credits already include
    /// the win, so showing them directly loses nothing. This also clears isRunning, so input is
    /// accepted again.
    /// </summary>
    public void StopCreditTransfer()
    {
        isRunning = false;
        StopCoroutine("ScoreCoroutine");
        StopCoroutine("DecScoreMiniGameCoroutine");
        StopCoroutine("ScoreMiniGameCoroutine");
        StopCoroutine("WinLinesCoroutine");
        paidTextMesh.text = "0";
        mWinning = 0;
        updateCredits();
    }

    public void checkRefill()
    {
        // Only exactly zero credits opens the refill menu.
        if(SlotsPreferences.Instance.Credits == 0)
        {
            showMenuDialog();
            StartCoroutine("showCreditsMessage");
        }
    }

    IEnumerator showCreditsMessage()
    {
        // Waits one frame after the menu is opened before showing the message over it.
        yield return null;
        showMessage("No credits available in game, get more credits.","No credits!",MessageDialog.MessageType.NO_CREDITS);
        StartCoroutine("closeCreditsMessage");
    }

    IEnumerator closeCreditsMessage()
    {
        yield return new WaitForSeconds(2f);
        hideMessage();
    }

    /// <summary>
    /// Counts a slot win into the display after 0.9 s, in about five steps. mWinning is decreased
    /// before each test. For a win of 100, the step is 20, so the display shows four increments and
    /// then jumps to the stored total.
    /// </summary>
    IEnumerator ScoreCoroutine() {
        yield return new WaitForSeconds(0.9f );
        float noCalls = 5f;
        int decreaseAmount = (int)(Math.Abs(mWinning) / noCalls);
        if(decreaseAmount < 1)
            decreaseAmount = 1;
        while ((mWinning -= decreaseAmount) > 0.1)
        {
            initialCredits += decreaseAmount;
            creditTextMesh.text = initialCredits + "";
            yield return new WaitForSeconds(0.08f);
        }
        updateCredits();
        mWinning = 0;
        // isRunning is cleared before the mini game check, which sets it again if a mini game
        // opens.
        isRunning = false;
        checkShowMiniGame();
    }
    #region Minigame methods definition
	/// <summary>
	/// Mini games 1..5 are shown in a shuffled order kept in SlotsPreferences. The order is
	/// reshuffled once every position has been used or when none is stored.
	/// </summary>
	public void showMiniGame()
	{
        dialogShown = true;
        if(SlotsPreferences.Instance.MiniGameOrder == null || SlotsPreferences.Instance.MiniGameOrder.Length <= SlotsPreferences.Instance.NextMiniGamePosition)
        {
            float[] games = new float[]{1f, 2f, 3f, 4f, 5f};
            SlotsPreferences.Instance.NextMiniGamePosition = 0;
            MyUtils.shuffleArray(games);
            SlotsPreferences.Instance.MiniGameOrder = games.Select(x => (int)x).ToArray();
        }
        // The post-increment both selects this game and advances the position for the next call.
        miniGameObjComponent.setMiniGame(SlotsPreferences.Instance.MiniGameOrder[SlotsPreferences.Instance.NextMiniGamePosition++]);
		miniGameObjComponent.Init();
		miniGameObjComponent.ShowMiniGame();
  	}	

  	public void checkShowMiniGame()
  	{
        // A mini game deferred during free spins counts down here: the first call after free spins
        // end goes from 2 to 1, and the second shows it.
        if(!closeFreeSpins && noFreeSpins <= 0 && toShowMiniGame > 0)
        {
            if(toShowMiniGame == 1)
            {
                toShowMiniGame = 0;
                showMiniGame();
            }
            else
                toShowMiniGame--;
        }
  		if(checkMiniGame())
        {
            minigameShown = true;
            // NextMiniGame steps 0 → 1 → 2 and then stays at 2, choosing which tier sets the
            // spacing of the next mini games.
            if(SlotsPreferences.Instance.NextMiniGame < 1)
                SlotsPreferences.Instance.NextMiniGame = 1;
            else
                if(SlotsPreferences.Instance.NextMiniGame < 2)
                    SlotsPreferences.Instance.NextMiniGame = 2;
                else
                    if(SlotsPreferences.Instance.NextMiniGame > 2)
                        SlotsPreferences.Instance.NextMiniGame = 2;
            // Keeps spins blocked while the mini game is open.
            isRunning = true;
  			showMiniGame();
        }
        else
            minigameShown = false;
  	}

    /// <summary>
    /// A mini game is due when the persisted SpinCount is a positive multiple of the current tier.
    /// With a tier of 20, it is due on spins 20, 40 and so on. The modulo keeps the tier index
    /// inside miniGameTiers.
    /// </summary>
    public bool checkMiniGame()
    {
        int spinCount = SlotsPreferences.Instance.SpinCount;
        if (spinCount > 0 && spinCount % SlotsPreferences.Instance.miniGameTiers[SlotsPreferences.Instance.NextMiniGame % SlotsPreferences.Instance.miniGameTiers.Length] == 0)
        {
            if (noFreeSpins > 0)
            {
                // During free spins, the mini game is deferred rather than dropped.
                toShowMiniGame = 2;
                return false;
            }
            return true;
        }
        else
            return false;
    }
    #endregion
    public void showMessage(string message, string title, MessageDialog.MessageType type, bool blurBg=true)
    {
        messageDialog.Message = message;
        messageDialog.Title = title;
        messageDialog.Type = type;
        messageDialog.BlurBg = blurBg;
        messageDialog.gameObject.SetActive(true);
    }

    public void hideMessage()
    {
        if(messageDialog.gameObject.activeInHierarchy)
            messageDialog.gameObject.SetActive(false);
    }

    IEnumerator messageCloseCoroutine()
    {
        yield return new WaitForSeconds(2f);
        hideMessage();
    }
    /// <summary>
    /// Shows each winning line in turn, forever, until stopped by name. For each line, it collects
    /// the symbol transforms, the animators of animated symbols and the symbol numbers. It plays
    /// the line's sound only on the first pass and only with no dialog open. Animators get their
    /// symbol number for 1 s, then -1, and a 0.5 s pause follows.
    /// </summary>
    IEnumerator WinLinesCoroutine(ArrayList resultList)
    {
        ArrayList animationsList = new ArrayList();
        ArrayList symbolsTransforms = new ArrayList();
        ArrayList symbolNumbers = new ArrayList();
        ArrayList auxSounds = new ArrayList();
        for(int i=0;i<resultList.Count;i++)
        {
            animationsList.Add(new ArrayList());
            symbolsTransforms.Add(new ArrayList());
            symbolNumbers.Add(new ArrayList());
            int winSymbolNo = -1;
            foreach(Vector2 pos in ((ResultItem)resultList[i]).symbolsPositions)
            {
                // pos.y picks the wheel; the row index is doubled for getSymbolAt.
                GameObject go = wheels[(int)pos.y].getSymbolAt((int)(2 * pos.x));
                ((ArrayList)symbolsTransforms[i]).Add(go.transform);
                string symbolName = ((SpriteRenderer)go.GetComponent<Renderer>()).sprite.name;
                // The symbol number is the digits of the sprite name, so sprites_8 yields 8. A
                // name without digits makes Int32.Parse throw.
                int symbolNumber = Int32.Parse(Regex.Replace(symbolName, "[^\\d]", string.Empty));
                // The digits of the result's name select the entry in symbolSounds.
                winSymbolNo = Int32.Parse(Regex.Replace(((ResultItem)resultList[i]).resultData.name, "[^\\d]", string.Empty));
                ((ArrayList)symbolNumbers[i]).Add(symbolNumber);
                SymbolResultData symbolResultData = ResultChecker.Instance.getSymbolResultData(symbolName);
                if(symbolResultData.hasAnimation)
                {
                    Animator anim = go.GetComponent<Animator>();
                    ((ArrayList)animationsList[i]).Add(anim);
                }
            }
            if(((ResultItem)resultList[i]).resultData.hasSound)
                auxSounds.Add(symbolSounds[winSymbolNo]);
            else
                auxSounds.Add(winSource);
        }
        bool firstShow = true;
        while(true)
        {
            for(int i=0;i<resultList.Count;i++)
            {
                showPayLines.showLine(((ResultItem)resultList[i]).line, (ArrayList)symbolsTransforms[i], wheels.Count());
                int animNo = 0;
                yield return new WaitForSeconds(0.1f);
                if (firstShow)
                    if (!dialogShown)
                        playSound((AudioSource)auxSounds[i]);
                for (int j=0;j<((ArrayList)animationsList[i]).Count;j++)
                {
                    animNo = (int)((ArrayList)symbolNumbers[i])[j];
                    Animator anim = (Animator)((ArrayList)animationsList[i])[j];
                    if(!anim.enabled)
                        anim.enabled = true;
                    anim.SetInteger("number",animNo);
                }
                yield return new WaitForSeconds(1f);
                foreach(Animator anim in ((ArrayList)animationsList[i]))
                {
                    anim.SetInteger("number",-1);
                }
                for (int j=0;j<((ArrayList)animationsList[i]).Count;j++)
                {
                    Animator anim = (Animator)((ArrayList)animationsList[i])[j];
                    anim.SetInteger("number",-1);
                }
                showPayLines.clearLines();
                yield return new WaitForSeconds(0.5f);
            }
            firstShow = false;
        }
    }

    /// <summary>
    /// Automatic free spin: it waits for the win display, or 0.5 s, ends any count, and spins
    /// without taking credits.
    /// </summary>
    IEnumerator freeSpinCoroutine()
    {
        yield return new WaitForSeconds(nextSpinDelay != 0 ?nextSpinDelay:0.5f);
        StopCreditTransfer();
        showPayLines.clearLines();
        startGame();
    }

    IEnumerator closeParticles()
    {
        yield return new WaitForSeconds(coinParticles.duration);
        coinParticles.gameObject.SetActive(false);
    }

    /// <summary>
    /// Handles the free spin round. With closeFreeSpins set, it brings the buttons back and shows
    /// the round's total. Otherwise it starts the next spin and counts it off. With 10 spins
    /// granted, the call after the trigger leaves 9; the call that reaches 0 sets closeFreeSpins
    /// and still starts a spin, so all 10 run.
    /// </summary>
    private void checkFreeSpin()
    {
        if(closeFreeSpins)
        {
            StartCoroutine("uiFreeSpinsCoroutine",1);
            closeFreeSpins = false;
            paidTextMesh.text = amountFreeSpins + "";
        }
        else
            if(noFreeSpins > 0)
            {
                noFreeSpins -= 1;
                if(noFreeSpins == 0)
                {
                    closeFreeSpins = true;
                }
                StartCoroutine("freeSpinCoroutine");
            }
    }

    private void updateSpinsText()
    {
        // The round total is stored tripled, so dividing by 3 shows the base win beside the
        // multiplier.
        freeSpinsTextMesh.text = noFreeSpins +  ( noFreeSpins != 1?" Free Spins Left":" Free Spin Left" );
        freeSpinsWinningsMesh.text = "Win " + amountFreeSpins/3 + " x" + 3;
    }

    /// <summary>
    /// Reports whether the bonus is ready and sets the bonus text. levelStage is elapsed eighths of
    /// the period: with a 3,600,000 ms period and 900,000 ms left, it is 2,700,000 × 8 / 3,600,000
    /// = 6.
    /// </summary>
    public bool checkFreeCoinsPeriod(out int levelStage)
    {
        long totalMillisForLevel = SlotsPreferences.Instance.RechargePeriod;
        long remainingMillis;
        // Ticks divided by TicksPerMillisecond give milliseconds, the same unit LastTime is stored
        // in by GiveCreditBonus. Remaining time is clamped at zero below, so the bonus stays ready
        // once the period has passed.
        remainingMillis = totalMillisForLevel - (DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond - SlotsPreferences.Instance.LastTime);
        if(remainingMillis < 0)
            remainingMillis = 0;
        int seconds = (int)(remainingMillis / 1000) % 60 ;
        int minutes = (int)((remainingMillis/ (1000*60)) % 60);
        levelStage = (int)(((int)(SlotsPreferences.Instance.RechargePeriod - remainingMillis))* 8 / SlotsPreferences.Instance.RechargePeriod);
        if(remainingMillis <= 0)
        {
            bonusTextMesh.text = "BONUS READY";
            return true;
        }
        else
        {

            // Shows the remaining time as two-digit minutes and seconds. With 125,000 ms left,
            // this is BONUS 02:05.
            bonusTextMesh.text = "BONUS " + (minutes >= 10?(minutes + ""):("0" + minutes)) + ":" + (seconds >= 10?(seconds + ""):("0" + seconds)) ;
            return false;
        }
    }

    /// <summary>
    /// Each wheel calls this once when it stops. The callbacks are counted in reelCount, and
    /// scoring waits until every reel has reported.
    /// </summary>
    public void onRotationFinished(ICollection symbolNames)
    {
        if(stopSource == null)
            stopSource = AddAudio("sounds/reel_stop", false, true, 1f);
        playSound(stopSource);
        reelsResult[reelCount++] = new string[symbolNames.Count];
        int j=0;
        foreach(string symbolName in symbolNames)
            reelsResult[reelCount -1][j++] = symbolName;
        mWinning = 0;
        nextSpinDelay = 0;
        if(reelCount == reelObjects.Length)
        {
            ArrayList singleWinList = null;
            ArrayList cloudResult = null;
            // Scores every active line. singleWinList receives the winning lines for display, and
            // cloudResult is read only for its count.
            mWinning = ResultChecker.Instance.processResult(linesCount, reelsResult, betSum-1, out singleWinList, out cloudResult);
            // A free spin runs while spins are left or as the round's last one (closeFreeSpins);
            // the spin that starts a round is not one.
            bool freeSpin = noFreeSpins > 0 || closeFreeSpins;
            // Three or more entries grant 10 free spins, added to any still left. The buttons
            // slide away, and the round total resets only when this is not already a free spin.
            if(cloudResult.Count > 2)
            {
                if(GameButtons.activeInHierarchy)
                    StartCoroutine("uiFreeSpinsCoroutine",-1);

                
                if(!freeSpin)
                    amountFreeSpins = 0;
                noFreeSpins += 10;
                closeFreeSpins = false;
            }
            // Free spin wins are tripled and kept out of the paid field.
            if(freeSpin)
                mWinning *= 3;
            else
                paidTextMesh.text = mWinning + "";
            creditTextMesh.text = SlotsPreferences.Instance.Credits + "";
            reelSpinSource.Stop();
            // On a win, the credits are stored at once, and the display counts up from
            // initialCredits. nextSpinDelay allows 1.94 s per winning line, so the next free spin
            // waits for the line display.
            if (mWinning > 0 && singleWinList != null)
            {
                nextSpinDelay = singleWinList.Count * 1.94f;
                coinParticles.gameObject.SetActive(true);
                coinParticles.maxParticles = (int)mWinning;
                coinParticles.Play();
                StartCoroutine("closeParticles");
                StartCoroutine("WinLinesCoroutine", singleWinList);
                winningsAdded = 0;
                initialCredits = SlotsPreferences.Instance.Credits;
                SlotsPreferences.Instance.Credits += mWinning;
                if(freeSpin)
                    amountFreeSpins += mWinning;
                StartCoroutine("ScoreCoroutine");
            }
            else
            {
                // With no win, input is released and the mini game check runs immediately.
                isRunning = false;
                checkShowMiniGame();
            }
            // Runs after scoring, so a round granted on this spin schedules its first free spin
            // here.
            checkFreeSpin();
            if(freeSpin || noFreeSpins > 0)
                updateSpinsText();
        }
    }
}
