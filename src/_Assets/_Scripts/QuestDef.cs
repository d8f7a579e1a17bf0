/// <summary>
/// Integer identifiers for quest kinds, numbered consecutively from 100 to 117. They cover winning
/// PvP or PvE matches, opening gacha, winning against creatures of six colours, using sweep, bomb
/// or rainbow power-ups, and using each pairwise merge of those three. Being plain int constants
/// rather than an enum, any int is accepted wherever a quest id is expected.
/// </summary>
public class QuestDef
{
    public const int QUEST_WIN_PVP_MATCHES              = 100;

    public const int QUEST_WIN_PVE_MATCHES              = 101;

    public const int QUEST_OPEN_GACHA                   = 102;

    public const int QUEST_WIN_RED_CREATURE             = 103;

    public const int QUEST_WIN_BLUE_CREATURE            = 104;

    public const int QUEST_WIN_YELLOW_CREATURE          = 105;

    public const int QUEST_WIN_GREEN_CREATURE           = 106;

    public const int QUEST_WIN_ORANGE_CREATURE          = 107;

    public const int QUEST_WIN_PURPLE_CREATURE          = 108;

    public const int QUEST_USE_SWEEP_POWERUPS           = 109;

    public const int QUEST_USE_BOMB_POWERUPS            = 110;

    public const int QUEST_USE_RAINBOW_POWERUPS         = 111;

    public const int QUEST_USE_MERGE_SWEEP_SWEEP        = 112;

    public const int QUEST_USE_MERGE_BOMB_BOMB          = 113;

    public const int QUEST_USE_MERGE_BOMB_SWEEP         = 114;

    public const int QUEST_USE_MERGE_RAINBOW_RAINBOW    = 115;

    public const int QUEST_USE_MERGE_RAINBOW_SWEEP      = 116;

    public const int QUEST_USE_MERGE_RAINBOW_BOMB       = 117;
}
