/*
 * Runs the start-up of the game's SDK layer: it builds the SDK entry icons, plays an intro video
 * and loads the next scene in the background. Awake reads an icon config from StreamingAssets,
 * instantiates each icon from its asset bundle under the UI root, hides them all, and subscribes
 * to scene changes; a second copy (found by the "bugo" tag) destroys itself, and the first copy is
 * kept across loads. Start plays the intro and starts an async scene load whose activation is held
 * until the video, plus an optional end image, has finished. After each scene change the icons are
 * shown or hidden by scene name, and showing them also starts a login when none has happened yet.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using System.Linq;
using System.IO;
using System.Text;
using UnityEngine.SceneManagement;

namespace BugoSDK
{
    public class BugoGlobal : MonoBehaviour
    {
    
        public static bool showUI = true;
        /// <summary>
        /// Set in Awake by the first instance; a duplicate that is about to be destroyed leaves it
        /// on the instance that stays.
        /// </summary>
        public static BugoGlobal _bugoGlobal;

        public GameObject bugoSDKUIRoot;
        public VideoPlayer _mIntroPlayer;
        public bool _videoPlayEnd;

        public string[] mainSceneNames;
        public bool saveLog = false;
        /// <summary>
        /// Set only when saveLog is on; HandleLog appends to this file.
        /// </summary>
        private string logPath;

        /// <summary>
        /// Icons built in SetupEnterUI, in config order; ShowSDKUI walks this list of the instance
        /// held in _bugoGlobal.
        /// </summary>
        private List<GameObject> enterIconList;
        /// <summary>
        /// The scene load started in LoadSceneAsync; kept so the coroutine can release activation
        /// later.
        /// </summary>
        private AsyncOperation async;
	public RawImage _mVideoRawImage;
	public Camera camera;
	[HideInInspector]
	public Image endOpImage;
	public Sprite endOpSprite;
	//结束延迟秒
	[SerializeField]
	public float endOpSecondsTime = 0;
	/// <summary>
	/// Screen width divided by height, set in InitIntroPlayer.
	/// </summary>
	private float radios=1.0f;
	private bool verticalFlag=false;
	public void Awake()
	{
		if (_bugoGlobal == null)
			_bugoGlobal = this;
		// Runs before the duplicate check, so a copy about to be destroyed still builds its icons
		// and subscribes; OnDestroy undoes the subscription.
		SetupEnterUI();
		ShowSDKUI(false);
		SceneManager.activeSceneChanged += ChangedActiveScene;

		GameObject[] objs = GameObject.FindGameObjectsWithTag("bugo");
		// The count includes this object, so more than one means another tagged object already
		// exists.
		if (objs.Length > 1)
		{
			Destroy(this.gameObject);
		}
		else
		{
			DontDestroyOnLoad(this.gameObject);
			//是否保留log 在真机染问题的时候能抓到log
			if (saveLog)
			{
				InitLog();
			}
		}
	}
	private void Start()
	{
		InitIntroPlayer();
		_mIntroPlayer.Play();
		PreLoadScene();
	}

	private void OnDestroy()
	{
		// Only clears the references and stops the scene handler. The icon objects are children
		// of the UI root and are destroyed with it.
		SceneManager.activeSceneChanged -= ChangedActiveScene;
		// Clears this list's references only.
		for (int i = 0; i < enterIconList.Count(); i++)
		{
			enterIconList[i] = null;
		}
		Resources.UnloadUnusedAssets();
	}

	private void SetupEnterUI()
	{
		enterIconList = new List<GameObject>();
		EnterIconConfig configdata = BugoLoader.LoadEnterIconConfigWWW(BugoLoader.GetStreamingAssetFilePath(
            "Bugo", "bugoEnterIconConfig", "json", true));
        int iconCount = configdata.itemsList.Length;
        for (int i = 0; i < iconCount; i++)
        {
            // wwwFlag false gives the plain file path that LoadFromFile needs, and the folder is
            // the Android entry of the item's filePath.
            GameObject iconObj = BugoLoader.LoadShowInstant(BugoLoader.GetStreamingAssetFilePath(configdata.itemsList[i].filePath.android,
            configdata.itemsList[i].fileName, configdata.itemsList[i].fileFormat, false), configdata.itemsList[i].assetName);
            enterIconList.Add(iconObj);
            // SetParent keeps world position by default, so scale is reset to one right after.
            iconObj.transform.SetParent(bugoSDKUIRoot.gameObject.transform); 
            iconObj.SetActive(false);
            iconObj.transform.localScale = Vector3.one;
            RectTransform iconRect = iconObj.GetComponent<RectTransform>();
            iconRect.rotation = Quaternion.Euler(0, 0, 0);
            sdkUILocationSetting(iconRect, configdata.itemsList[i]);
            iconRect.sizeDelta = new Vector2(configdata.itemsList[i].itemsSize.width, configdata.itemsList[i].itemsSize.height);
            // Copied into a local each pass because the for-loop variable is shared across
            // iterations; capturing i in the listener would make every button use the value i has
            // when the loop ends.
            string method = configdata.itemsList[i].method.android;
            iconObj.GetComponent<Button>().onClick.AddListener(delegate
            {
                    Bugo.CallShowAdapter(method);
            });
            // Only animated icons get BugoCloseUI; ShowSDKUI also treats icons with and without an
            // Animator differently.
            if (iconObj.GetComponent<Animator>())
            {
                iconObj.AddComponent<BugoCloseUI>();
            }

        }

    }

    private void sdkUILocationSetting(RectTransform pRect, ItemsList pItem)
    {
        // The first letter picks the horizontal edge (L, M, R) and the second the vertical one (B,
        // M, T); pivot and anchor are set to that point and the offsets count inward, so right and
        // top edges negate them. Example: "RT" with location (20, 30) gives anchoredPosition (-20,
        // -30). Unknown codes act as "RB".
        switch (pItem.itemsRelativeLocation)
        {
            case "RB":
                pRect.pivot = new Vector2(1, 0);
                pRect.anchorMax = new Vector2(1, 0);
                pRect.anchorMin = new Vector2(1, 0);
                pRect.anchoredPosition = new Vector2(-pItem.itemsLocation.x, pItem.itemsLocation.y);
                break;
            case "RM":
                pRect.pivot = new Vector2(1, 0.5f); ;
                pRect.anchorMax = new Vector2(1, 0.5f); ;
                pRect.anchorMin = new Vector2(1, 0.5f); ;
                pRect.anchoredPosition = new Vector2(-pItem.itemsLocation.x, pItem.itemsLocation.y);
                break;
            case "RT":
                pRect.pivot = new Vector2(1, 1);
                pRect.anchorMax = new Vector2(1, 1);
                pRect.anchorMin = new Vector2(1, 1);
                pRect.anchoredPosition = new Vector2(-pItem.itemsLocation.x, -pItem.itemsLocation.y);
                break;
            case "MB":
                pRect.pivot = new Vector2(0.5f, 0);
                pRect.anchorMax = new Vector2(0.5f, 0);
                pRect.anchorMin = new Vector2(0.5f, 0);
                pRect.anchoredPosition = new Vector2(pItem.itemsLocation.x, pItem.itemsLocation.y);
                break;
            case "MM":
                pRect.pivot = new Vector2(0.5f, 0.5f);
                pRect.anchorMax = new Vector2(0.5f, 0.5f);
                pRect.anchorMin = new Vector2(0.5f, 0.5f);
                pRect.anchoredPosition = new Vector2(pItem.itemsLocation.x, pItem.itemsLocation.y);
                break;
            case "MT":
                pRect.pivot = new Vector2(0.5f, 1);
                pRect.anchorMax = new Vector2(0.5f, 1);
                pRect.anchorMin = new Vector2(0.5f, 1);
                pRect.anchoredPosition = new Vector2(pItem.itemsLocation.x, -pItem.itemsLocation.y);
                break;
            case "LB":
                pRect.pivot = new Vector2(0, 0);
                pRect.anchorMax = new Vector2(0, 0);
                pRect.anchorMin = new Vector2(0, 0);
                pRect.anchoredPosition = new Vector2(pItem.itemsLocation.x, pItem.itemsLocation.y);
                break;
            case "LM":
                pRect.pivot = new Vector2(0, 0.5f);
                pRect.anchorMax = new Vector2(0, 0.5f);
                pRect.anchorMin = new Vector2(0, 0.5f);
                pRect.anchoredPosition = new Vector2(pItem.itemsLocation.x, pItem.itemsLocation.y);
                break;
            case "LT":
                pRect.pivot = new Vector2(0f, 1f);
                pRect.anchorMax = new Vector2(0f, 1f);
                pRect.anchorMin = new Vector2(0f, 1f);
                pRect.anchoredPosition = new Vector2(pItem.itemsLocation.x, -pItem.itemsLocation.y);
                break;
            default:
                pRect.pivot = new Vector2(1, 0);
                pRect.anchorMax = new Vector2(1, 0);
                pRect.anchorMin = new Vector2(1, 0);
                pRect.anchoredPosition = new Vector2(-pItem.itemsLocation.x, pItem.itemsLocation.y);
                break;
        }

    }

    private void InitIntroPlayer()
    {
		Debug.Log(Screen.orientation);
		float width =Screen.width;
		float height = Screen.height;
		// Example: 2340x1080 gives 2.17, above 16/9 (1.78), so the landscape video fits
		// horizontally; 1920x1080 is exactly 16/9, not greater, so it fits vertically.
		radios = width / height;
		// The video renders into a screen-sized texture with a 24-bit depth buffer, shown through
		// the raw image.
		_mIntroPlayer.targetTexture = new RenderTexture((int)width, (int)height, 24);
		_mVideoRawImage.texture = _mIntroPlayer.targetTexture;
		_mVideoRawImage.gameObject.SetActive(true);
		string videoPath;
		if (Screen.orientation==ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight|| Screen.orientation == ScreenOrientation.LandscapeRight) {
			videoPath =  BugoLoader.GetStreamingAssetFilePath("Bugo/OpVideo",

            "BugoIntro_Landscape", "mp4");

			if (radios > 16f/9f) {
				_mIntroPlayer.aspectRatio = VideoAspectRatio.FitHorizontally;
			} else{
				_mIntroPlayer.aspectRatio = VideoAspectRatio.FitVertically;
				verticalFlag = true;
			}

		} else {
			videoPath = BugoLoader.GetStreamingAssetFilePath("Bugo/OpVideo",
            "BugoIntro_Portrait", "mp4");
		_mIntroPlayer.aspectRatio = VideoAspectRatio.FitHorizontally;
		}

		Debug.Log ("videoPath: "+videoPath);
		_mIntroPlayer.url = videoPath;

		// The end-of-video event starts LoadOpEndImage, which finally sets _videoPlayEnd.
		_mIntroPlayer.loopPointReached += IntroVideoPlayEnd;
		_mIntroPlayer.controlledAudioTrackCount = 1;
		// Needs an AudioSource on this GameObject to receive the video's audio.
		_mIntroPlayer.SetTargetAudioSource(0, GetComponent<AudioSource>());
	}

	private void IntroVideoPlayEnd(VideoPlayer vp)
	{
		StartCoroutine(LoadOpEndImage());
	}

	private void PreLoadScene() {
		StartCoroutine(LoadSceneAsync());
	}

	//异步加载
	private IEnumerator LoadSceneAsync() {

		// Loads scene 0 unless that is the active scene, in which case scene 1 is loaded.
		if (SceneManager.GetActiveScene().buildIndex != 0)
		{
			async = SceneManager.LoadSceneAsync(0);
		}
		else
		{//测试第一个场景是邦沽场景
			async = SceneManager.LoadSceneAsync(1);
		}

		//阻止自动加载场景 
		async.allowSceneActivation = false;
		// With activation held, progress stops at 0.9, so the scene only activates once both the
		// load and the intro (with its end image) are done.
		while (!async.isDone)
		{
			//异步加载的progress范围是[0, 0.9)
			if (async.progress >= 0.9f && _videoPlayEnd)
			{
				//加载完成后且视频播完再手动激活
				async.allowSceneActivation = true;
				// The end image is hidden in the same frame activation is allowed.
				endOpImage.gameObject.SetActive(false);
			}
			yield return new WaitForEndOfFrame();
		}
		yield return new WaitForEndOfFrame();

	}

    public static void ShowSDKUI(bool bShow)
    {
		Debug.Log(System.DateTime.Now.ToLongTimeString()+"ShowSDKUI "+bShow);
        // Acts on the first instance's icons through _bugoGlobal, so it needs an instance whose
        // Awake has run.
        foreach (GameObject go in _bugoGlobal.enterIconList)
        {

            Animator ani = go.GetComponent<Animator>();
            if (ani == null)
            {
                go.SetActive(bShow);
            }
            else
            {
                // Animated icons: Fade is set on hide and cleared on show. When hiding and
                // fadeFlag is false the icon is turned off at once; otherwise it stays active
                // while the Animator runs. An inactive icon is set to bShow, so showing always
                // turns it back on.
                ani.SetBool("Fade", !bShow);
                if (!ani.GetBool("fadeFlag")&&!bShow)
                {
                    go.SetActive(bShow);
                }

                if (!go.activeSelf)
                {
                    go.SetActive(bShow);
                }
            }
        }

        // Showing the icons is what triggers login, and it repeats on each show until BugoHelper
        // reports a login.
        if (!BugoHelper.IsLogged && bShow)
        {
            BugoHelper.Login();
        }
    }

    private void ChangedActiveScene(Scene current, Scene next)
    {
        string currentName = current.name;
        string nextName = next.name;
        
        // With no names configured the icons are shown on every scene change, as long as showUI is
        // true.
        if (mainSceneNames.Length == 0)
        {
            if (showUI)
                ShowSDKUI(true);
            return;
        }

        // Names must match the next scene's name exactly; any other scene hides the icons.
        int idx = mainSceneNames.ToList().IndexOf(nextName);
        if (idx < 0)
        {
            //不是需要显示的那些场景则隐藏
            ShowSDKUI(false);
        }
        else
        {
            // 如果是需要在登录界面里显示的场景，则需要显示
            if (showUI)
                ShowSDKUI(true);
        }

    }

	//游戏结束看op
	private IEnumerator LoadOpEndImage()
	{
		_mVideoRawImage.gameObject.SetActive(false);
		// With no end sprite the scene is released right after the video; otherwise the sprite
		// stays for endOpSecondsTime real seconds, which does not depend on Time.timeScale.
		if (endOpSprite == null)
		{
			_videoPlayEnd = true;
			yield return null;
		}
		else
		{
			endOpImage.GetComponent<Image>().sprite = endOpSprite;
			endOpImage.gameObject.SetActive(true);
			yield return new WaitForSecondsRealtime(endOpSecondsTime);
			_videoPlayEnd = true;
		}

	}
    private void InitLog()
    {
        // The previous file is deleted, so it only holds the current session.
        logPath = Application.persistentDataPath + "/outLog.txt";
        if (File.Exists(logPath))
        {
            File.Delete(logPath);
        }

        Application.logMessageReceived += HandleLog;
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Opens, appends one line and closes for every log message, for any log type.
        using (StreamWriter writer = new StreamWriter(logPath, true, Encoding.UTF8))
        {
            writer.WriteLine("BugoSDK: " + logString);
        }
    }

    }
}
