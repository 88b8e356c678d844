/*
 * Runs an interactive picture book: it loads the book data, shows pages on two meshes that trade
 * front and back places as they curl, and plays each page's events in a coroutine that waits for
 * each event's condition before executing it. Swipes and clicks arrive through static
 * SwipeDetector events. Clicks are converted from screen space to 1920x1080 image coordinates and
 * tested against the touch zones of registered effects, which reveal or hide effects, play sounds
 * and unlock stars. A static book mode (child, parent or story), set before the scene loads,
 * controls voice playback, the navigation buttons and whether events resolve on a timer. Init runs
 * once the sound manager is ready, from Start or later from Update, and OnDestroy removes the
 * static handlers that Init added.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Zenlara;

public class Controller : MonoBehaviour
{
    // Enable Voice by language
    public static string[] VoicesLanguages = new string[] { "en", "fr" };
    /// <summary>
    /// True only when localisation is initialized and its current language appears in
    /// VoicesLanguages. For example, with "fr" the loop stops at index 1 and returns true; with
    /// "de" it checks both entries and returns false.
    /// </summary>
    public static bool hasVoices
    {
        get
        {
            bool _hasVoices = false;
            if (LocalisedText.Instance.IsInitialized())
            {
                // The loop ends at the first matching language, so a later entry never resets the
                // result to false.
                for (int i = 0; i < VoicesLanguages.Length && !_hasVoices; i++)
                {
                    _hasVoices = VoicesLanguages[i] == LocalisedText.Instance.m_CurrentLanguage;
                }
            }

            return _hasVoices;
        }
    }

    public static bool storyMode = false;
	public static bool childMode = true;
	public static bool parentMode = false;
    /// <summary>
    /// Static, so the value survives scene loads. It is set through SetupChildMode, SetupParentMode
    /// or SetupStoryMode and read by Init, the navigation code and event resolution.
    /// </summary>
    public static BookMode bookMode = BookMode.Child;

    public enum BookMode
    {
        Child,
        Parent,
        Story
    }

	public Camera mainCam;
    //page recto modele
    public GameObject page1;
    public GameObject page2;
    //public pour pouvoir changer les textures
    public GameObject textPanel;
    /// <summary>
    /// Text id of the last text event shown, kept so LanguagedChangedEvent can fetch the same text
    /// in the new language.
    /// </summary>
    private string LastTextId;
    public GameObject moreTextIcon;
    public GameObject closeTextIcon;
    //indicateur tuto pour arreter le cycle de events
    public GameObject tutoHand;
    //on affiche le thich une seulefois et on de met plus à jour
    private bool tutoHandAlreadyDisplayed;

    public GameObject theEnd;
    //FX container 3D 
    public GameObject fxContainer;
    //menu pages 
    public GameObject thumbPanel;
    public GameObject thumbContent;

    public GameObject paywall;
	public ParentalGate parentalGate;

    public GameObject loading;

    public GameObject starCount;

    public Text starTotal;

    public GameObject pageContainer;

    public GameObject hiddenFx;
    public GameObject clickFx;
    public GameObject clickFxMatch;
    public GameObject clickFxAlreadyDiscovered;

	//texte de la page
	public TMP_Text textContent;

	//avatar
	public Image talkingCharacter;
	public Sprite[] avatarSprite;

    public GameObject previousButton;
    public GameObject nextButton;

    public GameObject pauseButton;
    public GameObject playButton;


    //page active
    public GameObject currentDisplayedPage;
	//page que l'on affiche 
	public int DisplayedPageId = 0;
    //book - json config
    public Book book;
    //public pour les positions des evenements
    public const int ImageRefX = 1920;
    public const int ImageRefY = 1080;

    /// <summary>
    /// Effects created by fx events that carry an action, keyed by their instance. CheckFXActions
    /// tests clicks against them, RevealRandomFxPosition highlights one of them, and CleanFxs stops
    /// their sounds and empties the map.
    /// </summary>
    private Dictionary<GameObject, PageEvent> fxEventToListen = new Dictionary<GameObject, PageEvent>();

    /// <summary>
    /// While this is set, Update keeps moving eventResolvedCheckTime to the current time, so
    /// story-mode event timers do not advance during a pause.
    /// </summary>
    bool storyModePause = false;
    private bool disableFXActions = false;
    /// <summary>
    /// Realtime at which the current event began waiting. IsEventConditionResolved measures
    /// story-mode delays from it.
    /// </summary>
    public float eventResolvedCheckTime;
    /// <summary>
    /// Time already waited when the story was paused, used to restore eventResolvedCheckTime on
    /// resume.
    /// </summary>
    public float eventResolvedCheckTimePauseDelta;
    /// <summary>
    /// Length of the voice clip for the last text event, or 0 when there is none. Story mode waits
    /// this long plus one second.
    /// </summary>
    public float currentVoiceTime;

    /// <summary>
    /// Delay before the next hint. It starts at 10 seconds, and each hint that actually runs
    /// re-rolls it to a value between 5 and 10 seconds.
    /// </summary>
    float RevealRandomFxPositionTime = 10.0f;
    
    // Temporary vars
    private bool panelTextClicked = false;
    /// <summary>
    /// Stops ReversePage from starting a second backward turn until FinishPageTurnReverse clears
    /// the flag.
    /// </summary>
    private bool turningPageReverse = false;

    /// <summary>
    /// World position of the camera's top-right viewport corner at start. Update reloads the scene
    /// when this changes, for example after a resolution or orientation change.
    /// </summary>
    private Vector3 viewportStartRef;

    private SoundManager soundManager;
	public ContextMenuController contextMenuController;
	/// <summary>
	/// Stops Update from calling Init a second time.
	/// </summary>
	bool IsInit;

	//var input
	private bool leftSwipeDetected;

	/// <summary>
	/// Init runs here if the sound manager is already ready; otherwise Update retries it every
	/// frame until it is.
	/// </summary>
	void Start () {
        // Taken before anything else so Update has a reference to compare against each frame.
        viewportStartRef = mainCam.ViewportToWorldPoint(Vector3.one);        

        soundManager = Singleton<SoundManager>.Instance;

        if(soundManager.IsReady)
        {
            Init();
        }

        StoreManager sm = Singleton<StoreManager>.Instance;


    }

    /// <summary>
    /// Order matters here. The book must be loaded before stars, thumbnails and pages are built,
    /// localisation must be initialized before hasVoices is read, and StartBook needs both page
    /// meshes set up. The book opens on Book.lastPageUnlocked, so coming back to this scene resumes
    /// at the last page reached.
    /// </summary>
    private void Init()
    {         
        // Init Book from JSON file
        book = Book.Instance;
        // The JSON file is loaded only when the shared book is not yet initialized, so a book that
        // is already loaded is reused.
        if (!book.IsInitialized()) 
		{
			book.LoadJSONFile("Book/ChaperonRouge");
		}
        // Thumbnail clicks reach StartBook through OnClickThumb. OnDestroy removes this handler.
        book.OnClickPageThumb += OnClickThumb;

        // Update stars
        UpdateStars();  // on force l'update du texte des etoiles

        // Init Menu Menu
        InitPageThumbMenu();

		// Init lanches
		avatarSprite = Resources.LoadAll<Sprite>("Book/Textures/Avatars");

		// Init Pages Prefabs (recto & verso)
		InitPages();

        if(!LocalisedText.Instance.IsInitialized())
        {
            Debug.Log("Controller LocalisedText Init");
            LocalisedText.Instance.Init("en", true);
        }

        // Toggle voice
        if (hasVoices)
        {
            if(bookMode == BookMode.Parent)
            {
                soundManager.VoiceOff();
            }
            if(bookMode == BookMode.Child)
            {
                soundManager.VoiceOn();
            }
            if(bookMode == BookMode.Story)
            {
                soundManager.VoiceOn();
            }            
        }
        else
        {
            soundManager.VoiceOff();
        }

        // Story mode starts out playing, so the pause button is shown and the play button hidden.
        if(bookMode == BookMode.Story)
        {
            pauseButton.SetActive(true);
            playButton.SetActive(false);
        }

        contextMenuController.UpdateButtonsImage();

        // FirstStart
        StartBook(Book.lastPageUnlocked);

        // Stores the page count and total star count as tag values in the localisation system.
        LocalisedText.Instance.SetTag("page", book.pages.Count.ToString());
        LocalisedText.Instance.SetTag("star", book.StarsToDiscover().ToString());
        LocalisedText.LanguageChangedEvent += LanguagedChangedEvent;

        // Swipe navigation is wired only outside story mode, where timers advance the story
        // instead. Both story buttons stay hidden in the other modes.
        if(bookMode != BookMode.Story)
        {
            SwipeDetector.LeftSwipe += SwipeLeft;
            SwipeDetector.RightSwipe += SwipeRight;

            pauseButton.SetActive(false);
            playButton.SetActive(false);
        }

        // Clicks are handled in every mode, so touch zones work in story mode too.
        SwipeDetector.Clicked += Clicked;

        // From now on Update no longer retries Init.
        IsInit = true;
    }

    /// <summary>
    /// Toggles the pause. On pause, the time already waited is saved. On resume,
    /// eventResolvedCheckTime is moved back by that amount so the wait continues where it stopped.
    /// Example: paused 2 s into a 5 s wait, so the delta is 2; resumed at realtime 100, the check
    /// time becomes 98 and 3 s remain. The delta must be taken at pause time because Update
    /// overwrites eventResolvedCheckTime every frame while paused.
    /// </summary>
    public void PauseStoryMode()
    {
        storyModePause = !storyModePause;

        if(storyModePause)
        {
            soundManager.VoicePause();
            pauseButton.SetActive(false);
            playButton.SetActive(true);

            eventResolvedCheckTimePauseDelta = Time.realtimeSinceStartup - eventResolvedCheckTime;
        }
        else
        {
            soundManager.VoiceUnPause();
            pauseButton.SetActive(true);
            playButton.SetActive(false);

            eventResolvedCheckTime = Time.realtimeSinceStartup - eventResolvedCheckTimePauseDelta;
            eventResolvedCheckTimePauseDelta = 0;
        }
    }
    
    /// <summary>
    /// Only a visible text panel is refreshed; LastTextId is the id of the text it shows.
    /// </summary>
    void LanguagedChangedEvent()
    {
        if(textPanel.activeInHierarchy)
        {
            string text = LocalisedText.Instance.Get(LastTextId);
            textContent.text = text;
        }
        
    }

    /// <summary>
    /// Writes the discovered count as two digits (7 becomes "07") and the total as "/" plus the
    /// count, for example "/12". The star animation replays only when the text changes, so clicking
    /// a zone that was already discovered does not animate. Rebind resets the animator so "Star"
    /// plays from the start.
    /// </summary>
    private void UpdateStars()
    {
        string txt = book.StarsDiscovered().ToString("00");
        if(txt != starCount.GetComponent<Text>().text)
        {
            starCount.transform.parent.GetComponent<Animator>().Rebind();
            starCount.transform.parent.GetComponent<Animator>().Play("Star");
        }
        starCount.GetComponent<Text>().text = txt;
        starTotal.text = "/" + book.StarsToDiscover();
    }

    /// <summary>
    /// Jumps straight to the chosen page with StartBook, without a curl animation.
    /// </summary>
    void OnClickThumb(int index)
    {
        StartBook(index);
    }

	public static void SetupChildMode()
	{
		bookMode = BookMode.Child;
	}

	public static void SetupParentMode()
	{
		bookMode = BookMode.Parent;
	}

	public static void SetupStoryMode()
	{
		bookMode = BookMode.Story;        
	}

    /// <summary>
    /// Stops effects and sounds before the scene changes. Leaving from the last page sets the flag
    /// that makes the main menu show the credits.
    /// </summary>
    public void GoToMainMenu()
    {
        CleanFxs();
        loading.SetActive(true);
        if(DisplayedPageId == book.pages.Count - 1)
        {
            MainMenu.DisplayCreditsOnStart = true;
        }
        SceneManager.LoadScene("MainMenu");
    }

    // sistem de menu
    void InitPageThumbMenu()
    {
        thumbPanel.SetActive(true);
        foreach (Page page in book.pages)
        {
            GameObject thumb = Instantiate(Resources.Load<GameObject>("Book/Prefabs/PageThumb")) as GameObject;
            thumb.name = page.id;            

            Sprite sp = Resources.Load<Sprite>("Book/Textures/Thumbs/" + page.image);
            thumb.GetComponent<Image>().sprite = sp;            

            thumb.transform.SetParent(thumbContent.transform, false);
            thumb.GetComponent<Button>().interactable = page.Unlock;
            //la page dans le conteneur du menu
            page.thumbnail = thumb;
            thumb.GetComponentInChildren<Button>().onClick.AddListener(page.OnClickThumb);
        }
        thumbPanel.SetActive(false);
    }

	//affiche les thumb de toutes les pages en petit
	public void DisplayThumbScroll()
	{
        if (thumbPanel.activeInHierarchy)
        {
            disableFXActions = false;
            thumbPanel.SetActive(false);
        }
        else
        {
            disableFXActions = true;
            thumbPanel.SetActive(true);
            contextMenuController.HideMenu();
            
            foreach (Page page in book.pages)
            {
                if (page.Unlock)
                {
                    page.thumbnail.GetComponentInChildren<Button>().interactable = true;
                }
                else
                {
                    page.thumbnail.GetComponentInChildren<Button>().interactable = false;
                }
            }
        }
	}

	//events liés a l'input utilisateur

	private void SwipeLeft()
	{
        // A left swipe means "next page".
        NextPageControl();
	}

	private void SwipeRight(){
        PreviousPageControl();		
	}

    /// <summary>
    /// Only raises a flag. The page advances when the waiting event is a leftswipe event and
    /// IsEventConditionResolved consumes the flag. CleanInputVars clears it before each event, so a
    /// swipe made before that event starts waiting is dropped.
    /// </summary>
    public void NextPageControl()
    {
        leftSwipeDetected = true;
    }

    /// <summary>
    /// Runs as a coroutine because the backward turn waits two frames before curling.
    /// </summary>
    public void PreviousPageControl()
    {
        StartCoroutine("ReversePage");
    }

    /// <summary>
    /// Story mode hides both buttons. Page 0 hides both. Every other page shows previous. The next
    /// button is hidden in every branch here; StartPageEvents shows it only while a nextpage event
    /// waits.
    /// </summary>
    public void UpdateNextPreviousButton()
    {
        if(bookMode == BookMode.Story)
        {
            previousButton.SetActive(false);
            nextButton.SetActive(false);
            return;
        }

        if (DisplayedPageId == 0) //premiere page il n'y a pas de previous page
        {
            previousButton.SetActive(false);
            nextButton.SetActive(false);
        }
        else if (DisplayedPageId == book.pages.Count - 1) //derniere page il n'y a pas de next page
        {
            previousButton.SetActive(true);
            nextButton.SetActive(false);
        }
        else 
        {
            previousButton.SetActive(true);
            nextButton.SetActive(false);
        }
    }

    /// <summary>
    /// Converts the screen click to image space, where x runs across the page (0 to 1920) and z
    /// runs down it (0 to 1080), then tests it against touch zones.
    /// </summary>
    void Clicked(Vector2 clickPosition)
    {
        //on test img 1920x1080
        Vector3 clickedPosition = new Vector3(clickPosition.x, clickPosition.y, 0);

        Vector3 position = ConvertScreenSpacePositionToImageSpacePosition(clickedPosition);
        
        CheckFXActions(position);
    }

    /// <summary>
    /// The containers are placed first, then both page meshes are scaled to the screen width. Both
    /// pages report to the same finish handlers, which receive the page object that finished.
    /// </summary>
    private void InitPages()
    {        
        SetupPageContainer();                    

        SetupPageView(page1);
        SetupPageView(page2);

        page1.GetComponent<PageCurl>().FinishPageTurn += FinishPageTurn;
        page2.GetComponent<PageCurl>().FinishPageTurn += FinishPageTurn;

		page1.GetComponent<PageCurl>().FinishPageTurnReverse += FinishPageTurnReverse;
		page2.GetComponent<PageCurl>().FinishPageTurnReverse += FinishPageTurnReverse;
    }

	/// <summary>
	/// Jumps to a page without animation. It marks the page unlocked and remembers it as the last
	/// page, closes the panels, puts page1 in front with that page's image and, unless this is the
	/// last page, preloads the next image on page2. It then clears input and effects and restarts
	/// the event coroutine. Example: StartBook(3) in a 10-page book shows page 3's image on page1
	/// and page 4's on page2.
	/// </summary>
	public void StartBook(int _PageToDisplay = 0)
    {
        DisplayedPageId = _PageToDisplay;

        Book.lastPageUnlocked = _PageToDisplay;

        book.pages[DisplayedPageId].Unlock = true;

        //close text panel
        textPanel.SetActive(false);
        //close the thumb panel
        thumbPanel.SetActive(false);
        //hide context menu button
        contextMenuController.HideMenu();

        // Start First page
        currentDisplayedPage = page1;
        SetPageOnFront(page1);

        SetPageOnBack(page2);
        SetupPageTexture(page1, book.pages[_PageToDisplay].image);

        if (_PageToDisplay + 1 < book.pages.Count)
        {
            SetupPageTexture(page2, book.pages[_PageToDisplay + 1].image);
        }

        CleanInputVars();
        CleanFxs();
        UpdateNextPreviousButton();
        disableFXActions = false;
        StartPageEventRoutine();
    }

    /// <summary>
    /// Only y changes. The front page sits at 2, the back page at 1, and effects use higher y
    /// values (3 to 9.5) so they stay above both.
    /// </summary>
    void SetPageOnFront(GameObject _Page)
    {
        Vector3 newPos = _Page.transform.position;
        newPos.y = 2.0f;
        _Page.transform.position = newPos;
    }

    void SetPageOnBack(GameObject _Page)
    {
        Vector3 newPos = _Page.transform.position;
        newPos.y = 1.0f;
        _Page.transform.position = newPos;
    }

    /// <summary>
    /// Called by PageCurl when a forward curl ends, with the page that curled. That page moves
    /// behind and the other comes to the front. DisplayedPageId was already advanced in TurnPage,
    /// so the curled mesh receives the image of the page after the one now shown. For example,
    /// after turning from page 2 to 3, it gets page 4's image.
    /// </summary>
    void FinishPageTurn(GameObject _Page)
    {
        // TurnPage made the next button non-interactable during the curl.
        nextButton.GetComponent<Button>().interactable = true;

        if(page1 == _Page) // we turn recto page
        {                           
            SetPageOnBack(page1);
            SetPageOnFront(page2);
        }
        else
        {
            SetPageOnBack(page2);
            SetPageOnFront(page1);
        }

        // preload texture page for next page
        if (DisplayedPageId + 1 < book.pages.Count)
        {
            SetupPageTexture(_Page, book.pages[DisplayedPageId + 1].image);
        }        

        // ! NeedReset because not calling Update on the script anymore after setting it to 1.0f
        // Set First PAGE to 0.0f value for rotation.t
        _Page.GetComponent<PageCurl>().t = 0.0f;

        // Events for the newly shown page start only after the curl has finished.
        StartPageEventRoutine();
    }

	/// <summary>
	/// Clears the guard so another backward turn is allowed, then starts events for the page now
	/// shown.
	/// </summary>
	void FinishPageTurnReverse(GameObject _Page)
	{
        Debug.Log("FinishPageTurnReverse");
        turningPageReverse = false;
		StartPageEventRoutine();
    }

    /// <summary>
    /// Stopping by name before starting keeps a single event loop and a single hint timer running.
    /// Stopping by name works only because these coroutines are started by name.
    /// </summary>
    private void StartPageEventRoutine()
    {
        StopCoroutine("StartPageEvents");
        StopCoroutine("RevealRandomFxPositionTimer");
        
        StartCoroutine("StartPageEvents", book.pages[DisplayedPageId]);
        StartCoroutine("RevealRandomFxPositionTimer");

        UpdateNextPreviousButton();

    }

	/// <summary>
	/// Loads the image from the Pages folder into _MainTex. UnloadUnusedAssets then frees assets
	/// nothing references anymore, such as a texture just replaced if nothing else uses it.
	/// </summary>
	void SetupPageTexture(GameObject _Page, string _TextureId)
    {
        _Page.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load<Texture>("Book/Textures/Pages/" + _TextureId));
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Scales the mesh uniformly so its width equals twice the world x of the screen's right edge,
    /// which is the full screen width when the camera is centred on x = 0. Example: right edge at x
    /// 8.9 and mesh width 10 give a scale of 1.78.
    /// </summary>
    private void SetupPageView(GameObject pageObject)
    {        
        Bounds meshBounds = pageObject.GetComponent<MeshFilter>().mesh.bounds;
        Vector3 pageSize = meshBounds.size;

        float requiredWidthInWorldSpace = mainCam.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x * 2;        
        float pageScaleFactor = requiredWidthInWorldSpace / pageSize.x;        
        pageObject.transform.localScale = new Vector3(pageScaleFactor, pageScaleFactor, pageScaleFactor);        
    }

    /// <summary>
    /// Puts both containers at the world position of the screen's bottom-left corner with y forced
    /// to 0, so effects placed in local coordinates line up with the pages. Screens with a ratio of
    /// 1.5 or less (4:3 is 1.33) use a fixed z of -0.85; wider screens such as 16:9 (1.78) keep the
    /// corner's own z.
    /// </summary>
    void SetupPageContainer()
    {
        Vector3 pos = mainCam.ScreenToWorldPoint(new Vector3(0, 0, 0));
        float ratio = Screen.width / (float)Screen.height;
        if(ratio <= 1.5f)
        {
            pos.z = -0.85f;
        }
        pos.y = 0.0f;
        pageContainer.transform.position = pos;
        fxContainer.transform.position = pos;
    }

	//changement de page
	public void TurnPage(){

        DisplayedPageId++;
        book.pages[DisplayedPageId].Unlock = true;
        Book.lastPageUnlocked = DisplayedPageId;

        textContent.text = string.Empty;
        textPanel.SetActive(false);

        nextButton.GetComponent<Button>().interactable = false;

        if (currentDisplayedPage == page1) {
            currentDisplayedPage = page2;
            page1.GetComponent<PageCurl>().TurnPage();		
		}
		else 
		{
            currentDisplayedPage = page1;                         
            page2.GetComponent<PageCurl>().TurnPage();
        }

        CleanInputVars();
        CleanFxs();

        nextButton.SetActive(false);
        previousButton.SetActive(false);
        //musique
        Singleton<SoundManager>.Instance.PlaySFX("page", false);

    }

	/// <summary>
	/// Does nothing on the first page or while a backward turn is already running. The mesh behind
	/// is flattened (t set to 0 and rebuilt), and two end-of-frame waits let that render. It is
	/// then brought to the front, given the previous page's image and curled backwards.
	/// FinishPageTurnReverse restarts the events.
	/// </summary>
	IEnumerator ReversePage()
	{
        if (DisplayedPageId == 0 || turningPageReverse)
		{
			yield break;
        }

        turningPageReverse = true;
        DisplayedPageId--;
        textContent.text = string.Empty;
        textPanel.SetActive(false);

        if (currentDisplayedPage == page1)
        {
            page2.GetComponent<PageCurl>().t = 0.0f;
            page2.GetComponent<PageCurl>().RebuildMesh(0.0f);
            yield return new WaitForEndOfFrame(); // waiting 2 frames for update rendering page
            yield return new WaitForEndOfFrame();

            SetPageOnBack(page1);
            SetPageOnFront(page2);
            currentDisplayedPage = page2;
            SetupPageTexture(page2, book.pages[DisplayedPageId].image); // bug ajout
            page2.GetComponent<PageCurl>().TurnPageReverse();
        }
        else
        {
            page1.GetComponent<PageCurl>().t = 0.0f;
            page1.GetComponent<PageCurl>().RebuildMesh(0.0f);
            yield return new WaitForEndOfFrame(); // waiting 2 frames for update rendering page
            yield return new WaitForEndOfFrame();

            SetPageOnBack(page2);
            SetPageOnFront(page1);
            currentDisplayedPage = page1;
            SetupPageTexture(page1, book.pages[DisplayedPageId].image); // bug ajout
            page1.GetComponent<PageCurl>().TurnPageReverse();
        }

        CleanInputVars();
        CleanFxs();


        previousButton.SetActive(false);
        nextButton.SetActive(false);
        //musique page reverse
        Singleton<SoundManager>.Instance.PlaySFX("page-reverse", false);

        // Stops the loop of the page being left; FinishPageTurnReverse starts the loop for the
        // previous page.
        StopCoroutine("StartPageEvents");
        HidePayWall();
	}

	//coroutines qui controle les evenements sur les pages
	IEnumerator StartTutoHand(){
        Debug.Log("StartTutoHand");

        if (bookMode == BookMode.Story) { tutoHandAlreadyDisplayed = true; yield break; }

		//on attend que le next button soit disponible avant d'afficher le tuto hand qui sinon gene le joueur.
		while(!nextButton.activeInHierarchy)
		{
			yield return null;
		}
	
		//on affiche le tutoHand 1 seul fois lors de la première page sans etoile
		tutoHandAlreadyDisplayed = true;
		
		tutoHand.SetActive(true);		
		yield return new WaitForSeconds(0.9f);
		tutoHand.SetActive(false);

        //on attend 10s
        yield return new WaitForSeconds(10.0f);
        
        StartCoroutine("StartTutoHand");
		yield return null;
	}

	//nettoie les fx quand on quitte la page
	private void CleanFxs()
    {
        foreach (Transform fx in fxContainer.transform)
        {
            // Destroy takes effect at the end of the frame, so the children can be destroyed while
            // they are being enumerated.
            Destroy(fx.gameObject);
        }
        
        foreach(KeyValuePair<GameObject,PageEvent> kvp in fxEventToListen)
        {
           if(kvp.Value.Options.sfxSource != null && kvp.Value.Options.sfxSource.isPlaying)
            {
                kvp.Value.Options.sfxSource.Stop();
            }
        }
        Singleton<SoundManager>.Instance.StopVoice();

        fxEventToListen.Clear();
        StopCoroutine("StartTutoHand");
		tutoHandAlreadyDisplayed = false;//on reaffiche le tuto sur les futures pages que l'on affiche
		tutoHand.SetActive(false);
        theEnd.SetActive(false);
        StopCoroutine("RevealRandomFxPositionTimer");
    }

    /// <summary>
    /// Drops a pending text-panel click or swipe so input given during an earlier event cannot
    /// resolve the next one.
    /// </summary>
    private void CleanInputVars()
    {
        panelTextClicked = false;
        leftSwipeDetected = false;
    }

    //main page logic
	IEnumerator StartPageEvents(Page page){

        //if we are on the last page no more action
        if(book.pages.Count - 1 == DisplayedPageId){
            theEnd.SetActive(true);
        }
		
		foreach(PageEvent pevent in page.events){			    

            if(pevent.Action.Options.paywall && !Singleton<StoreManager>.Instance.PayWallUnlocked){
                ShowPayWall();
            }

            CleanInputVars(); //on arrete les input et on efface le texte

            eventResolvedCheckTime = Time.realtimeSinceStartup;            

            // While waiting, a text event shows the "more text" icon outside story mode; every
            // other event type shows the close icon instead.
            while (!IsEventConditionResolved(pevent)) {
                
                //tant que i'evenement n'est pas initié on ecoute les input users
                if (pevent.EventType.Value == PageEventType.Text().Value) {
                    closeTextIcon.SetActive(false);
                    if(bookMode != BookMode.Story)
					{
						moreTextIcon.SetActive(true);
					}
					else
					{
						moreTextIcon.SetActive(false);
					}
                    
                }
                else
                {
                    closeTextIcon.SetActive(true);
                    moreTextIcon.SetActive(false);
                }

                //pour nextpage
                if (panelTextClicked && pevent.EventType.Value == PageEventType.Nextpage().Value) {
                    textContent.text = string.Empty;
                    textPanel.SetActive(false);
                }

                // Outside story mode the next button appears only while a nextpage event is
                // waiting.
                if(pevent.EventType.Value == PageEventType.Nextpage().Value) {
                    if(!nextButton.activeInHierarchy && bookMode != BookMode.Story){
                        nextButton.SetActive(true);
                    }
                }

                yield return null;            
            }

			//comment lancer l'evenement
            ExecuteEvent(pevent);

			//on attend 3 frames pour eviter les conflits
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// clickPosition is in image space, where z grows downward, so top is smaller than bottom.
    /// Every touch zone is tested with strict bounds, so a click on a border misses. Example: zone
    /// left 100, right 300, top 200, bottom 400; a click at (150, z 250) matches. alreadyDiscovered
    /// keeps the Unlock state, from before this click, of the last matching zone. Clicks are
    /// ignored while the thumbnail panel or paywall has disabled effect actions.
    /// </summary>
    private void CheckFXActions(Vector3 clickPosition)
    {
        if (disableFXActions) { return; }

        //test si on clique sur un FX astique
        bool match = false;
        bool alreadyDiscovered = false;

        foreach (KeyValuePair<GameObject, PageEvent> fx in fxEventToListen)
        {
            PageEventAction pea = fx.Value.Options.action;

            if (pea.Type.Value == PageEventActionType.Touchzone().Value)
            {
                float top = pea.Options.top;
                float bottom = pea.Options.bottom;
                float left = pea.Options.left;
                float right = pea.Options.right;

                if (clickPosition.x > left && clickPosition.x < right && clickPosition.z < bottom && clickPosition.z > top)
                {
                    alreadyDiscovered = fx.Value.Unlock;
                    match = true;

                    if (fx.Key.activeInHierarchy)
                    {
                        // An sfxonly effect stays visible and only replays its sound once the
                        // previous one has stopped, unlocking its star.
                        if (fx.Value.Options.type == "sfxonly")
                        {
                            //comportement special sfx only
                            if (fx.Value.Options.sfx != null)
                            {
                                if (fx.Value.Options.sfxSource == null)
                                {
                                    fx.Value.Unlock = true;
                                    fx.Value.Options.sfxSource = Singleton<SoundManager>.Instance.PlaySFX(fx.Value.Options.sfx, fx.Value.Options.sfxLoop);
                                }
                                else if (!fx.Value.Options.sfxSource.isPlaying)
                                {
                                    fx.Value.Unlock = true;
                                    fx.Value.Options.sfxSource = Singleton<SoundManager>.Instance.PlaySFX(fx.Value.Options.sfx, fx.Value.Options.sfxLoop);
                                }
                            }
                        }
                        else
                        {
                            // A visible regular effect is toggled off and its sound stopped, so
                            // the next click reveals it again.
                            if (fx.Value.Options.sfxSource != null)
                            {
                                fx.Value.Options.sfxSource.Stop();
                                fx.Value.Options.sfxSource = null;
                            }
                            fx.Key.SetActive(false);
                        }
                    }
                    else
                    {
                        //on debloque l'etoile
                        fx.Value.Unlock = true;

                        //par defaut on instantie l'objet et on joue le sound associé
                        fx.Key.SetActive(true);
                        if (fx.Value.Options.sfx != null)
                        {
                            if (fx.Value.Options.sfxSource == null)
                            {
                                fx.Value.Options.sfxSource = Singleton<SoundManager>.Instance.PlaySFX(fx.Value.Options.sfx, fx.Value.Options.sfxLoop);
                            }
                            else if (!fx.Value.Options.sfxSource.isPlaying)
                            {
                                fx.Value.Options.sfxSource = Singleton<SoundManager>.Instance.PlaySFX(fx.Value.Options.sfx, fx.Value.Options.sfxLoop);
                            }
                        }
                    }
                }
            }
        }
        //on demasque le tutohand
        if (match)
        {
            UpdateStars();
            //si nouvelle etoile on test la page si il reste d'autre fx a debloquer
            if (!book.pages[DisplayedPageId].HasRemainingStarsToUnlock() && !tutoHand.activeInHierarchy && !tutoHandAlreadyDisplayed)
            {
                StartCoroutine("StartTutoHand");
            }
        }

        //click fx show
        ClickFx(match, alreadyDiscovered);

    }

    //solution intermediaire pour ne pas avoir de soucis de decompte au niveau de la gestion des input
    //on reaffiche un fx
    IEnumerator RevealRandomFxPositionTimer()
    {

        while (true)
        {
            yield return new WaitForSeconds(RevealRandomFxPositionTime);
            RevealRandomFxPosition();
        }              
    }

    /// <summary>
    /// Picks an index in [0, count); the integer Range excludes the maximum. If the entry at that
    /// index is a touch zone, a hidden-effect marker appears at the zone's centre. Example: left
    /// 100, right 300, top 200, bottom 400 give the centre (200, 300) in image space. If that entry
    /// is not a touch zone, or the map is empty, nothing is shown.
    /// </summary>
    void RevealRandomFxPosition()
    {
        if (disableFXActions) { return; }

        int max = fxEventToListen.Count;
        int random = UnityEngine.Random.Range(0, max);
        int count = 0;
        RevealRandomFxPositionTime = UnityEngine.Random.Range(5.0f, 10.0f);
        //on test le fx a mettre en surbrillance
        foreach (KeyValuePair<GameObject, PageEvent> fx in fxEventToListen)
        {
            PageEventAction pea = fx.Value.Options.action;
            if (count == random && pea.Type.Value == PageEventActionType.Touchzone().Value)
            {
                float top = pea.Options.top;
                float bottom = pea.Options.bottom;
                float left = pea.Options.left;
                float right = pea.Options.right;

                // The y of 9 is overwritten with 9.5 by ShowClickFx.
                Vector3 screenPosition = new Vector3(left + (right - left) / 2, 9, top + (bottom - top) / 2);
                screenPosition = ConvertImageSpacePostionToWorldPosition(screenPosition);

                GameObject fxInstance = Instantiate(hiddenFx) as GameObject;
                fxInstance.transform.parent = fxContainer.transform;

                ShowClickFx(fxInstance, screenPosition);

            }
            count++;
        }
    }

    //click fx handle
    void ClickFx(bool match, bool alreadyDiscovered)
    {
        GameObject clickfx = null;

        if (match)
        {
            if (alreadyDiscovered)
            {
                clickfx = Instantiate(clickFxAlreadyDiscovered) as GameObject;
            }
            else
            {
                clickfx = Instantiate(clickFxMatch) as GameObject;
            }
        }
        else
        {
            clickfx = Instantiate(clickFx) as GameObject;
        }
        Vector3 mousePos = mainCam.ScreenToWorldPoint(Input.mousePosition);
        
        ShowClickFx(clickfx, mousePos);
    }

    /// <summary>
    /// Height 9.5 keeps the marker above the pages and all other effects, at half scale.
    /// localPosition equals the world position for an object with no parent.
    /// </summary>
    void ShowClickFx(GameObject fx, Vector3 position)
    {
        position.y = 9.5f;
        fx.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        fx.transform.localPosition = position;
    }

    //avatar
    Sprite GetAvatarSprite(string _AvatarName)
    {
        foreach (Sprite sp in avatarSprite)
        {
            if (sp.name == _AvatarName)
            {
                return sp;
            }
        }
        return null;
    }

    //event executer sur start de page
    public void ExecuteEvent(PageEvent pageEvent){
        //affiche le texte de la page dans le panel
        if(pageEvent.EventType.Value == PageEventType.Text().Value){
			string textToDisplay = LocalisedText.Instance.Get(pageEvent.Options.textid);
            LastTextId = pageEvent.Options.textid;
            textPanel.SetActive(true);
            textContent.text = textToDisplay;

			string charName = pageEvent.Options.character;
			talkingCharacter.sprite = GetAvatarSprite(charName);

            //test si il y a une piste audio on ajuste le temps de "présence du texte
            AudioSource currentVoice = Singleton<SoundManager>.Instance.PlayVoice(pageEvent.Options.textid);
            // With no clip, a voice time of 0 makes story mode fall back to the event's own time
            // or to 3 seconds.
            if(currentVoice.clip != null)
            {
            
                currentVoiceTime = currentVoice.clip.length;                
            }
            else
            {
                currentVoiceTime = 0.0f;
            }
        }

        //tourne la page
        if(pageEvent.EventType.Value == PageEventType.Nextpage().Value){
            TurnPage();
        }

        //event afficher fx
        if(pageEvent.EventType.Value == PageEventType.Fx().Value){

            GameObject fx = null;

            //exemple type recuperé dans le fichier json
            //<event><type>nextpage</type></event>
            //<event><type>fx</type><option><type>leaf</type><x>865</x><y>784</y></option></event>
            //<event><type>fx</type><option><type>soapbubbles</type><x>865</x><y>784</y></option></event>
            //<event><type>fx</type><option><type>blacksmoke</type><x>320</x><y>810</y></option></event>
            //<event><type>fx</type><option><type>whitesmoke</type><x>320</x><y>810</y></option></event>            
            //<event><type>text</type><textid>bookpage01.1</textid></event>
            if(pageEvent.Options.type == "leaf"){
                fx = Instantiate(Resources.Load<GameObject>("book/Prefabs/FX/CFXM3_FallingLeaves")) as GameObject;
                PositionFx(fx, pageEvent.Options);
            }

            if (pageEvent.Options.type == "soapbubbles"){
                fx = Instantiate(Resources.Load<GameObject>("book/Prefabs/FX/SoapBubbles")) as GameObject;
                PositionFx(fx, pageEvent.Options);
            }

            if (pageEvent.Options.type == "blacksmoke"){
                fx = Instantiate(Resources.Load<GameObject>("book/Prefabs/FX/CFXM3_SmokeColumn_Black")) as GameObject;
                PositionFx(fx, pageEvent.Options);
            }

            if (pageEvent.Options.type == "whitesmoke"){
                fx = Instantiate(Resources.Load<GameObject>("book/Prefabs/FX/CFXM3_SmokeColumn_White")) as GameObject;
                PositionFx(fx, pageEvent.Options);
            }

            if (pageEvent.Options.type == "fly"){
                fx = Instantiate(Resources.Load<GameObject>("book/Prefabs/FX/Fly")) as GameObject;
                PositionFx(fx, pageEvent.Options);
            }

            if (pageEvent.Options.type == "butterfly"){
                fx = Instantiate(Resources.Load<GameObject>("book/Prefabs/FX/ButterFly")) as GameObject;
                PositionFx(fx, pageEvent.Options);
            }

            if (pageEvent.Options.type == "bourdon"){
                fx = Instantiate(Resources.Load<GameObject>("book/Prefabs/FX/Bourdon")) as GameObject;
                PositionFx(fx, pageEvent.Options);
            }

            // image qui se sitrue par dessus la page de l'image dont la valeur A est 0 est cachée
            if (pageEvent.Options.type == "lighttexture"){
                fx = Instantiate(Resources.Load<GameObject>("book/Prefabs/FX/LightTexture")) as GameObject;
                SetupPageView(fx);

                fx.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load<Texture>("Book/Textures/PagesFX/" + pageEvent.Options.texture));
                fx.transform.parent = fxContainer.transform;
                fx.transform.localPosition = new Vector3(0.0f, fx.transform.localPosition.y , 0.0f); 
            }

            // image qui va au premier plan une seconde befor de reculer
            if (pageEvent.Options.type == "animrotate")
            {
                fx = Instantiate(Resources.Load<GameObject>("book/Prefabs/Page")) as GameObject; // recycling page prefab
                SetupPageView(fx);

                fx.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load<Texture>("Book/Textures/PagesFX/" + pageEvent.Options.backtexture));
                fx.transform.parent = fxContainer.transform;
                fx.transform.localPosition = new Vector3(0.0f, 3.0f, 0.0f);// positionner la page au premier plan

                GameObject rotateMe = Instantiate(Resources.Load<GameObject>("book/Prefabs/FX/RotateTexture")) as GameObject; // recycling page prefab
                GameObject layer = rotateMe.transform.Find("Texture").gameObject;

                SetupPageView(layer);

                //mesh qui effectura la rotation  // z,x,y dans le json             
                layer.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load<Texture>("Book/Textures/PagesFX/" + pageEvent.Options.texture));
                rotateMe.transform.parent = fxContainer.transform;
                rotateMe.transform.localPosition = new Vector3(0.0f, 2.0f, 0.0f);

                // positionner le pivotant
                Vector3 pivotPos = rotateMe.transform.localPosition;
                pivotPos.x = pageEvent.Options.pivotx;
                pivotPos.z = pageEvent.Options.pivoty;                
                pivotPos = ConvertImageSpacePostionToWorldPosition(pivotPos);
                rotateMe.transform.localPosition = pivotPos;

                // remettre le mesh à plat 
                Vector3 positionLayer = layer.transform.position;
                positionLayer.x = -pivotPos.x;
                positionLayer.z = -pivotPos.z;
                layer.transform.localPosition = positionLayer;

                rotateMe.transform.parent = fx.transform; // le pivot est le parent de la page / il tourne !
            }

            // type fade qui floute l'image calculé pour Chaperon dont l'area est le screen
            if (pageEvent.Options.type == "overflow")
            {
                fx = Instantiate(Resources.Load<GameObject>("book/Prefabs/FX/Overflow")) as GameObject;
                SetupPageView(fx);

                fx.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load<Texture>("Book/Textures/PagesFX/" + pageEvent.Options.texture));
                fx.transform.parent = fxContainer.transform;
                fx.transform.localPosition = new Vector3(0.0f, 5.0f, 0.0f);
            }

            //FX qui joue la musique de fond
            if(pageEvent.Options.type == "sfxonly")
            {
                fx = new GameObject();
                fx.name = "sfxonly";
                fx.transform.parent = fxContainer.transform;
                fx.transform.localPosition = new Vector3(0.0f, 4.0f, 0.0f);
            }

            if(pageEvent.Options.type == "musicplay")
            {
                soundManager.PlayGameMusic(pageEvent.Options.song);
            }

            if (pageEvent.Options.type == "musicstop")
            {
                soundManager.StopGameMusic();
            }

            //on register pour les evenements avec Action
            if(fx != null && pageEvent.Options.action != null)
            {
                fx.SetActive(false); // on reveil ou pas le fx
                fxEventToListen.Add(fx, pageEvent);
            }
        }
    }

    /// <summary>
    /// An effect is placed only when both x and y are non-zero; otherwise it keeps the prefab's
    /// local position under the container. So an effect at (865, 784) is placed, but one with x or
    /// y equal to 0 is not moved.
    /// </summary>
    void PositionFx(GameObject fx, PageEventOption options)
    {
        if(options.x != 0 && options.y != 0){
            Vector3 position = fx.transform.localPosition;
            position.x = options.x;
            position.z = options.y;

            position = ConvertImageSpacePostionToWorldPosition(position);

            fx.transform.parent = fxContainer.transform;
            fx.transform.localPosition = position;
        }
        else{
            fx.transform.parent = fxContainer.transform;
        }
    }
    //point use to reference notre coordonée... transform du mesh dans referenceWorld
    Vector3 ConvertImageSpacePostionToWorldPosition(Vector3 position){
        //point 1920 x 1080 ref from the plane in worldspace coordonate system
        
        //image factor (resolution ref image) size location constant


        Vector3 size = page1.GetComponent<MeshFilter>().mesh.bounds.size;

        //WIDTH position.x from algo
        float newPositionX = size.x * page1.transform.localScale.x * position.x / ImageRefX;
        //HEIGHT position.z from algo
        float invertY = ImageRefY - position.z;
        float newPositionZ = size.z * page1.transform.localScale.z * invertY  / ImageRefY;

        position.x = newPositionX;
        position.z = newPositionZ;
        
        return position;
    }

    /// <summary>
    /// The inverse of the image-to-world mapping. It subtracts page1's position, divides by the
    /// page's world size and flips z. Example: world offset x 8.9, z 7.5 on a 17.8 by 10 page gives
    /// (960, 270).
    /// </summary>
    Vector3 ConvertWorldSpacePostionToImagePosition(Vector3 position)
    {
        Vector3 size = page1.GetComponent<MeshFilter>().mesh.bounds.size;

        size.x = size.x * page1.transform.localScale.x;
        size.z = size.z * page1.transform.localScale.z;

        position.x = position.x + -page1.transform.position.x;
        position.z = position.z + -page1.transform.position.z;

        float newPositionX = position.x * ImageRefX / size.x;
        float newPositionZ = position.z * ImageRefY / size.z;
        newPositionZ = ImageRefY - newPositionZ;

        position.x = newPositionX;
        position.z = newPositionZ;
        return position;
    }

    /// <summary>
    /// Draws a debug cross at y 2.01, just above the front page, that stays visible for 60 seconds
    /// in the editor.
    /// </summary>
    void DrawPoint(Vector3 pointPosition, Color col)
    {
        float size = 0.2f;
        float topPos = 2.01f;
        Vector3 pt1 = new Vector3(pointPosition.x - size, topPos, pointPosition.z - size);
        Vector3 pt2 = new Vector3(pointPosition.x + size, topPos, pointPosition.z + size);
        Vector3 pt3 = new Vector3(pointPosition.x + size, topPos, pointPosition.z - size);
        Vector3 pt4 = new Vector3(pointPosition.x - size, topPos, pointPosition.z + size);

        Debug.DrawLine(pt1, pt2, col, 60);
        Debug.DrawLine(pt3, pt4, col, 60);
    }

    /// <summary>
    /// Converts with the camera tagged MainCamera, then maps the world point into image space.
    /// </summary>
    Vector3 ConvertScreenSpacePositionToImageSpacePosition(Vector3 position)
    {
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(position);
        return ConvertWorldSpacePostionToImagePosition(mousePos);
    }

    // Verification events types
    public bool IsEventConditionResolved(PageEvent pe)
    {
        PageEventAction eventAction = pe.Action;
        bool resolvedCondition = false;

        if(eventAction.Type.Value == PageEventActionType.Auto().Value)
        {
            resolvedCondition = true;
        }

        if(eventAction.Type.Value == PageEventActionType.Touchzone().Value)
        {
            resolvedCondition = true;
        }

        if(eventAction.Type.Value == PageEventActionType.Touch().Value && Input.GetMouseButtonDown(0))
        {
            resolvedCondition = true;
        }

        if (eventAction.Type.Value == PageEventActionType.Click().Value && Input.GetMouseButtonDown(0))
        {
            resolvedCondition = true;
        }

        if (eventAction.Type.Value == PageEventActionType.Touchtext().Value && panelTextClicked)
        {
            panelTextClicked = false;
            if(bookMode != BookMode.Story)
            {
                resolvedCondition = true;
            }
        }

        if (eventAction.Type.Value == PageEventActionType.Leftswipe().Value && leftSwipeDetected)
        {
            leftSwipeDetected = false;
            resolvedCondition = true;
        }

        // In story mode any event also resolves after a delay: the voice length plus 1 s, else the
        // event's time, else 3 s. Example: a 4.2 s voice gives a 5.2 s wait.
        if(bookMode == BookMode.Story)
        {
            float time = 3;//3secondes for automatic event
            if(currentVoiceTime != 0)
            {
                time = currentVoiceTime + 1.0f;//on temporise le temps d'un evenement également
            }
            else if (pe.Options.time != 0)
            {
                time = pe.Options.time;
            }
            
            if (Time.realtimeSinceStartup - eventResolvedCheckTime > time)
            {
                resolvedCondition = true;
            }
        }

        if(resolvedCondition && eventAction.Options.paywall && !Singleton<StoreManager>.Instance.PayWallUnlocked)
        {
            resolvedCondition = false;
        }

        return resolvedCondition;
    }

    public void UnlockPaywall()
    {
        DoUnlockPaywall();
    }

    /// <summary>
    /// Subscribes to the purchase event before starting the purchase, so a completed purchase hides
    /// the paywall.
    /// </summary>
    public void DoUnlockPaywall()
    {
		//le paywall est debloqué => on cache le panel
		StoreManager.PaywallUnlockedEvent += PaywallUnlocked;
        Singleton<StoreManager>.Instance.BuyPaywall();        
    }

    public void RestorePurchase()
    {
        Debug.Log("Controller Restore Purchase Clicked");
        Singleton<StoreManager>.Instance.RestoreTransactions();
    }

    public void PaywallUnlocked()
    {
        HidePayWall();
    }

    /// <summary>
    /// While the paywall is visible, effect clicks and hints are disabled.
    /// </summary>
    public void ShowPayWall()
    {
        Debug.Log("ShowPaywall");
        disableFXActions = true;
        paywall.SetActive(true);
    }

    public void HidePayWall()
    {
        disableFXActions = false;
        paywall.SetActive(false);
    }

    /// <summary>
    /// Hooked to the text panel. The flag is read by touchtext conditions and by the nextpage wait.
    /// </summary>
    public void OnPanelTextClick()
    {
        panelTextClicked = true;
    }

    public void OnMoreAppsClicked()
    {
        DoMoreAppsClicked();
    }

    public void DoMoreAppsClicked()
    {
        SocialManager.GetMoreGames();
    }

    /// <summary>
    /// Checked in priority order: close the thumbnail panel, leave from the paywall, leave from the
    /// first page. Otherwise it goes back a page if the previous button is visible outside story
    /// mode; story mode leaves for the main menu instead.
    /// </summary>
    void OnBackPressed()
    {
        if (thumbPanel.activeInHierarchy)
        {
            DisplayThumbScroll();
            return;
        }
        if (paywall.activeInHierarchy)
        {
            GoToMainMenu();
            return;
        }

        if (DisplayedPageId == 0)
        {
            GoToMainMenu();
        }
        else
        {
            if(previousButton.activeInHierarchy && bookMode != BookMode.Story)
            {
                PreviousPageControl();
            }

            if(bookMode == BookMode.Story)
            {
                GoToMainMenu();
            }
        }
    }

    void ShowParentalGate()
    {
        parentalGate.Init();
        parentalGate.gameObject.SetActive(true);
    }

    /// <summary>
    /// Removes both handlers that may have been attached to the gate's unlock event before hiding
    /// it.
    /// </summary>
    public void HideParentalGate()
    {
        parentalGate.ParentalGateUnlockedEvent -= DoUnlockPaywall;
        parentalGate.ParentalGateUnlockedEvent -= DoMoreAppsClicked;
        parentalGate.gameObject.SetActive(false);
    }

    //update pour traiter les inputs sur iphone
    void Update () {
        if (soundManager.IsReady && !IsInit)
        {
            Init();
        }

        if (storyModePause)
        {
            eventResolvedCheckTime = Time.realtimeSinceStartup;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnBackPressed();
        }

        if(viewportStartRef != mainCam.ViewportToWorldPoint(Vector3.one))
        {
            loading.SetActive(true);
            SceneManager.LoadScene("BookEngine");
        }
    }

    void OnGUI(){
        if(Debug.isDebugBuild){
        }
    }

    /// <summary>
    /// The static events outlive this scene, so the handlers are removed to stop them being called
    /// on this destroyed controller.
    /// </summary>
    void OnDestroy()
    {
        StoreManager.PaywallUnlockedEvent -= PaywallUnlocked;
        book.OnClickPageThumb -= OnClickThumb;        
        SwipeDetector.LeftSwipe -= SwipeLeft;
        SwipeDetector.RightSwipe -= SwipeRight;
        SwipeDetector.Clicked -= Clicked;
        LocalisedText.LanguageChangedEvent -= LanguagedChangedEvent;
    }
}
