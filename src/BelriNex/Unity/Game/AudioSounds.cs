/*
 * Names game sounds in numbered groups: interface 0 to 41, messages from 50, spells from 80,
 * destruction from 100, resources from 110, army from 120, PvE from 130, extras from 200, and None
 * at 1000. Only the first entry of each group has an explicit value, so members after it count up
 * by one. Inserting inside a group shifts every later member of that group and makes the trailing
 * number comments wrong.
 */
namespace BelriNex.Unity.Game {
    public enum AudioSounds {
        // 0-50 - interface
        ButtonClick, // 0
        BackButtonClick, // 1
        CloseButtonClick, // 2
        TabClick, // 3
        GetAchievementButtonClick, // 4
        DisabledButtonClick, // 5
        /// <summary>
        /// Unused3 still takes 6, which keeps the numbers after it in place.
        /// </summary>
        Unused3, // 6
        BuyButtonClick, // 7
        SendMessageButtonClick, // 8
        StartResearchButtonClick, // 9
        FinishNowButtonClick, // 10
        ShopClick, // 11
        BattleClick, // 12
        RedAlert, // 13
        WhiteAlert, // 14
        BuildingSelected, // 15
        BuildingMoveDone, // 16
        HoldButtonShortClick, // 17
        SelectObstacle, // 18
        ButtonOpenWindow, // 19
        ShipBell, // 20
        BattleCompleteStarAnimation, // 21
        BuildingMoving, //22
        BuildingSelectionCanceled,// 23
        QuestNpcGirlAppearance, // 24
        QuestNpcRobotAppearance, // 25
        QuestNpcDialogBubble, // 26
        PvpStart, //27
        PveStart, //28
        ExpeditionStart,//29
        Victory, // 30
        Loose, //31
        BattleCompleteStarAnimation2,//32
        BattleCompleteStarAnimation3,//33
        StartSail, // 34
        ExploreCell, // 35
        BattleStar, //36
        BattleStarAppeared, // 37
        PveWinMonster, // 38
        PveLooseMonster, // 39
        Intro, // 40
        SpecialOfferOpenWindow,//41

        // 50-79 - messages
        Error = 50, // 50
        /// <summary>
        /// NotUsed1 to NotUsed3 hold 51, 53 and 54, so LeagueUp stays at 52.
        /// </summary>
        NotUsed1, // 51
        LeagueUp, // 52
        NotUsed2, // 53
        NotUsed3, // 54

        // 80-99 - spells
        SpellShellLaunch = 80, // 80
        SpellShellExplosion, // 81
        SpellMedkitLaunch, // 82
        SpellMedkitEnd, // 83
        SpellAoeLaunch, // 84
        SpellAoeExplosion, // 85

        // 100-109 - destruction
        BldDone = 100, //100
        BldHit, // 101
        BldSmoke, // 102
        BldDestroyed,// 103
        WallDestroyed, // 104

        // 110-119 - resources collected
        ResGotCrystal = 110, // 110
        ResGotGold, // 111
        ResGotGoldWar, // 112
        ResGotSteam, // 113
        ResGotSteamWar, // 114

        // 120-129 army sounds
        Hit = 120, // 120
        GiantHit, // 121
        Hit2, // 122
        GiantHit2, // 123

        // 130-149 - pve
        PvePathBuild = 130,
        PveFactoryExplosion = 131,

        // 200-299 - game pecularities
        BirdQuacking = 200,
        Fireworks, // 201
        MushroomFarts, // 202

        /// <summary>
        /// None sits at 1000, outside every group range.
        /// </summary>
        None = 1000,
    }
}
