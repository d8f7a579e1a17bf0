/*
 * Fills a result-screen team row with up to three creatures, centring a single one or spreading
 * two apart. SetCreatures sets affinity sprites and levels right away and records which icon
 * Images map to which creature. The icons themselves are loaded later by a coroutine started from
 * Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIResultTeamSlot : MonoBehaviour
{
    public TextMeshProUGUI userName;     
    public Image[] creatureIcons;   
    public Image[] affinities;
    public TextMeshProUGUI[] levels;
    public GameObject[] goSlots;

    /// <summary>
    /// Icon Images in creature order, so index 0 is the first creature's icon even when that icon
    /// sits in the middle slot.
    /// </summary>
    List<UnityEngine.UI.Image> _creatureCoins = new List<UnityEngine.UI.Image>();
    private List<UserCreature> _userCreatures;

    void Start()
    {
        StartCoroutine(RunPlay());
    }

    public void SetCreatures(List<UserCreature> creatures)
    {        
        // A single creature uses the middle slot (index 1) and hides the outer ones. Two creatures
        // use slots 0 and 1, moved to x = -150 and 150. Any other count takes the last branch,
        // which reads the first three entries.
        if (creatures.Count == 1)
        {
            affinities[1].sprite = Configure.DataToSprite(creatures[0].cData.type);
            levels[1].text = creatures[0].level.ToString();
            _creatureCoins.Add(creatureIcons[1]);
            goSlots[0].SetActive(false);
            goSlots[2].SetActive(false);
        }
        else if (creatures.Count == 2)
        {
            affinities[0].sprite = Configure.DataToSprite(creatures[0].cData.type);
            levels[0].text = creatures[0].level.ToString();
            affinities[1].sprite = Configure.DataToSprite(creatures[1].cData.type);
            levels[1].text = creatures[1].level.ToString();

            goSlots[0].transform.localPosition = new Vector3(-150, 0, 0);
            goSlots[1].transform.localPosition = new Vector3(150, 0, 0);
            goSlots[2].SetActive(false);
            _creatureCoins.Add(creatureIcons[0]);
            _creatureCoins.Add(creatureIcons[1]);
        }
        else
        {
            affinities[0].sprite = Configure.DataToSprite(creatures[0].cData.type);
            levels[0].text = creatures[0].level.ToString();
            affinities[1].sprite = Configure.DataToSprite(creatures[1].cData.type);
            levels[1].text = creatures[1].level.ToString();
            affinities[2].sprite = Configure.DataToSprite(creatures[2].cData.type);
            levels[2].text = creatures[2].level.ToString();
            _creatureCoins.Add(creatureIcons[0]);
            _creatureCoins.Add(creatureIcons[1]);
            _creatureCoins.Add(creatureIcons[2]);
        }

        _userCreatures = creatures;
    }
    
    IEnumerator RunPlay()
    {
        // Yielding before loading lets SetCreatures, when called in the same frame the object is
        // created, store the list first; RunPlay needs _userCreatures to be set by this point.
        yield return new WaitForSeconds(0.0f);

        if (_userCreatures.Count > 0)
        {
            // Each icon path loads a prefab SpriteRenderer, and its sprite is copied into the
            // matching coin Image.
            var spriteRenderer = Resources.Load<SpriteRenderer>(_userCreatures[0].cData.icon);
            _creatureCoins[0].sprite = spriteRenderer.sprite;
        }
        if (_userCreatures.Count > 1)
        {
            var spriteRenderer = Resources.Load<SpriteRenderer>(_userCreatures[1].cData.icon);
            _creatureCoins[1].sprite = spriteRenderer.sprite;
        }
        if (_userCreatures.Count > 2)
        {
            var spriteRenderer = Resources.Load<SpriteRenderer>(_userCreatures[2].cData.icon);
            _creatureCoins[2].sprite = spriteRenderer.sprite;
        }
    }
}
