/*
 * Holds gameplay settings set in the inspector on a Singleton-derived class, plus static lookups
 * that turn item types, element names and color codes into asset paths, sprites and colors. Most
 * sprite lookups load a SpriteRenderer prefab through CachedResources and return its sprite, or
 * null when the type has no case or the load gives nothing. The static IsGreyScale flag chooses
 * grey or colored gem sprites in ItemSprite. ToggleSprite flips a renderer that already exists
 * between the two sets by reading its current sprite name. Element strings and the integer item
 * colors 1 to 6 are mapped in both directions by paired switch methods.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Configure : Singleton<Configure>
{	
	public const int MAX_TEAM = 3;

	[Header("[ Time ]")]
	public float swapTime;
	public float destroyTime;
	public float dropTime;
	public float changingTime;
	public float hintDelay;

	[Header("[ Creature ]")]
	public int[] defaultCreatures = null;

	[Header("[ Score ] ")]
	public int scoreItem;
	public int finishedScoreItem;

	[Header("[ Play ]")]
	public bool showHint = false;

	public float overtimeStart;
	public float overtimeEnd;
	public float comboBunus;
	public float maxTimeBonus;

	[Tooltip("Encouraging Popup")]
	public int encouragingPopup;
	public Material grayMaterial = null;

	[Header("[ Test ]")]
    [Tooltip("NO SPECIAL GEM option")]
    public bool noSpecialGem = false;
    [Tooltip("Set NPSN")]
    public string setNPSN;
    [Tooltip("Color Bloom Particle")]
    public bool isBloomColored = false;
    [Tooltip("AB Tester")]
    public bool isBTest = false;
    /// <summary>
    /// The inspector limits this to a slider from 0 to 1.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float PVPTimerGemProb;
    [Tooltip("make matches while gems are dropping")]
    public bool isContinuousMatch = false;
	
	// --------- Animation ----------
	[Header("[ Animation ]")]
    [Tooltip("swap shrink-grow depends on destroyTime")]
	public float swapShrinkScale = 0.5f;
    [Tooltip("swap shrink-grow depends on destroyTime")]
	public float swapGrowScale = 1.2f;
    [Tooltip("Make Power Gem swappable")]
	public bool powerGemSwapActive = true;
    [Tooltip("Collecting Gem Count for using skills")]
    public int skillGemCount = 20;
    [Tooltip("Timer Gem Count ")]
    public int timerGemCount = 3;
    [Tooltip("activate over minimum blight tile count")]
    public int checkMinBlightTileCount = 10;
    [Tooltip("coutinous swap without blight tile")]
    public int continuousWithoutBlightTile = 2;

	/// <summary>
	/// All callers share this flag. ItemSprite reads it on each call, so changing it affects only
	/// sprites fetched later, not sprites already assigned to renderers.
	/// </summary>
	public static bool IsGreyScale = false;
	/// <summary>
	/// Each RGB channel is 0.7 and alpha is 0.5, which gives a light grey at half opacity.
	/// </summary>
	public static Color DisabledColor = new Color(0.7f, 0.7f, 0.7f, 0.5f);

	/// <summary>
	/// Each path method returns a fixed asset path string. Each *AI variant points at the matching
	/// asset under an AI subfolder.
	/// </summary>
	public static string NodePrefab()
	{
		return "Prefabs/Tiles/Node";
	}

	public static string ANodePrefab()
	{
		return "Prefabs/Tiles/AI/ai_node";
	}

	public static string TilePrefab()
	{
		return "Prefabs/Tiles/tile";
	}

	public static string Rainbow()
	{
		return "Prefabs/Items/breaker_rainbow";
	}

	public static string RainbowAI()
	{
		return "Prefabs/Items/AI/ai_breaker_rainbow";
	}

	public static string Ability()
	{
		return "Prefabs/Items/item_ability";
	}

	public static string AbilityAI()
	{
		return "Prefabs/Items/AI/ai_item_ability";
	}

	public static string PowerGemBomb()
	{
		return "Prefabs/Items/item_bomb";
	}

	public static string PowerGemBombAI()
	{
		return "Prefabs/Items/AI/ai_item_bomb";
	}

	public static string PowerGemCol()
	{
		return "Prefabs/Items/item_col";
	}

	public static string PowerGemColAI()
	{
		return "Prefabs/Items/AI/ai_item_col";
	}

	public static string PowerGemRow()
	{
		return "Prefabs/Items/item_row";
	}

	public static string PowerGemRowAI()
	{
		return "Prefabs/Items/AI/ai_item_row";
	}

	public static string Obstacle()
	{
		return "Prefabs/Items/obstacle";
	}

	public static string ObstacleAI()
	{
		return "Prefabs/Items/AI/ai_obstacle";
	}

	public static string Gem()
	{
		return "Prefabs/Items/item";
	}

	public static string GemAI()
	{
		return "Prefabs/Items/AI/ai_item";
	}

	public static string Counter()
	{
		return "Prefabs/Items/counter";
	}

	public static string CounterAI()
	{
		return "Prefabs/Items/AI/ai_counter";
	}

	public static string Cage1() { return "Prefabs/Tiles/cage_1"; }

	/// <summary>
	/// Flips a gem renderer between its colored and grey sprite by matching the current sprite's
	/// name. A plain color name such as "blue" loads the grey_gem_ asset, and a name ending in
	/// "_greyscale" loads the colored gem_ asset. Any other name leaves the sprite as it is. A
	/// second call flips back only if the loaded grey sprite's runtime name is
	/// "&lt;color&gt;_greyscale". gemRender and its sprite must not be null, because the name is
	/// read before any check.
	/// </summary>
	public static void ToggleSprite(SpriteRenderer gemRender)
	{
		if(gemRender.sprite.name.Equals("rainbow")) {
			gemRender.sprite = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/grey_gem_rainbow").sprite;
		}
		else if (gemRender.sprite.name.Equals("blue"))
		{
			gemRender.sprite = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/grey_gem_blue").sprite;
		}
		else if (gemRender.sprite.name.Equals("green"))
		{
			gemRender.sprite = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/grey_gem_green").sprite;
		}
		else if (gemRender.sprite.name.Equals("orange"))
		{
			gemRender.sprite = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/grey_gem_orange").sprite;
		}
		else if (gemRender.sprite.name.Equals("purple"))
		{
			gemRender.sprite = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/grey_gem_purple").sprite;
		}
		else if (gemRender.sprite.name.Equals("red"))
		{
			gemRender.sprite = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/grey_gem_red").sprite;
		}
		else if (gemRender.sprite.name.Equals("yellow"))
		{
			gemRender.sprite = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/grey_gem_yellow").sprite;
		}
        else if (gemRender.sprite.name.Equals("rainbow_greyscale"))
        {
            gemRender.sprite = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_rainbow").sprite;
        }
        else if (gemRender.sprite.name.Equals("blue_greyscale"))
        {
            gemRender.sprite = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_blue").sprite;
        }
        else if (gemRender.sprite.name.Equals("green_greyscale"))
        {
            gemRender.sprite = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_green").sprite;
        }
        else if (gemRender.sprite.name.Equals("orange_greyscale"))
        {
            gemRender.sprite = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_orange").sprite;
        }
        else if (gemRender.sprite.name.Equals("purple_greyscale"))
        {
            gemRender.sprite = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_purple").sprite;
        }
        else if (gemRender.sprite.name.Equals("red_greyscale"))
        {
            gemRender.sprite = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_red").sprite;
        }
        else if (gemRender.sprite.name.Equals("yellow_greyscale"))
        {
            gemRender.sprite = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_yellow").sprite;
        }
	}

    /// <summary>
    /// Each element's plain, COL, ROW and BOMB types share one sprite, grey or colored depending on
    /// IsGreyScale. The GEM_SINGLE_* and zapped timer types always load the same asset whatever the
    /// flag says. Types with no case leave spriteRenderer null and return null. Example:
    /// GEM_EARTH_ROW with IsGreyScale false loads "Prefabs/Sprites/gem_orange".
    /// </summary>
    public static Sprite ItemSprite(ITEM_TYPE type)
    {
        SpriteRenderer spriteRenderer = null;
        switch (type)
        {
            case ITEM_TYPE.GEM_RAINBOW:
                if(Configure.IsGreyScale)
                { spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/grey_gem_rainbow"); }
                else
                { spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_rainbow"); }                
                break;
            case ITEM_TYPE.GEM_SINGLE_BOMB:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_bomb");
                break;
            case ITEM_TYPE.GEM_SINGLE_COL:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_column");
                break;
            case ITEM_TYPE.GEM_SINGLE_ROW:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_row");
                break;
            case ITEM_TYPE.GEM_WATER:
            case ITEM_TYPE.GEM_WATER_COL:
            case ITEM_TYPE.GEM_WATER_ROW:
            case ITEM_TYPE.GEM_WATER_BOMB:
                if(Configure.IsGreyScale)
                { spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/grey_gem_blue"); }
                else
                { spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_blue"); }                
                break;
            case ITEM_TYPE.GEM_LIFE:
            case ITEM_TYPE.GEM_LIFE_COL:
            case ITEM_TYPE.GEM_LIFE_ROW:
            case ITEM_TYPE.GEM_LIFE_BOMB:
                if(Configure.IsGreyScale)
                { spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/grey_gem_green"); }
                else
                { spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_green"); }                
                break;
            case ITEM_TYPE.GEM_EARTH:
            case ITEM_TYPE.GEM_EARTH_COL:
            case ITEM_TYPE.GEM_EARTH_ROW:
            case ITEM_TYPE.GEM_EARTH_BOMB:
                if(Configure.IsGreyScale)
                { spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/grey_gem_orange"); }
                else
                { spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_orange"); }                
                break;
            case ITEM_TYPE.GEM_WIND:
            case ITEM_TYPE.GEM_WIND_COL:
            case ITEM_TYPE.GEM_WIND_ROW:
            case ITEM_TYPE.GEM_WIND_BOMB:
                if(Configure.IsGreyScale)
                { spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/grey_gem_purple"); }
                else
                { spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_purple"); }                
                break;
            case ITEM_TYPE.GEM_WARMTH:
            case ITEM_TYPE.GEM_WARMTH_COL:
            case ITEM_TYPE.GEM_WARMTH_ROW:
            case ITEM_TYPE.GEM_WARMTH_BOMB:
                if(Configure.IsGreyScale)
                { spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/grey_gem_red"); }
                else
                { spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_red"); }                
                break;
            case ITEM_TYPE.GEM_SOLAR:
            case ITEM_TYPE.GEM_SOLAR_COL:
            case ITEM_TYPE.GEM_SOLAR_ROW:
            case ITEM_TYPE.GEM_SOLAR_BOMB:
                if(Configure.IsGreyScale)
                { spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/grey_gem_yellow"); }
                else
                { spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_yellow"); }                
                break;

                //  ZAPPED - Timer Gem
            case ITEM_TYPE.GEM_ZAPPED_WATER:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_timer_blue");
                break;
            case ITEM_TYPE.GEM_ZAPPED_LIFE:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_timer_green");
                break;
            case ITEM_TYPE.GEM_ZAPPED_EARTH:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_timer_orange");
                break;
            case ITEM_TYPE.GEM_ZAPPED_WIND:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_timer_purple");
                break;
            case ITEM_TYPE.GEM_ZAPPED_WARMTH:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_timer_red");
                break;
            case ITEM_TYPE.GEM_ZAPPED_SOLAR:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_timer_yellow");
                break;
        }

        if (spriteRenderer != null)
        {
            return spriteRenderer.sprite;
        }
        return null;
    }

    /// <summary>
    /// This method and the two after it each load one fixed renderer and return its sprite, or null
    /// when the load gives no renderer.
    /// </summary>
    public static Sprite PowerGemBombSprite()
    {
        SpriteRenderer spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/powergem_bomb");
        if (spriteRenderer != null)
        {
            return spriteRenderer.sprite;
        }
        return null;
    }

    public static Sprite PowerGemSweepSprite()
    {
        SpriteRenderer spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/powergem_sweep");
        if (spriteRenderer != null)
        {
            return spriteRenderer.sprite;
        }
        return null;
    }

    public static Sprite BlobSprite()
    {
        SpriteRenderer spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/blob");
        if (spriteRenderer != null)
        {
            return spriteRenderer.sprite;
        }
        return null;
    }

    /// <summary>
    /// Freeze, cage, mushroom and stump levels each map to a numbered asset, but FREEZE1 loads
    /// "freeze" with no digit and WILDWEED loads "weed". Obstacle types not listed return null.
    /// </summary>
    public static Sprite ObstacleSprite(ITEM_TYPE itemType)
    {
        SpriteRenderer spriteRenderer = null;
        switch (itemType)
        {
            case ITEM_TYPE.OBSTACLE_CLOUD:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/cloud");
                break;
            case ITEM_TYPE.OBSTACLE_FIRE:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/fire");
                break;
            case ITEM_TYPE.OBSTACLE_FREEZE1:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/freeze");
                break;
            case ITEM_TYPE.OBSTACLE_FREEZE2:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/freeze2");
                break;
            case ITEM_TYPE.OBSTACLE_FREEZE3:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/freeze3");
                break;
            case ITEM_TYPE.OBSTACLE_FREEZE4:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/freeze4");
                break;
            case ITEM_TYPE.OBSTACLE_GUARD:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/guard");
                break;
            case ITEM_TYPE.OBSTACLE_BOULDER:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/boulder");
                break;
            case ITEM_TYPE.OBSTACLE_STORM:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/storm");
                break;
            case ITEM_TYPE.OBSTACLE_CAGE1:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/cage1");
                break;
            case ITEM_TYPE.OBSTACLE_CAGE2:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/cage2");
                break;
            case ITEM_TYPE.OBSTACLE_CAGE3:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/cage3");
                break;
            case ITEM_TYPE.OBSTACLE_WILDWEED:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/weed");
                break;
            case ITEM_TYPE.OBSTACLE_VOID:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/void");
                break;
            case ITEM_TYPE.OBSTACLE_BLIGHT_INSECT:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/blightinsect");
                break;
            case ITEM_TYPE.OBSTACLE_ZAP:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/zap");
                break;
            case ITEM_TYPE.OBSTACLE_SEED:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/seed");
                break;
            case ITEM_TYPE.OBSTACLE_MUSHROOM1:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/mushroom1");
                break;
            case ITEM_TYPE.OBSTACLE_MUSHROOM2:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/mushroom2");
                break;
            case ITEM_TYPE.OBSTACLE_MUSHROOM3:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/mushroom3");
                break;
            case ITEM_TYPE.OBSTACLE_MUSHROOM4:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/mushroom4");
                break;
            case ITEM_TYPE.OBSTACLE_MUSHROOM5:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/mushroom5");
                break;
            case ITEM_TYPE.OBSTACLE_STUMP1:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/stump1");
                break;
            case ITEM_TYPE.OBSTACLE_STUMP2:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/stump2");
                break;
            case ITEM_TYPE.OBSTACLE_STUMP3:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/Obstacles/stump3");
                break;
        }
        if (spriteRenderer != null)
        {
            return spriteRenderer.sprite;
        }
        return null;
    }

    /// <summary>
    /// Unlike the other lookups, this loads an Image through Resources.Load from the path in
    /// pData.iconSymbol. A null pData throws before anything loads, and a missing asset returns
    /// null.
    /// </summary>
    public static Sprite AbilitySprite(PowerUpData pData)
    {
        Image img = Resources.Load<Image>(pData.iconSymbol);
    
        if (img != null)
        { return img.sprite; }
        return null;
    }

    /// <summary>
    /// Same pattern as AbilitySprite, but it reads the background path from pData.iconBg.
    /// </summary>
    public static Sprite AbilityBgSprite(PowerUpData pData)
    {
        Image img = Resources.Load<Image>(pData.iconBg);

        if (img != null)
        { return img.sprite; }
        return null;
    }

    /// <summary>
    /// Gives the plain colored sprite for a zapped timer gem, for example GEM_ZAPPED_LIFE loads
    /// "gem_green". It never looks at IsGreyScale, and types that are not zapped return null.
    /// </summary>
    public static Sprite ZappedSprite(ITEM_TYPE type)
    {
        SpriteRenderer spriteRenderer = null;
        switch (type)
        {
            case ITEM_TYPE.GEM_ZAPPED_WATER:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_blue");
                break;
            case ITEM_TYPE.GEM_ZAPPED_LIFE:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_green");
                break;
            case ITEM_TYPE.GEM_ZAPPED_EARTH:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_orange");
                break;
            case ITEM_TYPE.GEM_ZAPPED_WIND:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_purple");
                break;
            case ITEM_TYPE.GEM_ZAPPED_WARMTH:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_red");
                break;
            case ITEM_TYPE.GEM_ZAPPED_SOLAR:
                spriteRenderer = CachedResources.Load<SpriteRenderer>("Prefabs/Sprites/gem_yellow");
                break;
        }

        if (spriteRenderer != null)
        {
            return spriteRenderer.sprite;
        }
        return null;
    }

	/// <summary>
	/// The "000" format pads to at least three digits: 7 gives "Chars/char_007", 42 gives
	/// "Chars/char_042", and 1234 stays "Chars/char_1234".
	/// </summary>
	public static string Enemy(int enemyId)
	{
        return string.Format("Chars/char_{0:000}", enemyId);
	}

	/// <summary>
	/// Matching is exact and case-sensitive, so "Wind" or an empty string falls through to
	/// Color.white.
	/// </summary>
	public static Color DataToChargeColor(string type)
	{
		switch (type)
		{
			case "wind":   return PowerUpItem.COLOR_WIND;
			case "life":   return PowerUpItem.COLOR_LIFE;
			case "warmth": return PowerUpItem.COLOR_WARMTH;
			case "solar":  return PowerUpItem.COLOR_SOLAR;
			case "water":  return PowerUpItem.COLOR_WATER;
			case "earth":  return PowerUpItem.COLOR_EARTH;
		}
		return Color.white;
	}

	/// <summary>
	/// Maps element names to codes 1 to 6 in the order wind, life, warmth, solar, water, earth, and
	/// 0 means unknown. ItemColorToData reverses this mapping and ItemToTimerColor uses the same
	/// numbering, so changing the order here needs the same change in both.
	/// </summary>
	public static int DataToChargeItemColor(string type)
	{
		switch (type)
		{
			case "wind":   return 1;
			case "life":   return 2;
			case "warmth": return 3;
			case "solar":  return 4;
			case "water":  return 5;
			case "earth":  return 6;
		}
		return 0;
	}

	/// <summary>
	/// Code 0, negative codes and codes above 6 give Color.white.
	/// </summary>
	public static Color ItemToTimerColor(int itemColor)
	{
		switch (itemColor)
		{
			case 1: return PowerUpItem.COLOR_WIND;
			case 2: return PowerUpItem.COLOR_LIFE;
			case 3: return PowerUpItem.COLOR_WARMTH;
			case 4: return PowerUpItem.COLOR_SOLAR;
			case 5: return PowerUpItem.COLOR_WATER;
			case 6: return PowerUpItem.COLOR_EARTH;
		}
		return Color.white;
	}

	/// <summary>
	/// Reverses DataToChargeItemColor, so "solar" goes to 4 and back to "solar". Unknown codes give
	/// string.Empty.
	/// </summary>
	public static string ItemColorToData(int itemColor)
	{
		switch (itemColor)
		{
			case 1: return "wind";
			case 2: return "life";
			case 3: return "warmth";
			case 4: return "solar";
			case 5: return "water";
			case 6: return "earth";
		}
		return string.Empty;
	}

	/// <summary>
	/// Element names are passed to ItemSprite, so the result follows IsGreyScale. Unknown names
	/// return null.
	/// </summary>
	public static Sprite DataToSprite(string type)
	{
		switch (type)
		{
			case "wind":
				return ItemSprite(ITEM_TYPE.GEM_WIND);
			case "life":
				return ItemSprite(ITEM_TYPE.GEM_LIFE);
			case "warmth":
				return ItemSprite(ITEM_TYPE.GEM_WARMTH);
			case "solar":
				return ItemSprite(ITEM_TYPE.GEM_SOLAR);
			case "water":
				return ItemSprite(ITEM_TYPE.GEM_WATER);
			case "earth":
				return ItemSprite(ITEM_TYPE.GEM_EARTH);
		}
		return null;
	}

	/// <summary>
	/// Takes color names, not element names, and maps each to the element whose ItemSprite uses
	/// that color; for example, "purple" gives GEM_WIND, which loads gem_purple. Any other string
	/// gives ITEM_TYPE.NONE.
	/// </summary>
	public static ITEM_TYPE DataToItemType(string data)
	{
		switch (data)
		{
			case "purple": return ITEM_TYPE.GEM_WIND;
			case "green": return ITEM_TYPE.GEM_LIFE;
			case "red": return ITEM_TYPE.GEM_WARMTH;
			case "yellow": return ITEM_TYPE.GEM_SOLAR;
			case "blue": return ITEM_TYPE.GEM_WATER;
			case "orange": return ITEM_TYPE.GEM_EARTH;
		}
		return ITEM_TYPE.NONE;
	}

	void OnApplicationQuit()
	{
	}

	public void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{

		}
	}

    #region Test Helper
    /// <summary>
    /// Deletes every PlayerPrefs key for the app, not only the keys this class sets.
    /// </summary>
    public void OnResetPrefs()
    {
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// Writes npSN through SecurityPlayerPrefs under a fixed key instead of through plain
    /// PlayerPrefs.
    /// </summary>
    public void OnSetNPSN(string npSN)
    {
        SecurityPlayerPrefs.SetString("SPROUTS_NPSN", npSN);
    }
    #endregion
}
