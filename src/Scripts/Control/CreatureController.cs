/*
 * Spawns the creature models of each side as children of localDock and oppDock, keeps one list per
 * side, and drives their Animators: Play for the idle state at start, SetTrigger for attacks,
 * hits, deaths and celebrations. InitCreatures stores both characters and must run before
 * LoadAllLocal or LoadBlobOpp, which read them. The static methods go through Instance, so they
 * need this scene's object. RunCameraMove tweens this object's own transform with DOTween.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

// The 3D stage above the board: the creature models of both sides, their animations, and the camera (this object) framing them.
public class CreatureController : SceneSingleton<CreatureController>
{
    public Transform localDock;
    public Transform oppDock;
    public float teamSpacing = 1.5f;

    SproutCharacter _local;
    SproutCharacter _opp;
    List<GameObject> _localModels = new List<GameObject>();
    List<GameObject> _oppModels = new List<GameObject>();

    public void InitCreatures(SproutCharacter local, SproutCharacter opp)
    {
        _local = local;
        _opp = opp;
    }

    public static void NextLocal(SproutCharacter local)
    {
        // Replaces the local models with the single model the given character reports as current.
        Instance.Show(Instance._localModels, Instance.localDock, local.CurrentCreatureModel);
    }

    public static void NextOpp(SproutCharacter opp)
    {
        Instance.Show(Instance._oppModels, Instance.oppDock, opp.CurrentCreatureModel);
    }

    // The whole local team at once (PvE without the see-saw duel).
    public static void LoadAllLocal()
    {
        Instance.Clear(Instance._localModels);
        foreach (UserCreature creature in Instance._local.userCreatures)
        {
            Instance.Add(Instance._localModels, Instance.localDock, creature.cData.model);
        }
    }

    // The PvE monster the local team fights.
    public static void LoadBlobOpp()
    {
        // Shows the stored opponent's current model, not a full team.
        NextOpp(Instance._opp);
    }

    public static void LoadBlobOppAndMove()
    {
        LoadBlobOpp();
        Instance.RunCameraMove();
    }

    // The tutorial's own creature (the tutorial part's localCreatures).
    public static void LoadFTUELocal()
    {
        // Only the first of the tutorial part's local creatures is shown.
        CreatureData data = CreatureData.Get(FTUEPopup.Current.localCreatures[0]);
        Instance.Show(Instance._localModels, Instance.localDock, data.model);
    }

    public void RunStart()
    {
        Play(_localModels, "Idle");
        Play(_oppModels, "Idle");
    }

    // A short push of the camera towards the side that takes the hit, and back.
    public void RunCameraMove(bool toOpp = true)
    {
        Vector3 from = transform.position;
        // Moves 0.5 units right towards the opponent, or left, in 0.25 seconds, then back to the
        // position taken at the call in another 0.25.
        transform.DOMove(from + (toOpp ? Vector3.right : Vector3.left) * 0.5f, 0.25f).OnComplete(() =>
        {
            transform.DOMove(from, 0.25f);
        });
    }

    public void OnLocalAttack() { Trigger(_localModels, "Attack"); }
    public void OnLocalRandomAttack() { Trigger(_localModels, "Attack"); }
    public void OnLocalRandomCelebration() { Trigger(_localModels, "Celebration"); }
    public void OnOppAttack() { Trigger(_oppModels, "Attack"); }
    /// <summary>
    /// finish picks the death animation over the damage one.
    /// </summary>
    public void OnOppDamaged(bool finish) { Trigger(_oppModels, finish ? "Die" : "Damage"); }
    public void OnLocalDamaged(bool finish) { Trigger(_localModels, finish ? "Die" : "Damage"); }

    public void OnMatchEndAnimation(bool localWin)
    {
        // The winning side celebrates and the losing side plays its death.
        Trigger(localWin ? _localModels : _oppModels, "Celebration");
        Trigger(localWin ? _oppModels : _localModels, "Die");
    }

    void Show(List<GameObject> models, Transform dock, string model)
    {
        Clear(models);
        Add(models, dock, model);
    }

    void Add(List<GameObject> models, Transform dock, string model)
    {
        GameObject go = Util.AddChild(dock.gameObject, Resources.Load<GameObject>(model));
        // Spaced by list index: with teamSpacing 1.5, the third model sits 3 units right of the
        // dock.
        go.transform.localPosition = Vector3.right * teamSpacing * models.Count;
        models.Add(go);
    }

    void Clear(List<GameObject> models)
    {
        // Destroy waits for the end of the frame, but the list is cleared at once, so a following
        // Add counts from zero.
        foreach (GameObject go in models)
        {
            Destroy(go);
        }
        models.Clear();
    }

    void Play(List<GameObject> models, string state)
    {
        foreach (GameObject go in models)
        {
            go.GetComponent<Animator>().Play(state);
        }
    }

    void Trigger(List<GameObject> models, string trigger)
    {
        foreach (GameObject go in models)
        {
            go.GetComponent<Animator>().SetTrigger(trigger);
        }
    }
}
