/*
 * Drives the settings popup. When the layer becomes active, ActiveChanged copies audio mutes,
 * language, rename eligibility, HD, fullscreen and platform-link state into the toggles and
 * panels, and subscribes to language changes until the layer is deactivated. Update then polls the
 * HD, fullscreen and link values each frame and refreshes a control only when it no longer matches
 * what is shown. Button handlers write choices back to the audio engine and the fullscreen and HD
 * managers, or start platform logins through DoPlatformLogin. The remaining handlers call client
 * debug commands, skip time, or reset quests and progress, and static helpers swap transparent
 * material shaders across the active scene.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using static Common.Nexus.DebugLog;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using static global::BelriNex.Model.User.Buildings;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Social;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Ui
{
	public class SettingsLayer : UiLayerWithFrame
	{
		public Sprite RedButton;
		public Sprite GreenButton;
		public Toggle Sound;
		public Toggle Music;
		public Button AudioArea;
		public TextMeshProUGUI LangText;
		public Toggle Facebook;
		public Toggle Googleplay;
		public Toggle Gamecenter;
		public GameObject SocPanels;
		public GameObject GooglePlayPanel;
		public GameObject GamecenterPanel;
		public GameObject FullScreenPanel;
		public Toggle FullScreen;
		public Toggle Hd;
		public GameObject Rename;
		public GameObject CantRename;
		public GameObject LangButton;
		public TextMeshProUGUI CantRenameText;
		public TextMeshProUGUI VersionLabel;
		public GameObject DebugPanel;
		public GameObject EditorButtons;
		public Button PveBaseButton;
		public Image CongratsButtonImage;

		/// <summary>
		/// The fullscreen and HD values last pushed to the toggles; Update compares these against
		/// the managers to notice changes made elsewhere.
		/// </summary>
		private bool _lastFullScreen;
		private bool _lastHd;
		/// <summary>
		/// Tap counters for the five-tap gestures. The version count is reset every time the layer
		/// is shown or hidden, but the FPS count is not.
		/// </summary>
		private int _versionLabelClickCount;
		private int _fpsClickCount;
		private bool _profiling;
		/// <summary>
		/// The first child of the "Stats" object, cached and detached to the scene root by OnFps on
		/// first use.
		/// </summary>
		private GameObject _stats;
		private LinkLayer _linkLayer;

		/// <summary>
		/// True on web or standalone builds unless running under Gameroom; when false,
		/// ActiveChanged hides the whole fullscreen panel instead of syncing its toggle.
		/// </summary>
		public bool CanBeFullscreen
		{
			get { return (Platform.Web || Platform.Standalone) && !GamePlatform.Gameroom; }
		}

		protected override void ActiveChanged(bool value)
		{
			base.ActiveChanged(value);
			// Resetting here means taps from an earlier opening never count toward the five needed
			// by OnVersionLabelClick.
			_versionLabelClickCount = 0;
			if(value)
			{
				Header.SetClose(Scene.Close);
				Music.isOn = !Share.AudioEngine.MusicMute;
				Sound.isOn = !Share.AudioEngine.EffectsMute;
				UpdateVersionLabel();
				EditorButtons.SetActive(Share.IsEditor);
				UpdatePveButton();
				// A language picker only makes sense with a choice, so the button shows only when
				// more than one language is known.
				LangButton.SetActive(Lang.Instance.KnownLangs().Length > 1);
				// Added on show and removed in the else branch on hide, so OnLanguageChange
				// refreshes texts only while the layer is active.
				Lang.Instance.LanguageChanged += OnLanguageChange;
				UpdateLangButton();
				UpdateRenameBlock();
				UpdateHdButton();
				if(CanBeFullscreen)
				{
					UpdateFullScreenButton();
				}
				else
				{
					FullScreenPanel.SetActive(false);
				}
				// Social panels exist only on mobile (or the editor). Inside, the Google Play and
				// Game Center panels each follow their adapter's Enabled flag, and their toggles
				// are synced only when shown.
				if(SocialButtonsEnabled())
				{
					SocPanels.SetActive(true);
					UpdateFacebookButton();
					
					GooglePlayPanel.SetActive(GooglePlayAdapter.Enabled);
					if(GooglePlayAdapter.Enabled)
					{
						UpdateGoogleplayButton();
					}

					GamecenterPanel.SetActive(GameCenterAdapter.Enabled);
					if (GameCenterAdapter.Enabled)
					{
						UpdateGamecenterButton();
					}
				}
				else
				{
					SocPanels.SetActive(false);
				}

				DebugPanel.SetActive(Share.IsDebug);
			}
			else
			{
				Lang.Instance.LanguageChanged -= OnLanguageChange;
			}
		}

		/// <summary>
		/// A rename is blocked after two renames, or outside the editor while the HQ is below level
		/// 5; the first check wins. For example, counter 1 with HQ level 4 in a build shows the
		/// RenameNeedHQ text, while counter 2 shows RenameAlready whatever the HQ level.
		/// </summary>
		private void UpdateRenameBlock()
		{
			if (Share.User.RenameCounter >= 2)
			{
				Rename.SetActive(false);
				CantRename.SetActive(true);
				CantRenameText.text = "SettingsLayer.RenameAlready".Lang();
			}
			else if (!Share.IsEditor && Share.City.Buildings.HqLevel() < 5)
			{
				Rename.SetActive(false);
				CantRename.SetActive(true);
				CantRenameText.text = "SettingsLayer.RenameNeedHQ".Lang();
			}
			else
			{
				Rename.SetActive(true);
				CantRename.SetActive(false);
			}
		}

		private static bool SocialButtonsEnabled()
		{
			return Platform.MobileWithEditor;
		}
		
		private void UpdateVersionLabel()
		{
			VersionLabel.text = "SettingsLayer.Version".Lang(Share.AppVersion);
		}

		private void UpdateLangButton()
		{
			LangText.text = "SettingsLayer.LanguageLabel".Lang("Lang".Lang());
		}

		public void Start()
		{
			// On web, the fullscreen toggle also fires OnFullScreenChanged on pointer down through
			// an EventTrigger entry; without that component only a warning is logged.
			if(FullScreen != null && Platform.Web)
			{
				var evTrigger = FullScreen.GetComponent<EventTrigger>();
				if(evTrigger != null)
				{
					var entry = new EventTrigger.Entry {eventID = EventTriggerType.PointerDown};
					entry.callback.AddListener(data => OnFullScreenChanged());
					evTrigger.triggers.Add(entry);
				}
				else
				{
					{
						UnityEngine.Debug.LogWarning("Undefined EventTrigger at FullScreen button " + FullScreen.gameObject.FullName(), FullScreen);
					}
				}
			}

			// With audio disabled the toggles cannot be changed, and AudioArea is shown so that
			// OnAudioAreaClick can explain why.
			Sound.interactable = Share.AudioEngine.Enabled;
			Music.interactable = Share.AudioEngine.Enabled;
			AudioArea.gameObject.SetActive(!Share.AudioEngine.Enabled);
			// Builds a diagnostic log line naming the user and each bound credential type, each
			// type prefixed by a comma.
			var sb = new System.Text.StringBuilder();
			if(Share.Client != null
			   && Share.Client.Auth != null
			   && Share.Client.Auth.BoundCredentialsTypes != null)
			{
				sb.Append("Base ").Append(Share.Client.User ).Append(" linked to");
				foreach (var type in Share.Client.Auth.BoundCredentialsTypes)
				{
					sb.Append(",").Append(type);
				}
			}
			else
			{
				sb.Append("BoundCredentialsTypes is null");
			}
			UnityEngine.Debug.Log(sb.ToString());
		}

		/// <summary>
		/// Polling keeps the toggles in line with state changed elsewhere; each refresh runs only
		/// when the shown value differs, and the HD and fullscreen refreshes update the cached
		/// copies.
		/// </summary>
		public void Update()
		{
			if(_lastHd != HdManager.Hd)
			{
				UpdateHdButton();
			}
			if(_lastFullScreen != FullscreenManager.Fullscreen)
			{
				UpdateFullScreenButton();
			}
			if(Facebook.isOn != PlatformLoginUtils.Linked2Facebook)
			{
				UpdateFacebookButton();
			}
			if(Googleplay.isOn != PlatformLoginUtils.Linked2GooglePlay)
			{
				UpdateGoogleplayButton();
			}
			if (Gamecenter.isOn != PlatformLoginUtils.Linked2GameCenter)
			{
				UpdateGamecenterButton();
			}
		}

		public void OnGoogleplay()
		{
			DoPlatformLogin(PlatformLoginUtils.Linked2GooglePlay, "Google Play", DoLoginGoogle);
		}

		public void OnGamecenter()
		{
			DoLoginGameCenter();
		}

		public void OnFacebook()
		{
			// When Facebook is already linked, the confirmed action is a forced relogin; otherwise
			// it is a plain login.
			var doLogin = PlatformLoginUtils.Linked2Facebook ? (Action) DoReloginFacebook : DoLoginFacebook;
			DoPlatformLogin(PlatformLoginUtils.Linked2Facebook, "Facebook", doLogin);
		}

		public void OnMusicChanged()
		{
			Share.AudioEngine.MusicMute = !Music.isOn;
		}

		public void OnSoundChanged()
		{
			Share.AudioEngine.EffectsMute = !Sound.isOn;
			// One toggle mutes both effects and UI sounds, then the sound manager is told to apply
			// the new mute state.
			Share.AudioEngine.UiMute = !Sound.isOn;
			Share.SoundManager.OnChangeSoundMute();
		}

		public void OnAudioAreaClick()
		{
			if(!Share.AudioEngine.Enabled)
			{
				MessageBoxLayer.Warning("MessageBox.NotEnoughMemoryForAudio".Lang(), true);
			}
		}

		public void OnFullScreenChanged()
		{
			// Ignores input while the scene is inactive, so a pointer-down from the web trigger
			// cannot flip fullscreen after the popup closes.
			if(!Scene.Active) return;
			FullscreenManager.Fullscreen = !FullscreenManager.Fullscreen;

			// The settings popup closes right after each fullscreen switch.
			Scene.Close();
		}

		public void OnHdChanged()
		{
			if(!Scene.Active) return;
			HdManager.Change(!HdManager.Hd, true);
		}

		public void OnVersionLabelClick()
		{
			// The fifth tap triggers the action and resets the count, so taps 5, 10, 15 and so on
			// each fire it.
			if(++ _versionLabelClickCount >= 5)
			{
				_versionLabelClickCount = 0;
				Share.PrimaryScenes.HomeScene.Layer.ShowFps();
				if(Application.isEditor)
				{
					UnityEngine.Debug.Log(Bugreport.GetLastCommands());
				}
				else
				{
					UnityEngine.Debug.LogError("TesterBugreport");
				}

				// If the layer contains a RotateUi, it is restarted along with the FPS display.
				var rotateUi = GetComponentInChildren<RotateUi>();
				if(rotateUi != null)
				{
					rotateUi.Restart();
				}
			}
		}

		public void AttackMe()
		{
			Share.Client.Debug.AttackMe(true);
		}

        public void OnShowFps()
		{
			if (++_fpsClickCount >= 5)
			{
				_fpsClickCount = 0;
				Share.PrimaryScenes.HomeScene.Layer.ShowFps();
				var rotateUi = GetComponentInChildren<RotateUi>();
				if(rotateUi != null)
				{
					rotateUi.Restart();
				}
			}
		}

		public void ResetMe()
		{
			// The server reset runs only if the confirmation is accepted.
			MessageBoxLayer.ShowConfirmationDialog("Sure want to reset user?\nEverything will be deleted!!!",
			                                       () => Share.Client.Debug.Reset(false));
		}

		public void OnLang()
		{
			LangMenuLayer.Open(LangButton);
		}

		public void OnBuildBase()
		{
			DebugBuild.BuildDefBase();
		}

		public void OnDebug1()
		{
			UnityEngine.Debug.Log("Open full PVE-map");
			Share.User.Pve.Map.RevealAll();
		}

		public void OnCongratulationsButton()
		{
			CongratulationsLayer.DisableDebugCongratulations = !CongratulationsLayer.DisableDebugCongratulations;
			CongratsButtonImage.sprite = !CongratulationsLayer.DisableDebugCongratulations ? GreenButton : RedButton;
		}

		/// <summary>
		/// Collects every transform in the active scene breadth-first. Roots go in first, then each
		/// dequeued transform's direct children are appended and queued, so the array lists
		/// transforms level by level.
		/// </summary>
		private static Transform[] GetAllTransforms()
		{
			var activeScene = SceneManager.GetActiveScene();
			var rootGameObjects = activeScene.GetRootGameObjects();
 
                //Used a stack/queue to dig down into each object to get every transform
                //Then return them as an array 
 
			var stack = new Queue<Transform>();
			var allTransforms = new List<Transform>();
 
			foreach(var g in rootGameObjects)
			{
				var t = g.transform;
				allTransforms.Add(t);
				stack.Enqueue(t);
			}
 
			while (stack.Count > 0)
			{
				foreach(Transform child in stack.Dequeue())
				{
					allTransforms.Add(child);
					stack.Enqueue(child);
				}
			}
			return allTransforms.ToArray();
		}

		/// <summary>
		/// Geometry is 2000, so the material's render queue becomes 2200; counter is incremented
		/// once per call so the caller can report how many replacements happened.
		/// </summary>
		public static void ReplaceShader(Material mat, Shader shader, ref int counter)
		{
			mat.shader = shader;
			mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Geometry + 200;
			counter++;
		}
		/// <summary>
		/// Swaps the shader on every transparent material used by mesh and particle renderers in
		/// the active scene. Shared materials are edited directly, so the change reaches every
		/// renderer that uses the same material asset.
		/// </summary>
		public static void ReplaceTransparentMaterials(Shader opaqueShader)
		{
			int counter = 0;
			var allTransforms = GetAllTransforms();
			foreach(var t in allTransforms)
			{
				var meshRender = t.GetComponent<MeshRenderer>();
				if (meshRender != null)
				{
					// sharedMaterial is the renderer's first material, so the loop below visits it
					// again; it is replaced a second time only if opaqueShader itself reports a
					// render queue above 2550.
					if (IsTransparent(meshRender.sharedMaterial)) 
					{
						ReplaceShader(meshRender.sharedMaterial, opaqueShader, ref counter);
					}
					for (var i = 0; i < meshRender.sharedMaterials.Length; ++i)
					{
						if (IsTransparent(meshRender.sharedMaterials[i])) 
						{
							ReplaceShader(meshRender.sharedMaterials[i], opaqueShader, ref counter);
						}
					}
				}
				
				var particleRender = t.GetComponent<ParticleSystemRenderer>();
				if (particleRender != null)
				{
					if (IsTransparent(particleRender.sharedMaterial))
					{
						ReplaceShader(particleRender.sharedMaterial, opaqueShader, ref counter);
					}
					for (var i = 0; i < particleRender.sharedMaterials.Length; ++i)
						{
							if (IsTransparent(particleRender.sharedMaterials[i])) 
							{
								ReplaceShader(particleRender.sharedMaterials[i], opaqueShader, ref counter);
							}
						}
				}
			}
			UnityEngine.Debug.LogFormat("done, replaced {0} materials", counter);
		}
		/// <summary>
		/// Null materials count as opaque. The test reads the shader's render queue, not the
		/// material's own override, so a material set to 2200 by ReplaceShader still tests against
		/// its new shader.
		/// </summary>
		private static bool IsTransparent(Material m)
		{
			return m != null && m.shader.renderQueue > 2550;
		}

		public void OnDebug2()
		{
			// Logs the ads counter before and after removing troops, using the same arguments both
			// times, so the two lines can be compared.
			Log.Warn("ads left before {0}", Share.User.AdsWatchCounter.ValueNow(Share.User.Now, TimeSpan.FromHours(4), 5));
			Share.Client.City.RemoveTroops();
			Log.Warn("ads left after {0}",Share.User.AdsWatchCounter.ValueNow(Share.User.Now, TimeSpan.FromHours(4), 5));
		}

		public void OnDebug3()
		{
			Share.Client.City.RemoveSpells();
		}

		public void OnSkip10s()
		{
			Share.Client.Debug.SkipTime(TimeSpan.FromSeconds(10));
		}

		public void OnSkip1m()
		{
			Share.Client.Debug.SkipTime(TimeSpan.FromMinutes(1));
		}

		public void OnSkip10m()
		{
			Share.Client.Debug.SkipTime(TimeSpan.FromMinutes(10));
		}

		public void OnSkip1h()
		{
			Share.Client.Debug.SkipTime(TimeSpan.FromHours(1));
		}

		public void OnSkip10h()
		{
			Share.Client.Debug.SkipTime(TimeSpan.FromHours(10));
		}

		public void OnSkip1d()
		{
			Share.Client.Debug.SkipTime(TimeSpan.FromDays(1));
		}

		public void OnLoad()
		{
            Share.Client.Editor.Load(Share.User.Name);
		}

		public void OnSave()
		{
			Share.Client.Editor.Save();
		}
		
		public void OnPveBase()
		{
			// Flips the global PVE editor flag and relabels the button to match.
			Share.IsPveEditor = !Share.IsPveEditor;
			UpdatePveButton();
		}

		public void OnProfile()
		{
			// Each press sets the log file name and toggles profiling, reporting the new state
			// before applying it.
			Profiler.logFile = "profile.log";
			_profiling = !_profiling;
			MessageBoxLayer.Warning("profilinig " + _profiling, true);
			Profiler.enabled = _profiling;
		}

		public void OnRenameButton()
		{
			RenameUserLayer.ShowDialog(true);
		}

		public void OnFps()
		{
			// The first call finds "Stats", detaches its first child to the scene root and caches
			// it; later calls only toggle that child. If no "Stats" object exists, a warning is
			// shown and nothing is cached.
			if(_stats == null)
			{
				var sourceStats = GameObject.Find("Stats");
				if(sourceStats == null)
				{
					MessageBoxLayer.Warning("no monitor", true);
					return;
				}
				_stats = sourceStats.transform.GetChild(0).gameObject;
				_stats.transform.SetParent(null, false);
			}
			_stats.SetActive(!_stats.activeSelf);
		}


		public void OnCreateClanButtonClick()
		{
			var bunker = Share.City.Buildings.ClanBunker();
			// Clan creation requires the bunker to exist and be at least level 1.
			if(bunker == null || bunker.Level < 1)
			{
				MessageBoxLayer.Warning("MessageBox.CreateClan.NoBunker".Lang(), true);
			}
			else
			{
				Share.PrimaryScenes.ShowCreateClan();
			}
		}

		public void OnLink()
		{
			LinkLayer().Show();
		}

		public void OnCompleteTutorial()
		{
			QuestsUtils.CompleteTutorialQuests();
			Share.PrimaryScenes.HomeScene.HideSpecialOffer();
			Share.PrimaryScenes.HomeScene.Layer.ManualTutorialOff();
		}

		public void OnResetPveMap()
		{
			Share.Client.Debug.ResetMap();
			// After the reset request, a planned disconnect is queued to run 1.5 seconds later.
			Share.ClientContext.Enqueue(Share.PlannedDisconnect, TimeSpan.FromSeconds(1.5));
		}

		public void OnResetReserve()
		{
			// Does nothing without a user or a valid clan.
			if(Share.User!=null)
			{
				if(Share.User.Clan.Valid)
				{
					Share.Client.Clan.ResetReserve();
				}
			}
		}

		public void OnResetPve()
		{
			Share.Client.Debug.ResetCampaigns();
			Share.Client.Debug.ResetMap();
			Share.Client.Debug.ResetStatistics();
			Share.Client.Debug.ResetAchievements();
			Share.Client.Debug.ResetQuests(true);
			// All five reset requests are issued before the disconnect is queued, and local
			// quest-button clicks are cleared as well.
			Share.ClientContext.Enqueue(Share.PlannedDisconnect, TimeSpan.FromSeconds(1.5));
			UserLocalData.ClearAllQuestButtonClicks();
		}


		/// <summary>
		/// Creates the link popup scene on first use and returns the same cached layer afterwards,
		/// so Init runs once.
		/// </summary>
		private LinkLayer LinkLayer()
		{
			if(_linkLayer != null)
			{
				return _linkLayer;
			}

			var scene = new LayeredScene<LinkLayer>(Share.UiLayerManager, "Link", BackingSceneMode.Transparent, LayerUiMode.Popup);
			_linkLayer = scene.Layer;
			_linkLayer.Init();
			return _linkLayer;
		}


		private void UpdatePveButton()
		{
			if(PveBaseButton != null)
			{
				// The label names the current mode: "Normal base" while the PVE editor flag is
				// off.
				PveBaseButton.GetComponentInChildren<TextMeshProUGUI>().text =
					!Share.IsPveEditor ? "Normal base" : "Base as PVE";
			}
		}




		private void OnLanguageChange()
		{
			UpdateVersionLabel();
			UpdateLangButton();
			UpdateRenameBlock();
		}

		/// <summary>
		/// Caches the manager value first, so the next Update sees no difference and does not
		/// refresh again.
		/// </summary>
		private void UpdateFullScreenButton()
		{
			_lastFullScreen = FullscreenManager.Fullscreen;
			FullScreen.isOn = _lastFullScreen;
		}

		private void UpdateHdButton()
		{
			_lastHd = HdManager.Hd;
			Hd.isOn = _lastHd;
		}

		private	void UpdateGoogleplayButton()
		{
			Googleplay.isOn = PlatformLoginUtils.Linked2GooglePlay;
		}

		private void UpdateGamecenterButton()
		{
			Gamecenter.isOn = PlatformLoginUtils.Linked2GameCenter;
		}

		
		private void UpdateFacebookButton()
		{
			Facebook.isOn = PlatformLoginUtils.Linked2Facebook;
		}

		private void DoLoginGoogle()
		{
			PlatformLoginUtils.GooglePlayLogin();
		}

		private void DoLoginGameCenter()
		{
			PlatformLoginUtils.GameCenterLogin();
		}

		private void DoReloginFacebook()
		{
            PlatformLoginUtils.FacebookLogin(null, true);
		}

		private void DoLoginFacebook()
		{
			PlatformLoginUtils.FacebookLogin();
		}

		/// <summary>
		/// Unlinked platforms log in at once. Linked ones ask for confirmation first: the switch
		/// button runs doLogin, and Cancel has no action.
		/// </summary>
		private void DoPlatformLogin(bool alreadyLinked, string platformName, Action doLogin)
		{
			UnityEngine.Debug.Log("DoPlatformLogin to \"" + platformName + "\" alreadyLinked=" + alreadyLinked);
			if(alreadyLinked)
			{
                MessageBoxLayer.ShowConfirmationDialog("SettingsLayer.Connected".Lang(), "SettingsLayer.CommunitySwitch".Lang(platformName), "SettingsLayer.CommunitySwitchBtn".Lang(),
											   doLogin, "Cancel".Lang(), null);
			}
			else
			{
				doLogin();
			}
		}
        public void ResetSausage()
		{
			MessageBoxLayer.ShowInputTextDialog("Sausage sid", "input sid (like RoyalAssistance)", DoResetSausage, null);
		}

		/// <summary>
		/// Matching ignores case, so "RoyalAssistance" becomes "royalassistance" and resets every
		/// quest whose cut name lowercases to that. The disconnect is queued even when no quest
		/// matched.
		/// </summary>
		private void DoResetSausage(string id)
		{
			id = id.ToLowerInvariant();
			var config = Share.ConfigCity;
			foreach(var quest in config.Quest.Quests)
			{
				if(BelriNex.Model.Config.Quest.CutName(quest.Name).ToLowerInvariant().Equals(id))
				{
					Share.Client.Debug.ResetQuest(quest.Id);
				}
			}
			Share.ClientContext.Enqueue(Share.PlannedDisconnect, TimeSpan.FromSeconds(1.5));
		}

		public void TakeQuest()
		{
			MessageBoxLayer.ShowInputTextDialog("Quest id", "input sid (like KingArmy1)", delegate(string s){DoTakeQuest(s);});
		}

		private void DoTakeQuest(string id)
		{
			var config = Share.ConfigCity;
			// The config indexer is given the lowercased id, so input case does not matter.
			var quest = config.Quest[id.ToLowerInvariant()];
			Share.Client.Debug.TakeQuest(quest.Id);
			Share.ClientContext.Enqueue(Share.PlannedDisconnect, TimeSpan.FromSeconds(1.5));
		}

		public void ResetCampaigns()
		{
			Share.Client.Debug.ResetCampaigns();
		}

		public void OnReplay()
		{
			MessageBoxLayer.ShowInputTextDialog("replay id", "input battle id", DoReplay);

		}

		private void DoReplay(string sid)
		{
			// The typed text is converted to a battle ObjectId before the battle scene replays it.
			var battleId = sid.ToObjectId();
			Share.PrimaryScenes.ShowBattleScene().Replay(battleId);
		}
	}
}
