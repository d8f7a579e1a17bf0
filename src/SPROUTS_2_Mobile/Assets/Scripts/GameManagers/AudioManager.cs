/*
 * Plays the game's sound through two AudioSources: one for overlapping one-shot effects and one
 * for looping background music. Music on/off and SFX on/off are integer flags kept in PlayerPrefs;
 * effects are skipped when SFX is 0. Music changes go through fade coroutines that share
 * keepFadingIn and keepFadingOut, so starting a new fade stops the one already running. Many
 * gameplay effect methods throttle themselves with a public playing flag that is set on play and
 * cleared by a coroutine after a short delay, so a burst of calls inside that window produces one
 * sound.
 */
using System.Collections;
using UnityEngine;

public class AudioManager : Singleton<AudioManager>
{
  /// <summary>
  /// Both sources are filled from the object's AudioSource components in OnInit, which replaces any
  /// value assigned in the Inspector.
  /// </summary>
  public AudioSource efxSource;
  public AudioSource musicSource;

  [Header("Music")] 
  public AudioClip bgm_lobby;
  public AudioClip bgm_pvp;
  public AudioClip bgm_pve;
  public AudioClip bgm_gacha;
  
  [Header("In Match Actions")] 
  public AudioClip sfx_swap;
  public AudioClip sfx_swapBack;
  public AudioClip sfx_gemExplode;
  public AudioClip sfx_bomb;
  public AudioClip sfx_bombExplode;
  public AudioClip sfx_sweep;
  public AudioClip sfx_sweepExplode;
  public AudioClip sfx_rainbow;
  public AudioClip sfx_rainbowExplode;
  public AudioClip sfx_drop;
  public AudioClip sfx_hpBreak;
  public AudioClip sfx_chargeCollect;
  public AudioClip sfx_stoneExplode;
  public AudioClip sfx_junkExplode;
  public AudioClip sfx_noMatches;
  public AudioClip sfx_sweepMergeExplode;
  public AudioClip sfx_bombMergeExplode;
  public AudioClip sfx_rainbowMergeExplode;
  public AudioClip sfx_zapSending;
  public AudioClip sfx_zapIncoming;
  public AudioClip sfx_abilityUsed;
  public AudioClip sfx_abilityIncoming;
  public AudioClip sfx_charged;
    
  [Header("In Match UI")]
  public AudioClip sfx_UIPopupWin;
  public AudioClip sfx_UIPopupLose;
  public AudioClip sfx_coinFlip;
  public AudioClip sfx_defenseTileFlyIn;
  public AudioClip sfx_gemFlyIn;
  public AudioClip vo_ready;
  public AudioClip vo_go;
  public AudioClip sfx_star1;
  public AudioClip sfx_star2;
  public AudioClip sfx_star3;
  public AudioClip sfx_lowHealthAlert;
  public AudioClip sfx_opponentCreatureDefeated;
  public AudioClip sfx_playerCreatureDefeated;
  public AudioClip sfx_oBoardSlideOut;
  public AudioClip sfx_oBoardSlideIn;
  public AudioClip sfx_socialSent;
  public AudioClip sfx_starTrophy;
    
  [Header("Default UI")]
  public AudioClip sfx_buttonClick;
  public AudioClip sfx_popUpOpen;
  public AudioClip sfx_error;
    
  [Header("Main UI")]
  public AudioClip sfx_starFill;
  public AudioClip sfx_winFill;
  public AudioClip sfx_starFilled;
  public AudioClip sfx_winFilled;
  public AudioClip sfx_chestTapped;
  public AudioClip sfx_pveMapOpen;
  public AudioClip sfx_questComplete;
  public AudioClip sfx_achievementEarned;
  public AudioClip sfx_rankUp;
  public AudioClip sfx_playerLevelUp;
  public AudioClip sfx_battleStart;

  [Header("Creature View UI")]
  public AudioClip sfx_creatureUpgraded;
  public AudioClip sfx_creatureSwap;

  [Header("Gacha UI")]
  public AudioClip sfx_chestOpening;
  public AudioClip sfx_gachaCoinFlip;
  public AudioClip sfx_chestResult;

  [Header("Store UI")]
  public AudioClip sfx_purchaseSoft;
  public AudioClip sfx_purchaseHard;
  
  /// <summary>
  /// Throttle flags: each is true while its effect is inside its cooldown window, and calls made
  /// during that window are dropped, not queued.
  /// </summary>
  [Header("Checks")]
  public bool playingGemExplode = false;
  public bool playingBomb = false;
  public bool playingBombExplode = false;
  public bool playingSweep = false;
  public bool playingSweepExplode = false;
  public bool playingRainbow = false;
  public bool playingRainbowExplode = false;
  public bool playingDrop = false;
  public bool playingHpBreak = false;
  public bool playingStoneExplode = false;
  public bool playingJunkExplode = false;
  public bool playingChargeCollection = false;
  public bool playingZapSend = false;
  public bool playingSweepMergeExplode = false;
  public bool playingBombMergeExplode = false;
  public bool playingRainbowMergeExplode = false;
  public bool playingLowHealthAlert = false;
  public bool playingHPAppearing = false;
  
  /// <summary>
  /// Stored as int to match PlayerPrefs; any value above 0 means on and 0 means off.
  /// </summary>
  private int _musicOn;
  private int _sfxOn;

  public int MusicOn
  {
    get => _musicOn;
    set
    {
      _musicOn = value;
      PlayerPrefs.SetInt("SPROUTS_MUSIC_ON", _musicOn);

      // Turning music on fades in the current clip by 0.1 every 0.1 s up to volume 1, about ten
      // steps or one second. Turning it off fades out at the same rate and then stops the source.
      if (_musicOn > 0 && !musicSource.isPlaying)
      {
        StartCoroutine(MusicFadeIn(musicSource.clip, 0.1f, 1f));
      }
      else if(_musicOn == 0 && musicSource.isPlaying)
        StartCoroutine(MusicFadeOut(0.1f));
    }
  }

  public int SFxOn
  {
    get => _sfxOn;
    set
    {
      _sfxOn = value;
      // The new value is only persisted here; sounds already playing continue, and PlaySingleSound
      // checks the flag on each later call.
      PlayerPrefs.SetInt("SPROUTS_SFX_ON", _sfxOn);
    }
  }

  protected override void OnInit()
  {
    base.OnInit();
    
    // Relies on component order: the first AudioSource on the object is used for effects and the
    // second for music. With fewer than two sources the index throws.
    efxSource = Instance.GetComponents<AudioSource>()[0];
    musicSource = Instance.GetComponents<AudioSource>()[1];
    
    // The default of 1 leaves both music and effects on when nothing has been saved yet.
    _musicOn = PlayerPrefs.GetInt("SPROUTS_MUSIC_ON", 1);
    _sfxOn = PlayerPrefs.GetInt("SPROUTS_SFX_ON", 1);
  }

  public void PlaySingleSound(AudioClip clip)
  {
    // PlayOneShot lets effects overlap on the single effects source without cutting each other
    // off.
    if (_sfxOn > 0)
    {
      efxSource.PlayOneShot(clip);
    }
  }

  public void PlayBackgroundMusic(AudioClip clip, float speed = 0.05f, float volume = 1f)
  {
    // With music off the clip is only stored, so switching MusicOn back on later plays the track
    // of the most recent screen.
    if (_musicOn == 0)
    {
      musicSource.clip = clip;
      return;
    }
    
    if (!musicSource.isPlaying)
    {
      musicSource.loop = true;
      StartCoroutine(MusicFadeIn(clip, speed, volume));
    }
    else
    {
      // Clips are compared by name, so asking for the track that is already playing does nothing
      // instead of restarting it.
      if (musicSource.clip.name != clip.name)
      {
        StartCoroutine(SwitchMusic(clip, speed, volume));
      }
    }
  }

  IEnumerator SwitchMusic(AudioClip clip, float speed, float maxVolume)
  {
    // The fade-out runs alongside this coroutine; it is started, not waited on.
    StartCoroutine(MusicFadeOut(speed));

    // The wait equals one full fade time: with the defaults speed 0.05 and volume 1 it is (1 /
    // 0.05) × 0.1 = 2 s. MusicFadeIn then clears keepFadingOut, which ends the fade-out, resets
    // the volume to 0 and swaps the clip.
    yield return new WaitForSeconds((maxVolume/ speed) *0.1f);
    StartCoroutine(MusicFadeIn(clip, speed, maxVolume));
  }

  /// <summary>
  /// Shared cancel flags: each fade sets its own flag and clears the other, so starting one makes
  /// the other's loop exit at its next step.
  /// </summary>
  bool keepFadingIn = false;
  bool keepFadingOut = false;
  IEnumerator MusicFadeIn(AudioClip clip, float speed, float maxVolume)
  {
    keepFadingIn = true;
    keepFadingOut = false;
    
    // Volume drops to 0 before the new clip starts, so every fade-in begins silent even if the
    // previous track was loud.
    musicSource.volume = 0;
    musicSource.clip = clip;
    float audioVolume = musicSource.volume;
    musicSource.Play();
    // Volume rises by speed every 0.1 s and the last step may pass maxVolume. Example: speed 0.05
    // with maxVolume 1 takes 20 steps, about 2 s.
    while (musicSource.volume < maxVolume && keepFadingIn)
    {
      audioVolume += speed;
      musicSource.volume = audioVolume;
      yield return new WaitForSeconds(0.1f);
    }
  }
  
  IEnumerator MusicFadeOut(float speed)
  {
    keepFadingIn = false;
    keepFadingOut = true;
    
    float audioVolume = musicSource.volume;
    // The loop stops once the volume is below one step, so it never goes negative. From volume 1
    // at speed 0.1 it ends near 0 after about ten steps.
    while (musicSource.volume >= speed && keepFadingOut)
    {
      audioVolume -= speed;
      musicSource.volume = audioVolume;
      yield return new WaitForSeconds(0.1f);
    }

    // The source is stopped only when music is switched off; during a track switch it keeps
    // playing so the fade-in can reuse it.
    if (MusicOn < 1)
    {
      musicSource.Stop();
    }
  }

  public void SwapBackAudio()
  {
    PlaySingleSound(sfx_swapBack);
  }

  public void SwapAudio()
  {
    PlaySingleSound(sfx_swap);
  }
  
  public void GemExplodeAudio()
  {
    // Every throttled effect follows this pattern: set the flag, play, then start a reset
    // coroutine. The flag is set even when SFX is off, so the cooldown still runs.
    if (!playingGemExplode)
    {
      playingGemExplode = true;
      PlaySingleSound(sfx_gemExplode);
      StartCoroutine(ResetGemExplodeAudio());
    }
  }
  /// <summary>
  /// Cooldown in seconds shared by the reset coroutines; a few of them divide it by 3, giving 0.1
  /// s.
  /// </summary>
  float delay = 0.3f;
  IEnumerator ResetGemExplodeAudio()
  {
    yield return new WaitForSeconds(delay);
    playingGemExplode = false;
  }

  public void BombAudio()
  {
    if (!playingBomb)
    {
      playingBomb = true;
      PlaySingleSound(sfx_bomb);
      StartCoroutine(ResetBombAudio());
    }
  }

  IEnumerator ResetBombAudio()
  {
    yield return new WaitForSeconds(delay);
    playingBomb = false;
  }

  public void BombExplodeAudio()
  {
    if (!playingBombExplode)
    {
      playingBombExplode = true;
      PlaySingleSound(sfx_bombExplode);
      StartCoroutine(ResetBombExplodeAudio());
    }
  }

  IEnumerator ResetBombExplodeAudio()
  {
    yield return new WaitForSeconds(delay);
    playingBombExplode = false;
  }

  public void SweepAudio()
  {
    if (!playingSweep)
    {
      playingSweep = true;
      PlaySingleSound(sfx_sweep);
      StartCoroutine(ResetSweepAudio());
    }
  }

  IEnumerator ResetSweepAudio()
  {
    yield return new WaitForSeconds(delay);
    playingSweep = false;
  }

  public void SweepExplodeAudio()
  {
    if (!playingSweepExplode)
    {
      playingSweepExplode = true;
      PlaySingleSound(sfx_sweepExplode);
      StartCoroutine(ResetSweepExplodeAudio());
    }
  }

  IEnumerator ResetSweepExplodeAudio()
  {
    yield return new WaitForSeconds(delay);
    playingSweepExplode = false;
  }

  public void RainbowAudio()
  {
    if (!playingRainbow)
    {
      playingRainbow = true;
      PlaySingleSound(sfx_rainbow);
      StartCoroutine(ResetRainbowAudio());
    }
  }

  IEnumerator ResetRainbowAudio()
  {
    yield return new WaitForSeconds(delay);
    playingRainbow = false;
  }

  public void RainbowExplodeAudio()
  {
    if (!playingRainbowExplode)
    {
      playingRainbowExplode = true;
      PlaySingleSound(sfx_rainbowExplode);
      StartCoroutine(ResetRainbowExplodeAudio());
    }
  }

  IEnumerator ResetRainbowExplodeAudio()
  {
    yield return new WaitForSeconds(delay);
    playingRainbowExplode = false;
  }

  public void DropAudio()
  {
    if (!playingDrop)
    {
      playingDrop = true;
      PlaySingleSound(sfx_drop);
     StartCoroutine(ResetDropAudio());
    }
  }

  IEnumerator ResetDropAudio()
  {
    yield return new WaitForSeconds(delay);
    playingDrop = false;
  }

  public void HpBreakAudio()
  {
    if (!playingHpBreak)
    {
      playingHpBreak = true;
      PlaySingleSound(sfx_hpBreak);
     StartCoroutine(ResetHpBreakAudio());
    }
  }

  IEnumerator ResetHpBreakAudio()
  {
    yield return new WaitForSeconds(delay);
    playingHpBreak = false;
  }

  public void StoneExplodeAudio()
  {
    if (!playingStoneExplode)
    {
      playingStoneExplode = true;
      PlaySingleSound(sfx_stoneExplode);
      StartCoroutine(ResetStoneExplodeAudio());
    }
  }

  IEnumerator ResetStoneExplodeAudio()
  {
    yield return new WaitForSeconds(delay);
    playingStoneExplode = false;
  }

  public void JunkExplodeAudio()
  {
    if (!playingJunkExplode)
    {
      playingJunkExplode= true;
      PlaySingleSound(sfx_junkExplode);
      StartCoroutine(ResetJunkExplodeAudio());
    }
  }

  IEnumerator ResetJunkExplodeAudio()
  {
    yield return new WaitForSeconds(delay);
    playingJunkExplode = false;
  }

  public void SweepMergeExplodeAudio()
  {
    if (!playingSweepMergeExplode)
    {
      playingSweepMergeExplode = true;
      PlaySingleSound(sfx_sweepMergeExplode);
      StartCoroutine(ResetSweepMergeExplodeAudio());
    }
  }

  IEnumerator ResetSweepMergeExplodeAudio()
  {
    yield return new WaitForSeconds(delay);
    playingSweepMergeExplode = false;
  }

  public void BombMergeExplodeAudio()
  {
    if (!playingBombMergeExplode)
    {
      playingBombMergeExplode = true;
      PlaySingleSound(sfx_bombMergeExplode);
      StartCoroutine(ResetPlayingBombMergeExplodeAudio());
    }
  }

  IEnumerator ResetPlayingBombMergeExplodeAudio()
  {
    yield return new WaitForSeconds(delay);
    playingBombMergeExplode = false;
  }

  public void RainbowMergeExplodeAudio()
  {
    if (!playingRainbowMergeExplode)
    {
      playingRainbowMergeExplode = true;
      PlaySingleSound(sfx_rainbowMergeExplode);
      StartCoroutine(ResetRainbowMergeExplodeAudio());
    }
  }

  IEnumerator ResetRainbowMergeExplodeAudio()
  {
    yield return new WaitForSeconds(delay);
    playingRainbowMergeExplode = false;
  }

  /// <summary>
  /// No throttle flag here, so every call plays the clip.
  /// </summary>
  public void NoMatchesAudio()
  {
    PlaySingleSound(sfx_noMatches);
  }
  
  public void LowHealthAlertAudio()
  {
    if (!playingLowHealthAlert)
    {
      playingLowHealthAlert = true;
      PlaySingleSound(sfx_lowHealthAlert);
      StartCoroutine(ResetLowHealthAlertAudio());
    }
  }

  IEnumerator ResetLowHealthAlertAudio()
  {
    yield return new WaitForSeconds(delay);
    playingLowHealthAlert = false;
  }

  public void PowerUpAbilityActivatedAudio()
  {
    PlaySingleSound(sfx_abilityUsed);
  }

  public void PowerUpAbilityIncomingAudio()
  {
    PlaySingleSound(sfx_abilityIncoming);
  }

  public void AbilityChargedAudio()
  {
    PlaySingleSound(sfx_charged);
  }

  public void ChargeCollectAudio()
  {
    if(!playingChargeCollection)
    {
      playingChargeCollection = true;
      PlaySingleSound(sfx_chargeCollect);
      StartCoroutine(ResetChargeCollectAudio());
    }
  }

  IEnumerator ResetChargeCollectAudio()
  {
    // A third of the shared delay, 0.1 s, so repeated charge pickups can sound three times as
    // often as the explosion effects.
    yield return new WaitForSeconds(delay/3f);
    playingChargeCollection = false;
  }

  public void ZapSendAudio()
  {
    if (!playingZapSend)
    {
      playingZapSend = true;
      PlaySingleSound(sfx_zapSending);
      StartCoroutine(ResetZapSendAudio());
    }
  }

  IEnumerator ResetZapSendAudio()
  {
    // Same 0.1 s window as charge collection, shorter than the explosion cooldowns.
    yield return new WaitForSeconds(delay/3f);
    playingZapSend = false;
  }
  
  public void ZapReceivedAudio()
  {
    PlaySingleSound(sfx_zapIncoming);
  }
  
  public void PlayerCreatureDefeatAudio()
  {
    PlaySingleSound(sfx_playerCreatureDefeated);
  }

  public void OppCreatureDefeatAudio()
  {
    PlaySingleSound(sfx_opponentCreatureDefeated);
  }

  /// <summary>
  /// Plays the defense tile fly-in clip, throttled at 0.1 s like charge collection.
  /// </summary>
  public void HPAppearingAudio()
  {
    if (!playingHPAppearing)
    {
      playingHPAppearing = true;
      PlaySingleSound(sfx_defenseTileFlyIn);
      StartCoroutine(ResetHPAppearingAudio());
    }
  }
  
  IEnumerator ResetHPAppearingAudio()
  {
    yield return new WaitForSeconds(delay/3f);
    playingHPAppearing = false;
  }

  public void GemFlyInAudio()
  {
    PlaySingleSound(sfx_gemFlyIn);
  }

  public void VOReadyAudio()
  {
    PlaySingleSound(vo_ready);
  }

  public void VOGoAudio()
  {
    PlaySingleSound(vo_go);
  }

  public void SendChatEmoteAudio()
  {
    PlaySingleSound(sfx_socialSent);
  }
  
  /// <summary>
  /// Only indices 0 to 2 map to a star sound; any other value plays nothing.
  /// </summary>
  public void CollectStarAudio(int i)
  {
    switch (i)
    {
      case 0:
        PlaySingleSound(sfx_star1);
        break;
      case 1:
        PlaySingleSound(sfx_star2);
        break;
      case 2:
        PlaySingleSound(sfx_star3);
        break;
    }
  }

  public void OpenChestAudio()
  {
    PlaySingleSound(sfx_chestOpening);
  }

  public void ShowTrophyAudio()
  {
    PlaySingleSound(sfx_starTrophy);
  }

  public void IntroCoinFlipAudio()
  {
    PlaySingleSound(sfx_coinFlip);
  }
  
  public void ButtonClickAudio()
  {
    PlaySingleSound(sfx_buttonClick);
  }

  public void PopupOpenAudio()
  {
    PlaySingleSound(sfx_popUpOpen);
  }
  
  public void PopupWinAudio()
  {
    PlaySingleSound(sfx_UIPopupWin);
  }
  
  public void PopupLoseAudio()
  {
    PlaySingleSound(sfx_UIPopupLose);
  }
  
  /// <summary>
  /// Plays the same clips as CollectStarAudio, exposed as separate methods that take no parameter.
  /// </summary>
  public void Star1Audio()
  {
    PlaySingleSound(sfx_star1);
  }
  
  public void Star2Audio()
  {
    PlaySingleSound(sfx_star2);
  }
  
  public void Star3Audio()
  {
    PlaySingleSound(sfx_star3);
  }
}
