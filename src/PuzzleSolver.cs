/*
 * Lets the player step a level's shuffle moves forward or back on a separate screen, or run the
 * rest of them with animation. Activating it pauses the level, restores the unshuffled cube state
 * and loads the shuffle list in reverse order. moveShuffleSteps then applies or undoes entries
 * through Level and picks the block the handle follows. Update watches that block's animation,
 * chaining fast-forward moves and firing stepCallback once per finished step. Deactivating hands
 * the applied step count back to the level as its move count and resumes play.
 */
using UnityEngine;
using UnityEngine.UI;

public class PuzzleSolver : MonoBehaviour {

    public delegate void SolverStepCallback();

    // callback for solver step animation
    public SolverStepCallback stepCallback;

    private bool _isActivated;
    /// <summary>
    /// Setting true pauses the level and resets the solver. Setting false first writes currentStep
    /// + 1 as the level's move count (4 after entries 0 to 3), then resumes. The screen and HUD are
    /// always shown opposite each other.
    /// </summary>
    public bool activate
    {
        get { return _isActivated; }
        set {
            if(value) {
                level.pause(false);
                reset();
            } else {
                level.overrideMoveCount(currentStep + 1);
                level.resume();
            }
            screen.SetActive(value);
            HUD.SetActive(!value);
            _isActivated = value;
        }
    }

    public Level level;

    // The solver will find the cube, that is moved in the shuffle step and place the solver handle on it
    // In exceptions it might not find the actually moved cube and chooses a cube nearby randomly
    // The variable 'findOptimalBlock' tries to find the best cube to place the solver handle on, that was moved in this step.
    public bool findOptimalBlock;

    public Button finishButton;
    private Sprite spriteFastForward;
    public Sprite spriteExit;

    public GameObject screen;
    public GameObject HUD;

    public bool animate = true;
    public float animationDuration = 3f;
    private float _animDuration;

    /// <summary>
    /// Index of the last applied entry in shuffleSteps; -1 means none is applied and the cubes are
    /// in the reverted state.
    /// </summary>
    private int currentStep = -1;
    public Text labelSteps;

    private Level.ShuffleData[] shuffleSteps = null;
    /// <summary>
    /// The currentStep value at the last stepCallback, so each finished step is reported only once.
    /// </summary>
    private int lastStep = -1;
    private int totalSteps = 6;

    private Block animatedBlock;
    /// <summary>
    /// Remaining count for a fast-forward chain; Update decrements it after each finished
    /// animation.
    /// </summary>
    private int animateSteps = 0;

    private bool isAnimating = false;
    private bool fastForward = false;
    public float fastForwardMultiplier = 3f;

    public Transform handle
    {
        get {
            if(null != animatedBlock)
             return animatedBlock.transform;
            else
             return null;
        }
    }

    void Start()
    {
        screen.SetActive(false);
        // The button's starting sprite is kept as the fast-forward image, so Start must run before
        // reset or moveShuffleSteps swap sprites.
        spriteFastForward = finishButton.image.sprite;
    }

    void Update()
    {
        // Nothing below runs until a move has set animatedBlock.
        if( null != animatedBlock) {
            // Mirrored here so moveShuffleSteps ignores new moves while the block is still moving.
            isAnimating = animatedBlock.isAnimating;
            if(fastForward && !isAnimating) {
                // Counts down before checking: with animateSteps 3 the chain makes two more moves
                // after the first, then deactivates the solver.
                animateSteps--;
                if(animateSteps > 0) {
                    moveStep(1);
                } else {
                    fastForward = false;
                    activate = false;
                    level.updateConnections();
                }
            } else if (!isAnimating && currentStep != lastStep) {
                lastStep = currentStep;
                if(null != stepCallback) {
                    stepCallback();
                }
            }
        }
    }

    public void reset()
    {
        _animDuration = animationDuration;

        // reset
        isAnimating = false;
        fastForward = false;
        animateSteps = 0;
        lastStep = currentStep = -1;
        animatedBlock = null;
        // revert to unshuffled state
        level.revertCubeState();
        // compile shuffle steps
        loadShuffleSteps();
        // setup the buttons
        finishButton.image.sprite = (totalSteps == 0) ? spriteExit : spriteFastForward;
        updateUI();
    }

    private void updateUI()
    {
        // Shows the number of applied entries: currentStep 2 of 6 gives "3/6", and before any step
        // it reads "0/6".
        labelSteps.text = __.l("TERM_STEPS") + " " + (currentStep + 1) + "/" + totalSteps;
    }

    private void loadShuffleSteps()
    {
        shuffleSteps = new Level.ShuffleData[level.data.shuffle.Length];
        for(int i = 0; i < shuffleSteps.Length; i++) {
            // Stored in reverse: shuffle entries s0, s1, s2 become s2, s1, s0, so solver step 0 is
            // the last shuffle move.
            shuffleSteps[i] = level.data.shuffle[shuffleSteps.Length - 1 - i];
        }
        totalSteps = shuffleSteps.Length;
    }

    public void close()
    {
        activate = false;
    }

    public void forwardToEnd()
    {
        // Each fast-forward move runs fastForwardMultiplier times quicker, e.g. 3 s / 3 = 1 s.
        _animDuration = animationDuration / fastForwardMultiplier;
        // With 6 entries and currentStep 1 this is 5. Update moves again while the count stays
        // positive, and the index check in moveShuffleSteps skips moves past the last entry.
        animateSteps = totalSteps - currentStep;
        fastForward = true;
        moveStep(1);
    }

    public void moveStep(int step)
    {
        moveShuffleSteps(step, animate, _animDuration);
    }

    public void moveShuffleSteps(int step, bool doAnimate=true, float duration = 2)
    {
        // Calls made while the handle block animates are dropped, not queued.
        if(isAnimating)
            return;

        // make sure we have shuffle steps
        if(null == shuffleSteps)
            loadShuffleSteps();

        Level.ShuffleData lastMovedShuffleStepObject = null;

        if(step > 0) {
            // GO FORWARD

            int startIndex = currentStep + 1;
            for(int i = 0; i < step; i++) {
                int index = startIndex + i;
                // Indexes past the end are skipped, so a large step stops at the last entry.
                if(index >= totalSteps) {
                    continue;
                } else {
                    Level.ShuffleData data = shuffleSteps[index];
                    level.performShuffleStep(data, false, doAnimate, duration);
                    lastMovedShuffleStepObject = data;
                    currentStep = index;
                }
            }

        } else {
            // GO BACKWARD

            int startIndex = currentStep;
            for (int i = 0; i < Mathf.Abs(step); i++) {
                // Undoes entries from currentStep downward with the reverse flag set. From
                // currentStep 2, step -2 undoes entries 2 and 1 and leaves currentStep at 0.
                int index = startIndex - i;
                if (index < 0) {
                    continue;
                } else {
                    Level.ShuffleData data = shuffleSteps[index];
                    level.performShuffleStep(data, true, doAnimate, duration);
                    lastMovedShuffleStepObject = data;
                    currentStep = index - 1;
                }
            }
        }

        // check which cube is the optimal for the boss
        // we need that cube so the boss icon anchor switches the exact cube
        if(null != lastMovedShuffleStepObject && findOptimalBlock) {
            // Looks up a non-empty block on the layer the last entry moved, by its axis and index.
            // Without findOptimalBlock, or when nothing moved, the level's active block is used.
            animatedBlock = level.findNonEmptyBlockOnLayer(lastMovedShuffleStepObject.axis, lastMovedShuffleStepObject.index);
        } else {
            animatedBlock = level.activeBlock;
        }

        // swith sprites of finish button
        bool isEndPosition = (currentStep >= (totalSteps - 1));
        if(null != finishButton) {
            finishButton.image.sprite = isEndPosition ? spriteExit : spriteFastForward;
        }

        updateUI();
    }

	public void setToShuffleStep(int step)
    {
        reset();

        if(step < 0) {
            currentStep = -1;
            return;
        }

        // Out-of-range steps are clamped: 10 with 6 entries applies entries 0 to 5.
        step = Mathf.Clamp(step, 0, shuffleSteps.Length-1);

        for(int n = 0; n < (step + 1); n++) {
            Level.ShuffleData data = shuffleSteps[n];
            // Applied instantly, without animation, on top of the state reset restored;
            // connections are recomputed once at the end.
            level.performShuffleStep(data, false, false, 3);
            currentStep = n;
        }

        level.updateConnections();
    }

    public void playShuffleStep(int step, float duration)
    {
        // Jumps to the state just before entry step, then animates only that entry.
        setToShuffleStep(step - 1);
        moveShuffleSteps(1, true, duration);
    }

    public void playShuffleStepRange(int start, int end, float durationPerStep)
    {
        playShuffleStep(start, durationPerStep);
        // Start 2 and end 4 give 3, so Update plays entries 3 and 4 and then deactivates the
        // solver. Only the first entry uses durationPerStep; later ones go through moveStep with
        // _animDuration.
        animateSteps = end - start + 1;
        fastForward = true;
    }

    public Level.ShuffleData getShuffleStep(int step)
    {
        // make sure we have shuffle steps
        if(null == shuffleSteps)
            loadShuffleSteps();

        if(step >= 0 && step < totalSteps)
            return shuffleSteps[step];
        // Indexes are in solver order, so 0 is the last shuffle move; the result is null outside 0
        // to totalSteps - 1.
        return null;
    }

    public Level.LevelData getCubeShuffleState()
    {
        return level.getSerialized();
    }

    public bool compareCubeStates(Level.LevelData state1, Level.LevelData state2)
    {
        if(state1.blocks.Length != state2.blocks.Length)
            return false;

        // Compares block positions pairwise by array index, so the same positions in another order
        // count as different; only x, y and z are checked.
        for(int i = 0; i < state1.blocks.Length; i++)
        {
            if(state1.blocks[i].x != state2.blocks[i].x || state1.blocks[i].y != state2.blocks[i].y || state1.blocks[i].z != state2.blocks[i].z)
                return false;
        }

        return true;
    }
}
