/*
 * ScriptableObject asset of NPC prefabs, which UiLinks.Npcs loads from the bundle list, with Get
 * turning a text key into one of its fields.
 */
namespace BelriNex.Unity.Game.Ui
{
	using UnityEngine;

	public class UiNpcs : ScriptableObject
	{
		public GameObject Helper;
		public GameObject HelperFear;
		public GameObject HelperExplain;
		public GameObject HelperSmall;
		public GameObject HelperSmallFear;
		public GameObject HelperSmallExplain;
		public GameObject HelperLow;

		public GameObject King;
		public GameObject Robot1;
		public GameObject Robot2;
		public GameObject Robot3;
		public GameObject Mushroom;
		public GameObject Pirate;
		public GameObject Turtle;
		public GameObject Bender;
		public GameObject Commander;
		public GameObject Mechanic;
		public GameObject Rushailo;
		public GameObject James;
		public GameObject Scientist;
		public GameObject Flyagers;

		[HeaderAttribute("Intro Npcs")]
		[SpaceAttribute(5)]
		public GameObject None;
		public GameObject IntroRobot1;
		public GameObject IntroBrender;
		public GameObject IntroJames;

		/// <summary>
		/// Matching is exact and case-sensitive, so Helper or a key with spaces falls to the
		/// default branch. Any key without a case, null included, throws InvalidOperationException
		/// instead of returning null, so callers may pass only the keys listed here. A matching key
		/// returns its field even when the asset leaves it unassigned.
		/// </summary>
		public GameObject Get(string npc)
		{
			switch(npc)
			{
			case "helper":
				return Helper;
			case "helperfear":
				return HelperFear;
			case "helperexplain":
				return HelperExplain;
			case "helpersmall":
				return HelperSmall;
			case "helpersmallfear":
				return HelperSmallFear;
			case "helpersmallexplain":
				return HelperSmallExplain;
			case "helperlow":
				return HelperLow;
			case "king":
				return King;
			case "mushroom":
				return Mushroom;
			case "robot1":
				return Robot1;
			case "robot2":
				return Robot2;
			case "robot3":
				return Robot3;
			case "pirate":
				return Pirate;
			case "turtle":
				return Turtle;
			case "bender":
				return Bender;
			case "commander":
				return Commander;
			case "mechanic":
				return Mechanic;
			case "rushailo":
				return Rushailo;
			case "james":
				return James;
			case "scientist":
				return Scientist;
			case "flyagers":
				return Flyagers;
			case "none":
				return None;
			case "intro_robot1":
				return IntroRobot1;
			// The key intro_bender is served by the field IntroBrender.
			case "intro_bender":
				return IntroBrender;
			case "intro_james":
				return IntroJames;
			default:
				throw new System.InvalidOperationException("no ui npc panel for '" + npc + "'");
			}
		}
	}
}
