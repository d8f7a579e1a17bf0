/*
 * Animates a TextMeshPro label in the mode chosen by effect: no change, an endless fade between
 * alphaMin and alphaMax, or a teletype reveal that shows one more character every speed seconds.
 * Enabling starts the loop. CompleteTeletype ends the reveal at its next step with all text shown,
 * and ReStartTeletype replaces the running loop with a fresh pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

public class TextEffect : MonoBehaviour
{
    public float speed = 0.05F;
    public float reStartDelay = 1.0F;
    public float alphaMax = 1.0F;
    public float alphaMin = 0.5F;
    public EffectType effect = EffectType.BLINK;
    public bool repeatTeletype = false;

    private TextMeshProUGUI _text;
    private bool teletypeComplete = false;

    public bool TeleTypeComplete
    {
        get { return teletypeComplete; }
    }

    public int visibleCount = 0;

    void OnEnable()
    {
        // Cleared so that a re-enabled object replays the reveal instead of showing everything at
        // once.
        teletypeComplete = false;
        StartCoroutine("RunStart");
    }

    IEnumerator RunStart()
    {
        _text = gameObject.GetComponent<TextMeshProUGUI>() ?? gameObject.AddComponent<TextMeshProUGUI>();
        // Read once, so later text changes are not picked up until the coroutine restarts.
        int totalCharacterCount = _text.text.Length;

        int counter = 0;

        _text.alpha = alphaMin;
        visibleCount = counter % (totalCharacterCount + 1);
        switch (effect)
        {
            case EffectType.NONE: yield break;

            case EffectType.BLINK:
                
                while (true) 
                {
                    _text.DOFade(alphaMax, reStartDelay).OnComplete(() => {
                        _text.DOFade(alphaMin, reStartDelay);
                    });

                    // Waits for both fades plus 0.1 s; a reStartDelay of 1 gives one 2.1 s cycle.
                    yield return new WaitForSeconds(reStartDelay * 2 + 0.1f);
                }

            case EffectType.TELETYPE:
                _text.alpha = alphaMax;
                while (true)
                {
                    if (_text.text.Length == 0 || teletypeComplete)
                    {
                        // show every character again so nothing stays hidden afterwards
                        _text.maxVisibleCharacters = totalCharacterCount;  
                        break;
                    }
                    
                    // Counts from 0 up to the text length and then wraps to 0. With 5 characters,
                    // a counter of 6 gives 0, which hides the text again in repeat mode.
                    visibleCount = counter % (totalCharacterCount + 1);
                    _text.maxVisibleCharacters = visibleCount;

                    if (visibleCount >= totalCharacterCount)
                    {
                        if (!repeatTeletype)
                        {
                            teletypeComplete = true;
                            break;
                        }
                        else
                        {
                            teletypeComplete = false;
                            // After this pause the counter reaches length + 1, so the next pass
                            // starts again from no visible characters.
                            yield return new WaitForSeconds(reStartDelay);
                        }
                    }
                    
                    counter += 1;
                    yield return new WaitForSeconds(speed);
                }
                break;

            default:
                yield break;
        }
    }

    public void CompleteTeletype()
    {
        teletypeComplete = true;
    }

    public void ReStartTeletype(int characterCount)
    {
        teletypeComplete = false;
        _text.textInfo.characterCount = characterCount;  // need to set this first, otherwise we won't be able to see all the text ...
        // _text is only set in RunStart, so this needs a prior enable. Stopping first keeps two
        // loops from both writing maxVisibleCharacters.
        StopAllCoroutines();
        StartCoroutine("RunStart");
    }
}
