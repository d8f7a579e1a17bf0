/*
 * Answers rule questions about ITEM_TYPE values: which group a type belongs to (plain, zapped,
 * ability, obstacle, power gem) and whether it can be matched, moved, swapped, clicked or
 * destroyed. It also converts between gem types and a small integer colour code. Each predicate
 * tests an explicit list of enum members, not a numeric range, so a new ITEM_TYPE member falls to
 * each method's default: true for Matchable, Movable, Swappable, IsHPBreakable, Destroyable and
 * DoubleRainbowDestroyable, false for the rest. The Item and AItem extension overloads read only
 * obj.type and forward to the ITEM_TYPE version. Colour conversion goes from type to code through
 * GetColor and back through GetGem, GetColGem, GetRowGem and GetBombGem, which return
 * ITEM_TYPE.NONE outside codes 1 to 6.
 */
using UnityEngine;

public static class ItemDef
{	
	/// <summary>
	/// Count of plain gem colours. It matches the six colour codes COLOR_WIND (1) through
	/// COLOR_EARTH (6) and the six types that IsNormal accepts.
	/// </summary>
	public const int MAX_GEM_TYPE              = 6;
    /// <summary>
    /// Code 0 is what GetColor returns for any type without a colour, and GetGem and its siblings
    /// map it to ITEM_TYPE.NONE.
    /// </summary>
    public const int COLOR_NONE                = 0;
    public const int COLOR_WIND                = 1;
    public const int COLOR_LIFE                = 2;
    public const int COLOR_WARMTH              = 3;
    public const int COLOR_SOLAR               = 4;
    public const int COLOR_WATER               = 5;
    public const int COLOR_EARTH               = 6;
    /// <summary>
    /// One past the highest colour code, so 7. An array of length COLOR_MAX can be indexed directly
    /// by any colour code, COLOR_NONE included.
    /// </summary>
    public const int COLOR_MAX                 = COLOR_EARTH+1;

    /// <summary>
    /// Adds a fixed offset of 3 to a zero-based position. Order 0 yields the ITEM_TYPE whose
    /// numeric value is 3, and order 5 yields value 8. There is no bounds check, and the cast
    /// accepts values that name no member.
    /// </summary>
    public static ITEM_TYPE Get(int order)
    {
        return (ITEM_TYPE)(3 + order);
	}

	/// <summary>
	/// Inverse of Get: it subtracts the same offset of 3, so GetIndex(Get(n)) == n for any n. A
	/// type whose numeric value is below 3 gives a negative index.
	/// </summary>
	public static int GetIndex (ITEM_TYPE type)
	{
        return (int)type - 3;
    }

    /// <summary>
    /// True only for the six plain coloured gems. Zapped, power, rainbow and ability gems of the
    /// same colour are excluded.
    /// </summary>
    public static bool IsNormal(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.GEM_WATER
            || t == ITEM_TYPE.GEM_LIFE
            || t == ITEM_TYPE.GEM_EARTH
            || t == ITEM_TYPE.GEM_WIND
            || t == ITEM_TYPE.GEM_WARMTH
            || t == ITEM_TYPE.GEM_SOLAR)
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// True only for the six zapped gems, which are the types GetZapGem produces from the plain
    /// gems.
    /// </summary>
    public static bool IsZapped(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.GEM_ZAPPED_WATER
            || t == ITEM_TYPE.GEM_ZAPPED_LIFE
            || t == ITEM_TYPE.GEM_ZAPPED_EARTH
            || t == ITEM_TYPE.GEM_ZAPPED_WIND
            || t == ITEM_TYPE.GEM_ZAPPED_WARMTH
            || t == ITEM_TYPE.GEM_ZAPPED_SOLAR)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// The Item and AItem overloads throughout this class read only obj.type and delegate, so
    /// behaviour is defined once, in the ITEM_TYPE overload.
    /// </summary>
    public static bool IsAbility(this Item obj)
    {
        return IsAbility(obj.type);
    }
    
    public static bool IsAbility(this AItem obj)
    {
        return IsAbility(obj.type);
    }
    
    /// <summary>
    /// Three ability gems. IsHPBreakable, IsClickable and Destroyable call this method, and
    /// IsSpecial repeats the same three names in its own list.
    /// </summary>
    public static bool IsAbility(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.GEM_ABILITY1
            || t == ITEM_TYPE.GEM_ABILITY2
            || t == ITEM_TYPE.GEM_ABILITY3)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Lists 26 obstacle types. The freeze, cage, stump and mushroom families tested by the four
    /// helpers below are subsets of this list.
    /// </summary>
    public static bool IsObstacle(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.OBSTACLE_FIRE
            || t == ITEM_TYPE.OBSTACLE_GUARD
            || t == ITEM_TYPE.OBSTACLE_CLOUD
            || t == ITEM_TYPE.OBSTACLE_BOULDER
            || t == ITEM_TYPE.OBSTACLE_FREEZE1
            || t == ITEM_TYPE.OBSTACLE_FREEZE2
            || t == ITEM_TYPE.OBSTACLE_FREEZE3
            || t == ITEM_TYPE.OBSTACLE_FREEZE4
            || t == ITEM_TYPE.OBSTACLE_STORM
            || t == ITEM_TYPE.OBSTACLE_POISON
            || t == ITEM_TYPE.OBSTACLE_VOID
            || t == ITEM_TYPE.OBSTACLE_CAGE1
            || t == ITEM_TYPE.OBSTACLE_CAGE2
            || t == ITEM_TYPE.OBSTACLE_CAGE3
            || t == ITEM_TYPE.OBSTACLE_WILDWEED
            || t == ITEM_TYPE.OBSTACLE_BLIGHT_INSECT
            || t == ITEM_TYPE.OBSTACLE_SEED
            || t == ITEM_TYPE.OBSTACLE_STUMP1
            || t == ITEM_TYPE.OBSTACLE_STUMP2
            || t == ITEM_TYPE.OBSTACLE_STUMP3
            || t == ITEM_TYPE.OBSTACLE_MUSHROOM1
            || t == ITEM_TYPE.OBSTACLE_MUSHROOM2
            || t == ITEM_TYPE.OBSTACLE_MUSHROOM3
            || t == ITEM_TYPE.OBSTACLE_MUSHROOM4
            || t == ITEM_TYPE.OBSTACLE_MUSHROOM5
            || t == ITEM_TYPE.OBSTACLE_TIME_CONSUMER)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The four freeze levels. IsClearedAdjacent uses this family, and Matchable and Swappable list
    /// the same four by hand.
    /// </summary>
    public static bool IsObstacleFreeze(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.OBSTACLE_FREEZE1
            || t == ITEM_TYPE.OBSTACLE_FREEZE2
            || t == ITEM_TYPE.OBSTACLE_FREEZE3
            || t == ITEM_TYPE.OBSTACLE_FREEZE4)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The five mushroom levels. Movable and IsClearedAdjacent both rely on this family.
    /// </summary>
    public static bool IsObstacleMushroom(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.OBSTACLE_MUSHROOM1
            || t == ITEM_TYPE.OBSTACLE_MUSHROOM2
            || t == ITEM_TYPE.OBSTACLE_MUSHROOM3
            || t == ITEM_TYPE.OBSTACLE_MUSHROOM4
            || t == ITEM_TYPE.OBSTACLE_MUSHROOM5)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The three cage levels. Movable refuses them, while IsRainbowBreakable accepts them through
    /// this call.
    /// </summary>
    public static bool IsObstacleCage(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.OBSTACLE_CAGE1
            || t == ITEM_TYPE.OBSTACLE_CAGE2
            || t == ITEM_TYPE.OBSTACLE_CAGE3)
        {
            return true;
        }

        return false;
    }

    
    /// <summary>
    /// The three stump levels. Of the methods here, only Movable tests stumps through this helper.
    /// </summary>
    public static bool IsObstacleStump(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.OBSTACLE_STUMP1
            || t == ITEM_TYPE.OBSTACLE_STUMP2
            || t == ITEM_TYPE.OBSTACLE_STUMP3)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Forwards to IsColoredPower, so the colourless GEM_SINGLE_COL, GEM_SINGLE_ROW and
    /// GEM_SINGLE_BOMB report false here, although IsColPower, IsRowPower and IsBombPower accept
    /// them.
    /// </summary>
    public static bool IsPowerGem(this Item obj)
    {
        return IsColoredPower(obj.type);
    }
    
    public static bool IsPowerGem(this AItem obj)
    {
        return IsColoredPower(obj.type);
    }
    
    /// <summary>
    /// The 18 coloured column, row and bomb gems, six colours times three shapes. GetColor maps
    /// exactly these, plus the plain and zapped gems, to a colour code.
    /// </summary>
    public static bool IsColoredPower(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.GEM_WIND_COL
            || t == ITEM_TYPE.GEM_LIFE_COL
            || t == ITEM_TYPE.GEM_WARMTH_COL
            || t == ITEM_TYPE.GEM_SOLAR_COL
            || t == ITEM_TYPE.GEM_WATER_COL
            || t == ITEM_TYPE.GEM_EARTH_COL
            || t == ITEM_TYPE.GEM_WIND_ROW
            || t == ITEM_TYPE.GEM_LIFE_ROW
            || t == ITEM_TYPE.GEM_WARMTH_ROW
            || t == ITEM_TYPE.GEM_SOLAR_ROW
            || t == ITEM_TYPE.GEM_WATER_ROW
            || t == ITEM_TYPE.GEM_EARTH_ROW
            || t == ITEM_TYPE.GEM_WIND_BOMB
            || t == ITEM_TYPE.GEM_LIFE_BOMB
            || t == ITEM_TYPE.GEM_WARMTH_BOMB
            || t == ITEM_TYPE.GEM_SOLAR_BOMB
            || t == ITEM_TYPE.GEM_WATER_BOMB
            || t == ITEM_TYPE.GEM_EARTH_BOMB)
        {
            return true;
        }

        return false;
    }
    
    public static bool IsCrossPowerGem(this Item obj)
    {
        return IsCrossPower(obj.type);
    }
    
    public static bool IsCrossPowerGem(this AItem obj)
    {
        return IsCrossPower(obj.type);
    }
    
    /// <summary>
    /// Only GEM_SINGLE_CROSS qualifies. It appears in none of the other power-gem lists, so
    /// IsColRowBombPowerGem, IsClickable and the Swappable and Matchable deny-lists do not include
    /// it.
    /// </summary>
    public static bool IsCrossPower(ITEM_TYPE t)
    {
        if (t == ITEM_TYPE.GEM_SINGLE_CROSS)
        {
            return true;
        }
        
        return false;
    }
    
    public static bool IsColPowerGem(this Item obj)
    {
        return IsColPower(obj.type);
    }
    
    public static bool IsColPowerGem(this AItem obj)
    {
        return IsColPower(obj.type);
    }
    
    /// <summary>
    /// The column family, including the colourless GEM_SINGLE_COL, seven types in all.
    /// </summary>
    public static bool IsColPower(ITEM_TYPE t)
    {
        if (t == ITEM_TYPE.GEM_SINGLE_COL 
            || t == ITEM_TYPE.GEM_WIND_COL
            || t == ITEM_TYPE.GEM_LIFE_COL
            || t == ITEM_TYPE.GEM_WARMTH_COL
            || t == ITEM_TYPE.GEM_SOLAR_COL
            || t == ITEM_TYPE.GEM_WATER_COL
            || t == ITEM_TYPE.GEM_EARTH_COL)
        {
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Union of IsColPower, IsRowPower and IsBombPower, written out as one list of 21 types. Unlike
    /// those, it has no Item or AItem overload.
    /// </summary>
    public static bool IsColRowBombPowerGem(ITEM_TYPE t)
    {
        if (t == ITEM_TYPE.GEM_SINGLE_COL 
            || t == ITEM_TYPE.GEM_WIND_COL
            || t == ITEM_TYPE.GEM_LIFE_COL
            || t == ITEM_TYPE.GEM_WARMTH_COL
            || t == ITEM_TYPE.GEM_SOLAR_COL
            || t == ITEM_TYPE.GEM_WATER_COL
            || t == ITEM_TYPE.GEM_EARTH_COL
            || t == ITEM_TYPE.GEM_SINGLE_ROW
            || t == ITEM_TYPE.GEM_WIND_ROW
            || t == ITEM_TYPE.GEM_LIFE_ROW
            || t == ITEM_TYPE.GEM_WARMTH_ROW
            || t == ITEM_TYPE.GEM_SOLAR_ROW
            || t == ITEM_TYPE.GEM_WATER_ROW
            || t == ITEM_TYPE.GEM_EARTH_ROW
            || t == ITEM_TYPE.GEM_SINGLE_BOMB 
            || t == ITEM_TYPE.GEM_WIND_BOMB
            || t == ITEM_TYPE.GEM_LIFE_BOMB
            || t == ITEM_TYPE.GEM_WARMTH_BOMB
            || t == ITEM_TYPE.GEM_SOLAR_BOMB
            || t == ITEM_TYPE.GEM_WATER_BOMB
            || t == ITEM_TYPE.GEM_EARTH_BOMB)
        {
            return true;
        }
        
        return false;
    }
    
    public static bool IsRowPowerGem(this Item obj)
    {
        return IsRowPower(obj.type);
    }
    
    public static bool IsRowPowerGem(this AItem obj)
    {
        return IsRowPower(obj.type);
    }
    
    /// <summary>
    /// The row family, including the colourless GEM_SINGLE_ROW, seven types in all.
    /// </summary>
    public static bool IsRowPower(ITEM_TYPE t)
    {
        if ( t == ITEM_TYPE.GEM_SINGLE_ROW
            || t == ITEM_TYPE.GEM_WIND_ROW
            || t == ITEM_TYPE.GEM_LIFE_ROW
            || t == ITEM_TYPE.GEM_WARMTH_ROW
            || t == ITEM_TYPE.GEM_SOLAR_ROW
            || t == ITEM_TYPE.GEM_WATER_ROW
            || t == ITEM_TYPE.GEM_EARTH_ROW)
        {
            return true;
        }
        
        return false;
    }
    
    public static bool IsBombPowerGem(this Item obj)
    {
        return IsBombPower(obj.type);
    }
    
    public static bool IsBombPowerGem(this AItem obj)
    {
        return IsBombPower(obj.type);
    }
    
    /// <summary>
    /// The bomb family, including the colourless GEM_SINGLE_BOMB, seven types in all.
    /// </summary>
    public static bool IsBombPower(ITEM_TYPE t)
    {
        if (t == ITEM_TYPE.GEM_SINGLE_BOMB 
            || t == ITEM_TYPE.GEM_WIND_BOMB
            || t == ITEM_TYPE.GEM_LIFE_BOMB
            || t == ITEM_TYPE.GEM_WARMTH_BOMB
            || t == ITEM_TYPE.GEM_SOLAR_BOMB
            || t == ITEM_TYPE.GEM_WATER_BOMB
            || t == ITEM_TYPE.GEM_EARTH_BOMB)
        {
            return true;
        }
        
        return false;
    }
    
    public static bool IsRainBow(this Item obj)
    {
        return IsRainbow(obj.type);
    }
    
    public static bool IsRainBow(this AItem obj)
    {
        return IsRainbow(obj.type);
    }
    
    /// <summary>
    /// A single type. The extension overloads above are spelled IsRainBow but route here.
    /// </summary>
    public static bool IsRainbow(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.GEM_RAINBOW)
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Abilities plus the rainbow gem, so a rainbow gem is special here even though IsAbility
    /// returns false for it.
    /// </summary>
    public static bool IsSpecial(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.GEM_ABILITY1
            || t == ITEM_TYPE.GEM_ABILITY2
            || t == ITEM_TYPE.GEM_ABILITY3
            || t == ITEM_TYPE.GEM_RAINBOW)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Defaults to true: anything that is neither an obstacle nor an ability passes, ITEM_TYPE.NONE
    /// and the rainbow gem included. For example, OBSTACLE_FIRE returns false while GEM_SINGLE_BOMB
    /// returns true.
    /// </summary>
    public static bool IsHPBreakable(ITEM_TYPE t)
    {
        if(IsObstacle(t) || IsAbility(t))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Accepts plain, zapped and coloured power gems plus four obstacle kinds: fire, any cage,
    /// poison and void. The colourless single power gems, the rainbow gem, abilities and all other
    /// obstacles return false.
    /// </summary>
    public static bool IsRainbowBreakable(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.GEM_WATER
            || t == ITEM_TYPE.GEM_LIFE
            || t == ITEM_TYPE.GEM_EARTH
            || t == ITEM_TYPE.GEM_WIND
            || t == ITEM_TYPE.GEM_WARMTH
            || t == ITEM_TYPE.GEM_SOLAR
            || t == ITEM_TYPE.GEM_ZAPPED_WATER
            || t == ITEM_TYPE.GEM_ZAPPED_LIFE
            || t == ITEM_TYPE.GEM_ZAPPED_EARTH
            || t == ITEM_TYPE.GEM_ZAPPED_WIND
            || t == ITEM_TYPE.GEM_ZAPPED_WARMTH
            || t == ITEM_TYPE.GEM_ZAPPED_SOLAR
            || t == ITEM_TYPE.GEM_WIND_COL
            || t == ITEM_TYPE.GEM_LIFE_COL
            || t == ITEM_TYPE.GEM_WARMTH_COL
            || t == ITEM_TYPE.GEM_SOLAR_COL
            || t == ITEM_TYPE.GEM_WATER_COL
            || t == ITEM_TYPE.GEM_EARTH_COL
            || t == ITEM_TYPE.GEM_WIND_ROW
            || t == ITEM_TYPE.GEM_LIFE_ROW
            || t == ITEM_TYPE.GEM_WARMTH_ROW
            || t == ITEM_TYPE.GEM_SOLAR_ROW
            || t == ITEM_TYPE.GEM_WATER_ROW
            || t == ITEM_TYPE.GEM_EARTH_ROW
            || t == ITEM_TYPE.GEM_WIND_BOMB
            || t == ITEM_TYPE.GEM_LIFE_BOMB
            || t == ITEM_TYPE.GEM_WARMTH_BOMB
            || t == ITEM_TYPE.GEM_SOLAR_BOMB
            || t == ITEM_TYPE.GEM_WATER_BOMB
            || t == ITEM_TYPE.GEM_EARTH_BOMB
            || t == ITEM_TYPE.OBSTACLE_FIRE
            || IsObstacleCage(t)
            || t == ITEM_TYPE.OBSTACLE_POISON
            || t == ITEM_TYPE.OBSTACLE_VOID)
        {
            return true;
        }
        
        return false;
    }

    public static bool Matchable(this Item obj)
    {
        return Matchable(obj.type);
    }
    
    public static bool Matchable(this AItem obj)
    {
        return Matchable(obj.type);
    }

    /// <summary>
    /// Works as a deny-list: the listed types return false and everything else returns true. That
    /// includes plain and coloured power gems, obstacles such as OBSTACLE_FIRE, OBSTACLE_CAGE1 and
    /// OBSTACLE_TIME_CONSUMER, and ITEM_TYPE.NONE.
    /// </summary>
    public static bool Matchable(ITEM_TYPE t)
    {
        switch(t)
        {
            case ITEM_TYPE.GEM_ABILITY1:
            case ITEM_TYPE.GEM_ABILITY2:
            case ITEM_TYPE.GEM_ABILITY3:

            // Boulder and freezes are unmatchable here but still Movable, so they can fall without
            // ever joining a match.
            case ITEM_TYPE.OBSTACLE_BOULDER:
            case ITEM_TYPE.OBSTACLE_FREEZE1:
            case ITEM_TYPE.OBSTACLE_FREEZE2:
            case ITEM_TYPE.OBSTACLE_FREEZE3:
            case ITEM_TYPE.OBSTACLE_FREEZE4:

            case ITEM_TYPE.OBSTACLE_WILDWEED:
            case ITEM_TYPE.OBSTACLE_SEED:
            case ITEM_TYPE.OBSTACLE_MUSHROOM1:
            case ITEM_TYPE.OBSTACLE_MUSHROOM2:
            case ITEM_TYPE.OBSTACLE_MUSHROOM3:
            case ITEM_TYPE.OBSTACLE_MUSHROOM4:
            case ITEM_TYPE.OBSTACLE_MUSHROOM5:

            case ITEM_TYPE.OBSTACLE_STUMP1:
            case ITEM_TYPE.OBSTACLE_STUMP2:
            case ITEM_TYPE.OBSTACLE_STUMP3:

            // The colourless single power gems have no colour in GetColor, which is consistent
            // with their exclusion from matching.
            case ITEM_TYPE.GEM_SINGLE_BOMB:
            case ITEM_TYPE.GEM_SINGLE_COL:
            case ITEM_TYPE.GEM_SINGLE_ROW:

            // Zapped gems keep their colour through GetColor but still cannot form a match.
            case ITEM_TYPE.GEM_ZAPPED_WATER:
            case ITEM_TYPE.GEM_ZAPPED_LIFE:
            case ITEM_TYPE.GEM_ZAPPED_EARTH:
            case ITEM_TYPE.GEM_ZAPPED_WIND:
            case ITEM_TYPE.GEM_ZAPPED_WARMTH:
            case ITEM_TYPE.GEM_ZAPPED_SOLAR:

            case ITEM_TYPE.GEM_RAINBOW:
                return false;
        }
        return true;
    }

    public static bool Movable(this Item obj)
    {
        return Movable(obj.type);
    }
    
    public static bool Movable(this AItem obj)
    {
        return Movable(obj.type);
    }

    /// <summary>
    /// Only cages, mushrooms, stumps and wildweed stay in place. Boulders, freezes, seeds and any
    /// other type return true. Every branch of the else-if chain returns false, so it behaves like
    /// one OR.
    /// </summary>
    public static bool Movable(ITEM_TYPE t)
    {
        if(IsObstacleCage(t))
        {
            return false;
        }
        else if(IsObstacleMushroom(t))
        {
            return false;
        }
        else if(IsObstacleStump(t))
        {
            return false;
        }
        else if(t == ITEM_TYPE.OBSTACLE_WILDWEED)
        {
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Twenty types cannot be swapped: the boulder, four freezes, three cages, wildweed, five
    /// mushrooms, three stumps and the three colourless single power gems. Boulders and freezes are
    /// Movable yet still refused here.
    /// </summary>
    public static bool Swappable(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.OBSTACLE_BOULDER      ||
            t == ITEM_TYPE.OBSTACLE_FREEZE1     ||
            t == ITEM_TYPE.OBSTACLE_FREEZE2     ||
            t == ITEM_TYPE.OBSTACLE_FREEZE3     ||
            t == ITEM_TYPE.OBSTACLE_FREEZE4     ||
            t == ITEM_TYPE.OBSTACLE_CAGE1       ||
            t == ITEM_TYPE.OBSTACLE_CAGE2       ||
            t == ITEM_TYPE.OBSTACLE_CAGE3       ||
            t == ITEM_TYPE.OBSTACLE_WILDWEED    ||
            t == ITEM_TYPE.OBSTACLE_MUSHROOM1   ||
            t == ITEM_TYPE.OBSTACLE_MUSHROOM2   ||
            t == ITEM_TYPE.OBSTACLE_MUSHROOM3   ||
            t == ITEM_TYPE.OBSTACLE_MUSHROOM4   ||
            t == ITEM_TYPE.OBSTACLE_MUSHROOM5   ||
            t == ITEM_TYPE.OBSTACLE_STUMP1      ||
            t == ITEM_TYPE.OBSTACLE_STUMP2      ||
            t == ITEM_TYPE.OBSTACLE_STUMP3      ||
            t == ITEM_TYPE.GEM_SINGLE_BOMB      ||
            t == ITEM_TYPE.GEM_SINGLE_COL       ||
            t == ITEM_TYPE.GEM_SINGLE_ROW)
        {
            return false;
        }
            
        return true;
    }

    /// <summary>
    /// The ITEM_TYPE version is private, so these two extensions are the only way to reach it from
    /// outside ItemDef.
    /// </summary>
    public static bool RainbowSwappable(this Item obj)
    {
        return RainBowSwappable(obj.type);
    }
    
    public static bool RainbowSwappable(this AItem obj)
    {
        return RainBowSwappable(obj.type);
    }
    
    /// <summary>
    /// Checks Swappable first, then admits only plain gems, coloured power gems and the rainbow
    /// gem; zapped gems, abilities and everything else return false. For example, GEM_WATER_BOMB
    /// passes Swappable and IsColoredPower and returns true, while GEM_SINGLE_BOMB fails at the
    /// first check.
    /// </summary>
    static bool RainBowSwappable(ITEM_TYPE t)
    {
        if(Swappable(t) == false)
        {
            return false;
        }

        if(IsNormal(t))
        {
            return true;
        }
        if(IsColoredPower(t))
        {
            return true;
        }
        if(IsRainbow(t))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Exactly the types that Swappable refuses among the power gems, namely the three colourless
    /// singles, plus the three abilities.
    /// </summary>
    public static bool IsClickable(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.GEM_SINGLE_COL
            || t == ITEM_TYPE.GEM_SINGLE_ROW
            || t == ITEM_TYPE.GEM_SINGLE_BOMB
            || IsAbility(t))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Freezes, wildweed and mushrooms. Each of these is also on both the Matchable and Swappable
    /// deny-lists.
    /// </summary>
    public static bool IsClearedAdjacent(ITEM_TYPE t)
    {
        if(IsObstacleFreeze(t)
            || t == ITEM_TYPE.OBSTACLE_WILDWEED
            || IsObstacleMushroom(t))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same boulder and seed exclusion as Destroyable, but without the ability check, so ability
    /// gems return true here and false in Destroyable.
    /// </summary>
    public static bool DoubleRainbowDestroyable(ITEM_TYPE t)
    {
        if(t == ITEM_TYPE.OBSTACLE_BOULDER
            || t == ITEM_TYPE.OBSTACLE_SEED)
        {
            return false;
        }

        return true;
    }

    public static bool Destroyable(this Item obj)
    {
        return Destroyable(obj.type);
    }
    
    public static bool Destroyable(this AItem obj)
    {
        return Destroyable(obj.type);
    }
    /// <summary>
    /// The ability check runs first and returns early. The boulder and seed test below then applies
    /// to everything else.
    /// </summary>
    public static bool Destroyable(ITEM_TYPE t)
    {
        if(IsAbility(t) == true)
        {
            return false;
        }
        if(t == ITEM_TYPE.OBSTACLE_BOULDER
            || t == ITEM_TYPE.OBSTACLE_SEED)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Plain, coloured power and zapped gems of one colour share a code; for example, GEM_SOLAR_ROW
    /// returns COLOR_SOLAR (4). Single power gems, the rainbow gem, abilities, obstacles and NONE
    /// fall through to COLOR_NONE.
    /// </summary>
    public static int GetColor(ITEM_TYPE itemType)
    {
        switch (itemType)
        {
            case ITEM_TYPE.GEM_WIND:
            case ITEM_TYPE.GEM_WIND_COL:
            case ITEM_TYPE.GEM_WIND_ROW:
            case ITEM_TYPE.GEM_WIND_BOMB:
                return COLOR_WIND;
            case ITEM_TYPE.GEM_LIFE:
            case ITEM_TYPE.GEM_LIFE_COL:
            case ITEM_TYPE.GEM_LIFE_ROW:
            case ITEM_TYPE.GEM_LIFE_BOMB:
                return COLOR_LIFE;
            case ITEM_TYPE.GEM_WARMTH:
            case ITEM_TYPE.GEM_WARMTH_COL:
            case ITEM_TYPE.GEM_WARMTH_ROW:
            case ITEM_TYPE.GEM_WARMTH_BOMB:
                return COLOR_WARMTH;
            case ITEM_TYPE.GEM_SOLAR:
            case ITEM_TYPE.GEM_SOLAR_COL:
            case ITEM_TYPE.GEM_SOLAR_ROW:
            case ITEM_TYPE.GEM_SOLAR_BOMB:
                return COLOR_SOLAR;
            case ITEM_TYPE.GEM_WATER:
            case ITEM_TYPE.GEM_WATER_COL:
            case ITEM_TYPE.GEM_WATER_ROW:
            case ITEM_TYPE.GEM_WATER_BOMB:
                return COLOR_WATER;
            case ITEM_TYPE.GEM_EARTH:
            case ITEM_TYPE.GEM_EARTH_COL:
            case ITEM_TYPE.GEM_EARTH_ROW:
            case ITEM_TYPE.GEM_EARTH_BOMB:
                return COLOR_EARTH;

            // Zapped gems have their own cases but map to the same codes as their plain
            // counterparts.
            case ITEM_TYPE.GEM_ZAPPED_WIND:
                return COLOR_WIND;
            case ITEM_TYPE.GEM_ZAPPED_LIFE:
                return COLOR_LIFE;
            case ITEM_TYPE.GEM_ZAPPED_WARMTH:
                return COLOR_WARMTH;
            case ITEM_TYPE.GEM_ZAPPED_SOLAR:
                return COLOR_SOLAR;
            case ITEM_TYPE.GEM_ZAPPED_WATER:
                return COLOR_WATER;
            case ITEM_TYPE.GEM_ZAPPED_EARTH:
                return COLOR_EARTH;
        }

        return COLOR_NONE;
    }

    /// <summary>
    /// Inverse of GetColor for plain gems: GetGem(GetColor(GEM_WATER_BOMB)) gives GEM_WATER.
    /// COLOR_NONE, COLOR_MAX and any other value outside 1 to 6 give ITEM_TYPE.NONE.
    /// </summary>
    public static ITEM_TYPE GetGem(int color)
    {
        switch(color)
        {
            case COLOR_WIND:    return ITEM_TYPE.GEM_WIND;
            case COLOR_LIFE:    return ITEM_TYPE.GEM_LIFE;
            case COLOR_WARMTH:  return ITEM_TYPE.GEM_WARMTH;
            case COLOR_SOLAR:   return ITEM_TYPE.GEM_SOLAR;
            case COLOR_WATER:   return ITEM_TYPE.GEM_WATER;
            case COLOR_EARTH:   return ITEM_TYPE.GEM_EARTH;
        }

        return ITEM_TYPE.NONE;
    }

    /// <summary>
    /// There is also a GetColGem(ITEM_TYPE) overload below. An int argument such as COLOR_WIND
    /// binds to this colour-code version, and an ITEM_TYPE argument binds to the other.
    /// </summary>
    public static ITEM_TYPE GetColGem(int color)
    {
        switch(color)
        {
            case COLOR_WIND:    return ITEM_TYPE.GEM_WIND_COL;
            case COLOR_LIFE:    return ITEM_TYPE.GEM_LIFE_COL;
            case COLOR_WARMTH:  return ITEM_TYPE.GEM_WARMTH_COL;
            case COLOR_SOLAR:   return ITEM_TYPE.GEM_SOLAR_COL;
            case COLOR_WATER:   return ITEM_TYPE.GEM_WATER_COL;
            case COLOR_EARTH:   return ITEM_TYPE.GEM_EARTH_COL;
        }
        
        return ITEM_TYPE.NONE;
    }
    
    /// <summary>
    /// Colour code to coloured row gem. Codes outside 1 to 6 give NONE.
    /// </summary>
    public static ITEM_TYPE GetRowGem(int color)
    {
        switch(color)
        {
            case COLOR_WIND:    return ITEM_TYPE.GEM_WIND_ROW;
            case COLOR_LIFE:    return ITEM_TYPE.GEM_LIFE_ROW;
            case COLOR_WARMTH:  return ITEM_TYPE.GEM_WARMTH_ROW;
            case COLOR_SOLAR:   return ITEM_TYPE.GEM_SOLAR_ROW;
            case COLOR_WATER:   return ITEM_TYPE.GEM_WATER_ROW;
            case COLOR_EARTH:   return ITEM_TYPE.GEM_EARTH_ROW;
        }
        
        return ITEM_TYPE.NONE;
    }
    
    /// <summary>
    /// Colour code to coloured bomb gem. Codes outside 1 to 6 give NONE.
    /// </summary>
    public static ITEM_TYPE GetBombGem(int color)
    {
        switch(color)
        {
            case COLOR_WIND:    return ITEM_TYPE.GEM_WIND_BOMB;
            case COLOR_LIFE:    return ITEM_TYPE.GEM_LIFE_BOMB;
            case COLOR_WARMTH:  return ITEM_TYPE.GEM_WARMTH_BOMB;
            case COLOR_SOLAR:   return ITEM_TYPE.GEM_SOLAR_BOMB;
            case COLOR_WATER:   return ITEM_TYPE.GEM_WATER_BOMB;
            case COLOR_EARTH:   return ITEM_TYPE.GEM_EARTH_BOMB;
        }
        
        return ITEM_TYPE.NONE;
    }

    /// <summary>
    /// Accepts only the six plain gems. An already zapped gem, a power gem or any other type
    /// returns ITEM_TYPE.NONE, not itself.
    /// </summary>
    public static ITEM_TYPE GetZapGem(ITEM_TYPE itemType)
    {
        switch (itemType)
        {
            case ITEM_TYPE.GEM_WIND:
                return ITEM_TYPE.GEM_ZAPPED_WIND;
            case ITEM_TYPE.GEM_LIFE:
                return ITEM_TYPE.GEM_ZAPPED_LIFE;
            case ITEM_TYPE.GEM_WARMTH:
                return ITEM_TYPE.GEM_ZAPPED_WARMTH;
            case ITEM_TYPE.GEM_SOLAR:
                return ITEM_TYPE.GEM_ZAPPED_SOLAR;
            case ITEM_TYPE.GEM_WATER:
                return ITEM_TYPE.GEM_ZAPPED_WATER;
            case ITEM_TYPE.GEM_EARTH:
                return ITEM_TYPE.GEM_ZAPPED_EARTH;
        }
        return ITEM_TYPE.NONE;
    }
    /// <summary>
    /// Same result as GetColGem(GetColor(t)) for a plain gem t. Unlike that route, a coloured power
    /// gem or zapped gem passed here returns NONE.
    /// </summary>
    public static ITEM_TYPE GetColGem(ITEM_TYPE itemType)
    {
        switch (itemType)
        {
            case ITEM_TYPE.GEM_WIND:
                return ITEM_TYPE.GEM_WIND_COL;
            case ITEM_TYPE.GEM_LIFE:
                return ITEM_TYPE.GEM_LIFE_COL;
            case ITEM_TYPE.GEM_WARMTH:
                return ITEM_TYPE.GEM_WARMTH_COL;
            case ITEM_TYPE.GEM_SOLAR:
                return ITEM_TYPE.GEM_SOLAR_COL;
            case ITEM_TYPE.GEM_WATER:
                return ITEM_TYPE.GEM_WATER_COL;
            case ITEM_TYPE.GEM_EARTH:
                return ITEM_TYPE.GEM_EARTH_COL;
        }
        return ITEM_TYPE.NONE;
    }
    /// <summary>
    /// Plain gem to its coloured row gem. Any non-plain input returns NONE.
    /// </summary>
    public static ITEM_TYPE GetRowGem(ITEM_TYPE itemType)
    {
        switch (itemType)
        {
            case ITEM_TYPE.GEM_WIND:
                return ITEM_TYPE.GEM_WIND_ROW;
            case ITEM_TYPE.GEM_LIFE:
                return ITEM_TYPE.GEM_LIFE_ROW;
            case ITEM_TYPE.GEM_WARMTH:
                return ITEM_TYPE.GEM_WARMTH_ROW;
            case ITEM_TYPE.GEM_SOLAR:
                return ITEM_TYPE.GEM_SOLAR_ROW;
            case ITEM_TYPE.GEM_WATER:
                return ITEM_TYPE.GEM_WATER_ROW;
            case ITEM_TYPE.GEM_EARTH:
                return ITEM_TYPE.GEM_EARTH_ROW;
        }
        return ITEM_TYPE.NONE;
    }
    /// <summary>
    /// Plain gem to its coloured bomb gem. Any non-plain input returns NONE.
    /// </summary>
    public static ITEM_TYPE GetBombGem(ITEM_TYPE itemType)
    {
        switch (itemType)
        {
            case ITEM_TYPE.GEM_WIND:
                return ITEM_TYPE.GEM_WIND_BOMB;
            case ITEM_TYPE.GEM_LIFE:
                return ITEM_TYPE.GEM_LIFE_BOMB;
            case ITEM_TYPE.GEM_WARMTH:
                return ITEM_TYPE.GEM_WARMTH_BOMB;
            case ITEM_TYPE.GEM_SOLAR:
                return ITEM_TYPE.GEM_SOLAR_BOMB;
            case ITEM_TYPE.GEM_WATER:
                return ITEM_TYPE.GEM_WATER_BOMB;
            case ITEM_TYPE.GEM_EARTH:
                return ITEM_TYPE.GEM_EARTH_BOMB;
        }
        return ITEM_TYPE.NONE;
    }
    
};
