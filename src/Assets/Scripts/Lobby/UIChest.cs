/*
 * Runs the gacha chest. InitChest resets state and swaps in the chest model named by ChestData.
 * Update replays the idle animation at random intervals until the first tap. Releasing the mouse
 * on the chest opens it, plays effects for the next result, and half a second later calls
 * OpenGacha. Whether the chest can be tapped again depends on what OpenGacha returns.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class UIChest : MonoBehaviour
{
    public GameObject goChest;
    public Animator animChest;
    public bool interactable = true;
    public GameObject goFxOpenCreatures;
    public GameObject goFxOpenCoins;
    public GameObject goBackButton;
    public GameObject goFxGlow;
    public ParticleSystem[] ps = new ParticleSystem[4];
    bool _opened = false;
    bool _started = false;
    float _startTime;
    float _nextShake = 3f;

    public void InitChest(string chestName)
    {
        interactable = true;
        _opened = false;
        _started = false;
        _startTime = Time.realtimeSinceStartup;
        goFxOpenCreatures.SetActive(false);
        goFxOpenCoins.SetActive(false);
        goFxGlow.SetActive(false);
        goBackButton.SetActive(false);

        if (goChest != null)
            Destroy(goChest);

        ChestData chestData = ChestData.Get(chestName);
        // The new model is added under this object's parent, not under this object.
        goChest = Util.AddChild(transform.parent.gameObject, Resources.Load<GameObject>(chestData.model));

        animChest = goChest.GetComponent<Animator>();
    }

    void Update()
    {
        if (_started)
        {
            return;
        }
        // _nextShake is the wait measured from _startTime, and after each replay a new random wait
        // of 3 to 8 seconds is drawn.
        if (Time.realtimeSinceStartup - _startTime >= _nextShake)
        {
            _nextShake = Random.Range(3f, 8f);
            animChest.Play("Idle", -1, 0);
            _startTime = Time.realtimeSinceStartup;
        }
    }

    void OnMouseDown()
    {
    }
    void OnMouseDrag()
    {
    }
    void OnMouseUp()
    {
        if (interactable == false)
            return;

        if (_opened)
            return;

        // Taps are ignored when the chest is not interactable, is already opening, when no gacha
        // is available, or while the new creature popup is open.
        if (SceneSingleton<GachaStage>.Instance.AvailableGacha() == false)
            return;

        if (BasePopup<NewCreaturePopup>.IsOpen)
            return;

        // The first tap triggers "Open", and any tap after OpenGacha has re-enabled tapping
        // triggers "ReOpen".
        if (_started == false)
        {
            _started = true;
            animChest.SetTrigger("Open");
            goFxGlow.SetActive(true);
        }
        else if (_started == true && _opened == false)
        {
            animChest.SetTrigger("ReOpen");
            goFxGlow.SetActive(true);
        }

        // This is set before the coroutine starts, so further taps are ignored until OpenGacha
        // reports that another opening is available.
        _opened = true;

        //check reset
        if (SceneSingleton<GachaStage>.Instance.NextResult != GachaResult.None)
        {
            SceneSingleton<GachaStage>.Instance.ResetGachaBox();
        }

        GachaResult nextResult = SceneSingleton<GachaStage>.Instance.NextResult;
        if (nextResult == GachaResult.Creature)
        {
            goFxOpenCreatures.SetActive(true);

            ParticleSystem[] ps = goFxOpenCreatures.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem p in ps)
            {
                p.Clear();
                p.Play();
            }
        }
        else if (nextResult == GachaResult.Gem)
        {
            goFxOpenCreatures.SetActive(true);
        }
        else
        {
            goFxOpenCoins.SetActive(true);
        }

        StartCoroutine(RunOpenGacha());
    }

    IEnumerator RunOpenGacha()
    {
        goChest.transform.DOShakePosition(0.5f, .5f, 20, 90f, false);

        goBackButton.SetActive(false);

        yield return new WaitForSeconds(0.5f);

        bool bNextOpen = SceneSingleton<GachaStage>.Instance.OpenGacha();

        // Only a true result re-enables tapping; otherwise the chest stays opened until InitChest
        // resets it.
        if (bNextOpen)
            _opened = false;
    }

    public void OpenFTUE()
    {
        animChest.SetTrigger("Open");
        goFxGlow.SetActive(true);

        if (goFxOpenCreatures.activeSelf == false)
        {
            goFxOpenCreatures.SetActive(true);
        }
        else
        {
            for (int i = 0; i < ps.Length; i++)
            {
                ps[i].Play();
            }
        }
    }
}
