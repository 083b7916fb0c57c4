/*
 * Holds fixed presentation settings for the game client: effect timings, UI colors, rich-text
 * sprite tags and a table of per-unit movement and display parameters. Unit parameters live in
 * BattleUnitConfigs, keyed by unit description name, and are read through GetUnitConfig. When a
 * name is missing, GetUnitConfig logs a warning and falls back to the "default" entry. The logger
 * behind that warning is created lazily on first use through the Log property. GetIconTextImage
 * maps a resource id to one of the sprite tag strings. Colors and strings are static fields that
 * are not readonly, so any caller can reassign them for the whole process.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;
using UnityEngine;
using System.Collections.Generic;
using ILogger = Common.Nexus.ILogger;

namespace BelriNex.Unity.Game
{
	// Конфиг графики и эффектов.
	public static class ConfigGraphics
	{
		/// <summary>
		/// Parameter set for one unit kind, shared by reference: GetUnitConfig returns the table's
		/// own instance, so writing to a field changes it for every later caller asking for that
		/// name. Fields not set in a table entry keep their defaults: 0, false, InfantrySmall for
		/// ParkingType (enum value 0) and 0.1 for CampParkingY. For example, the "runner" entry
		/// sets neither ParkingType nor CampParkingY, so it reads InfantrySmall and 0.1.
		/// </summary>
		public sealed class BattleUnitConfig
		{
			/// <summary>
			/// In every table entry MinY is no greater than MaxY; both are 0 for "tank" and
			/// "letank", and they reach 2.2 and 3 for "air".
			/// </summary>
			public float MinY;
			public float MaxY;
			public float ParkingRadius;
			public UnitParkingType ParkingType;
			/// <summary>
			/// This is the only field with a non-zero initializer, so entries that omit it (such as
			/// "melee" or "letank") get 0.1, and "tank" has to set 0 explicitly to get zero.
			/// </summary>
			public float CampParkingY = 0.1f;
			/// <summary>
			/// Signed: the table uses positive values (38 for "melee", 20 for "robopila") and -18
			/// for "archer" and "thief"; entries without it read 0.
			/// </summary>
			public float JetMaxPitchAngle;
			public float JetPitchSpeed;
			public float Bank;
			public float WiggleHeight;
			public float WiggleRotX;
			public float WiggleRotZ;
			public float FlyingHeight;
			public bool JumpWall;
			public float RotateSpeed;
			/// <summary>
			/// Set only for "melee" and "robopila" (0.15), "tank" (0.4) and the four runner entries
			/// (1 or 2); every other entry reads 0.
			/// </summary>
			public float UnitRadius;
			/// <summary>
			/// Non-zero only in the four runner entries (0.012); every other entry reads 0.
			/// </summary>
			public float UnitMoveSpeed;
			/// <summary>
			/// A float rather than a flag: most entries that set it use 1, "healer" uses 0.8, and
			/// the rest read 0.
			/// </summary>
			public float BiggerHpBar;
			public bool PrepareForAttack;
			public bool CircleShadow;
		};

		/// <summary>
		/// Values are fixed explicitly from 0 to 3; InfantrySmall is 0, so it is what a
		/// BattleUnitConfig reports when its entry does not set ParkingType.
		/// </summary>
		public enum UnitParkingType
		{
			InfantrySmall = 0,
			InfantryBig = 1,
			AirSmall = 2,
			AirBig = 3
		}

		/// <summary>
		/// Backing cache for the Log property; it stays null until the first read of Log.
		/// </summary>
		private static ILogger _logValue;

		public const float ResourceGiveEffectDeltaTime = 0.3f; // Время эффекта при подаче фишки в ресурс

		public const float WallHeight = 0.55f;    // Высота стен. выше на эту велечину поднимается юнит при перепрыгивании
		public const float WallJumpSpeedUp = 2f; // Скорость юнита при перепрыгивании вверх (*3 если спускается вниз)

	    public const float MinResourceIconScale = 1f; // Минимальный начальный размер иконки ресурса
        public const float MaxResourceIconScale = 1.2f; // Максимальный размер иконки ресурса при мигании зеленым

        public const float ResourceIconScaleTime = 0.07f; // Эффект увеличения иконки ресурса при мигании зеленым
        public const float ResourceProgressBarFillTime = 1.3f; // Эффект заполнения слайдера после выдачи ресурса

        // цвета
        #region цвета

        public static Color UiDarkBeigeColor = new Color(0.9019608f, 0.7254902f, 0.47843137f);
        /// <summary>
        /// Components are in the 0 to 1 range; where alpha is not passed, Unity's three-argument
        /// Color constructor sets it to 1.
        /// </summary>
        public static Color UiYellowColor = new Color(0.95686275f, 0.80784315f, 0.4627451f);
        public static Color UiIndicatorGreenColor = new Color(0.22745098f, 0.8f, 0.003921569f);
        public static Color UiIndicatorYellowColor = new Color(1f, 0.7058824f, 0f);
        public static Color UiIndicatorGrayColor = new Color(0.43529412f, 0.43529412f, 0.43529412f);
        public static Color UiLightRedColor = new Color(1f, 0.53333336f, 0.46666667f);
        /// <summary>
        /// The five gradient colors share 1 for their last three components and differ only in the
        /// first.
        /// </summary>
        public static Color UiGradientLightBeigeColor = new Color(0.078431375f, 1f, 1f, 1f);
        public static Color UiGradientDarkBeigeColor = new Color(0.10980392f, 1f, 1f, 1f);
        public static Color UiGradientYellowColor = new Color(0.20392157f, 1f, 1f, 1f);
        public static Color UiGradientRedColor = new Color(0.17254902f, 1f, 1f, 1f);
        public static Color UiGradientGreenColor = new Color(0.14117648f, 1f, 1f, 1f);
        public static Color ChangeUpImageColor = new Color(0f, 1f, 0f, 1f);
        public static Color ChangeDownImageColor = new Color(1f, 0f, 0f, 1f);
        public static Color ChangeUpTextColor = new Color(0f, 0.39607844f, 0.02745098f, 1f);
        public static Color ChangeDownTextColor = new Color(0.64705884f, 0f, 0f, 1f);
        public static Color NoChangesTextColor = new Color(0.21960784f, 0.20392157f, 0.19215687f, 1f);
        public static Color UiPlusGreenColor = new Color(0.42352942f, 0.95686275f, 0.23529412f, 1f);
        public static Color UiMinusRedColor = new Color(1f, 0f, 0f, 1f);

        #endregion

        /// <summary>
        /// Verbatim strings, where doubled quotes become single ones, so the value is
        /// &lt;sprite="TextImages" name="gem"&gt;; GetIconTextImage hands these three out by
        /// resource.
        /// </summary>
        public static string GemsIconTextImage = @"<sprite=""TextImages"" name=""gem"">";
        public static string GoldIconTextImage = @"<sprite=""TextImages"" name=""gold"">";
        public static string SteamIconTextImage = @"<sprite=""TextImages"" name=""steam"">";

        /// <summary>
        /// {0} is a composite-format placeholder: formatting with 50 yields "+
        /// &lt;#FFFFFF&gt;50&lt;/color&gt;", wrapping only the number in a white color tag.
        /// </summary>
        public static string ShopButtonBonusGemsText = "+ <#FFFFFF>{0}</color>";

        /// <summary>
        /// Rich-text size tag that draws the plus sign 10 units larger than the surrounding text
        /// size.
        /// </summary>
        public static string TextPlusSize10 = "<size=+10>+</size>";

        /// <summary>
        /// The logger is created on the first read via ?? and cached in _logValue, and later reads
        /// return the cached instance; in this class it is read only on GetUnitConfig's fallback
        /// path.
        /// </summary>
        private static ILogger Log
		{
			get {return _logValue ?? (_logValue = LogMaker.GetClassLogger(Share.LogFactory, typeof (ConfigGraphics)));}
		}

        /// <summary>
        /// Returns the sprite tag for Gems, Gold or Steam; every other ResourceId yields null.
        /// Callers that concatenate the result get nothing added, and callers that dereference it
        /// must check for null first.
        /// </summary>
        public static string GetIconTextImage(ResourceId resourceId)
        {
            switch (resourceId)
            {
                case ResourceId.Gems:
                    return GemsIconTextImage;
                case ResourceId.Gold:
                    return GoldIconTextImage;
                case ResourceId.Steam:
                    return SteamIconTextImage;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Keyed by unit description name with the default case-sensitive comparer, so "Melee"
        /// would not match "melee". The "default" key must stay present, because GetUnitConfig
        /// indexes it directly on a miss. The collection initializer calls Add, so a repeated key
        /// throws ArgumentException during static initialization, which surfaces as
        /// TypeInitializationException on any use of ConfigGraphics. Some entries hold identical
        /// values ("bazooka", "bazooka_tutor" and "piranya"; "rangehero1"/"rangehero2";
        /// "icehero1"/"icehero2") but are separate instances.
        /// </summary>
        private static readonly Dictionary<string, BattleUnitConfig> BattleUnitConfigs = new Dictionary<string, BattleUnitConfig>
        {
            {"default", new BattleUnitConfig
            {
	            ParkingType = UnitParkingType.InfantrySmall
            }},
            {"melee", new BattleUnitConfig
            {
                MinY = 0.1f,
                MaxY = 0.2f,
                RotateSpeed = 120f,
                JetMaxPitchAngle = 38f,
                JetPitchSpeed = 100f,
                WiggleHeight = 0.05f,
                WiggleRotX = 2f,
                WiggleRotZ = 2.2f,
                Bank = 20,
                JumpWall = true,
                UnitRadius = 0.15f,
                ParkingRadius = 0.27f,
                PrepareForAttack = true,
                ParkingType = UnitParkingType.InfantrySmall
            }},
            {"archer", new BattleUnitConfig
            {
                MinY = 0.1f,
                MaxY = 0.2f,
                JetMaxPitchAngle = -18f,
                JetPitchSpeed = 40f,
                RotateSpeed = 180f,
                WiggleHeight = 0.25f,
                WiggleRotX = 5f,
                WiggleRotZ = 6f,
                Bank = 20,
                JumpWall = true,
                ParkingRadius = 0.32f,
                ParkingType = UnitParkingType.InfantrySmall
            }},
            {"tank", new BattleUnitConfig
            {
                MinY = 0f,
                MaxY = 0f,
                FlyingHeight = 0.54f,
                RotateSpeed = 720f,
                CampParkingY = 0,
                UnitRadius = 0.4f,
                ParkingRadius = 0.47f,
                BiggerHpBar = 1f,
                CircleShadow = true,
                PrepareForAttack = true,
                ParkingType = UnitParkingType.InfantryBig
            }},
            {"thief", new BattleUnitConfig
            {
                MinY = 0.4f,
                MaxY = 0.8f,
                JetMaxPitchAngle = -18f,
                JetPitchSpeed = 40f,
                Bank = 35,
                RotateSpeed = 180f,
                WiggleHeight = 0.25f,
                WiggleRotX = 0f,
                ParkingRadius = 0.32f,
                WiggleRotZ = 6f,
                PrepareForAttack = true,
                ParkingType = UnitParkingType.InfantrySmall
            }},
            {"wall_bomber", new BattleUnitConfig
            {
                MinY = 1,
                MaxY = 1.8f,
                RotateSpeed = 180f,
                Bank = 45,
                WiggleHeight = 0.03f,
                WiggleRotX = 0f,
                WiggleRotZ = 6f,
                ParkingRadius = 0.36f,
                CampParkingY = 0.2f,
                PrepareForAttack = true,
                CircleShadow = true,
                ParkingType = UnitParkingType.InfantrySmall
            }},
            {"air", new BattleUnitConfig
            {
                MinY = 2.2f,
                MaxY = 3,
                RotateSpeed = 100f,
                WiggleHeight = 0.05f,
                WiggleRotX = 3f,
                WiggleRotZ = 2,
                CampParkingY = 2.6f,
                ParkingRadius = 0.7f,
                CircleShadow = true,
                PrepareForAttack = true,
                ParkingType = UnitParkingType.AirSmall
            }},
            {"bazooka", new BattleUnitConfig
            {
                MinY = 0.2f,
                MaxY = 0.4f,
                Bank = 15,
                RotateSpeed = 180f,
                WiggleHeight = 0.1f,
                WiggleRotX = 7f,
                WiggleRotZ = 10f,
                JumpWall = true,
                CampParkingY = 0.2f,
                ParkingRadius = 0.4f,
                ParkingType = UnitParkingType.InfantryBig
            }},
            {"bazooka_tutor", new BattleUnitConfig
            {
                MinY = 0.2f,
                MaxY = 0.4f,
                Bank = 15,
                RotateSpeed = 180f,
                WiggleHeight = 0.1f,
                WiggleRotX = 7f,
                WiggleRotZ = 10f,
                JumpWall = true,
                CampParkingY = 0.2f,
                ParkingRadius = 0.4f,
                ParkingType = UnitParkingType.InfantryBig
            }},
            {"healer", new BattleUnitConfig
            {
                MinY = 1.3f,
                MaxY = 2f,
                CampParkingY = 2.4f,
                ParkingRadius = 0.65f,
                RotateSpeed = 90,
                WiggleHeight = 0.1f,
                WiggleRotX = 6f,
                WiggleRotZ = 4f,
                BiggerHpBar = 0.8f,
                CircleShadow = true,
                PrepareForAttack = true,
                ParkingType = UnitParkingType.AirSmall
            }},
            {"dragon",new BattleUnitConfig
            {
                MinY = 2f,
                MaxY = 3f,
                CampParkingY = 4.6f,
                RotateSpeed = 90,
                WiggleHeight = 0.05f,
                WiggleRotX = 1f,
                WiggleRotZ = 0.6f,
                BiggerHpBar = 1f,
                ParkingRadius = 1.55f,
                CircleShadow = true,
                PrepareForAttack = true,
                ParkingType = UnitParkingType.AirBig
            }},
            {"letank", new BattleUnitConfig
            {
                MinY = 0f,
                MaxY = 0f,
                RotateSpeed = 90,
                WiggleHeight = 0.05f,
                BiggerHpBar = 1f,
                JumpWall = true,
                ParkingRadius = 1.55f,
                PrepareForAttack = true,
                ParkingType = UnitParkingType.InfantryBig
            }},
            {"babydragon",new BattleUnitConfig
            {
                MinY = 2f,
                MaxY = 3f,
                CampParkingY = 4.6f,
                RotateSpeed = 90,
                WiggleHeight = 0.05f,
                WiggleRotX = 1f,
                WiggleRotZ = 0.6f,
                BiggerHpBar = 1f,
                ParkingRadius = 1.55f,
                CircleShadow = true,
                PrepareForAttack = true,
                ParkingType = UnitParkingType.AirSmall
            }},
            {"tutorialrobot",new BattleUnitConfig
            {
                MinY = 1f,
                MaxY = 2f,
                RotateSpeed = 90,
                WiggleHeight = 0.1f,
                WiggleRotX = 4f,
                WiggleRotZ = 4f,
                ParkingRadius = 1.55f,
                CircleShadow = true
            }},
            {"piranya", new BattleUnitConfig
            {
                MinY = 0.2f,
                MaxY = 0.4f,
                Bank = 15,
                RotateSpeed = 180f,
                WiggleHeight = 0.1f,
                WiggleRotX = 7f,
                WiggleRotZ = 10f,
                JumpWall = true,
                CampParkingY = 0.2f,
                ParkingRadius = 0.4f,
                ParkingType = UnitParkingType.InfantryBig
            }},
            {"mehastraj",new BattleUnitConfig
            {
                MinY = 2f,
                MaxY = 3f,
                CampParkingY = 4.6f,
                RotateSpeed = 90,
                WiggleHeight = 0.05f,
                WiggleRotX = 1f,
                WiggleRotZ = 0.6f,
                BiggerHpBar = 1f,
                ParkingRadius = 1.55f,
                CircleShadow = true,
                ParkingType = UnitParkingType.AirBig
            }},
            {"robopila", new BattleUnitConfig
            {
                MinY = 0.1f,
                MaxY = 0.2f,
                RotateSpeed = 120f,
                JetMaxPitchAngle = 20f,
                JetPitchSpeed = 80f,
                WiggleHeight = 0.05f,
                WiggleRotX = 2f,
                WiggleRotZ = 2.2f,
                Bank = 20,
                JumpWall = true,
                UnitRadius = 0.15f,
                ParkingRadius = 0.27f,
                PrepareForAttack = true,
                ParkingType = UnitParkingType.InfantrySmall
            }},
            {"clipper",new BattleUnitConfig
            {
                MinY = 2f,
                MaxY = 3f,
                CampParkingY = 4.6f,
                RotateSpeed = 90,
                WiggleHeight = 0.05f,
                WiggleRotX = 1f,
                WiggleRotZ = 0.6f,
                BiggerHpBar = 1f,
                ParkingRadius = 1.55f,
                CircleShadow = true,
                ParkingType = UnitParkingType.AirBig
            }},
            {"tutorialrobot2",new BattleUnitConfig
            {
                MinY = 1f,
                MaxY = 2f,
                RotateSpeed = 90,
                WiggleHeight = 0.1f,
                WiggleRotX = 4f,
                WiggleRotZ = 4f,
                ParkingRadius = 1.55f,
                CircleShadow = true
            }},
            {"runner", new BattleUnitConfig
            {
                MinY = 1f,
                MaxY = 1.4f,
                RotateSpeed = 20f,
                WiggleHeight = 0.1f,
                WiggleRotX = 6f,
                WiggleRotZ = 1,
                UnitRadius = 1,
                UnitMoveSpeed = 0.012f
            }},
            {"runner2", new BattleUnitConfig
            {
                MinY = 1f,
                MaxY = 1.4f,
                RotateSpeed = 20f,
                WiggleHeight = 0.2f,
                WiggleRotX = 6f,
                WiggleRotZ = 2.5f,
                UnitRadius = 1,
                UnitMoveSpeed = 0.012f
            }},
            {"runner3", new BattleUnitConfig
            {
                MinY = 1f,
                MaxY = 1.4f,
                RotateSpeed = 20f,
                WiggleHeight = 0.2f,
                WiggleRotX = 6f,
                WiggleRotZ = 2.5f,
                UnitRadius = 2,
                UnitMoveSpeed = 0.012f
            }},
            {"runner4", new BattleUnitConfig
            {
                MinY = 1f,
                MaxY = 1.4f,
                RotateSpeed = 20f,
                WiggleHeight = 0.2f,
                WiggleRotX = 6f,
                WiggleRotZ = 2.5f,
                UnitRadius = 2,
                UnitMoveSpeed = 0.012f
            }},
            {"meleehero1", new BattleUnitConfig
            {
	            MinY = 0.4f,
	            MaxY = 0.8f,
	            CampParkingY = 0.4f,
	            RotateSpeed = 90f,
	            WiggleHeight = 0.1f,
	            WiggleRotX = 7f,
	            WiggleRotZ = 10f,
	            BiggerHpBar = 1f,
	            JumpWall = true,
	            CircleShadow = true
            }},
			{"meleehero2", new BattleUnitConfig
			{
				MinY = 0.4f,
				MaxY = 0.8f,
				CampParkingY = 0.56f,
				RotateSpeed = 90,
				WiggleHeight = 0.05f,
				WiggleRotX = 1f,
				WiggleRotZ = 0.6f,
				BiggerHpBar = 1f,
				CircleShadow = true
			}},
			{"rangehero1", new BattleUnitConfig
			{
				MinY = 1f,
				MaxY = 2f,
				CampParkingY = 1,
				RotateSpeed = 90,
				WiggleHeight = 0.05f,
				WiggleRotX = 1f,
				WiggleRotZ = 0.6f,
				BiggerHpBar = 1f,
				CircleShadow = true
			}},
			{"rangehero2", new BattleUnitConfig
			{
				MinY = 1f,
				MaxY = 2f,
				CampParkingY = 1,
				RotateSpeed = 90,
				WiggleHeight = 0.05f,
				WiggleRotX = 1f,
				WiggleRotZ = 0.6f,
				BiggerHpBar = 1f,
				CircleShadow = true
			}},
			{"icehero1", new BattleUnitConfig
			{
				MinY = 1f,
				MaxY = 2f,
				CampParkingY = 1,
				RotateSpeed = 90,
				WiggleHeight = 0.05f,
				WiggleRotX = 1f,
				WiggleRotZ = 0.6f,
				BiggerHpBar = 1f,
				CircleShadow = true
			}},
			{"icehero2", new BattleUnitConfig
			{
				MinY = 1f,
				MaxY = 2f,
				CampParkingY = 1,
				RotateSpeed = 90,
				WiggleHeight = 0.05f,
				WiggleRotX = 1f,
				WiggleRotZ = 0.6f,
				BiggerHpBar = 1f,
				CircleShadow = true
			}}
		};

		/// <summary>
		/// unitLevel does not affect the lookup and only appears in the warning text. For example,
		/// "archer" returns the archer entry, while "knight" logs "Undefined BattleUnitConfig for
		/// knight level=0" and returns the "default" entry, whose values are all zero except
		/// CampParkingY 0.1 and ParkingType InfantrySmall.
		/// </summary>
		public static BattleUnitConfig GetUnitConfig (string unitDescriptionName, int unitLevel = 0)
		{
			BattleUnitConfig result;
			// A null name makes Dictionary.TryGetValue throw ArgumentNullException instead of
			// reaching the fallback.
			if (BattleUnitConfigs.TryGetValue(unitDescriptionName, out result)) return result;
			Log.Warn("Undefined BattleUnitConfig for " + unitDescriptionName + " level=" + unitLevel);
			// The fallback is the same shared instance every time, so all unknown names receive
			// one object.
			return BattleUnitConfigs["default"];
		}
	}
}
