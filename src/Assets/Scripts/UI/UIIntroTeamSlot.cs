/*
 * Plays the team intro for one player. SetCreatures fills up to three coin slots with each
 * creature's affinity sprite, level text and power-up icon, sets those badges to zero scale and
 * picks which slots show. The RunPlay coroutine, started from Start, then reveals the creatures
 * 0.6 s apart: it swaps in each coin texture, plays the flip sound, spins the coin and grows the
 * badges back. The coroutine first reads the shared lists after its first 0.6 s wait, so
 * SetCreatures has to run before that wait ends.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIIntroTeamSlot : MonoBehaviour
{
    public TextMeshProUGUI userName;
    public MeshRenderer[] meshCoinCreatures;
    public GameObject[] goSlots;
    public Image[] affinities;
    public TextMeshProUGUI[] levels;
    public UIPowerupIcon[] teamAbility;

    private List<UserCreature> _userCreatures;
    private bool _playAudio;
    /// <summary>
    /// Coins in reveal order, which is not slot order: with a single creature, entry 0 is
    /// meshCoinCreatures[1].
    /// </summary>
    private List<MeshRenderer> _creatureCoins = new List<MeshRenderer>();
    /// <summary>
    /// Icons in reveal order. RunPlay grows entries 0 to 2 by index, so the order of the adds
    /// decides which icon grows with which coin.
    /// </summary>
    private List<UIPowerupIcon> _powerupIcon = new List<UIPowerupIcon>();
    
    private void Start()
    {
        StartCoroutine(RunPlay());
    }

    /// <summary>
    /// Looks up the power-up named by the creature's active field and loads two Image prefabs from
    /// Resources by its iconBg and iconSymbol paths. It copies their sprites into the icon as
    /// override sprites and hides the icon until RunPlay grows it. When no power-up is found, the
    /// icon is left as it was and is not added to the list.
    /// </summary>
    public void SetAbility(CreatureData pCreature, UIPowerupIcon teamAbility)
    {
        PowerUpData powerUp_passive_extract = PowerUpData.Get(pCreature.active);
        if (powerUp_passive_extract != null)
        {
            Image bgFrame = Resources.Load<Image>(powerUp_passive_extract.iconBg);
            Image symbol = Resources.Load<Image>(powerUp_passive_extract.iconSymbol);

            teamAbility.powerupName = powerUp_passive_extract.name;
            teamAbility.iconBG.overrideSprite = bgFrame.sprite;
            teamAbility.icon.overrideSprite = symbol.sprite;
            teamAbility.HideAll();
            
            _powerupIcon.Add(teamAbility);
        }
    }
    
    /// <summary>
    /// Expects one to three creatures. An empty list falls into the last branch and throws on
    /// creatures[0]; with more than three, only the first three are shown.
    /// </summary>
    public void SetCreatures(List<UserCreature> creatures, bool playAudio = false)
    {
        _userCreatures = creatures;
        _playAudio = playAudio;

        // A lone creature uses the middle slot (index 1) and the side slots are hidden.
        // Renderer.materials returns per-renderer instances, so the texture from slot 0's shared
        // material is copied only onto this coin.
        if (creatures.Count == 1)
        {
            meshCoinCreatures[1].materials[0].mainTexture = meshCoinCreatures[0].sharedMaterials[0].mainTexture;
            _creatureCoins.Add(meshCoinCreatures[1]);
            affinities[1].sprite = Configure.DataToSprite(creatures[0].cData.type);
            levels[1].text = creatures[0].level.ToString();
            // Badges start at zero scale so that RunPlay can pop them in with a scale tween.
            levels[1].transform.localScale = Vector3.zero;
            affinities[1].transform.localScale = Vector3.zero;

            SetAbility(creatures[0].cData, teamAbility[1]);
            _powerupIcon.Add(teamAbility[1]);
            
            goSlots[0].SetActive(false);
            goSlots[2].SetActive(false);
        } else if (creatures.Count == 2)
        {
            _creatureCoins.Add(meshCoinCreatures[0]);
            _creatureCoins.Add(meshCoinCreatures[1]);
            
            affinities[0].sprite = Configure.DataToSprite(creatures[0].cData.type);
            levels[0].text = creatures[0].level.ToString();
            affinities[1].sprite = Configure.DataToSprite(creatures[1].cData.type);
            levels[1].text = creatures[1].level.ToString();
            levels[0].transform.localScale = Vector3.zero;
            levels[1].transform.localScale = Vector3.zero;
            affinities[0].transform.localScale = Vector3.zero;
            affinities[1].transform.localScale = Vector3.zero;
            
            SetAbility(creatures[0].cData, teamAbility[0]);
            SetAbility(creatures[1].cData, teamAbility[1]);
            _powerupIcon.Add(teamAbility[0]);
            _powerupIcon.Add(teamAbility[1]);
            
            // Two creatures use slots 0 and 1, moved to local x = -150 and x = 150 at y = -50, and
            // slot 2 is hidden.
            goSlots[0].transform.localPosition = new Vector3(-150f, -50f, 0f);
            goSlots[1].transform.localPosition = new Vector3(150f, -50f, 0f);
            goSlots[2].SetActive(false);
        }
        else
        {
            affinities[0].sprite = Configure.DataToSprite(creatures[0].cData.type);
            levels[0].text = creatures[0].level.ToString();
            affinities[1].sprite = Configure.DataToSprite(creatures[1].cData.type);
            levels[1].text = creatures[1].level.ToString();
            affinities[2].sprite = Configure.DataToSprite(creatures[2].cData.type);
            levels[2].text = creatures[2].level.ToString();
            
            levels[0].transform.localScale = Vector3.zero;
            levels[1].transform.localScale = Vector3.zero;
            levels[2].transform.localScale = Vector3.zero;
            affinities[0].transform.localScale = Vector3.zero;
            affinities[1].transform.localScale = Vector3.zero;
            affinities[2].transform.localScale = Vector3.zero;

            SetAbility(creatures[0].cData, teamAbility[0]);
            SetAbility(creatures[1].cData, teamAbility[1]);
            SetAbility(creatures[2].cData, teamAbility[2]);

            _creatureCoins.Add(meshCoinCreatures[0]);
            _creatureCoins.Add(meshCoinCreatures[1]);
            _creatureCoins.Add(meshCoinCreatures[2]);
        }
    }

    /// <summary>
    /// Each stage waits 0.6 s and then runs only if that many creatures exist. It copies the coin
    /// prefab's second-material texture onto the slot coin and tilts the coin -30° in 0.1 s. It
    /// then spins the coin 1290° in 0.5 s, a net 1260° or three and a half turns. After a 0.5 s
    /// delay the badges scale to one over 0.3 s, so they appear as the spin ends.
    /// </summary>
    IEnumerator RunPlay()
    {
        yield return new WaitForSeconds(0.6f);
        if (_userCreatures.Count > 0)
        {
            MeshRenderer mCoin = Resources.Load<MeshRenderer>(_userCreatures[0].cData.coin);
            _creatureCoins[0].materials[1].mainTexture = mCoin.sharedMaterials[1].mainTexture;
            AudioManager.Instance.IntroCoinFlipAudio();
            LeanTween.rotateAroundLocal(_creatureCoins[0].gameObject, Vector3.forward, -30f, .1f).setOnComplete(() =>
            {
                LeanTween.rotateAroundLocal(_creatureCoins[0].gameObject, Vector3.forward, 1290f, 0.5f).setEaseOutQuad();
                // With a single creature its badges sit in slot 1, so index 1 is chosen instead of
                // 0.
                LeanTween.scale(levels[_userCreatures.Count == 1 ? 1 : 0].gameObject, Vector3.one, 0.3f).setEaseOutBack().setDelay(0.5f);
                LeanTween.scale(affinities[_userCreatures.Count == 1 ? 1 : 0].gameObject, Vector3.one, 0.3f).setEaseOutBack().setDelay(0.5f);
                _powerupIcon[0].Grow(1.0f, 0.3f, Ease.OutBack, 0.5f);
            });            
        }

        yield return new WaitForSeconds(0.6f);
        // Count > 1 covers both the two-creature and three-creature layouts, and both place the
        // second creature's badges at index 1.
        if (_userCreatures.Count > 1)
        {
            MeshRenderer mCoin = Resources.Load<MeshRenderer>(_userCreatures[1].cData.coin);
            _creatureCoins[1].materials[1].mainTexture = mCoin.sharedMaterials[1].mainTexture;
            AudioManager.Instance.IntroCoinFlipAudio();
            LeanTween.rotateAroundLocal(_creatureCoins[1].gameObject, Vector3.forward, -30f, .1f).setOnComplete(() =>
            {
                LeanTween.rotateAroundLocal(_creatureCoins[1].gameObject, Vector3.forward, 1290f, 0.5f).setEaseOutQuad();
                LeanTween.scale(levels[1].gameObject, Vector3.one, 0.3f).setEaseOutBack().setDelay(0.5f);
                LeanTween.scale(affinities[1].gameObject, Vector3.one, 0.3f).setEaseOutBack().setDelay(0.5f);
                _powerupIcon[1].Grow(1.0f, 0.3f, Ease.OutBack, 0.5f);
            });            
        }        
        
        yield return new WaitForSeconds(0.6f);
        if (_userCreatures.Count > 2)
        {
            MeshRenderer mCoin = Resources.Load<MeshRenderer>(_userCreatures[2].cData.coin);
            _creatureCoins[2].materials[1].mainTexture = mCoin.sharedMaterials[1].mainTexture;
            AudioManager.Instance.IntroCoinFlipAudio();
            LeanTween.rotateAroundLocal(_creatureCoins[2].gameObject, Vector3.forward, -30f, .1f).setOnComplete(() =>
            {
                LeanTween.rotateAroundLocal(_creatureCoins[2].gameObject, Vector3.forward, 1290f, 0.5f).setEaseOutQuad();
                LeanTween.scale(levels[2].gameObject, Vector3.one, 0.3f).setEaseOutBack().setDelay(0.5f);
                LeanTween.scale(affinities[2].gameObject, Vector3.one, 0.3f).setEaseOutBack().setDelay(0.5f);
                _powerupIcon[2].Grow(1.0f, 0.3f, Ease.OutBack, 0.5f);
            });
        }
    }
}
