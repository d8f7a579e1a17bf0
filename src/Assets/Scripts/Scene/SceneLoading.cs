/*
 * Runs scene transitions behind a loading overlay. The static Move* entry points set shared state
 * (pooled objects, lobby start page, play mode) and then call OpenPopup. OpenPopup either fades in
 * a squared screen fader with a logo, or, when returning to the lobby with PvE progress to show,
 * fades in an animated chapter progress panel. After a delay, RunLoad starts an async scene load.
 * The sceneLoaded callback logs load metrics and waits for the fader to reach OutEnd before
 * ClosePopup hides the overlay. The isLoading flag rejects new transitions from the moment
 * OpenPopup accepts one until ClosePopup clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using ScreenFaderComponents.Actions;
using ScreenFaderComponents.Enumerators;
using Fabric.Answers;

public class SceneLoading : Singleton<SceneLoading>
{
	[Header("[ Popup Setting ]")]
	public GameObject goPopup;
	public GameObject goLoadingBg;
	public GameObject goPattern;


	[Header("[ Square Fader Setting ]")]
	public SquaredScreenFader squaredFader;

	[Header("[ PVE Progress Item]")]
	public GameObject goPvEProgress;
	public UIPvEProgressItem currentChapter;
	public UIPvEProgressItem nextChpater;

	/// <summary>
	/// Set by OpenPopup and read by RunLoad, because Invoke can only call a parameterless method.
	/// </summary>
	private string _sceneName;
	/// <summary>
	/// Stamped when LoadMyScene starts; OnSceneWasLoaded subtracts it from the current real time to
	/// get the load duration.
	/// </summary>
	private float _startLoadingTime;
	/// <summary>
	/// OnInit assigns both canvas fields from the same Canvas component on this object.
	/// </summary>
	private Canvas _MainCanvas;
	private Canvas _sceneCanvas;
	/// <summary>
	/// True from an accepted OpenPopup until ClosePopup, so overlapping Move* calls are dropped.
	/// </summary>
	private bool isLoading;

	public static void MoveLogin()
	{
		if (_instance != null) {
			_instance.OpenPopup("1.Login");
		}
	}

	/// <summary>
	/// Pooled scene objects are released and the scroll snap's start page is set before the load,
	/// so the lobby opens on the requested page (2 by default).
	/// </summary>
	public static void MoveLobby(int screen = 2)
	{
		if (_instance != null) {
			UnityPooler.PoolableGameObject.ReleaseSceneAll();

			PageScrollSnap.StartPage = screen;

			_instance.OpenPopup("2.Lobby");
		}
	}
	/// <summary>
	/// The transition argument is ignored; this always opens the lobby on the default page 2.
	/// </summary>
	public static void MoveLobby(Enum transition) { MoveLobby(); }

	/// <summary>
	/// Each Play entry sets the PlayManager mode before loading "3.Play", because the mode must be
	/// chosen before the scene starts. Each entry does nothing while no instance exists.
	/// </summary>
	public static void MovePlay()
	{
		if (_instance != null) {
			PlayManager.SetMode(PLAY_TYPE.PVP, false);

			_instance.OpenPopup("3.Play");
		}
	}

	public static void MovePlayPVE(bool bTestMode = false) {
		if (_instance != null) {
			PlayManager.SetMode(PLAY_TYPE.PVE, bTestMode);

			_instance.OpenPopup("3.Play");
		}
	}

	public static void MovePlayPVPQualify()
	{
		if (_instance != null) {
			// The qualify round is marked as played before the load begins, not after it finishes.
			AccountManager.CurrentUser.QualifyRoundPlayed = true;
			PlayManager.SetMode(PLAY_TYPE.PVP_QUALIFY, false);

			_instance.OpenPopup("3.Play");
		}
	}

	#region Singleton override methods
	/// <summary>
	/// Hides the popup and subscribes to sceneLoaded; OnClose removes that subscription.
	/// </summary>
	protected override void OnInit()
	{
		_sceneCanvas = GetComponent<Canvas>();

		goPopup.SetActive(false);
		SceneManager.sceneLoaded += OnSceneWasLoaded;
	
		_MainCanvas = GetComponent<Canvas>();
		CanvasScaler cs = _MainCanvas.GetComponent<CanvasScaler>();
		// When the screen is narrower than the reference aspect, the scaler matches width (0) so
		// the UI fits horizontally; for example, a 4:3 screen against a 16:9 reference takes this
		// branch.
		if (_MainCanvas.pixelRect.width / _MainCanvas.pixelRect.height < cs.referenceResolution.x / cs.referenceResolution.y) {
			cs.matchWidthOrHeight = 0;
			Debug.Log ("Resolution: " + _MainCanvas.pixelRect.width + ", " + _MainCanvas.pixelRect.height);
		}
	}

	public Texture2D logo;
	protected TweenPosition _twPattern;

	[Header(" [ Loading Timing ] ")]
	public float sceneLoadDelay = 0.4f;

	public float fadeinDuration = 0.4f;

	public float fadeOutDuration = 0.4f;

	/// <summary>
	/// Overwritten on every OpenPopup: 0.5 on the fader path, and 1.8 or 5.5 on the PvE path, where
	/// it is the delay before loading starts.
	/// </summary>
	private float _loadingMinDuration = 1.5f;

	/// <summary>
	/// The same action instance drives the fade-in and the fade-out, and its IsLogoVisible flag
	/// decides whether OnGUI draws the logo.
	/// </summary>
	private ShowLogoAction showLogoAction = new ShowLogoAction();

	/// <summary>
	/// Recomputed in OpenPopup from the canvas width divided by the reference width.
	/// </summary>
	public float logoScale = 1.6f;

	/// <summary>
	/// logoVPos and logoHPos are fractions of the canvas height and width where the logo centre
	/// sits.
	/// </summary>
	public float logoVPos = 0.7f;

	public float logoHPos = 0.5f;

	void OnGUI()
	{
		// The logo is centred at (width × logoHPos, height × logoVPos) and scaled by logoScale.
		// For example, a 256‑pixel logo at scale 1.6 on a 1080‑wide canvas is 409.6 wide with its
		// left edge at 540 − 204.8 = 335.2.
		if (squaredFader.enabled && this.showLogoAction.IsLogoVisible && this.logo != null)
		{
			// A negative depth draws this over OnGUI content with a higher depth.
			GUI.depth = -3;

			Rect rect = _MainCanvas.pixelRect;
			GUI.DrawTexture(
				new Rect(rect.width * logoHPos - this.logo.width * this.logoScale / 2,
					_MainCanvas.pixelRect.height * logoVPos - this.logo.height * this.logoScale / 2, 
					this.logo.width * this.logoScale, 
					this.logo.height * this.logoScale), 
				this.logo);
		}
	}

	protected override void OnClose()
	{
		SceneManager.sceneLoaded -= OnSceneWasLoaded;
	}
	#endregion

	#region private void func.
	void OpenPopup(string sceneName)
	{
		// Repeated requests during a transition are ignored, with no queueing.
		if (isLoading == true) {
			return;
		}
		isLoading = true;

		if (_sceneCanvas != null) {
			// The overlay camera is enabled for the transition; ClosePopup disables it again.
			_sceneCanvas.worldCamera.enabled = true;
		}

		_sceneName = sceneName;

		// Any scene other than the lobby, or the lobby without the PvE progress flag, takes the
		// squared-fader path.
		if (sceneName == "2.Lobby" == false || UICollectStar.ShowPvEProgress == false) {

			CanvasScaler cs = _sceneCanvas.GetComponent<CanvasScaler>();
			// The scale is the canvas pixel width over the reference width. For example, 2160/1080
			// = 2 gives 10 columns, 1.5 truncates to 7, and any scale at or below 1 keeps 5.
			logoScale = _sceneCanvas.pixelRect.width / (float)(cs.referenceResolution.x);

			if (logoScale > 1) {
				squaredFader.columns = (int)(5 * logoScale);
			} else {
				squaredFader.columns = 5;
			}

			squaredFader.gameObject.SetActive (true);
			Debug.LogFormat ("loclScale = {0}", logoScale);
			
			goLoadingBg.SetActive (false);
			goPvEProgress.SetActive (false);

			this._loadingMinDuration = 0.5f;

			// The fade-in starts now and the load is invoked after sceneLoadDelay, so loading
			// overlaps the fade.
			this.squaredFader.StartAction(showLogoAction).FadeIn(fadeinDuration);

			Invoke ("RunLoad", sceneLoadDelay);
		
		} else if (UICollectStar.ShowPvEProgress == true && sceneName == "2.Lobby") {

			goLoadingBg.SetActive (true);
			goPvEProgress.SetActive (true);

			if (goLoadingBg != null) {
				// With reverse set and zero duration, the panel's images and texts become opaque
				// at once.
				FadeActiveObjects (goLoadingBg, 0f, 0f, true);
			}

			if (goPvEProgress != null) {
				FadeActiveObjects (goPvEProgress, 0f, 0f, true);
			}

			if (goPattern != null) {
				SetBGScrolling ();
			}

			if (_twPattern != null) {
				_twPattern.PlayForward ();
			}

			// The next chapter panel is parked 1600 units above, where the boss-clear animation in
			// LoadChapter slides it down to 0.
			nextChpater.transform.localPosition = Vector3.up * 1600f;
			currentChapter.transform.localPosition = Vector3.zero;

			int nextStageNo = AccountManager.CurrentUser.PvEStageNo + 1;
			int currentStageNo = AccountManager.CurrentUser.PvEStageNo;
			PvEMapData pMapData = PvEMapData.Get(currentStageNo);
			PvEMapData nextChapterData = null;

			// A stage number that is a multiple of 10 marks a chapter boundary, so the upcoming
			// chapter panel is also filled and shown.
			if (currentStageNo % 10 == 0) {
				
				nextChpater.gameObject.SetActive (true);
				nextChapterData = PvEMapData.Get (nextStageNo + 1);
				LoadChapter (nextChpater, nextChapterData, currentStageNo, false);
			} else {
				nextChpater.gameObject.SetActive (false);
			}


			LoadChapter (currentChapter, pMapData, currentStageNo, true);

			goPopup.SetActive (true);

			// The boundary case waits longer so the boss-clear sequence can play. That sequence
			// takes 0.5 delay + 1 fill + 0.5 bounce + up to 0.7 reward pop + 1 shake delay + 1
			// shake, about 4.7 s.
			if (currentStageNo % 10 != 0) {
				_loadingMinDuration = 1.8f;
			} else {
				_loadingMinDuration = 5.5f;
			}

			Invoke ("RunLoad", _loadingMinDuration);
		}
	}

	/// <summary>
	/// Enlarges the pattern rect and sets its tween to slide diagonally by one tile. With a
	/// pixelsPerUnit of 100, bgSize is 2.56; a random move of 2 gives an offset of 1, a path from
	/// (−1,−1) to (1.56,1.56), and a duration of 2.56/60 s.
	/// </summary>
	private void SetBGScrolling() {
		if (goPattern != null) {
			RectTransform rt = goPattern.GetComponent<RectTransform> ();
			Image iBGPattern = goPattern.GetComponent<Image> ();
			float ppu = iBGPattern.pixelsPerUnit;
			float bgSize = 256f / ppu;

			float move = UnityRandom.Range (bgSize / 2f, bgSize);
			float offset = move/2f;

			float matrixFromX = -offset;
			float matrixFromY = -offset;

			float matrixToX = bgSize - offset;
			float matrixToY = bgSize - offset;

			rt.pivot = new Vector2 (0.5f, 0.5f);
			rt.offsetMax = new Vector2 (move + bgSize, move + bgSize);

			_twPattern = goPattern.GetComponent<TweenPosition> ();
			if (_twPattern != null) {
				_twPattern.duration = bgSize / 60f;
				_twPattern.from = new Vector3 (matrixFromX, matrixFromY, 0);
				_twPattern.to = new Vector3 (matrixToX, matrixToY, 0);
			}
		}
	}

	/// <summary>
	/// A parameterless wrapper so Invoke can start the load coroutine after a delay.
	/// </summary>
	void RunLoad()
	{
		StartCoroutine(LoadMyScene(_sceneName));
	}

	IEnumerator LoadMyScene(string sceneName)
	{
		_startLoadingTime = Time.realtimeSinceStartup;

		AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(sceneName);

		// Low background priority favours smooth frames for the overlay animations over load
		// speed.
		Application.backgroundLoadingPriority = ThreadPriority.Low;

		// Activation is held back, and then allowed once progress reaches 0.9, the point where
		// Unity pauses a load whose activation is not yet allowed.
		asyncOperation.allowSceneActivation = false;

		while (!asyncOperation.isDone) 
		{
			// Check if the load has finished
			if (asyncOperation.progress >= 0.9f) {

				asyncOperation.allowSceneActivation = true;
			}

			yield return null;
		}

		// The fade-out only runs when the fader reports InEnd, meaning its fade-in has completed.
		if (this.squaredFader.State == FadeState.InEnd)
		{
			squaredFader.StartAction(this.showLogoAction).FadeOut(fadeOutDuration);
		}
	}

	/// <summary>
	/// Resets the overlay after a transition and clears isLoading, so the next Move* call is
	/// accepted.
	/// </summary>
	void ClosePopup()
	{
		currentChapter.fxProgress.SetActive (false);
		nextChpater.fxProgress.SetActive (false);

		isLoading = false;

		squaredFader.gameObject.SetActive (false);

		if (goPvEProgress != null && goPvEProgress.activeInHierarchy == true) {
			// The progress panel fades out over 0.5 s, and the background fades out over 0.25 s
			// after a 0.25 s delay.
			FadeActiveObjects (goPvEProgress, 0.5f, 0f);
		}

		if (goLoadingBg != null && goLoadingBg.activeInHierarchy == true) {
			FadeActiveObjects (goLoadingBg, 0.25f, 0.25f);
		}

		goPopup.SetActive (false);
	
		if (_sceneCanvas != null) {
			_sceneCanvas.worldCamera.enabled = false;
		}


		if (_twPattern != null) {
			// The pattern tween is rewound so that the next PvE overlay starts from the beginning.
			_twPattern.ResetToBeginning ();
		}


	}

	/// <summary>
	/// Only active children are affected. Without reverse, images fade to alpha 0 and texts to
	/// clear; with reverse, images fade to alpha 1 and texts to white.
	/// </summary>
	public void FadeActiveObjects(GameObject go, float duration, float delay, bool reverse=false)
	{
		foreach (Image item in go.GetComponentsInChildren<Image>(false)) {
			item.DOFade (!reverse ? 0f : 1f, duration).SetDelay (delay);
		}

		foreach (TextMeshProUGUI item in go.GetComponentsInChildren<TextMeshProUGUI>(false)) {
			item.DOColor (!reverse ? Color.clear : Color.white, duration).SetDelay (delay);
		}
	}

	/// <summary>
	/// Runs on every sceneLoaded event, so the elapsed time is measured from the most recent
	/// LoadMyScene start.
	/// </summary>
	void OnSceneWasLoaded(Scene scene, LoadSceneMode mode)
	{
		float timeElapsed = Time.realtimeSinceStartup - _startLoadingTime;

		float frameRate = FpsCounter.CurrentFPS;

		Debug.LogFormat ("Elapsed {0}s for loading {1}, FPS {2}", timeElapsed, scene.name, frameRate);

		Dictionary<string, object> lce = new Dictionary<string, object> ();
		lce ["SceneLoadTime"] = timeElapsed;
		lce ["TargetScene"] = scene.name;
		lce ["os"] = SystemInfo.operatingSystem;
		lce ["cpu_speed_mhz"] = SystemInfo.processorFrequency;
		lce ["cpu_type"] = SystemInfo.processorType;
		lce ["device_model"] = SystemInfo.deviceModel;
		lce ["graphic_name"] = SystemInfo.graphicsDeviceName;
		lce ["graphic_type"] = SystemInfo.graphicsDeviceType.ToString ();
		lce ["graphic_vendor"] = SystemInfo.graphicsDeviceVendor;
		lce ["graphic_version"] = SystemInfo.graphicsDeviceVersion;
		lce ["graphic_memory"] = SystemInfo.graphicsMemorySize;
		// ram_mb is the managed heap size from GC.GetTotalMemory converted to MB, not the device's
		// total memory.
		lce ["ram_mb"] = GC.GetTotalMemory (false) / (1024.0f * 1024.0f);
		Answers.LogCustom ("scene_loading", lce);

		// The popup bookkeeping is reset because the popups it tracked belonged to the scene that
		// was just replaced.
		BasePopup.HASPOPUP = 0;
		BasePopup.OPENPOPUP.Clear();

		StartCoroutine (RunClose ());
	}

	/// <summary>
	/// Waits 0.1 s and then polls every 0.1 s until the fader reports OutEnd, so the overlay never
	/// closes mid-fade.
	/// </summary>
	IEnumerator RunClose()
	{
		yield return new WaitForSeconds (0.1f);

		while (squaredFader.State != FadeState.OutEnd) {
			yield return new WaitForSeconds (0.1f);
		}

		ClosePopup ();
	}

	/// <summary>
	/// Fills one chapter panel. A chapter covers the ten stages from level_req, so the boss is
	/// level_req + 9; for example, level_req 11 gives boss stage 20. The reward arrays are indexed
	/// by reward position, so each needs at least rewards.Count entries.
	/// </summary>
	void LoadChapter(UIPvEProgressItem item, PvEMapData pMapData, int stageNo, bool bCurrentChapter) {
		item.title.text = string.Format ("{0}. {1}", pMapData.id, pMapData.Title);

		SpriteRenderer mapRenderer = CachedResources.Load<SpriteRenderer> (string.Format ("Prefabs/UI/MapIcons/{0}", pMapData.map));
		int bossStageNo = pMapData.level_req + 9;

		if (mapRenderer != null) {
			item.mapIcon.sprite = mapRenderer.sprite;
		}

		item.fxNewParticle.SetActive (false);

		// Every reward slot is hidden first, and then one slot is shown per reward in the map
		// data.
		for (int i = 0; i < item.rewardBg.Length; i++) {
			item.rewardBg [i].gameObject.SetActive (false);
		}

		for (int i = 0; i < pMapData.rewards.Count; i++)
		{
			item.rewardBg [i].gameObject.SetActive (true);

			CreatureData cData = CreatureData.Get (pMapData.rewards [i].creature, 1);
			if (cData != null)
			{
				SpriteRenderer sr = Resources.Load<SpriteRenderer>(cData.icon);
				item.rewardIcon[i].sprite = sr.sprite;
			}

			// A chapter not yet reached is drawn gray with nothing marked collected.
			if (pMapData.level_req > stageNo)
			{
				item.rewardIcon [i].material = Singleton<Configure>.Instance.grayMaterial;
				item.rewardBg [i].material = Singleton<Configure>.Instance.grayMaterial;
				item.mapIcon.material = Singleton<Configure>.Instance.grayMaterial;
				item.boss.material = Singleton<Configure>.Instance.grayMaterial;

				item.goCollected [i].SetActive (false);

				// 다음 PVE 맵
				float progressBarWidth = item.goProgress.GetComponent<RectTransform> ().sizeDelta.x;
				// Each reward sits along the bar by its stage within the chapter. With a bar width
				// of 500, level_req 11 and a reward level of 15, it sits at 500 × 5 / 10 = 250.
				item.rtReward[i].anchoredPosition = new Vector2 (progressBarWidth * (pMapData.rewards [i].level - pMapData.level_req + 1) / 10f, item.rtReward[i].anchoredPosition.y);
			}
			else
			{
				// An upcoming chapter whose requirement equals the current stage stays gray until
				// the boss-clear animation reveals it.
				if (bCurrentChapter == false && (pMapData.level_req == stageNo))
				{
					item.rewardIcon [i].material = Singleton<Configure>.Instance.grayMaterial;
					item.rewardBg [i].material = Singleton<Configure>.Instance.grayMaterial;
					item.mapIcon.material = Singleton<Configure>.Instance.grayMaterial;
					item.boss.material = Singleton<Configure>.Instance.grayMaterial;
				}
				else
				{
					item.rewardIcon [i].material = null;
					item.rewardBg [i].material = null;
					item.mapIcon.material = null;
					item.boss.material = null;
				}

				// 현재 진행중인 PVE 맵
				float progressBarWidth = item.goProgress.GetComponent<RectTransform> ().sizeDelta.x;
				item.rtReward[i].anchoredPosition = new Vector2 (progressBarWidth * (pMapData.rewards [i].level - pMapData.level_req + 1) / 10f, item.rtReward[i].anchoredPosition.y);

				// A reward is shown as collected only when its stage is strictly below the current
				// stage; the reward at exactly this stage is popped in by the animations below.
				if (stageNo > pMapData.rewards [i].level)
				{
					item.goCollected [i].SetActive (true);
				}
				else
				{
					item.goCollected [i].SetActive (false);
				}
			}
		}

		item.chapterCleared.SetActive (false);
		SetBossImg (bossStageNo, CreatureUnlockData.GetByStageNo (stageNo), item, pMapData.level_req, false);
		if (bCurrentChapter)
		{
			item.mapIcon.material = null;
			item.mapIcon.color = Color.white;
			item.boss.material = null;
		}
		else
		{
			item.mapIcon.material = Singleton<Configure>.Instance.grayMaterial;
			item.mapIcon.color = Color.grey;
			item.boss.material = Singleton<Configure>.Instance.grayMaterial;
		}

		// The static progress is stage − level_req, capped at 10. For example, stage 15 with
		// level_req 11 gives 0.4 and "4/10".
		if (bCurrentChapter)
		{
			item.goLocked.SetActive (false);
			item.goProgress.SetActive (true);

			int currentCount = stageNo - pMapData.level_req;
			if (currentCount > 10)
			{
				currentCount = 10;
			}

			item.imgProgress.fillAmount = currentCount / 10f;
			item.progress.text = string.Format ("{0}/{1}", currentCount, 10);
		}
		else
		{
			item.goLocked.SetActive (true);
			item.goProgress.SetActive (false);
			item.unlock.text = string.Format ("{0} {1}", LocalizationData.Get ("TEXT_UNLOCK_AT"), pMapData.level_req);
			item.imgProgress.fillAmount = 0f;
		}

		// Before the boss, the bar animates one step, from currentCount − 1 to currentCount, where
		// currentCount = stage + 1 − level_req. For stage 15 and level_req 11 that is 0.4 to 0.5,
		// with the text going from "4/10" to "5/10".
		if (bossStageNo > stageNo)
		{
			item.goLocked.SetActive (false);
			item.goProgress.SetActive (true);
			item.chapterCleared.SetActive (false);

			if (pMapData.level_req <= stageNo)
			{
				int currentCount =  stageNo + 1 - pMapData.level_req;

				if (currentCount > 10)
				{
					currentCount = 10;
				}

				float progressBarWidth = item.goProgress.GetComponent<RectTransform> ().sizeDelta.x;

				// The glow first moves to the bar's left edge (−width/2) in 0.5 s and then sweeps
				// to the new fill end. The fill's 0.5 s delay keeps the bar in step with the glow.
				float fromPosX = -progressBarWidth / 2f;
				float toValue = (currentCount - 1)/ 10f;
				float toValue2 = currentCount/ 10f;

				float fxbarStart = fromPosX;
				float fxbarEnd = fromPosX + toValue2 * progressBarWidth;

				item.imgProgress.fillAmount = toValue;
				item.progress.text = string.Format ("{0}/{1}", currentCount - 1, 10);

				item.fxProgress.SetActive (false);

				item.fxProgress.transform.DOLocalMoveX (fxbarStart, 0.5f).OnComplete (delegate() {
					item.fxProgress.SetActive(true);

					item.fxProgress.transform.DOLocalMoveX (fxbarEnd, 1.5f).SetEase (Ease.OutQuart).OnComplete (()=>{
						item.fxProgress.SetActive(false);
					});
				});

				item.imgProgress.DOFillAmount (toValue2, 1.5f).SetDelay (0.5f).SetEase (Ease.OutQuart).OnComplete( ()=> {
					
					item.progress.text = string.Format ("{0}/{1}", currentCount, 10);

					// The reward earned at exactly this stage pops in its collected mark and
					// shakes its icon.
					for (int i = 0; i < pMapData.rewards.Count; i++)
					{
						if (stageNo == pMapData.rewards [i].level)
						{
							item.goCollected [i].transform.localScale = Vector3.zero;
							item.goCollected [i].SetActive (true);
							item.goCollected [i].transform.DOScale (Vector3.one, 0.5f).SetEase (Ease.OutBack);

							item.rewardIcon [i].transform.DOShakeScale (0.5f, 0.5f, 5, 20, true);
						}
					}
				});
			}
		}
		else if (bossStageNo == stageNo) {

			// This is the boss stage, for example stage 20 with level_req 11. The bar goes from
			// 0.9 to 1.0, a cleared stamp bounces from scale 5 to 1, and the boss image fades to
			// the unlock creature. The current panel then slides down 1600 as the next panel
			// slides to 0, and after shaking, the next panel unlocks at "0/10". This branch acts
			// on the currentChapter and nextChpater fields directly.
			PvEMapData pMapDataNewChapter = PvEMapData.Get (stageNo + 1);
			int currentCount = stageNo + 1 - pMapData.level_req;

			if (currentCount > 10)
			{
				currentCount = 10;
			}

			currentChapter.fxProgress.SetActive (false);

			nextChpater.goLocked.SetActive (true);
			nextChpater.goProgress.SetActive (false);
			nextChpater.fxProgress.SetActive (false);

			float progressBarWidth = item.goProgress.GetComponent<RectTransform> ().sizeDelta.x;

			float fromPosX = -progressBarWidth / 2f;
			float toValue = (currentCount - 1) / 10f;
			float toValue2 = currentCount / 10f;

			float fxbarStart = fromPosX;
			float fxbarEnd = fromPosX + toValue2 * progressBarWidth;

			GameObject goCleared = currentChapter.chapterCleared;

			currentChapter.imgProgress.fillAmount = toValue;
			currentChapter.progress.text = string.Format("{0}/{1}", currentCount - 1, 10);

			currentChapter.fxProgress.transform.DOLocalMoveX (fxbarStart, 0.5f).OnComplete (() => {
				currentChapter.fxProgress.SetActive (true);
				currentChapter.fxProgress.transform.DOLocalMoveX (fxbarEnd, 1f).SetEase(Ease.OutQuart).OnComplete(()=> {
					currentChapter.fxProgress.SetActive(false);
				});
			});

			currentChapter.imgProgress.DOFillAmount (currentCount / 10f, 1f).SetDelay (0.5f).SetEase (Ease.OutQuart).OnComplete (() => {
				
				currentChapter.progress.text = string.Format("{0}/{1}", currentCount, 10);
				goCleared.transform.localScale = Vector3.one * 5f;
				goCleared.SetActive (true);

				SetBossImg (bossStageNo, CreatureUnlockData.GetByStageNo (bossStageNo), currentChapter, pMapData.level_req, true, true);

				goCleared.transform.DOScale (Vector3.one, 0.5f).SetEase(Ease.OutBounce).OnComplete(() => {

					// Becomes 0.7 when a reward pops, so the slide waits for the 0.5 s pop to
					// finish.
					float bDelayTime = 0f;
					item.progress.text = string.Format("{0}/{1}", currentCount, 10);

					for (int i = 0; i < pMapData.rewards.Count; i++) {
						if (stageNo == pMapData.rewards [i].level) {
							
							item.goCollected [i].transform.localScale = Vector3.zero;
							item.goCollected [i].SetActive (true);
							item.goCollected [i].transform.DOScale (Vector3.one, 0.5f).SetEase (Ease.OutBack);
							item.rewardIcon [i].transform.DOShakeScale (0.5f, 0.5f, 5, 20, true);
							bDelayTime = 0.7f;
						}
					}

					currentChapter.transform.DOLocalMoveY (-1600f, 1f, true).SetEase (Ease.OutQuad).SetDelay (bDelayTime);
					nextChpater.transform.DOLocalMoveY (0f, 1f, true).SetEase (Ease.OutQuad).SetDelay (bDelayTime);

					nextChpater.mapIcon.transform.DOShakePosition (1f, 20, 50, 90, false, false).SetDelay (1f + bDelayTime);
					nextChpater.boss.transform.DOShakePosition (1f, 20, 50, 90, false, false).SetDelay (1f + bDelayTime);
					nextChpater.goLocked.transform.DOShakePosition (1f, 20, 50, 90, false, false).SetDelay (1f + bDelayTime).OnComplete(() => {

						nextChpater.imgProgress.fillAmount = 0f;
						nextChpater.progress.text = "0/10";
						nextChpater.boss.material = null;
						nextChpater.boss.color = Color.white;
					
						nextChpater.mapIcon.material = null;
						nextChpater.mapIcon.color = Color.white;

						for (int i = 0; i < pMapDataNewChapter.rewards.Count; i++) {
							
							nextChpater.rewardIcon [i].material = null;
							nextChpater.rewardBg [i].material = null;
							nextChpater.mapIcon.material = null;
							nextChpater.boss.material = null;
						}

						nextChpater.fxNewParticle.SetActive (true);

						nextChpater.goLocked.SetActive (false);
						nextChpater.goProgress.SetActive (true);
						nextChpater.progress.text = string.Format ("{0}/{1}", 0, 10);
					});
			
				});

			});
		}
	}

	/// <summary>
	/// Chooses the boss sprite from the first opponent of the boss stage. For a boss stage, it uses
	/// that creature's "_B" prefab while uncleared, and the unlock creature's prefab (falling back
	/// to the opponent) once cleared. With isFadein, the sprite starts clear and fades to white
	/// over 0.5 s. Damage stages use the blob sprite instead.
	/// </summary>
	void SetBossImg(int bossStageNo, CreatureUnlockData unlockData, UIPvEProgressItem item, int level_req, bool isCleared, bool isFadein = false) {

		PvEData pData = PvEData.GetStage (bossStageNo);
		CreatureData cData;

		if (pData.oppCreatures.Count > 0)
			cData = CreatureData.Get (pData.oppCreatures [0].cData.name, pData.oppCreatures [0].cData.level);
		else
			cData = null;

		CreatureData unlockCreature;
		if (unlockData != null) {
			unlockCreature = CreatureData.Get (unlockData.creature, 1);
		} else {
			unlockCreature = cData;
		}

		if (pData.IsBossPvE ()) {

			GameObject goBossImg;
			if (isCleared == false)
				goBossImg = Resources.Load<GameObject> (string.Format ("{0}{1}", cData.model2d, "_B"));
			else
				goBossImg = Resources.Load<GameObject> (unlockCreature.model2d);


			if (isFadein == true) {
				item.boss.color = Color.clear;
				item.boss.material = null;
				item.boss.sprite = goBossImg.GetComponent<Image> ().sprite;
				item.boss.DOColor (Color.white, 0.5f).SetEase (Ease.OutQuad);
			} else {
				item.boss.sprite = goBossImg.GetComponent<Image> ().sprite;
			}
		
		} else if (pData.IsDamagePvE ()) {
			
			item.boss.sprite = Configure.BlobSprite ();

			if (isCleared == false)
				item.boss.color = Color.white;
			else
				item.boss.color = Color.white;
		}
	}
	
	#endregion

}
