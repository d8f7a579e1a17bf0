/*
 * Holds one player's battle state: the creature roster, score, moves left and the attack tile
 * layout of the active creature. Reload must run first; it seeds the layout, sums it into
 * CurrentAttackBlock, makes creature 0 active and sets 30 moves. SetNextAttackLayouts then cycles
 * the active creature round-robin through _currentAttackIndex. KillCreature marks one creature
 * killed and jumps to the following slot without changing that index, so CurrentCreatureIndex does
 * not follow it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SproutCharacter
{
	public const int AI_CHAR_ID = 999;
	public const int INVALID_INDEX = 99;
	
	public string userId;
	public string userName;
	public int charId;
	public int medal;
	public List<UserCreature> userCreatures = new List<UserCreature>();



	/* 캐릭터 정보 */
	// 캐릭터가 갖고 있는 총 공격 타일 개수
	public int CurrentAttackBlock;
	// 캐릭터 이동 횟수
	public int CurrentMoves;
	// 플레이 스코어
	public int CurrentScore;
	// 캐릭터에서의 진영 번호 (0, 1, 2)
	public int CurrentCreatureSlot;
    // 잔존 공격 타일 개수
    public List<int> currentAttackLayouts;

    // 전투 (현재 적, 이번 턴 총 입힐 수 있는 대미지)
    public int TotalDamages;
	private UserCreature _currentCreature = null;
	private int _currentAttackIndex;


	public SproutCharacter() { }
    
    /// <summary>
    /// Wraps the ever-growing attack counter onto the roster, e.g. counter 4 with 3 creatures gives
    /// 1; returns -1 when the roster is empty.
    /// </summary>
    public int CurrentCreatureIndex
    {
        get
        {
            if (userCreatures.Count == 0) {
                return -1;
            }

            return _currentAttackIndex % userCreatures.Count;
        }
    }

    /// <summary>
    /// These getters return empty or 0 until Reload or a switch has picked an active creature.
    /// </summary>
    public string CurrentCreatureModel
    {
        get
        {
            if (_currentCreature != null) {
                 return _currentCreature.cData.model;
            }

            return string.Empty;
        }
    }

    public string CurrentCreatureName
    {
        get
        {
            if (_currentCreature != null) {
                return _currentCreature.cData.Title;
            }

            return string.Empty;
        }
    }

    public int CurrentAttack
    {
        get
        {
            if (_currentCreature != null) {
                return _currentCreature.cData.attack;
            }

            return 0;
        }
    }

    public bool HasColor(string strColor)
    {
        for (int i = 0; i < userCreatures.Count; i++) {
            if (userCreatures[i].cData.type.Equals(strColor)) {
                return true;
            }
        }

        return false;
    }

    public bool HasType(string strType)
    {
        for (int i = 0; i < userCreatures.Count; i++) {
            if (userCreatures[i].cData.archetype.Equals(strType)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only for exactly three creatures with distinct archetypes; e.g. A, B, A stops at the
    /// third and returns false.
    /// </summary>
    public bool IsAllDifferentType()
    {
        if (userCreatures.Count != 3) {
            return false;
        }

        var exist = new List<string>();
        for (int i = 0; i < userCreatures.Count; i++) {
            var type = userCreatures[i].cData.archetype;
            if (exist.Contains(type)) {
                return false;
            }

            exist.Add(type);
        }

        return true;
    }

	public void AddPoint(int nDamage)
	{
		// 현재 점수를 갱신시켜 줌.
		CurrentScore += nDamage;
		// Score never drops below zero: at 5, AddPoint(-8) leaves 0.
		if (CurrentScore < 0) {
			CurrentScore = 0;
		}
	}
    
    /// <summary>
    /// Returns the killed index, not the next one, or -1 when creatureIndex is outside the roster;
    /// the loop serves only as that range check.
    /// </summary>
    public int KillCreature(int creatureIndex)
    {
        int nextSlot = -1;
        for (int i = 0; i < userCreatures.Count; i++) {
            if (i == creatureIndex) {
                userCreatures[i].killed = true;
                nextSlot = i;
                break;
            }
        }

        if(nextSlot == -1)
        {
            return nextSlot;
        }

        // 다음 멤버가 남아있다면
        if (nextSlot + 1 < userCreatures.Count)
        {
            _currentCreature = userCreatures[nextSlot + 1];
            // 다음 캐릭터를 보여줌.
			CurrentCreatureSlot = nextSlot + 1;    

            // 공격 알 데이터 변경시키기
            HPData data = HPData.Get(_currentCreature.cData.attack_layout);
            // If the next creature has no layout data, the previous layout remains.
            if(data != null){
                currentAttackLayouts = new List<int>(data.layouts);                 
            }
        }
        else
        {
			// 마지막 3번 슬롯을 타게팅to.
            CurrentCreatureSlot = 3;                    
        }           

        // When no creature follows, e.g. killing index 2 of 3, the active creature stays unchanged
        // and the slot becomes 3, past the usual 0..2 range.
        return nextSlot;
    }

    /// <summary>
    /// Needs a non-empty roster, since the counter is taken modulo the count; the layout is copied,
    /// so consuming tiles leaves the HPData list untouched.
    /// </summary>
    public void SetNextAttackLayouts()
    {
        _currentAttackIndex += 1;
        _currentCreature = userCreatures[_currentAttackIndex % userCreatures.Count];

        HPData data = HPData.Get(_currentCreature.cData.attack_layout);
        if (data != null)
        {
            currentAttackLayouts = new List<int>(data.layouts);
        }            
    }

    public void Reload()
    {
        for (int i = 0; i < userCreatures.Count; i++)
        {
            HPData data = HPData.Get(userCreatures[i].cData.attack_layout);
            // Only the first creature whose layout data exists sets the layout, and only if none
            // is set yet; later matches are ignored.
            if (data != null && currentAttackLayouts == null) {
                currentAttackLayouts = new List<int>(data.layouts);
            }
        }



        // PVP가 아닌 스토리 PVE일 때는 stage csv에서 타일설정값 가져오기 (C)
        if (!PlayManager.IsSeeSawPlay)
        {
            // Outside seesaw play, the stage's layer data replaces whatever the creatures
            // provided.
            currentAttackLayouts = Singleton<LevelLoader>.Instance.objLayerData;
        }       


        if (currentAttackLayouts != null)
        {         
            for (int i = 0; i < currentAttackLayouts.Count; i++)
            {
                // CurrentAttackBlock is not reset here, so each Reload adds the full tile count
                // onto the previous total.
                CurrentAttackBlock += currentAttackLayouts[i];
            }
        }       


        // 배치시킬 첫 멤버
        if (userCreatures.Count > 0) {
            _currentCreature = userCreatures[0];
        }
        else {
            _currentCreature = null;
        }

        // 우선 첫번째 0번 슬롯을 보여줌.

        /* 이번 턴 모습 보여주기 */
        CurrentCreatureSlot = 0;
        CurrentMoves = 30;
    }
}
