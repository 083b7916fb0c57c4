/*
 * Holds the TextMeshPro font asset and the inspector-assigned text prefabs for each UI area, and
 * reports the font's glyph coverage. HasCharacter checks the main asset and then its fallbacks.
 * ListCharacters builds a compact hex listing of the main asset's characters.
 */
using System.Linq;
using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game
{
public class FontsLinks : MonoBehaviour
{
    /// <summary>
    /// HasCharacter and ListCharacters both read this asset, so it must be assigned.
    /// </summary>
    public TMP_FontAsset FontAsset;
    public GameObject UsualTextPrefab;
    public GameObject BigTextPrefab;

    public GameObject ShopHeader;
    public GameObject ShopButtonTitle;

    [Header("UI игровой")]
    public GameObject BaseText;
    public GameObject SmallText;
    public GameObject Common;
    public GameObject BuildingTimer;
    public GameObject BigButton;
    public GameObject BuildingLevel;
    public GameObject BuildingName;
    public GameObject SquareButton;
    public GameObject BoostTime;
    public GameObject BuildingTag;

    [Header("UI чатик")]
    public GameObject ChatActiveTab;
    public GameObject ChatInactiveTab;
    public GameObject ChatMessage;
    public GameObject ChatMessageRed;
    public GameObject ChatMessageGreen;
    public GameObject ChatUserName;
    public GameObject ChatUserNameGreen;
    public GameObject ChatRedButtons;
    public GameObject ChatGreenButtons;
    public GameObject ChatText;
    public GameObject ChatMessageTime;
    public GameObject ChatClanName;
    public GameObject ChatTextEnterButton;

    [Header("UI военный завод")]
    public GameObject BarrackCommon;
    public GameObject BarrackUnitsLevel;
    public GameObject BarrackHighPrice;
    public GameObject BarrackSimpleText;
    public GameObject BarrackGemCost;
    public GameObject BarrackTotalTime;
    public GameObject BarrackRequirement;

    [Header("UI ачивки")]
    public GameObject AchievementsCommon;
    public GameObject AchievementsName;
    public GameObject AchievementsSimpleText;
    public GameObject AchievementsComplete;

    [Header("UI журнал")]
    public GameObject JournalRankScore;

    [Header("UI окно результатов боя")]
    public GameObject BattleResultDamage;
    public GameObject BattleResultWin;
    public GameObject BattleResultDefeat;

    [Header("UI окно боя")]
    public GameObject BattleCommon;
    public GameObject BattleWarning;

    [Header("UI магазин")]
    public GameObject ShopButtonAmount;

    [Header("UI ресурсы")]
    public GameObject ResourcesGold;
    public GameObject ResourcesSteam;

    [Header("UI диалоги")]
    public GameObject QuestDialog;

    [Header("UI Спец предложение")]
    public GameObject SpecialOffer;

    [Header("UI Клан войны")]
    public GameObject ClanWars;

    [Header("UI Номер лиги")]
    public GameObject LeagueNum;

    [Header("UI Номер лиги")]
    public GameObject Congratulations;

    /// <summary>
    /// Only the direct fallback list is searched, not the fallbacks of fallbacks. A null fallback
    /// list means the main dictionary alone decides.
    /// </summary>
    public bool HasCharacter(char c)
    {
        return
            FontAsset.characterDictionary.ContainsKey(c) ||
            (FontAsset.fallbackFontAssets != null &&
                FontAsset.fallbackFontAssets.Any(o => o.characterDictionary.ContainsKey(c)));
    }

    public string ListCharacters()
    {
        // Only the main asset's codes are listed; fallback fonts are not included.
        var codes = FontAsset.characterDictionary.Keys.ToArray();

        System.Array.Sort(codes);

        bool inRange = false;
        // Reading codes[0] requires the font to contain at least one character.
        var builder = new System.Text.StringBuilder().Append(codes[0].ToString("X"));
        // A code is swallowed into a run only when both of its neighbours are consecutive, and a
        // dash is written once per run. Trace for 41,42,43,45: 42 opens the run with a dash, 43
        // closes it, and the tail adds ",45", giving "41-43,45".
        for (int i = 1; i < codes.Length - 1; ++i)
        {
            if (codes[i] == codes[i - 1] + 1 && codes[i] + 1 == codes[i + 1])
            {
                if (!inRange)
                {
                    inRange = true;
                    builder.Append("-");
                }
            }
            else
            {
                // No comma is written when a code ends a run, because the dash already joins it to
                // the run's start.
                if (!inRange) builder.Append(",");
                inRange = false;
                builder.Append(codes[i].ToString("X"));
            }
        }
        // The last code is appended outside the loop. For 41,42,43 the run is still open, so the
        // result is "41-43".
        if (codes.Length > 1)
        {
            if (!inRange) builder.Append(",");
            builder.Append(codes[codes.Length - 1].ToString("X"));
        }

        return builder.ToString();
    }
}
}
