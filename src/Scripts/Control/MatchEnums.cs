// The match's board and gameplay enums. Values the code pins are set; the rest follow the order the names are first used in.

public enum ITEM_TYPE
{
    NONE = 0,
    GEM_RANDOM,

    // ItemDef.Get(0..5) = 3..8, in the order of ItemDef.COLOR_* (the gem index sent over the network)
    GEM_WIND = 3,
    GEM_LIFE,
    GEM_WARMTH,
    GEM_SOLAR,
    GEM_WATER,
    GEM_EARTH,

    GEM_ZAPPED_WIND,
    GEM_ZAPPED_LIFE,
    GEM_ZAPPED_WARMTH,
    GEM_ZAPPED_SOLAR,
    GEM_ZAPPED_WATER,
    GEM_ZAPPED_EARTH,

    GEM_WIND_COL,
    GEM_LIFE_COL,
    GEM_WARMTH_COL,
    GEM_SOLAR_COL,
    GEM_WATER_COL,
    GEM_EARTH_COL,

    GEM_WIND_ROW,
    GEM_LIFE_ROW,
    GEM_WARMTH_ROW,
    GEM_SOLAR_ROW,
    GEM_WATER_ROW,
    GEM_EARTH_ROW,

    GEM_WIND_BOMB,
    GEM_LIFE_BOMB,
    GEM_WARMTH_BOMB,
    GEM_SOLAR_BOMB,
    GEM_WATER_BOMB,
    GEM_EARTH_BOMB,

    GEM_SINGLE_COL,
    GEM_SINGLE_ROW,
    GEM_SINGLE_BOMB,
    GEM_SINGLE_CROSS,
    GEM_SINGLE_BIGBOMB,

    GEM_RAINBOW,

    // Node/ANode.ChangeAbility: slot index = type - ABILITY_BOMB (ANode: - 39), slots 0..2
    GEM_ABILITY1 = 39,
    ABILITY_BOMB = GEM_ABILITY1,
    GEM_ABILITY2,
    GEM_ABILITY3,

    OBSTACLE_FIRE,
    OBSTACLE_GUARD,
    OBSTACLE_CLOUD,
    OBSTACLE_BOULDER,
    OBSTACLE_FREEZE1,
    OBSTACLE_FREEZE2,
    OBSTACLE_FREEZE3,
    OBSTACLE_FREEZE4,
    OBSTACLE_STORM,
    OBSTACLE_POISON,
    OBSTACLE_VOID,
    OBSTACLE_CAGE1,
    OBSTACLE_CAGE2,
    OBSTACLE_CAGE3,
    OBSTACLE_WILDWEED,
    OBSTACLE_BLIGHT_INSECT,
    OBSTACLE_SEED,
    OBSTACLE_STUMP1,
    OBSTACLE_STUMP2,
    OBSTACLE_STUMP3,
    OBSTACLE_MUSHROOM1,
    OBSTACLE_MUSHROOM2,
    OBSTACLE_MUSHROOM3,
    OBSTACLE_MUSHROOM4,
    OBSTACLE_MUSHROOM5,
    OBSTACLE_TIME_CONSUMER,
    OBSTACLE_ZAP,
}

// Sent over the network as ushort; NONE is the unset swap (Item._lastDir).
public enum SWAP_DIRECTION
{
    NONE = 0,
    CENTER,
    LEFT,
    RIGHT,
    TOP,
    BOTTOM,
}

public enum FIND_DIRECTION
{
    NONE = 0,
    COLUMN,
    ROW,
}

// Keys of the affinity tables: the same numbers as ItemDef.COLOR_*.
public enum ITEM_COLOR
{
    WIND = ItemDef.COLOR_WIND,
    LIFE = ItemDef.COLOR_LIFE,
    WARMTH = ItemDef.COLOR_WARMTH,
    SOLAR = ItemDef.COLOR_SOLAR,
    WATER = ItemDef.COLOR_WATER,
    EARTH = ItemDef.COLOR_EARTH,
}

// ObjectiveData falls back to SEESAW; PvEData.IsBossPvE tests default(OBJECTIVE_TYPE); SelectPvEPopup shows the boss for CLEAR_OBSTACLES.
public enum OBJECTIVE_TYPE
{
    SEESAW = 0,
    CLEAR_OBSTACLES = SEESAW,
    GEM,
    BLOCK,
    OBSTACLE,
    SCORE,
    DAMAGE,
    POWERGEM_SWEEP,
    POWERGEM_BOMB,
    POWERGEM_RAINBOW,
}

public enum LIMIT_TYPE
{
    NONE = 0,
    TURN,
    TIME,
}

public enum TILE_TYPE
{
    NONE = 0,
    PASS_THROUGH,
    EMPTY_BLOCK,
    DARK_TILE,
    LIGHT_TILE,
}

// PlayStage.state is never initialised: before the start packet it must be neither GAME_OVER nor DESTROYING_ITEMS.
public enum GAME_STATE
{
    PREPARING_LEVEL = 0,
    WAITING_AI_SWAP,
    DESTROYING_ITEMS,
    GAME_OVER,
    WAITING_USER_SWAP,
    OPENING_POPUP,
    NO_MATCHES_REGENERATING,
    KILL_CREATURE,
}

// A new item's effect is the default and must break as NORMAL (Item.ReleaseItem resets it to NORMAL).
public enum BREAKER_EFFECT
{
    NORMAL = 0,
    EXPLOSIVE_SWEEP_COL,
    EXPLOSIVE_SWEEP_ROW,
    CROSS_SWEEP,
    BIG_BOMB,
    NONE,
}

// Ordered: HPBlock.Bounce steps type + 1 while type < HP_3.
public enum HP_TYPE
{
    HP_1 = 0,
    HP_2,
    HP_3,
}

// Cast from the creature index (0..2).
public enum ATTACK_TYPE
{
    ATTACK_CREATURE1 = 0,
    BOMB,
}

public enum CAGE_TYPE
{
}

// The power-up slot index (0..2), sent with the ability packets.
public enum PowerUpSlot
{
}

// The id of an entry of the attack data.
public enum AttackSpecial
{
}
