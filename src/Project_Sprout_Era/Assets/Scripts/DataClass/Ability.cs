/*
 * Assigns integer codes to abilities, with NONE as 0, active ones from 100 and passive ones from
 * 200. It also holds charge, roll and delay tuning constants. The only logic is Attackable, which
 * sorts active codes into those that count as attacks and everything else.
 */
using UnityEngine;

public class Ability
{
    /////////////////
    /// ACTIVE
    public const int NONE = 0;

    /// <summary>
    /// Every code must stay unique, because Attackable switches on these values and two case labels
    /// with the same constant value would not compile.
    /// </summary>
    public const int ACTIVE_PLANT_BOMB = 100;
    public const int ACTIVE_DIG = 101;
    public const int ACTIVE_REORDER = 102;
    public const int ACTIVE_TIME_BREAKER = 103;
    public const int ACTIVE_WILD_GROWTH = 104;
    public const int ACTIVE_STONE = 105;
    public const int ACTIVE_CLEANSE = 106;
    public const int ACTIVE_BLOCK = 107;

    /// <summary>
    /// Element blocks use the order wind, life, warmth, solar, water, earth, and here they run
    /// consecutively from 108 to 113.
    /// </summary>
    public const int ACTIVE_SPAWN_WIND = 108;
    public const int ACTIVE_SPAWN_LIFE = 109;
    public const int ACTIVE_SPAWN_WARMTH = 110;
    public const int ACTIVE_SPAWN_SOLAR = 111;
    public const int ACTIVE_SPAWN_WATER = 112;
    public const int ACTIVE_SPAWN_EARTH = 113;

    public const int ACTIVE_PLANT_SWEEP = 114;
    public const int ACTIVE_HEAL = 115;
    public const int ACTIVE_SILENCE = 116;
    public const int ACTIVE_SLOW = 117;
    public const int ACTIVE_SPAWN_COLORED_SWEEP = 118;
    
    /// <summary>
    /// The clear block is not contiguous. Wind through water are 119 to 123, but earth is 125
    /// because 124 belongs to ACTIVE_SPAWN_COLORED_BOMB, so adding an element offset to
    /// ACTIVE_CLEAR_WIND does not reach earth.
    /// </summary>
    public const int ACTIVE_CLEAR_WIND = 119;
    public const int ACTIVE_CLEAR_LIFE = 120;
    public const int ACTIVE_CLEAR_WARMTH = 121;
    public const int ACTIVE_CLEAR_SOLAR = 122;
    public const int ACTIVE_CLEAR_WATER = 123;

    public const int ACTIVE_SPAWN_COLORED_BOMB = 124;
    public const int ACTIVE_CLEAR_EARTH = 125;

    /// <summary>
    /// No constant takes 126; the sequence resumes at 127.
    /// </summary>
    public const int ACTIVE_FIRE = 127;
    public const int ACTIVE_GUARD = 128;
    public const int ACTIVE_CLOUD = 129;
    public const int ACTIVE_BOULDER = 130;
    public const int ACTIVE_FREEZE = 131;
    public const int ACTIVE_STORM = 132;
    public const int ACTIVE_ZAP = 133;

    public const int ACTIVE_REFRESH = 134;
    public const int ACTIVE_SPAWN_RAINBOW = 135;
    public const int ACTIVE_PLANT_COL_SWEEP = 136;
    public const int ACTIVE_PLANT_ROW_SWEEP = 137;
    public const int ACTIVE_POISON = 138;

    public const int ACTIVE_VOID = 139;
    public const int ACTIVE_CAGE = 140;

    public const int ACTIVE_PLANT_CROSS_SWEEP = 141;
    public const int ACTIVE_PLANT_BIG_BOMB = 142;
    



    public const int ACTIVE_SHROOM = 143;
    public const int ACTIVE_SEED = 144;



    /////////////////
    /// PASSIVE
    public const int PASSIVE_AFFINITY_WIND = 200;
    /// <summary>
    /// Passive affinity codes keep the same element order, with wind at 200 through earth at 205;
    /// the passive spawn codes repeat that order at 207 to 212.
    /// </summary>
    public const int PASSIVE_AFFINITY_LIFE = 201;
    public const int PASSIVE_AFFINITY_WARMTH = 202;
    public const int PASSIVE_AFFINITY_SOLAR = 203;
    public const int PASSIVE_AFFINITY_WATER = 204;
    public const int PASSIVE_AFFINITY_EARTH = 205;

    public const int PASSIVE_LINE_DROP = 206;

    public const int PASSIVE_SPAWN_WIND = 207;
    public const int PASSIVE_SPAWN_LIFE = 208;
    public const int PASSIVE_SPAWN_WARMTH = 209;
    public const int PASSIVE_SPAWN_SOLAR = 210;
    public const int PASSIVE_SPAWN_WATER = 211;
    public const int PASSIVE_SPAWN_EARTH = 212;

    public const int PASSIVE_LUCKY_CLOVER = 213;
    public const int PASSIVE_BOMB_DROP = 214;
    public const int PASSIVE_INSPIRE = 215;
    public const int PASSIVE_FINALE = 216;
    public const int PASSIVE_SPIRITED = 217;

    /// <summary>
    /// 100 percent
    /// </summary>
    public const int TOTAL_CHARGE_SCORE = 15;
    /// <summary>
    /// 1 percent
    /// </summary>
    public const int UNIT_CHARGE_SCORE = 1;
    /// <summary>
    /// 100 percent
    /// </summary>
    public const int RANDOM_TOTAL = 10000;
    /// <summary>
    /// 1 percent
    /// </summary>
    public const int RANDOM_UNIT = 1667;

    public const float COMPLETE_DELAY_TIME = 0.1f;

    /// <summary>
    /// Returns true for exactly the twelve codes listed in the switch. NONE, every passive code,
    /// the remaining active codes and any unknown int fall through to false. Example:
    /// Attackable(127), ACTIVE_FIRE, is true, while Attackable(115), ACTIVE_HEAL, is false.
    /// </summary>
    public static bool Attackable(int t)
    {
        switch (t)
        {
            // Stacked labels share the single return-true block, so making another ability
            // attackable only needs one more label here.
            case Ability.ACTIVE_STONE:
            case Ability.ACTIVE_SILENCE:
            case Ability.ACTIVE_SLOW:
            case Ability.ACTIVE_FIRE:
            case Ability.ACTIVE_GUARD:
            case Ability.ACTIVE_CLOUD:
            case Ability.ACTIVE_BOULDER:
            case Ability.ACTIVE_FREEZE:
            case Ability.ACTIVE_STORM:
            case Ability.ACTIVE_ZAP:
            case Ability.ACTIVE_SHROOM:
            case Ability.ACTIVE_SEED:
            {
                return true;
            }
        }

        return false;
    }
}
