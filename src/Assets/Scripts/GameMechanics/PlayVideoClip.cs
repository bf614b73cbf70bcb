/*
 * Plays one video clip through a MediaPlayerCtrl on the mobile video panel and decides what
 * happens when it ends. Start calls InitVideo, which resolves the clip path and configures the
 * player, and with PreLoadStream also loads it. PlayVideoClip then either loads on demand or plays
 * the loaded stream. The end of playback arrives through the player's OnEnd callback or through
 * Update polling the player state, and both lead to OnFinishedPlayingVideoClip. That method runs
 * the listeners, loads the game-over level or builds the next scene for the current game, and can
 * destroy the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

[RequireComponent(typeof(UITexture))]
[RequireComponent(typeof(AudioSource))]
public class GeneralPlayVideoClip : MonoBehaviour
{
	public UITexture _texture;
	public AudioSource audio;


	public enum LoadingProcess
	{
		StreamFromFile,
		File,
		Web,
		Resource
	}

	public string                    url           = string.Empty;
	public string                    MP4_Path      = string.Empty;
	
	public bool                  DoFadeOut     = false;
	public float                 FadeOutDur    = 1f;
	public float                 FadeOutOffset = 0.35f;

	public bool                  DoFadeIn      = false;
	private Renderer             renderer;

	public bool               playOnStart = false;
	public bool                  PreLoadStream = true;
	public bool                  loop          = false;
	public LoadingProcess      loadProcess   = LoadingProcess.Resource;
	/// <summary>
	/// Set once the player has been given the file; PlayVideoClip uses it to choose between loading
	/// first and playing straight away.
	/// </summary>
	private bool                 streamReady   = false;
	/// <summary>
	/// True from PlayClip until Update sees the player stopped; it gates the end-of-clip polling.
	/// </summary>
	private bool                 StartedPlaying = false;
	/// <summary>
	/// Run in list order when a non-death clip ends, before any scene change; they are skipped when
	/// KillWhenDonePlaying is set.
	/// </summary>
	public List<EventDelegate>    onFinishedPlayingVideoClip = new List<EventDelegate>();
	
	public GameObject videoPanel;
	public bool NeedsToReload = false;

	public GameObject videoPanelMobile;
	public static bool useSDCardPath = true;

	/// <summary>
	/// Armed by SetupNextScene; without it, a finished non-death clip leaves the object alive and
	/// builds no scene.
	/// </summary>
	private bool RespawnToSceneWhenClipFinishes = false;
	private string NextScene;

	public bool isDeathClip = false;
	public bool isRespawnScene = false;
	
	public bool pauseOnComplete = true;

	MediaPlayerCtrl MobileVideo;

	[HideInInspector]
	public bool flip = false;
	private bool PlayedTheClip = false;
	public float elapsed_time;

	public bool GameOverClip = false;

	public const float pauseOffset = 0.25f;
	public const float GameOverPauseOffset = 0.25f;
	public bool TriggerOnFinishwhenPaused = false;
	[HideInInspector]
	public bool ForcePaused = false;
	public bool KillWhenDonePlaying = false;
	public bool HasFinishedPlaying = false;

	public void Start(){
		InitVideo();
	}

	public void InitVideo() {
		if (null == this._texture){
			this._texture = this.gameObject.GetComponent<UITexture>();
		}
		
		if (null == this.audio){
			this.audio = this.gameObject.GetComponent<AudioSource>();
		}

		if (!Define.DoingFromStreamedAssetsFolder)
		{
			MP4_Path = "file://" + Define.androidDataPath + "/" + MP4_Path;

			GUI_Debugger.PrintScreenNoExtraData("==== Found File: " + 
			                                    File.Exists(Define.androidDataPath + "/" + MP4_Path) +
			                                    " ====");
		}
		else
		{
			GUI_Debugger.PrintScreen("Play Video: " + MP4_Path);
		}

		this.renderer = this.videoPanelMobile.GetComponent<Renderer>();
		// The material starts fully transparent when a fade-in will run, and fully opaque
		// otherwise.
		this.renderer.material.SetFloat("_Alpha",(DoFadeIn) ? 0 : 1);
		
		// Mobile Video Stuff: 
		this.MobileVideo = this.videoPanelMobile.GetComponent<MediaPlayerCtrl>();
		this.MobileVideo.m_strFileName = this.MP4_Path;
		this.MobileVideo.m_bAutoPlay = this.playOnStart;
		this.MobileVideo.m_bLoop = this.loop;
		// The player calls back into the same end handler that Update uses.
		this.MobileVideo.OnEnd = new MediaPlayerCtrl.VideoEnd(this.OnFinishedPlayingVideoClip);
		this.MobileVideo.flip = this.flip;

		if (PreLoadStream) {
			LoadStream();
		}
	}

	public void ClearVideo() {
		this._texture.mainTexture = null;
		this.audio.clip = null;
		this.MobileVideo.UnLoad();
	}
	
	public void OnDestroy() {
		this.ClearVideo();
	}

	public void OnApplicationQuit() {
		this.ClearVideo();
	}

	/// <summary>
	/// With pauseOnComplete set, this only marks the clip finished every frame. Otherwise it polls
	/// the player, fires the end handler once, and clears StartedPlaying so later frames do not
	/// fire it again. ForcePaused suspends both branches.
	/// </summary>
	public void Update() {
		if (StartedPlaying){
			if (!ForcePaused){
				if (this.pauseOnComplete){
					this.PauseWhenCompeleted();
				} else {
					if (!this.Playing()){
						this.OnFinishedPlayingVideoClip();
						StartedPlaying = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Always returns false, so PlayVideoClip reports false when it had to load first, even though
	/// playback still starts.
	/// </summary>
	public bool LoadStream(bool playWhenDone = false )
	{
		GUI_Debugger.PrintScreenNoExtraData("Loading Stream");
		LoadVideoFromFile(playWhenDone);
		return false;
	}

	public void LoadVideoFromFile(bool playWhenDone = false)
	{
		// Stopping and unloading first lets the same component reload or switch files without the
		// previous clip still loaded.
		this.MobileVideo.Stop();
		this.MobileVideo.UnLoad();
		this.MobileVideo.Load(this.MP4_Path);
		this.streamReady = true;
		// With playOnStart set, a preload from InitVideo starts playback immediately.
		if(playWhenDone || playOnStart)
		{
			this.PlayClip();
		}
	}

	private bool PlayClip()
	{
		StartedPlaying = true;
		this._texture.enabled = true;
		
		if (this.DoFadeIn){
			this.TriggerFadeIn();
		}
		
		this.videoPanelMobile.SetActive(true);
		this.MobileVideo.Play();
		GUI_Debugger.PrintScreen("PLAYING THE FILE: " + this.MP4_Path);
		return true;
	}

	public bool PlayVideoClip()
	{
		System.GC.Collect();

		if(!this.streamReady)
		{
			this._texture.enabled = true;
			this.PlayedTheClip = this.LoadStream(true);
		}
		else
		{
			this.PlayedTheClip = this.PlayClip();
		}

		return this.PlayedTheClip;
	}

	public float GetClipDuration(){
		return this.MobileVideo.GetDuration();
	}

	public void JumpVideo(int position)
	{
		this.MobileVideo.SeekTo(position);
	}

	public void PauseWhenCompeleted(){
		this.HasFinishedPlaying = true;
	}

	/// <summary>
	/// Hides the panel as well as pausing. When TriggerOnFinishwhenPaused is set, pauseOnComplete
	/// is cleared, so Update switches to polling the player state and can fire the end handler.
	/// </summary>
	public void PauseVideo()
	{
		this.videoPanelMobile.SetActive(false);
		this.MobileVideo.Pause();
		if (this.TriggerOnFinishwhenPaused){
			this.pauseOnComplete = false;
		}
	}

	public void ForcePauseVideo() {
		this.MobileVideo.Pause();
		this.ForcePaused = true;
	}

	public void ForceUnPauseVideo() {
		this.MobileVideo.Play();
		this.ForcePaused = false;
	}

	/// <summary>
	/// Any player state other than STOPPED counts as playing.
	/// </summary>
	public bool Playing(){
		return (MobileVideo.GetCurrentState() != MediaPlayerCtrl.MEDIAPLAYER_STATE.STOPPED);
	}

	public void TriggerFadeIn()
	{
		// On PC the fade is applied to the UITexture; on other platforms it is applied to the
		// mobile panel's renderer, whose _Alpha was set in InitVideo. Both use FadeOutDur as the
		// duration.
		if(Define.IsPlatformPC())
		{
			FadeManager.TriggerFadeIn(this.gameObject, this._texture, FadeOutDur);
		}
		else
		{
			FadeManager.TriggerFadeIn(this.gameObject, this.renderer, FadeOutDur);
		}
	}

	public void TriggerFadeOut()
	{
		if(Define.IsPlatformPC())
		{
			FadeManager.TriggerFadeOut(this.gameObject, this._texture, FadeOutDur);
		}
		else
		{
			FadeManager.TriggerFadeOut(this.gameObject, this.renderer, FadeOutDur);
		}
	}

	public void SetupNextScene(string _scene)
	{
		this.NextScene = _scene;
		this.RespawnToSceneWhenClipFinishes = true;
	}

	private bool beingDestroyed = false;
	public void OnFinishedPlayingVideoClip()
	{
		this.HasFinishedPlaying = true;
		// Destroys the object and skips the listeners and any scene change.
		if (KillWhenDonePlaying){
			StartCoroutine(WaitingToBeDestroyed());
			return;
		}
		if(isDeathClip)
		{
			GameManager.DoingGameOver = false;
			// The game-over level is requested first, then achievements are checked, then the
			// object is destroyed.
			Application.LoadLevel(GameManager.instance.GameOverScene);

			if (Define.CurrentGame == Define.CurrentGameType.DRAGONS_LAIR_1){
				if (Define.bumblingIntact)
				{
					AchievementsMananger.CompletedAchievement(1);
				}
				if (this.gameObject.name == "CurrentVideoClip_DragonsLair/S22D2.mp4")
				{
					AchievementsMananger.CompletedAchievement(11);
				}
			}
			StartCoroutine(WaitingToBeDestroyed());
		}
		else
		{
			// Reached only for clips that are not death clips.
			for(int i = 0; i < this.onFinishedPlayingVideoClip.Count; ++i)
			{
				this.onFinishedPlayingVideoClip[i].Execute();
			}

			if(RespawnToSceneWhenClipFinishes)
			{
				if(isRespawnScene)
				{
					var respawnScene = VideoImporter.GetSceneRoot(this.NextScene);
					// A missing FlippedScenes entry means the scene is not flipped.
					VideoImporter.CreateNextScene(NextScene, false, GameManager.FlippedScenes.ContainsKey(respawnScene) ? GameManager.FlippedScenes[respawnScene] : false);
				}
				else if(Define.CurrentGame == Define.CurrentGameType.DRAGONS_LAIR_1)
				{
					// In home mode with an XML scene list, the scene given to SetupNextScene is
					// used. Otherwise the arcade sequence picks the next scene and NextScene is
					// ignored. The choice is stored in CurrentSceneName and the game is saved.
					if (GameManager.CurrentGameMode == GameManager.GameMode.HOME_MODE && VideoImporter.DoingXMLSceneList){
						GameManager.CurrentSceneName = this.NextScene;
					}else{
						GameManager.CurrentSceneName =  GameManager.GetNextArcadeScene();
					}
					VideoImporter.CreateNextScene(GameManager.CurrentSceneName, false);
					GameManager.SaveGame();
				}
				else if(Define.CurrentGame == Define.CurrentGameType.DRAGONS_LAIR_2)
				{
					var scene =  VideoImporter.GetSceneRoot(this.NextScene);
					// && binds tighter than ?:, so a scene root of "4" is never flipped; any other
					// root uses its FlippedScenes entry, or false when it has none.
					VideoImporter.CreateNextScene(NextScene, false , scene != "4"
                    && GameManager.FlippedScenes.ContainsKey(scene) ? GameManager.FlippedScenes[scene] : false );
				}
				else if(Define.CurrentGame == Define.CurrentGameType.SPACE_ACE)
				{
					// Achievements are awarded only on ACE difficulty and depend on the clip
					// object's name.
					if (GameManager.CurrentDiffculty == GameManager.Diffculty.ACE){
						if (this.gameObject.name == "10" || 
						    this.gameObject.name == "1001" ||
						    this.gameObject.name == "11" ||
						    this.gameObject.name == "1101"){
							AchievementsMananger.CompletedAchievement(10);
						}
						if (this.gameObject.name == "12" || 
						    this.gameObject.name == "12_JUMP" ||
						    this.gameObject.name == "13" ||
						    this.gameObject.name == "13_JUMP"){
							AchievementsMananger.CompletedAchievement(8);
						}
						if (this.gameObject.name == "22" || 
						    this.gameObject.name == "2201" ||
						    this.gameObject.name == "23" ||
						    this.gameObject.name == "2301"){
							AchievementsMananger.CompletedAchievement(9);
						}



					}
					VideoImporter.CreateNextScene(NextScene, false);
				}
				
				// For every game type, the object is destroyed only after the next scene is
				// created.
				Destroy(this.gameObject);
			}
		}
	}

	/// <summary>
	/// beingDestroyed makes repeated calls destroy the object once; each call yields one frame.
	/// </summary>
	public IEnumerator WaitingToBeDestroyed() {

		if(!this.beingDestroyed)
		{
			this.beingDestroyed = true;
			Destroy(gameObject);
			yield return 0;
		}
		else{
			yield return 0;
		}
	}
}
