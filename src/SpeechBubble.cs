/*
 * Types a text into a UI Text a few characters per second. Typing slows to 30% speed after each
 * "..." and shifts the text up so the newest line stays in view. Open resets the typing and
 * computes the last scroll position from the full text's height, and Update then grows the shown
 * substring each frame. The first press of either scroll button stops typing and shows the full
 * text. Later presses move between 0 and lastPage, and each button is hidden at its end.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SpeechBubble : MonoBehaviour
{
    [Multiline]
    public string text = string.Empty;

    // how many characters should be displayed per second?
    public float charactersPerSecond = 1f;

    public Button buttonScrollUp;
    public Button buttonScrollDown;
    public Text textComponent;
    public RectTransform visibleArea;
    public int linesPerPage = 2;
    public float lineHeight = 40f;
    public float lineOffset = 20f;

    private int charPos;
    private float timeCounter;
    private float textAreaHeight;
    
    private List<int> linebreaks;

    private bool isActive;
    private bool isScrolling;
    private int currentPage;
    private int lastPage;

    private float timeBend = 1f;
    private int commandEnd;

    private void Awake()
    {
        if( !textComponent )
        {
            textComponent = GetComponent<Text>();
        }
    }

    void Start()
    {
        textAreaHeight = visibleArea.rect.height;
        // Doubled once here, so one scroll unit is twice the inspector value: 40 becomes 80.
        lineHeight *= 2;
        Close();
    }

    private int pageOffset()
    {
        // preferredHeight 250 with lineHeight 80 gives floor(3.1) + 1 = 4 lines; minus 2 per page,
        // that is offset 2.
        int lines = Mathf.FloorToInt(textComponent.preferredHeight / lineHeight) + 1;
        return Mathf.Max(0, lines - linesPerPage);
    }

    private void calculateLastPage()
    {
        textComponent.text = text;
        lastPage = pageOffset();
    }

    private void setScrollForPage(int page)
    {
        textComponent.rectTransform.offsetMax = new Vector2(0, (lineHeight * currentPage));
    }

    public void Open()
    {
        isActive = true;
        gameObject.SetActive(true);
        timeBend = 1f;
        timeCounter = 0f;
        currentPage = 0;
        isScrolling = false;
        calculateLastPage();
        textComponent.text = text;
    }

    public void Close()
    {
        gameObject.SetActive(false);
        isActive = false;
    }

    public void scrollUp()
    {
        if (!isScrolling) {
            isScrolling = true;
        } else {
            currentPage = Mathf.Max(0, currentPage - 1);
        }
    }

    public void scrollDown()
    {
        if (!isScrolling) {
            isScrolling = true;
        } else {
            currentPage = Mathf.Min(lastPage, currentPage + 1);
        }
    }

    void Update()
    {
        if(!isActive)
            return;

        textComponent.text = text;

        if(!isScrolling) {

            timeCounter += (Time.deltaTime * timeBend);
            // Dividing by 1 / charactersPerSecond multiplies by the rate, so 0.5 s at 20 per
            // second shows 10 characters, capped at the text length.
            charPos = Mathf.Min(text.Length, Mathf.FloorToInt(timeCounter / (1 / charactersPerSecond)));
            
            // check for commands
            checkForCommands(charPos);
            
            textComponent.text = text.Substring(0, charPos);
            currentPage = pageOffset();
        } else {
            textComponent.text = text;
        }
        
        setScrollForPage(currentPage);

        buttonScrollUp.gameObject.SetActive((0 != currentPage));
        buttonScrollDown.gameObject.SetActive((lastPage != currentPage));
    }

    private void checkForCommands(int charPos)
    {
        // Reads the three characters starting at the last shown one. For "Hi... x" at charPos 3 it
        // finds "..." at index 2, sets commandEnd 4 and slows time, and full speed returns once
        // charPos reaches 6.
        charPos--;
        int commandPos = charPos + 2;
        
        // check for continue commands
        // check if we are not at the start
        if(charPos > 0 && text.Length > commandPos) {
            string cmdStr = text.Substring(charPos, 3);
            if("..." == cmdStr) {
                commandEnd = commandPos;
                timeBend = 0.3f;
            }
        }
        if(charPos > commandEnd) {
            timeBend = 1f;
        }
    }
}
