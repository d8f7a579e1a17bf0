/*
 * Reads board definitions stored as JSON text assets and fills four per-cell lists that other code
 * reads off the singleton. At init it reads a tile catalogue and maps each catalogue key to its
 * image file name, with the folder and extension removed. Loading a board clears the lists and
 * sets the static Node.MAX_COL and Node.MAX_ROW from the board's width and height. It then
 * converts each cell of each recognised layer, through BOARD_LAYOUT, into a tile or item type.
 * Boards come from Resources synchronously or, through a coroutine, from an asset bundle.
 */
using System.Collections.Generic;
using Fabric.Internal.ThirdParty.MiniJSON;
using UnityEngine;
using System;
using System.Collections;
using AssetBundles;

public class LevelLoader : Singleton<LevelLoader>
{
    [Header("Layers")]
    public List<TILE_TYPE> tileLayerData        = new List<TILE_TYPE>();
    /// <summary>
    /// Holds 1 where the "Objective" cell value is 4 and 0 otherwise.
    /// </summary>
    public List<int> objLayerData               = new List<int>();
    public List<ITEM_TYPE> itemLayerData        = new List<ITEM_TYPE>();
    public List<ITEM_TYPE> obstacleLayerData    = new List<ITEM_TYPE>();

    /// <summary>
    /// Maps each tile catalogue key to an image base name; filled once in OnInit and read by
    /// DataToTileType and DataToItemType.
    /// </summary>
    private Dictionary<string, string> names = new Dictionary<string, string>();   
    
    protected override void OnInit()
    {
        // If this asset is missing, Resources.Load gives null and reading .text below throws.
        TextAsset jsonAsset = Resources.Load("Data/Boards/boardtiles", typeof(TextAsset)) as TextAsset;

        var deserializedProduct = Json.Deserialize(jsonAsset.text) as Dictionary<string,object>;
        
        var tileTemp = (Dictionary<string, object>)deserializedProduct["tiles"];

        foreach (var key in tileTemp)
        {
            // Example: an image value of "Tiles/light_tile.png" splits on "/" to "light_tile.png",
            // then on "." to "light_tile". A name with several dots keeps only the part before the
            // first one.
            var value       = (Dictionary<string, object>)key.Value;
            string fileName = (string) value["image"];
            var temp        = fileName.Split(new string[]{"/"}, StringSplitOptions.None);
            string name     = temp[temp.Length - 1];
            string[] name1  = name.Split(new string[]{"."}, StringSplitOptions.None);
            string newName  = name1[0];
            // If OnInit runs again, the first name stored for a key is kept, and Add does not
            // throw on the repeated key.
            if(!names.ContainsKey(key.Key))
            {
                names.Add(key.Key, newName);
            }
        }
        
    }
    
    /// <summary>
    /// Must be run with StartCoroutine; the lists hold the new board only once it finishes. In the
    /// local branch nothing is yielded, so the board loads at once. If the bundle request is null,
    /// the coroutine ends and the previous board data stays in place.
    /// </summary>
    public IEnumerator LoadAsyncBoard(string board)
    {
        if (InitManager.LoadLocalFile)
        {
            TextAsset jsonstring = Resources.Load($"Data/Boards/{board}", typeof(TextAsset)) as TextAsset;
            ReloadBoard(jsonstring);
        }
        else
        {
            // The asset is looked up by the board name inside the bundle named "boards".
            var request = AssetBundleManager.LoadAssetAsync("boards", board, typeof(TextAsset));
            if (request == null)
                yield break;
            // Waits for the bundle load to finish, because GetAsset is only read after that.
            yield return StartCoroutine(request);
        
            var jsonstring =  request.GetAsset<TextAsset>();
            ReloadBoard(jsonstring); 
        }
    }
    
    /// <summary>
    /// Always reads from Resources, whatever InitManager.LoadLocalFile says. If the asset is
    /// missing, it prints and returns, so the lists and Node sizes keep the previous board.
    /// </summary>
    public void LoadBoard(string board)
    {
        TextAsset jsonstring = Resources.Load($"Data/Boards/{board}", typeof(TextAsset)) as TextAsset;
        if (jsonstring == null)
        {
            print("Can not load level data");
            return;
        }
        
       
        ReloadBoard(jsonstring);     
    }

    /// <summary>
    /// Clear runs first so the lists hold only this board; without it, cells would be appended
    /// after the last board's cells. Unknown layer names are skipped, and a missing layer leaves
    /// its list empty. A layer name that appears twice adds its cells twice.
    /// </summary>
    private void ReloadBoard(TextAsset jsonString)
    {
        Clear();
        var deserializedProduct = Json.Deserialize(jsonString.text) as Dictionary<string,object>;
        // Numbers come back from the JSON parser as boxed objects, so each one is turned into text
        // and parsed; a fractional width such as 9.5 makes int.Parse throw. These are static, so
        // every use of Node sees the new size.
        Node.MAX_COL = int.Parse(deserializedProduct["width"].ToString());
        Node.MAX_ROW = int.Parse(deserializedProduct["height"].ToString());
        
        var layers      =  (List<object>) deserializedProduct["layers"];

        foreach (var layer in layers)
        {
            var data    =  (Dictionary<string,object>) layer;
            var values  = (List<object>) data["data"];
            var name    = (string) data["name"];
            
            if (name.Equals("Layout"))
            {
                foreach (var val in values)
                {
                    // The int-to-enum cast does not check the value; an undefined number reaches
                    // the converter's default case.
                    tileLayerData.Add(DataToTile((BOARD_LAYOUT)int.Parse(val.ToString())));
                }
            }
            else if (name.Equals("Objective"))
            {
                foreach (var val in values)
                {
                    // Example: a cell value of 4 stores 1, and 0 or 7 store 0.
                    if(int.Parse(val.ToString()) == 4)
                        objLayerData.Add(1);
                    else
                        objLayerData.Add(0);
                }
            }
            else if (name.Equals("Gem"))
            {
                foreach (var val in values)
                {
                    itemLayerData.Add(DataToItem((BOARD_LAYOUT)int.Parse(val.ToString())));
                }
            }
            else if(name.Equals("Obstacle"))
            {
                foreach (var val in values)
                {
                    obstacleLayerData.Add(DataToObstacle((BOARD_LAYOUT) int.Parse(val.ToString())));
                }
            }
        }
    }

    private void Clear()
    {
        tileLayerData.Clear();
        objLayerData.Clear();
        itemLayerData.Clear();
        obstacleLayerData.Clear();
    }    
    
    /// <summary>
    /// LAYOUT_BLOCKER and any value not listed both give NONE, so this path never produces
    /// DARK_TILE.
    /// </summary>
    private TILE_TYPE DataToTile(BOARD_LAYOUT val)
    {
        switch (val)
        {    
            case BOARD_LAYOUT.LAYOUT_BLOCKER:
                return TILE_TYPE.NONE;
            case BOARD_LAYOUT.LAYOUT_PASSTHROUGH:
                return TILE_TYPE.PASS_THROUGH;
            case BOARD_LAYOUT.LAYOUT_NORMAL:
                return TILE_TYPE.LIGHT_TILE;
            default:
                return TILE_TYPE.NONE;
        }
    }    

    /// <summary>
    /// The first switch returns the column, row, bomb and rainbow gems. Any other value falls
    /// through to the second switch, which handles plain colours, GEM_NONE and the default. So an
    /// unlisted value, for example an obstacle code placed in the Gem layer, becomes GEM_RANDOM
    /// rather than NONE.
    /// </summary>
    private ITEM_TYPE DataToItem(BOARD_LAYOUT val)
    {
        switch (val)
        {
            case BOARD_LAYOUT.GEM_PURPLE_COL:
                return ITEM_TYPE.GEM_WIND_COL;
            case BOARD_LAYOUT.GEM_GREEN_COL:
                return ITEM_TYPE.GEM_LIFE_COL;
            case BOARD_LAYOUT.GEM_RED_COL:
                return ITEM_TYPE.GEM_WARMTH_COL;
            case BOARD_LAYOUT.GEM_YELLOW_COL:
                return ITEM_TYPE.GEM_SOLAR_COL;
            case BOARD_LAYOUT.GEM_BLUE_COL:
                return ITEM_TYPE.GEM_WATER_COL;
            case BOARD_LAYOUT.GEM_ORANGE_COL:
                return ITEM_TYPE.GEM_EARTH_COL;
             
            // ROW 
            case BOARD_LAYOUT.GEM_PURPLE_ROW:
                return ITEM_TYPE.GEM_WIND_ROW;
            case BOARD_LAYOUT.GEM_GREEN_ROW:
                return ITEM_TYPE.GEM_LIFE_ROW;
            case BOARD_LAYOUT.GEM_RED_ROW:
                return ITEM_TYPE.GEM_WARMTH_ROW;
            case BOARD_LAYOUT.GEM_YELLOW_ROW:
                return ITEM_TYPE.GEM_SOLAR_ROW;
            case BOARD_LAYOUT.GEM_BLUE_ROW:
                return ITEM_TYPE.GEM_WATER_ROW;
            case BOARD_LAYOUT.GEM_ORANGE_ROW:
                return ITEM_TYPE.GEM_EARTH_ROW;
            
            // BOMB
            case BOARD_LAYOUT.GEM_PURPLE_BOMB:
                return ITEM_TYPE.GEM_WIND_BOMB;
            case BOARD_LAYOUT.GEM_GREEN_BOMB:
                return ITEM_TYPE.GEM_LIFE_BOMB;
            case BOARD_LAYOUT.GEM_RED_BOMB:
                return ITEM_TYPE.GEM_WARMTH_BOMB;
            case BOARD_LAYOUT.GEM_YELLOW_BOMB:
                return ITEM_TYPE.GEM_SOLAR_BOMB;
            case BOARD_LAYOUT.GEM_BLUE_BOMB:
                return ITEM_TYPE.GEM_WATER_BOMB;
            case BOARD_LAYOUT.GEM_ORANGE_BOMB:
                return ITEM_TYPE.GEM_EARTH_BOMB;
                
            case BOARD_LAYOUT.GEM_RAINBOW:
                return ITEM_TYPE.GEM_RAINBOW;
        }

        // Only GEM_NONE yields an empty cell; every other value reaching this switch yields a gem.
        switch (val)
        {                
            case BOARD_LAYOUT.GEM_RANDOM:
                return ITEM_TYPE.GEM_RANDOM;
            case BOARD_LAYOUT.GEM_PURPLE:
                return ITEM_TYPE.GEM_WIND;
            case BOARD_LAYOUT.GEM_GREEN:
                return ITEM_TYPE.GEM_LIFE;
            case BOARD_LAYOUT.GEM_RED:
                return ITEM_TYPE.GEM_WARMTH;
            case BOARD_LAYOUT.GEM_YELLOW:
                return ITEM_TYPE.GEM_SOLAR;
            case BOARD_LAYOUT.GEM_BLUE:
                return ITEM_TYPE.GEM_WATER;
            case BOARD_LAYOUT.GEM_ORANGE:
                return ITEM_TYPE.GEM_EARTH;
            
            case BOARD_LAYOUT.GEM_NONE:
                return ITEM_TYPE.NONE;
                
            default:
                return  ITEM_TYPE.GEM_RANDOM;
        }
    }
    
    /// <summary>
    /// Unknown values give NONE, unlike DataToItem. Ice and cage codes map onto numbered item
    /// levels: OBSTACLE_ICE becomes OBSTACLE_FREEZE1, and OBSTACLE_CAGE becomes OBSTACLE_CAGE1.
    /// </summary>
    private ITEM_TYPE DataToObstacle(BOARD_LAYOUT val)
    {
        switch (val)
        {
            case BOARD_LAYOUT.OBSTACLE_CLOUD:
                return ITEM_TYPE.OBSTACLE_CLOUD;
            case BOARD_LAYOUT.OBSTACLE_FIRE:
                return ITEM_TYPE.OBSTACLE_FIRE;
            case BOARD_LAYOUT.OBSTACLE_ICE:
                return ITEM_TYPE.OBSTACLE_FREEZE1;
            case BOARD_LAYOUT.OBSTACLE_GUARD:
                return ITEM_TYPE.OBSTACLE_GUARD;
            case BOARD_LAYOUT.OBSTACLE_BOULDER:
                return ITEM_TYPE.OBSTACLE_BOULDER;
            case BOARD_LAYOUT.OBSTACLE_ZAP:
                return ITEM_TYPE.OBSTACLE_ZAP;
            case BOARD_LAYOUT.OBSTACLE_STORM:
                return ITEM_TYPE.OBSTACLE_STORM;
            case BOARD_LAYOUT.OBSTACLE_POISON:
                return ITEM_TYPE.OBSTACLE_POISON;
            case BOARD_LAYOUT.OBSTACLE_VOID:
                return ITEM_TYPE.OBSTACLE_VOID;
            case BOARD_LAYOUT.OBSTACLE_CAGE:
                return ITEM_TYPE.OBSTACLE_CAGE1;
            case BOARD_LAYOUT.OBSTACLE_CAGE_2:
                return ITEM_TYPE.OBSTACLE_CAGE2;
            case BOARD_LAYOUT.OBSTACLE_CAGE_3:
                return ITEM_TYPE.OBSTACLE_CAGE3;
            case BOARD_LAYOUT.OBSTACLE_WILDWEED:
                return ITEM_TYPE.OBSTACLE_WILDWEED;
            case BOARD_LAYOUT.OBSTACLE_DEEP_FREEZE_2:
                return ITEM_TYPE.OBSTACLE_FREEZE2;
            case BOARD_LAYOUT.OBSTACLE_DEEP_FREEZE_3:
                return ITEM_TYPE.OBSTACLE_FREEZE3;
            case BOARD_LAYOUT.OBSTACLE_DEEP_FREEZE_4:
                return ITEM_TYPE.OBSTACLE_FREEZE4;
            case BOARD_LAYOUT.OBSTACLE_BLIGHT_INSECT:
                return ITEM_TYPE.OBSTACLE_BLIGHT_INSECT;
            case BOARD_LAYOUT.OBSTACLE_SEED:
                return ITEM_TYPE.OBSTACLE_SEED;
            case BOARD_LAYOUT.OBSTACLE_STUMP1:
                return ITEM_TYPE.OBSTACLE_STUMP1;
            case BOARD_LAYOUT.OBSTACLE_STUMP2:
                return ITEM_TYPE.OBSTACLE_STUMP2;
            case BOARD_LAYOUT.OBSTACLE_STUMP3:
                return ITEM_TYPE.OBSTACLE_STUMP3;
            case BOARD_LAYOUT.OBSTACLE_MUSHROOM1:
                return ITEM_TYPE.OBSTACLE_MUSHROOM1;
            case BOARD_LAYOUT.OBSTACLE_MUSHROOM2:
                return ITEM_TYPE.OBSTACLE_MUSHROOM2;
            case BOARD_LAYOUT.OBSTACLE_MUSHROOM3:
                return ITEM_TYPE.OBSTACLE_MUSHROOM3;
            case BOARD_LAYOUT.OBSTACLE_MUSHROOM4:
                return ITEM_TYPE.OBSTACLE_MUSHROOM4;
            case BOARD_LAYOUT.OBSTACLE_MUSHROOM5:
                return ITEM_TYPE.OBSTACLE_MUSHROOM5;
            default:
                return  ITEM_TYPE.NONE;
        }
    }
    
    
    /// <summary>
    /// Keys are one-based against the catalogue: 0 means no tile, and key 3 reads names["2"]. A key
    /// with no catalogue entry throws KeyNotFoundException, so OnInit must have filled names first.
    /// </summary>
    private TILE_TYPE DataToTileType(int key)
    {
        if (key == 0)
            return TILE_TYPE.NONE;
        var name = names[(key-1).ToString()];
        
        // Names are matched exactly against the image base names built in OnInit; any other name
        // gives NONE.
        switch (name)
        {    
            case "none_tile":
                return TILE_TYPE.NONE;
            case "pass_through_tile":
                return TILE_TYPE.PASS_THROUGH;
            case "light_tile":
                return TILE_TYPE.LIGHT_TILE;
            case "dark_tile":
                return TILE_TYPE.DARK_TILE;
            default:
                return TILE_TYPE.NONE;
        }
    }    
    
    /// <summary>
    /// Uses the same one-based lookup as DataToTileType: 0 is empty, key n reads names[n-1], and a
    /// missing entry throws. A name not in the switch gives NONE.
    /// </summary>
    private ITEM_TYPE DataToItemType(int key)
    {
        if (key == 0)
            return ITEM_TYPE.NONE;
        var name = names[(key - 1).ToString()];
        switch (name)
        {
            case "random_item":
                return ITEM_TYPE.GEM_RANDOM;
            case "purple":
                return ITEM_TYPE.GEM_WIND;
            case "green":
                return ITEM_TYPE.GEM_LIFE;
            case "red":
                return ITEM_TYPE.GEM_WARMTH;
            case "yellow":
                return ITEM_TYPE.GEM_SOLAR;
            case "blue":
                return ITEM_TYPE.GEM_WATER;
            case "orange":
                return ITEM_TYPE.GEM_EARTH;
            default:
                return ITEM_TYPE.NONE;
        }
    }
}
