/*
 * Drives one pooled board obstacle. SetType or SetAiType binds it to a player-board or
 * opponent-board node and item, registers it with the matching stage singleton, and shows only the
 * visual for its kind. Leveled kinds (freeze, cage, mushroom, stump) keep their level in count and
 * show one step sprite per level; DestroyCount removes one level per hit and plays a break effect.
 * Release unregisters the obstacle, may report an objective, plays the effect and hands the object
 * back to GameObjectPool, either at once or after a DOTween scale-up. The private _isLocal flag is
 * set by whichever setup method ran last and picks the stage and the effect set, so a setup call
 * must come before DestroyCount or Release.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityPooler;

public class Obstacle : MonoBehaviour
{
    public GameObject goCloud;
    public GameObject goFire;
    public SpriteRenderer guard;
    public SpriteRenderer boulder;
    public GameObject goFreeze;
    /// <summary>
    /// One sprite per freeze level, shown at index count - 1, so FREEZE4 needs at least four
    /// entries.
    /// </summary>
    public SpriteRenderer[] freezeSteps;
    public GameObject goStorm;
    public GameObject goVoid;
    public GameObject goPoison;

    public GameObject goCage;
    /// <summary>
    /// One sprite per cage level, shown at index count - 1; CAGE3 needs three entries.
    /// </summary>
    public SpriteRenderer[] cageSteps;

    public SpriteRenderer wildweed;
    public SpriteRenderer insect;

    public SpriteRenderer seed;

    public SpriteRenderer timeconsumer;

    public GameObject goMushroom;
    /// <summary>
    /// One sprite per mushroom level, shown at index count - 1; MUSHROOM5 needs five entries.
    /// </summary>
    public SpriteRenderer[] mushroomSteps;

    public GameObject goStump;
    /// <summary>
    /// One sprite per stump level, shown at index count - 1; STUMP3 needs three entries.
    /// </summary>
    public SpriteRenderer[] stumpSteps;

    /// <summary>
    /// Set by SetType and nulled by SetAiType; aiItem and aiNode work the other way round, so after
    /// setup only one pair is filled.
    /// </summary>
    public Item item;
    public AItem aiItem;

    public Node node;
    public ANode aiNode;

    public ITEM_TYPE type;
    /// <summary>
    /// Hits left for a leveled kind, from 1 up to its highest level; it stays 0 for single-hit
    /// kinds.
    /// </summary>
    public int count;

    /// <summary>
    /// True after SetType and false after SetAiType; it picks PlayStage or OpponentStage and the
    /// player or AI effect prefabs.
    /// </summary>
    private bool _isLocal;

    /// <summary>
    /// Sets up a player-board obstacle of kind t at node n for item i, replacing whatever this
    /// pooled object showed before.
    /// </summary>
    public void SetType(ITEM_TYPE t, Node n, Item i)
    {
        type = t;
        item = i;
        node = n;

        // Clears the opponent-side references left over if this pooled object last served the AI
        // board.
        aiItem = null;
        aiNode = null;

        // Reset here so kinds without levels end with count 0, which makes DestroyCount return
        // false for them on the first hit.
        count = 0;
        SceneSingleton<PlayStage>.Instance.AddObstacle(this);
        // Runs before the branch below so that only the visual for t stays on after this call.
        ResetObstacle();

        if (t == ITEM_TYPE.OBSTACLE_CLOUD)
        {
            goCloud.SetActive(true);
        }
        else if (t == ITEM_TYPE.OBSTACLE_FIRE)
        {
            goFire.SetActive(true);
        }
        else if (t == ITEM_TYPE.OBSTACLE_GUARD)
        {
            guard.enabled = true;
        }
        else if (t == ITEM_TYPE.OBSTACLE_BOULDER)
        {
            boulder.enabled = true;
        }
        else if (ItemDef.IsObstacleFreeze(t))
        {
            goFreeze.SetActive(true);

            // ResetObstacle turns off only the goFreeze root, not the step sprites, so any level
            // shown during an earlier pooled use is cleared here.
            for (int k = 0; k < freezeSteps.Length; k++)
            {
                freezeSteps[k].enabled = false;
            }

            if (t == ITEM_TYPE.OBSTACLE_FREEZE1)
                count = 1;
            else if (t == ITEM_TYPE.OBSTACLE_FREEZE2)
                count = 2;
            else if (t == ITEM_TYPE.OBSTACLE_FREEZE3)
                count = 3;
            else if (t == ITEM_TYPE.OBSTACLE_FREEZE4)
                count = 4;

            // The level now lives in count and type is folded to FREEZE1. For example, FREEZE3
            // gives count 3, type FREEZE1, and freezeSteps[2] shown.
            type = ITEM_TYPE.OBSTACLE_FREEZE1;
            freezeSteps[count - 1].enabled = true;
        }
        else if (t == ITEM_TYPE.OBSTACLE_STORM)
        {
            goStorm.SetActive(true);
        }
        else if (t == ITEM_TYPE.OBSTACLE_POISON)
        {
            goPoison.SetActive(true);
        }
        else if (t == ITEM_TYPE.OBSTACLE_VOID)
        {
            goVoid.SetActive(true);
        }
        else if (ItemDef.IsObstacleCage(t))
        {
            goCage.SetActive(true);
            for (int k = 0; k < cageSteps.Length; k++)
            {
                cageSteps[k].enabled = false;
            }

            if (t == ITEM_TYPE.OBSTACLE_CAGE1)
                count = 1;
            else if (t == ITEM_TYPE.OBSTACLE_CAGE2)
                count = 2;
            else if (t == ITEM_TYPE.OBSTACLE_CAGE3)
                count = 3;

            // Same folding as freeze: CAGE2 gives count 2, type CAGE1, and cageSteps[1] shown.
            type = ITEM_TYPE.OBSTACLE_CAGE1;
            cageSteps[count - 1].enabled = true;
        }
        else if (t == ITEM_TYPE.OBSTACLE_WILDWEED)
        {
            wildweed.enabled = true;
        }
        else if (t == ITEM_TYPE.OBSTACLE_BLIGHT_INSECT)
        {
            insect.enabled = true;
        }
        else if (t == ITEM_TYPE.OBSTACLE_SEED)
        {
            seed.enabled = true;
        }
        else if (ItemDef.IsObstacleMushroom(t))
        {
            goMushroom.SetActive(true);

            for (int k = 0; k < mushroomSteps.Length; k++)
            {
                mushroomSteps[k].enabled = false;
            }

            if (t == ITEM_TYPE.OBSTACLE_MUSHROOM1)
                count = 1;
            else if (t == ITEM_TYPE.OBSTACLE_MUSHROOM2)
                count = 2;
            else if (t == ITEM_TYPE.OBSTACLE_MUSHROOM3)
                count = 3;
            else if (t == ITEM_TYPE.OBSTACLE_MUSHROOM4)
                count = 4;
            else if (t == ITEM_TYPE.OBSTACLE_MUSHROOM5)
                count = 5;

            // MUSHROOM5 gives count 5, type MUSHROOM1, and mushroomSteps[4] shown.
            type = ITEM_TYPE.OBSTACLE_MUSHROOM1;
            mushroomSteps[count - 1].enabled = true;
        }
        else if (t == ITEM_TYPE.OBSTACLE_TIME_CONSUMER)
        {
            timeconsumer.enabled = true;
        }
        else if (ItemDef.IsObstacleStump(t))
        {
            goStump.SetActive(true);
            for (int k = 0; k < stumpSteps.Length; k++)
            {
                stumpSteps[k].enabled = false;
            }

            if (t == ITEM_TYPE.OBSTACLE_STUMP1)
                count = 1;
            else if (t == ITEM_TYPE.OBSTACLE_STUMP2)
                count = 2;
            else if (t == ITEM_TYPE.OBSTACLE_STUMP3)
                count = 3;

            // STUMP3 gives count 3, type STUMP1, and stumpSteps[2] shown.
            type = ITEM_TYPE.OBSTACLE_STUMP1;
            stumpSteps[count - 1].enabled = true;
        }

        _isLocal = true;
    }

    /// <summary>
    /// Mirrors SetType for the opponent board: it stores the AI node and item, registers with
    /// OpponentStage, and uses the same visual and level setup.
    /// </summary>
    public void SetAiType(ITEM_TYPE t, ANode n, AItem i)
    {
        type = t;
        // Clears the player-side references so a reused pooled object does not keep its old board
        // bindings.
        item = null;
        node = null;
        aiItem = i;
        aiNode = n;

        count = 0;
        SceneSingleton<OpponentStage>.Instance.AddObstacle(this);
        ResetObstacle();

        if (t == ITEM_TYPE.OBSTACLE_CLOUD)
        {
            goCloud.SetActive(true);
        }
        else if (t == ITEM_TYPE.OBSTACLE_FIRE)
        {
            goFire.SetActive(true);
        }
        else if (t == ITEM_TYPE.OBSTACLE_GUARD)
        {
            guard.enabled = true;
        }
        else if (t == ITEM_TYPE.OBSTACLE_BOULDER)
        {
            boulder.enabled = true;
        }
        else if (ItemDef.IsObstacleFreeze(t))
        {
            goFreeze.SetActive(true);

            for (int a = 0; a < freezeSteps.Length; a++)
            {
                freezeSteps[a].enabled = false;
            }

            if (t == ITEM_TYPE.OBSTACLE_FREEZE1)
                count = 1;
            else if (t == ITEM_TYPE.OBSTACLE_FREEZE2)
                count = 2;
            else if (t == ITEM_TYPE.OBSTACLE_FREEZE3)
                count = 3;
            else if (t == ITEM_TYPE.OBSTACLE_FREEZE4)
                count = 4;

            type = ITEM_TYPE.OBSTACLE_FREEZE1;
            freezeSteps[count - 1].enabled = true;
        }
        else if (t == ITEM_TYPE.OBSTACLE_STORM)
        {
            goStorm.SetActive(true);
        }
        else if (t == ITEM_TYPE.OBSTACLE_POISON)
        {
            goPoison.SetActive(true);
        }
        else if (t == ITEM_TYPE.OBSTACLE_VOID)
        {
            goVoid.SetActive(true);
        }
        else if (ItemDef.IsObstacleCage(t))
        {
            goCage.SetActive(true);
            for (int k = 0; k < cageSteps.Length; k++)
            {
                cageSteps[k].enabled = false;
            }

            if (t == ITEM_TYPE.OBSTACLE_CAGE1)
                count = 1;
            else if (t == ITEM_TYPE.OBSTACLE_CAGE2)
                count = 2;
            else if (t == ITEM_TYPE.OBSTACLE_CAGE3)
                count = 3;

            type = ITEM_TYPE.OBSTACLE_CAGE1;
            cageSteps[count - 1].enabled = true;
        }
        else if (t == ITEM_TYPE.OBSTACLE_WILDWEED)
        {
            wildweed.enabled = true;
        }
        else if (t == ITEM_TYPE.OBSTACLE_BLIGHT_INSECT)
        {
            insect.enabled = true;
        }
        else if (t == ITEM_TYPE.OBSTACLE_SEED)
        {
            seed.enabled = true;
        }
        else if (ItemDef.IsObstacleMushroom(t))
        {
            goMushroom.SetActive(true);

            for (int k = 0; k < mushroomSteps.Length; k++)
            {
                mushroomSteps[k].enabled = false;
            }

            if (t == ITEM_TYPE.OBSTACLE_MUSHROOM1)
                count = 1;
            else if (t == ITEM_TYPE.OBSTACLE_MUSHROOM2)
                count = 2;
            else if (t == ITEM_TYPE.OBSTACLE_MUSHROOM3)
                count = 3;
            else if (t == ITEM_TYPE.OBSTACLE_MUSHROOM4)
                count = 4;
            else if (t == ITEM_TYPE.OBSTACLE_MUSHROOM5)
                count = 5;

            type = ITEM_TYPE.OBSTACLE_MUSHROOM1;
            mushroomSteps[count - 1].enabled = true;
        }
        else if (t == ITEM_TYPE.OBSTACLE_TIME_CONSUMER)
        {
            timeconsumer.enabled = true;
        }
        else if (ItemDef.IsObstacleStump(t))
        {
            goStump.SetActive(true);
            for (int k = 0; k < stumpSteps.Length; k++)
            {
                stumpSteps[k].enabled = false;
            }

            if (t == ITEM_TYPE.OBSTACLE_STUMP1)
                count = 1;
            else if (t == ITEM_TYPE.OBSTACLE_STUMP2)
                count = 2;
            else if (t == ITEM_TYPE.OBSTACLE_STUMP3)
                count = 3;

            type = ITEM_TYPE.OBSTACLE_STUMP1;
            stumpSteps[count - 1].enabled = true;
        }

        // Later DestroyCount and Release calls will use the AI effects and OpponentStage.
        _isLocal = false;
    }

    /// <summary>
    /// Takes one hit. It returns true when levels remain, after moving the shown step down one and
    /// playing the break effect. It returns false once nothing is left, with no effect played.
    /// Trace for CAGE3: count 3 becomes 2, cageSteps[2] off, cageSteps[1] on, true; then 1,
    /// cageSteps[0] on, true; then 0, false.
    /// </summary>
    public bool DestroyCount()
    {
        // Guarded so single-hit kinds, whose count is 0, never go negative.
        if (count > 0)
            count--;
        // Only leveled kinds can still be above 0 here, so count - 1 below is at least 0.
        if (count > 0)
        {
            if (ItemDef.IsObstacleCage(type))
            {
                // Before the decrement, count - 1 was the shown index. That old index is now
                // count, so it is hidden and the next lower step is shown.
                cageSteps[count].enabled = false;
                cageSteps[count - 1].enabled = true;
            }
            else if (ItemDef.IsObstacleFreeze(type))
            {
                freezeSteps[count].enabled = false;
                freezeSteps[count - 1].enabled = true;
            }
            else if (ItemDef.IsObstacleMushroom(type))
            {
                mushroomSteps[count].enabled = false;
                mushroomSteps[count - 1].enabled = true;
            }
            else if (ItemDef.IsObstacleStump(type))
            {
                stumpSteps[count].enabled = false;
                stumpSteps[count - 1].enabled = true;
            }

            // Plays the side-specific effect for a partial break.
            if (_isLocal)
                ObstacleExplosion();
            else
                ObstacleExplosionAI();

            return true;
        }

        // Also reached on the final hit, where the last step sprite stays on and no effect plays
        // here; Release hides the whole visual.
        return false;
    }

    /// <summary>
    /// Hides every kind's root object or sprite. Step arrays are left as they are, and the setup
    /// methods clear them themselves.
    /// </summary>
    private void ResetObstacle()
    {
        goCloud.SetActive(false);
        goFire.SetActive(false);
        guard.enabled = false;
        boulder.enabled = false;
        goFreeze.SetActive(false);
        goStorm.SetActive(false);
        goPoison.SetActive(false);
        goVoid.SetActive(false);

        goCage.SetActive(false);
        wildweed.enabled = false;
        insect.enabled = false;
        seed.enabled = false;
        goMushroom.SetActive(false);
        timeconsumer.enabled = false;
        goStump.SetActive(false);
    }

    /// <summary>
    /// Final removal: hides the visual, plays the effect, unregisters from the stage that _isLocal
    /// names, then returns the object to the pool by a route that depends on type.
    /// </summary>
    public void Release()
    {
        ResetObstacle();
        // The AI branch plays the AI effect and unregisters from OpponentStage; the other branch
        // uses the player effect and PlayStage.
        if (!_isLocal)
        {
            ObstacleExplosionAI();
            SceneSingleton<OpponentStage>.Instance.RemoveObstacle(this);
        }
        else
        {
            ObstacleExplosion();
            SceneSingleton<PlayStage>.Instance.RemoveObstacle(this);
        }

        // Reports to PlayStage whatever the value of _isLocal, and is skipped only in the see-saw
        // duel mode.
        if (!PlayManager.IsSeeSawDuel)
            SceneSingleton<PlayStage>.Instance.CollectObjective(this);

        // Fire is deactivated and returned to the pool at once, without the scale tween.
        if (type == ITEM_TYPE.OBSTACLE_FIRE)
        {
            transform.localScale = Vector3.one;
            gameObject.SetActive(false);
            GameObjectPool.Release(gameObject);
        }
        else if(type == ITEM_TYPE.OBSTACLE_TIME_CONSUMER)
        {
            // For the time consumer, this branch only takes 5 off PlayManager.DuelPlayTimeLeft.
            PlayManager.DuelPlayTimeLeft -= 5;
        }
        else
        {
            // Other kinds grow to 1.5 times their scale over 0.30 seconds, then deactivate and
            // return to the pool in the tween's completion callback.
            transform.DOScale(1.5f, 0.30f).OnComplete(() =>
            {
                // Restores the scale so the next user of this pooled object starts at normal size
                // and not at 1.5.
                transform.localScale = Vector3.one;
                gameObject.SetActive(false);
                GameObjectPool.Release(gameObject);
            });
        }
    }

    /// <summary>
    /// Loads the player-side break effect for the current type from Resources and spawns a pooled
    /// copy at the obstacle's position. Types with no case here spawn nothing, for example boulder,
    /// poison, seed and time consumer.
    /// </summary>
    private void ObstacleExplosion()
    {
        var effectPrefab = default(GameObject);
        switch (type)
        {
            case ITEM_TYPE.OBSTACLE_FIRE:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_obstacle_fire_destroyed");
                break;

            // After setup, type for these kinds holds the level-1 value, so FREEZE1 is the label
            // that matches in that case; the same applies to the cage, stump and mushroom groups.
            case ITEM_TYPE.OBSTACLE_FREEZE1:
            case ITEM_TYPE.OBSTACLE_FREEZE2:
            case ITEM_TYPE.OBSTACLE_FREEZE3:
            case ITEM_TYPE.OBSTACLE_FREEZE4:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_obstacle_ice_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_STORM:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_obstacle_storm_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_CLOUD:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_obstacle_cloud_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_CAGE1:
            case ITEM_TYPE.OBSTACLE_CAGE2:
            case ITEM_TYPE.OBSTACLE_CAGE3:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_obstacle_cage_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_VOID:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_obstacle_void_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_WILDWEED:
                // Wildweed shares the cage effect prefab.
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_obstacle_cage_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_GUARD:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_obstacle_guard_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_STUMP1:
            case ITEM_TYPE.OBSTACLE_STUMP2:
            case ITEM_TYPE.OBSTACLE_STUMP3:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_obstacle_stump_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_MUSHROOM1:
            case ITEM_TYPE.OBSTACLE_MUSHROOM2:
            case ITEM_TYPE.OBSTACLE_MUSHROOM3:
            case ITEM_TYPE.OBSTACLE_MUSHROOM4:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_obstacle_mushroom_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_BLIGHT_INSECT:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_obstacle_insect_destroyed");
                break;
        }

        // Skips spawning when no case matched, or when Resources.Load found no prefab at the path.
        if(effectPrefab != null)
        {
            var effect = GameObjectPool.Get(effectPrefab);
            effect.transform.position = transform.position;
        }
    }

    /// <summary>
    /// AI-side counterpart of ObstacleExplosion, loading the fx_ai_ prefabs; some of these sit
    /// under an AI subfolder. It has no storm case, so storm also spawns nothing here, along with
    /// boulder, poison, seed and time consumer.
    /// </summary>
    private void ObstacleExplosionAI()
    {
        var effectPrefab = default(GameObject);
        switch (type)
        {
            case ITEM_TYPE.OBSTACLE_FIRE:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_ai_obstacle_fire_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_FREEZE1:
            case ITEM_TYPE.OBSTACLE_FREEZE2:
            case ITEM_TYPE.OBSTACLE_FREEZE3:
            case ITEM_TYPE.OBSTACLE_FREEZE4:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_obstacle_ice_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_CLOUD:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/AI/fx_ai_obstacle_cloud_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_CAGE1:
            case ITEM_TYPE.OBSTACLE_CAGE2:
            case ITEM_TYPE.OBSTACLE_CAGE3:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_ai_obstacle_cage_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_VOID:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_ai_obstacle_void_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_WILDWEED:
                // Wildweed shares the AI cage effect prefab.
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_ai_obstacle_cage_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_GUARD:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_ai_obstacle_guard_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_STUMP1:
            case ITEM_TYPE.OBSTACLE_STUMP2:
            case ITEM_TYPE.OBSTACLE_STUMP3:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_ai_obstacle_stump_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_MUSHROOM1:
            case ITEM_TYPE.OBSTACLE_MUSHROOM2:
            case ITEM_TYPE.OBSTACLE_MUSHROOM3:
            case ITEM_TYPE.OBSTACLE_MUSHROOM4:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_ai_obstacle_mushroom_destroyed");
                break;

            case ITEM_TYPE.OBSTACLE_BLIGHT_INSECT:
                effectPrefab = Resources.Load<GameObject>("Effects/Explosion/fx_ai_obstacle_insect_destroyed");
                break;
        }

        // As on the player side, nothing is spawned when no prefab was chosen or found.
        if (effectPrefab != null)
        {
            var effect = GameObjectPool.Get(effectPrefab);
            effect.transform.position = transform.position;
        }
    }
}
