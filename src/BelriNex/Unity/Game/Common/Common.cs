/*
 * Helpers for the game client that work through the static Share state. They map debug army types
 * to bot types, levels and fake settings, and run a debug-only build routine that tops up gems and
 * resources, then builds and upgrades buildings until nothing more changes. A MonoBehaviour turns
 * function keys into time-scale, UI, build, disconnect and robot-attack actions. An ISocnet
 * implementation wraps the Facebook adapter with lazy login and a cached self profile. Arrow-key
 * helpers move a selected building or the camera, and a laboratory check reports whether any
 * usable unit or spell can still be researched.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.Home;
using Common;
using Common.Geometry;
using Unity.GameEngine;
using Unity.Social;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Common {
	#region utils

	static class ArmyTypeUtils {
		/// <summary>
		/// Custom maps to Stealer and all three robot variants map to Robot, so several debug types
		/// share one bot type.
		/// </summary>
		public static Model.Types.BotType BotType ( this DebugBattle.ArmyType type ) {
			switch ( type ) {
				case DebugBattle.ArmyType.Destroyer:
					return Model.Types.BotType.Destroyer;
				case DebugBattle.ArmyType.Stealer:
				case DebugBattle.ArmyType.Custom:
					return Model.Types.BotType.Stealer;
				case DebugBattle.ArmyType.Robot:
				case DebugBattle.ArmyType.RobotWave2:
				case DebugBattle.ArmyType.RobotWave2Repeat:
					return Model.Types.BotType.Robot;
			}

			// Reached only for a value not listed in the switch, such as an integer cast to the
			// enum.
			throw new ArgumentOutOfRangeException( "type", type, null );
		}


		/// <summary>
		/// Custom is not a robot here and not a bot in IsBot, even though BotType maps it to
		/// Stealer.
		/// </summary>
		public static bool IsRobot ( this DebugBattle.ArmyType type ) {
			return ( type == DebugBattle.ArmyType.Robot )
				|| ( type == DebugBattle.ArmyType.RobotWave2 )
				|| ( type == DebugBattle.ArmyType.RobotWave2Repeat );
		}


		public static bool IsBot ( this DebugBattle.ArmyType type ) {
			return ( type == DebugBattle.ArmyType.Destroyer )
				|| ( type == DebugBattle.ArmyType.Stealer );
		}


		/// <summary>
		/// Both second-wave robot variants report level 200; every other type reports 0.
		/// </summary>
		public static int FakeLevel ( this DebugBattle.ArmyType type ) {
			switch ( type ) {
				case DebugBattle.ArmyType.RobotWave2:
				case DebugBattle.ArmyType.RobotWave2Repeat:
					return 200;
				default:
					return 0;
			}
		}


		/// <summary>
		/// RobotWave2 and RobotWave2Repeat share a level and bot type and differ only here: strong
		/// versus weak bot.
		/// </summary>
		public static FakeSetting FakeSetting ( this DebugBattle.ArmyType type ) {
			switch ( type ) {
				case DebugBattle.ArmyType.RobotWave2:
					return Model.Battle.FakeSetting.StrongBot;
				case DebugBattle.ArmyType.RobotWave2Repeat:
					return Model.Battle.FakeSetting.WeakBot;
				default:
					return Model.Battle.FakeSetting.None;
			}
		}
	}

	#endregion

	#region debug utils

	public static class DebugBuild {
		/// <summary>
		/// Targets one level above the current HQ. For example, with HQ at 4 and a config maximum
		/// of 10 the dialog offers level 5, while HQ at 10 gives 11 and shows the error instead.
		/// The real work runs only when the dialog is confirmed.
		/// </summary>
		public static void BuildDefBase () {
			if ( !Share.IsDebug ) {
				return;
			}

			int hqLevel = Share.City.Buildings.HqLevel() + 1;
			int maxHq = Share.City.Config.Building[SpecialBuilding.Hq].MaxLevel;
			if ( hqLevel > maxHq ) {
				MessageBoxLayer.ShowError( "Hq has maximum level" );
				return;
			}

			MessageBoxLayer.ShowConfirmationDialog( "Big base", string.Concat( "Build Hq to level ", hqLevel, "?\n(please wait some seconds)" ), "Yes",
				() => BuildDefBase( hqLevel ) );
		}


		/// <summary>
		/// Every building except the HQ is upgraded with no cap, and the HQ stops at hqLimit. The
		/// outer loop ends only after a full pass in which nothing was built or upgraded.
		/// </summary>
		public static void BuildDefBase ( int hqLimit ) {
			Debug.Log( "Build base with hqLimit=" + hqLimit );

			// The caller's flag is saved so it can be restored afterwards, rather than being reset
			// to false.
			bool disableCongratulation = CongratulationsLayer.DisableDebugCongratulations;
			CongratulationsLayer.DisableDebugCongratulations = true;
			BuyAllRes();

			bool repeat = true;
			while ( repeat ) {
				repeat = false;

				// The config is read again on each pass.
				Model.Config.Config config = Share.City.Config;

				// build all
				foreach ( var desc in config.Building.Descriptions ) {
					// These special types are never placed by this routine, and the HQ is only
					// upgraded.
					switch ( desc.SpecialType ) {
						case SpecialBuilding.Decoration:
						case SpecialBuilding.Wall:
						case SpecialBuilding.Ship:
						case SpecialBuilding.Hq:
						case SpecialBuilding.ClanBunker:
						case SpecialBuilding.Builder:
							continue;
					}

					if ( string.Equals( desc.Name, "mechanisms_factory" ) || desc.Name.Contains( "pve" ) ) {
						continue;
					}

					// Each success places one more copy of this description, so later passes keep
					// adding copies until Build stops replying Success. BuildBuilding throws when
					// no free place is left.
					if ( BuildBuilding( desc ) ) {
						repeat = true;
					}
				}

				// upgrade all the time
				if ( UpgradeAllBuildings( hqLimit ) ) {
					repeat = true;
				}
			}

			CongratulationsLayer.DisableDebugCongratulations = disableCongratulation;
		}


		/// <summary>
		/// For each worker that can finish at once, the call with false serves as the check and
		/// only a Success reply leads to the committing call with true. Build and Upgrade follow
		/// the same pattern below.
		/// </summary>
		private static void ImmediateAll () {
			for ( int i = Share.City.Workers.Count; i-- > 0; ) {
				BelriNex.Model.User.IWorker worker = Share.City.Workers[i];
				if ( worker == null || !worker.ImmediateCompleteAvailable ) {
					continue;
				}

				// BuyGemsIfNeed buys at most one pack, so a cost larger than the gems held plus
				// one pack ends in the warning below.
				int gemsNeed = worker.ImmediateCompleteCost().Value;
				BuyGemsIfNeed( gemsNeed );
				var changeReply = Share.CityService.ImmediateBuild( i, false );
				if ( changeReply == ChangeCityReply.Success ) {
					Share.CityService.ImmediateBuild( i, true );
				} else {
					Debug.LogWarning( "Error immediate worker " + changeReply );
				}
			}
		}


		/// <summary>
		/// Returns true if at least one upgrade was committed, which makes BuildDefBase run another
		/// pass. Each committed upgrade is completed at once and restarts the scan over all
		/// buildings.
		/// </summary>
		private static bool UpgradeAllBuildings ( int hqLimit ) {
			ImmediateAll();

			bool result = false;
			bool repeat = true;
			while ( repeat ) {
				repeat = false;
				foreach ( Building building in Share.City.Buildings ) {
					if ( ( building.Description.SpecialType == SpecialBuilding.Hq ) && ( building.Level >= hqLimit ) ) {
						continue;
					}

					ChangeCityReply changeReply = Share.CityService.Upgrade( building.Index, false );
					// NoResources is tested as a bit, so a reply that combines it with other flags
					// still triggers one purchase and one retry.
					if ( ( changeReply & ChangeCityReply.NoResources ) != 0 ) {
						BuyAllRes();
						changeReply = Share.CityService.Upgrade( building.Index, false );
					}

					if ( changeReply == ChangeCityReply.Success ) {
						repeat = true;
						result = true;
						Share.CityService.Upgrade( building.Index, true );
						ImmediateAll();
					}
				}
			}

			return result;
		}


		private static void BuyAllRes () {
			// Gems are topped up before gold and steam are bought.
			BuyGemsIfNeed( 6000 );
			BuyResource( ResourceId.Gold );
			BuyResource( ResourceId.Steam );
		}


		/// <summary>
		/// Fills the resource up to storage capacity. With 300 gold and a capacity of 1000 it buys
		/// 700; at or above capacity it buys nothing.
		/// </summary>
		private static void BuyResource ( ResourceId resource ) {
			int currentValue;
			{
				Model.Types.Resources r = Share.City.Resources.Value;
				currentValue = r[resource];
			}

			int needValue = Share.City.Buildings.ResourceCapacity( resource );
			if ( currentValue >= needValue ) {
				return;
			}

			Share.CityService.BuyResource( needValue - currentValue, resource, false, true );
		}


		private static void BuyGemsIfNeed ( int count ) {
			int gems = Share.City.Resources.Value[ResourceId.Gems];
			if ( gems < count ) {
				BuyGems();
			}
		}


		/// <summary>
		/// Throws when the shop has no good under that name, which aborts the whole build run.
		/// </summary>
		private static void BuyGems () {
			RealGood? good = Share.ConfigCity.Shop.FindGood( "gems5" );
			if ( !good.HasValue ) {
				throw new Exception( "Where is gems5 ?" );
			}

			Share.CityService.BuyGems( good.Value.Amount );
		}


		private static bool BuildBuilding ( SpecialBuilding type ) {
			return BuildBuilding( Share.User.Config.Building[type] );
		}


		/// <summary>
		/// Looks first for the free place nearest the HQ and falls back to a random free place,
		/// always with rotation R0. Returns true only when the build was committed, which drives
		/// the outer repeat loop.
		/// </summary>
		private static bool BuildBuilding ( BuildingDescription description ) {
			FVector hqPosition = Share.City.Buildings.Hq().Position;
			FVector? position = Share.City.FindNearFreePlace( description, Rotation.R0, hqPosition,
				nearest: true );

			if ( !position.HasValue ) {
				position = Share.City.FindRandomFreePlace( description, Rotation.R0 );
			}

			if ( !position.HasValue ) {
				throw new Exception( "Out of free space" );
			}

			ChangeCityReply changeReply = Share.CityService.Build( description, position.Value, Rotation.R0, false );
			if ( ( changeReply & ChangeCityReply.NoResources ) != 0 ) {
				BuyAllRes();
				changeReply = Share.CityService.Build( description, position.Value, Rotation.R0, false );
			}

			if ( changeReply == ChangeCityReply.Success ) {
				Share.CityService.Build( description, position.Value, Rotation.R0, true );
				ImmediateAll();
				return true;
			}

			return false;
		}
	}


	/// <summary>
	/// Only one instance handles keys: the first to reach LateUpdate claims _main, others return
	/// early, and OnDisable releases the claim.
	/// </summary>
	public class DebugHotkeys : MonoBehaviour {

		#region static

		private static DebugHotkeys _main;

		#endregion

		private bool _slow;

		private bool _pause;

		private Canvas _canvas;

		/// <summary>
		/// Stays false until some instance has run LateUpdate at least once.
		/// </summary>
		public static bool Ready {
			get { return _main != null; }
		}

		public void LateUpdate () {
			// Skipped while a text field has focus, so typing does not trigger debug actions.
			if ( InputFieldFocused.IsInputFieldFocused() ) {
				return;
			}

			if ( _main == null ) {
				_main = this;
			} else if ( _main != this )
				return;

			// F1 and F2 toggle separate flags, and pause overrides slow. With slow on, pressing F2
			// gives 0; pressing F2 again gives 0.1, not 1.
			bool update = false;
			if ( Input.GetKeyDown( KeyCode.F1 ) ) {
				_slow = !_slow;
				update = true;
			}

			if ( Input.GetKeyDown( KeyCode.F2 ) ) {
				_pause = !_pause;
				update = true;
			}

			if ( update ) {
				Time.timeScale = _pause
					? 0f
					: _slow
						? 0.1f
						: 1f;

				Debug.Log( "Set timeScale: " + ( _pause ? "PAUSE" : _slow ? "SLOW" : "NORMAL" ) );
			}

			if ( Input.GetKeyDown( KeyCode.F3 ) ) {
				SwitchUi();
			}

			if ( Input.GetKeyDown( KeyCode.F10 ) ) {
				// BuildDefBase checks the debug flag itself and returns outside debug builds.
				DebugBuild.BuildDefBase();
			}

			if ( Input.GetKeyDown( KeyCode.F9 ) ) {
				Share.PlannedDisconnect();
			}

			if ( Input.GetKeyDown( KeyCode.F8 ) ) {
				Share.PrimaryScenes.BattleScene.RobotsAttack( FakeSetting.None, 2 );
			}
		}


		/// <summary>
		/// The first Canvas found is cached for later toggles. Border grids of the home, battle and
		/// SeeUser scenes are shown or hidden along with the UI, with the first two only when those
		/// scenes exist.
		/// </summary>
		private void SwitchUi () {
			if ( _canvas == null ) {
				_canvas = FindObjectOfType<Canvas>();
			}

			if ( _canvas == null ) {
				Debug.LogWarning( "[H]ide interface, but Canvas not found" );
				return;
			}

			bool setActive = !_canvas.gameObject.activeSelf;
			Debug.Log( "Set UI: " + ( setActive ? "visible" : "hide" ) );

			_canvas.gameObject.SetActive( setActive );

			if ( Share.PrimaryScenes != null && Share.PrimaryScenes.HomeSceneMade() ) {
				Share.PrimaryScenes.HomeScene.BorderGridVisible = setActive;
			}

			if ( Share.PrimaryScenes != null && Share.PrimaryScenes.BattleSceneMade() ) {
				Share.PrimaryScenes.BattleScene.BorderGridVisible = setActive;
			}

			if ( Share.PrimaryScenes != null ) {
				Share.PrimaryScenes.SeeUser.BorderGridVisible = setActive;
			}
		}


		public void OnDisable () {
			if ( _main == this ) {
				_main = null;
			}
		}
	}

	#endregion

	#region socnets

	public class FacebookGameroomManager : ISocnet {
		public SocnetPlatform Type {
			get { return SocnetPlatform.Facebook; }
		}


		/// <summary>
		/// Reading Ready starts a login when none is pending and the adapter is not authenticated.
		/// Callers must poll: it stays false until the adapter has authenticated and holds a
		/// non-empty user id.
		/// </summary>
		public bool Ready {
			get {
				if ( !_waitingAuthenticate && !FacebookAdapter.Authenticated ) {
					TryLogin();
				}

				return FacebookAdapter.Authenticated
					&& !string.IsNullOrEmpty( FacebookAdapter.UserId );
			}
		}


		public string MySocialId {
			get { return FacebookAdapter.UserId; }
		}


		/// <summary>
		/// Null until a GetMyInfo request has been answered.
		/// </summary>
		public SocialFriend MyInfo {
			get { return _selfInfo; }
		}


		public string BaseUrl {
			get { return "facebook.com"; }
		}


		public bool CanWallPost {
			get { return true; }
		}


		public bool CanInviteFriend {
			get { return true; }
		}

		public string AuthKey {
			get { return FacebookAdapter.ServerAuthCode; }
		}

		#region Login

		[CanBeNull]
		public event Action<bool> OnLogin;

		private void TryLogin () {
			_waitingAuthenticate = true;
			FacebookAdapter.Login( OnFacebookLogin );
		}


		/// <summary>
		/// Clearing the waiting flag lets a failed login be retried on the next read of Ready. A
		/// warning appears only when a failure comes with text.
		/// </summary>
		private void OnFacebookLogin ( bool success, string errorText ) {
			_waitingAuthenticate = false;
			Debug.LogWarningFormat( "[FB] OnLogin.success={0}, errorText={1}, Authenticated={2}, UserId=\"{3}\"", success, errorText, FacebookAdapter.Authenticated,
				FacebookAdapter.UserId );

			if ( !success && !string.IsNullOrEmpty( errorText ) ) {
				MessageBoxLayer.Warning( errorText );
			}

			if ( OnLogin != null ) {
				OnLogin( success );
			}
		}

		#endregion

		#region my friends

		private SocialFriend _selfInfo;
		/// <summary>
		/// Each field holds one handler, so only the latest caller of a pending request receives
		/// the reply.
		/// </summary>
		private SocialFriend.SocialInfo _getMyInfoHandler;
		private SocialFriend.SocialUsers _friendsInAppHandler;
		private bool _waitingAuthenticate;

		/// <summary>
		/// After the first answer the cached profile is returned synchronously. Before that, each
		/// call replaces the stored handler and sends a new request.
		/// </summary>
		public void GetMyInfo ( SocialFriend.SocialInfo responseHandler ) {
			if ( _selfInfo == null ) {
				_getMyInfoHandler = responseHandler;
				FacebookAdapter.GetPlayerInfo( OnGetSelf );
			} else {
				if ( responseHandler != null ) {
					responseHandler( _selfInfo );
				}
			}
		}


		public void GetMyFriends ( SocialFriend.SocialUsers responseHandler ) {
			GetFriendsInApp( responseHandler );
		}


		/// <summary>
		/// Calling again before the reply arrives replaces the handler, so only the last caller is
		/// answered.
		/// </summary>
		public void GetFriendsInApp ( SocialFriend.SocialUsers responseHandler ) {
			_friendsInAppHandler = responseHandler;
			FacebookAdapter.GetFriendsInApp( OnGetFriendsInApp );
		}


		private void OnGetSelf ( FacebookAdapter.UserShortInfo me ) {
			_selfInfo = UserShortInfo2SocialFriend( me );
			if ( _getMyInfoHandler != null ) {
				_getMyInfoHandler( _selfInfo );
			}
		}


		private void OnGetFriendsInApp ( FacebookAdapter.UserShortInfo[] appFriends ) {
			if ( _friendsInAppHandler != null ) {
				_friendsInAppHandler( UserShortInfo2SocialFriend( appFriends ) );
			}
		}


		private static SocialFriend UserShortInfo2SocialFriend ( FacebookAdapter.UserShortInfo user ) {
			return new SocialFriend( SocnetPlatform.Facebook, user.Id, user.Name, user.LastName, user.Image );
		}


		/// <summary>
		/// A null array stays null; otherwise each entry is converted in order.
		/// </summary>
		private static SocialFriend[] UserShortInfo2SocialFriend ( FacebookAdapter.UserShortInfo[] users ) {
			if ( users == null ) {
				return null;
			}

			SocialFriend[] result = new SocialFriend[users.Length];
			for ( int i = 0; i < users.Length; i++ ) {
				result[i] = UserShortInfo2SocialFriend( users[i] );
			}

			return result;
		}

		#endregion

		#region buy lot

		/// <summary>
		/// The purchase URL is built from the app id and the lot name, with a repeat count of one.
		/// </summary>
		public void BuyLot ( SocialBuyLot lot, Action onSuccess, Action onError ) {
			string payUrl = SocnetUtils.GetFacebookPayUrl( FacebookAdapter.AppId, lot.Name );
			int repeatCount = 1;
			FacebookAdapter.BuyItem( payUrl, onSuccess, onError, repeatCount );
		}

		#endregion

		#region post on wall

		public void DoPostWall ( string text, string title, string imgUrl = null ) {
			Uri link = new Uri( "https://apps.facebook.com/example_game/" );

			// A null imgUrl posts without an image, while a malformed one makes the Uri
			// constructor throw.
			Uri uriImg = imgUrl == null ? null : new Uri( imgUrl );
			FacebookAdapter.FeedShare( link.AbsoluteUri, title, text, uriImg?.AbsoluteUri );
		}

		#endregion

		#region invite friend

		public void DoInviteFriend ( string text ) {
			SocnetUtils.OpenFacebookInviteFriend();
		}

		#endregion

		#region group

		public void IsGroupMember ( string groupId, Action<bool> responseHandler ) {
			Debug.LogWarning( "IsGroupMember on facebook not Available" );
		}

		#endregion

		public static void OpenGamePage () {
			Application.OpenURL( "https://apps.facebook.com/example_game/" );
		}
	}

	#endregion

	#region hotkeys utils

	/// <summary>
	/// Turns arrow-key presses and holds into single-cell moves. The first cell moves immediately,
	/// nothing happens for half a second, then movement continues at up to 9 cells per second,
	/// turned into the camera's view direction.
	/// </summary>
	public class HotkeysBuildingMover {
		public delegate void HotkeysBuildingMove ( int dx, int dy );

		private readonly HotkeysBuildingMove _mover;
		private readonly Func<bool> _canMove;

		/// <summary>
		/// Guards against registering or removing the listeners twice.
		/// </summary>
		private bool _added;

		private float SelectedBuildingMoveSpeed = 9f;

		/// <summary>
		/// Fractional cell offsets carried between calls; only their whole part ever moves the
		/// building.
		/// </summary>
		private float _moveHotkeysX;
		private float _moveHotkeysY;
		private float _lastMoveHotkeysTime;

		public HotkeysBuildingMover ( Func<bool> canMove, HotkeysBuildingMove mover ) {
			_canMove = canMove;
			_mover = mover;
		}


		public void AddListeners () {
			if ( _added ) {
				return;
			}

			_added = true;
			Share.Hotkeys.AddListenerKeyHold( KeyCode.UpArrow, OnKeysHold );
			Share.Hotkeys.AddListenerKeyHold( KeyCode.DownArrow, OnKeysHold );
			Share.Hotkeys.AddListenerKeyHold( KeyCode.LeftArrow, OnKeysHold );
			Share.Hotkeys.AddListenerKeyHold( KeyCode.RightArrow, OnKeysHold );
			Share.Hotkeys.AddListenerKeyDown( KeyCode.UpArrow, OnKeysDown );
			Share.Hotkeys.AddListenerKeyDown( KeyCode.DownArrow, OnKeysDown );
			Share.Hotkeys.AddListenerKeyDown( KeyCode.LeftArrow, OnKeysDown );
			Share.Hotkeys.AddListenerKeyDown( KeyCode.RightArrow, OnKeysDown );
		}


		public void RemoveListeners () {
			if ( !_added ) {
				return;
			}

			_added = false;
			Share.Hotkeys.RemoveListenerKeyHold( KeyCode.UpArrow, OnKeysHold );
			Share.Hotkeys.RemoveListenerKeyHold( KeyCode.DownArrow, OnKeysHold );
			Share.Hotkeys.RemoveListenerKeyHold( KeyCode.LeftArrow, OnKeysHold );
			Share.Hotkeys.RemoveListenerKeyHold( KeyCode.RightArrow, OnKeysHold );
			Share.Hotkeys.RemoveListenerKeyDown( KeyCode.UpArrow, OnKeysDown );
			Share.Hotkeys.RemoveListenerKeyDown( KeyCode.DownArrow, OnKeysDown );
			Share.Hotkeys.RemoveListenerKeyDown( KeyCode.LeftArrow, OnKeysDown );
			Share.Hotkeys.RemoveListenerKeyDown( KeyCode.RightArrow, OnKeysDown );
		}


		/// <summary>
		/// Setting the offset to the key direction itself makes the first call move exactly one
		/// cell. Setting the last time 0.5 s ahead makes holds during that half second add nothing,
		/// because delta stays at or below zero.
		/// </summary>
		private bool OnKeysDown ( KeyCode key ) {
			Vector d = HotkeysUtils.KeyToDirect( key );
			_moveHotkeysX = d.X;
			_moveHotkeysY = d.Y;
			_lastMoveHotkeysTime = Time.realtimeSinceStartup + 0.5f;
			return OnKeysHold( key );
		}


		private bool OnKeysHold ( KeyCode key ) {
			if ( !_canMove() ) {
				return false;
			}

			Vector d = HotkeysUtils.KeyToDirect( key );
			float time = Time.realtimeSinceStartup;
			// Delta is capped at 1 s, so after a stall one call adds at most 9 cells of offset.
			float delta = time - _lastMoveHotkeysTime;
			if ( delta > 0 ) {
				_lastMoveHotkeysTime = time;
				if ( delta > 1f ) {
					delta = 1f;
				}

				// With frames of 0.1 s the offset grows by 0.9 per frame: after two frames it is
				// 1.8, which floors to 1 and leaves 0.8.
				_moveHotkeysX += d.X * SelectedBuildingMoveSpeed * delta;
				_moveHotkeysY += d.Y * SelectedBuildingMoveSpeed * delta;
			}

			d.X = Mathf.FloorToInt( _moveHotkeysX );
			d.Y = Mathf.FloorToInt( _moveHotkeysY );
			if ( d.X != 0 || d.Y != 0 ) {
				_moveHotkeysX -= d.X;
				_moveHotkeysY -= d.Y;

				// The vertical key component is fed into both y and z, then the larger of x and z
				// picks one grid axis. The result is a single unit step whatever whole offset was
				// removed above.
				Vector3 grVector = Share.Graphics.Camera3D.CameraTransform.TransformDirection( d.X, d.Y, d.Y );
				if ( Mathf.Abs( grVector.x ) > Mathf.Abs( grVector.z ) ) {
					d.X = grVector.x > 0 ? 1 : -1;
					d.Y = 0;
				} else {
					d.X = 0;
					d.Y = grVector.z > 0 ? 1 : -1;
				}

				_mover( d.X, d.Y );
			}

			return true;
		}
	}


	/// <summary>
	/// The arrow-hold listeners are registered once and shared by every scene added here; only one
	/// scene moves the camera at a time.
	/// </summary>
	public static class HotkeysUtils {
		private static bool _inited;

		private static List<SceneBase> _scenes;

		/// <summary>
		/// The same scene is added only once. The scene list has nothing in this class that removes
		/// entries.
		/// </summary>
		public static void AddArrowsCameraMove ( SceneBase scene ) {
			if ( !_inited ) {
				_inited = true;
				_scenes = new List<SceneBase>( 4 );
				Share.Hotkeys.AddListenerKeyHold( KeyCode.UpArrow, OnKeysHold );
				Share.Hotkeys.AddListenerKeyHold( KeyCode.DownArrow, OnKeysHold );
				Share.Hotkeys.AddListenerKeyHold( KeyCode.LeftArrow, OnKeysHold );
				Share.Hotkeys.AddListenerKeyHold( KeyCode.RightArrow, OnKeysHold );
			}

			if ( !_scenes.Contains( scene ) ) {
				_scenes.Add( scene );
			}
		}


		/// <summary>
		/// Up is +Y and right is +X. Any other key logs a warning and yields a zero vector.
		/// </summary>
		public static Vector KeyToDirect ( KeyCode key ) {
			switch ( key ) {
				case KeyCode.LeftArrow:
					return new Vector( -1, 0 );
				case KeyCode.RightArrow:
					return new Vector( 1, 0 );
				case KeyCode.UpArrow:
					return new Vector( 0, 1 );
				case KeyCode.DownArrow:
					return new Vector( 0, -1 );
			}

			Debug.LogWarning( "[HotkeysUtils] Unknown key=" + key );
			return new Vector( 0, 0 );
		}


		/// <summary>
		/// Searches from the end, so the most recently added active scene wins. Nothing moves when
		/// no scene is active or that scene has an InputState.
		/// </summary>
		private static bool OnKeysHold ( KeyCode key ) {
			int index = _scenes.Count - 1;
			while ( index >= 0 && !_scenes[index].Active ) {
				index--;
			}

			if ( index < 0 ) {
				return false;
			}

			if ( _scenes[index].InputState != null ) {
				return false;
			}

			Vector d = KeyToDirect( key );
			// Scaling by Time.deltaTime makes the move frame-rate independent, and it also stops
			// the camera while DebugHotkeys pauses time.
			Share.Graphics.CameraMove( d.X * Time.deltaTime, d.Y * Time.deltaTime );
			return true;
		}
	}

	#endregion

	#region laboratory

	public static class LaboratoryUtils {
		/// <summary>
		/// Returns false at the first unit or spell that has a producer, is already researched
		/// (level above 0), is not capped, and gets zero or less from NeedUpgradeLabToLevel.
		/// Otherwise returns true, including when no descriptions exist.
		/// </summary>
		public static bool EverythingFinished () {
			foreach ( IEnumerable<IWeaponDescription> descriptions in Descriptions() ) {
				foreach ( IWeaponDescription description in descriptions ) {
					if ( description.Producer == ProducerType.Nothing ) {
						continue;
					}

					int currentLevel = ShareUtils.GetCurrentUpgradeLevel( description );
					// A description is capped when it is at MaxLevel or when its next level needs
					// a laboratory above the laboratory's own maximum. Because || short-circuits,
					// the lookup for currentLevel + 1 runs only below MaxLevel.
					bool forceFinished = currentLevel >= description.MaxLevel
						|| Share.ConfigCity.Research.Get( description.Type, description.Id, currentLevel + 1 ).RequiredLaboratoryLevel >
							Share.ConfigCity.Building[SpecialBuilding.Laboratory].MaxLevel;

					if ( currentLevel == 0 || forceFinished ) {
						continue;
					}

					// weapon usable, check labratory level
					int labNeedUpgrade = ShareUtils.NeedUpgradeLabToLevel( description );
					if ( labNeedUpgrade <= 0 ) {
						return false;
					}
				}
			}

			return true;
		}


		/// <summary>
		/// Units are checked before spells, and each list is fetched only when the iterator reaches
		/// it.
		/// </summary>
		private static IEnumerable<IEnumerable<IWeaponDescription>> Descriptions () {
			yield return Share.ConfigCity.Unit.Descriptions;
			yield return Share.ConfigCity.Spell.Descriptions;
		}
	}

	#endregion
}
