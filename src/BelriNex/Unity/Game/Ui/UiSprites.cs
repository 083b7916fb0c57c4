/*
 * ScriptableObject asset of sprites and colours that UiLinks.Sprites loads from the bundle list
 * and keeps once loaded.
 */
namespace BelriNex.Unity.Game.Ui
{
	using UnityEngine;

	// в этот класс все спрайты из всех бандлов стягиваются для более удобного доступа
	public class UiSprites : ScriptableObject
	{

		[HeaderAttribute("Иконки для UI")]
		public Sprite[] UiResourceSprite;
		public Sprite[] UiProduceActionSprite;
		public Sprite ActionRemoveObstacle;
		public Sprite ActionBuild;
		public Sprite[] LeagueIcons;
		public Sprite[] ClanLeagueIcons;
		public Sprite[] SmallStars;
		public Sprite[] BigStars;

		/// <summary>
		/// UnitInfoScript also puts HPIcon on heal-per-second and heal bars, not only on hit
		/// points.
		/// </summary>
		public Sprite HPIcon;
		/// <summary>
		/// UnitInfoScript puts DamageIcon on the damage-per-second, PvE power and spell damage
		/// bars.
		/// </summary>
		public Sprite DamageIcon;
		public Sprite DamageAirSweeperIcon;
		public Sprite DamageRangeIcon;
		public Sprite GoldMineIcon;
		public Sprite GoldStoreIcon;
		/// <summary>
		/// UnitInfoScript uses SteamMineIcon as the icon of the training cost bar for units and
		/// spells.
		/// </summary>
		public Sprite SteamMineIcon;
		public Sprite SteamStoreIcon;
		public Sprite UnitsIcon;
		public Sprite HoldIcon;
		public Sprite UnitsQueueIcon;
		public Sprite SpellsIcon;
		public Sprite SpellsQueueIcon;

		public Sprite[] UnitPanel;
		public Color[] UnitPanelColor;
		public Sprite[] SpellPanel;
		public Color[] SpellPanelColor;
		public Sprite[] WeaponPanelSeparator;
		public Color[] WeaponPanelSeparatorColor;

		[HeaderAttribute("Иконки для квестовых кнопок")]
		public Sprite ExploreMapSprite;
		public Sprite DestroyPlantSprite;
		public Sprite WorkSprite;

		[HeaderAttribute("Иконки для хинтов в диалогах")]
		public Sprite UpgradeSprite;
		public Sprite ActSprite;

		[HeaderAttribute("Иконки соц. сетей")]
		public Sprite SocnetVkIcon;
		public Sprite SocnetMailruIcon;
		public Sprite SocnetOdnoklassnikiIcon;
		public Sprite SocnetFacebookIcon;
	}
}
