/*
 * Holds one player's profile in memory and mirrors it to local storage: currencies, experience,
 * hearts, creatures and team, chest slots, trophy quest slots, medals, and PvP and PvE progress.
 * Most mutators change a field and then call a matching Save method, which writes through
 * PlayerPrefs or SecurityPlayerPrefs. LoadFromFile rebuilds the state from those same keys, fills
 * defaults for missing entries, and ends with ReloadPVE and ReloadPvP. Actions that need the
 * server, such as unlocking or opening chests, swapping or equipping creatures and charging
 * hearts, go through ApiSender callbacks, where errno 0 means success and -1 shows a connection
 * warning. The trophy quest indexers assume LoadFromFile has already filled the two slots.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Fields are public, so a change made directly to one of them is not persisted until some Save
/// method runs.
/// </summary>
public class User {
	public string AccountSN;
    public string UserName;
	public long AccountID;
	public long LastLoginDate;

    public long UserId;
    public int PvpWinCnt;
    public int PvpLossCnt;
    public int PvpTier;
    public string PvpTierName;

    public int ChestSlotCnt;
    public int TrophyCnt1;
    public int TrophyCnt2;
    public long TrophyQuestStarttime1;
    public long TrophyQuestStarttime2;

    public int QrCompleted;
    public int FtueCompleted;
    public int FtueChestCnt;
    public long RegDate;
	public string Status;

	public int consecutiveWin;
	public int consecutiveLoss;
	public int failSameStageCnt;

    public int CurrentLv;
    public int CurrentExp;
    public int CurrentGold;
    public int CurrentGem;

    /// <summary>
    /// Kept between 0 and 5 by the methods below: ConsumeHeart refuses at 0, while RestoreHeart and
    /// ChargeHeart cap at 5. LoadFromFile defaults it to 5.
    /// </summary>
    public int Heart;
    /// <summary>
    /// A UTC time. ChargeHeart grants one heart for each whole 1500 seconds since this moment. It
    /// is stored with ToString and read back with DateTime.Parse.
    /// </summary>
    public System.DateTime LastHeartChargeTime;
	/// <summary>
	/// Log of heart changes: ConsumeHeart appends '-', and ChargeHeart appends '+' for each heart
	/// gained. RestoreHeart pops the last entry, whichever sign it has. It is stored as a plain
	/// string and rebuilt one char at a time on load.
	/// </summary>
	public List<char> HeartUseSeq = new List<char>();

    /// <summary>
    /// Creature ids. Only AddTeam and RemoveTeam update this list, so swaps and EquipCreature
    /// change teamCreatures without touching it.
    /// </summary>
    public List<int> useCreatures = new List<int>();
    /// <summary>
    /// Entries come from hasCreatures via Find, so they are the same objects, and level or count
    /// edits made through either list show in both.
    /// </summary>
    public List<UserCreature> teamCreatures = new List<UserCreature>();
    /// <summary>
    /// One entry per creature name after LoadFromFile. A creature counts as unlocked when its count
    /// is above 0 or its level is above 1.
    /// </summary>
    public List<UserCreature> hasCreatures = new List<UserCreature>();

    public int BuyPackageNo;
    public int AdViewCount;
    public System.DateTime AdViewAvailableTime;
    public double DailySpinCoolTime = 600d;
    public bool DailySpinOn;

    public int PvEStageNo;
    /// <summary>
    /// Number of stages already turned into star chests. CurrentStar is PvEStageNo minus this, and
    /// OpenPvEStarChest advances it in steps of 10.
    /// </summary>
    public int PvEStageRewardNo;
    public int PvERewardCnt;
    public int openGachaGem;
    public int openGachaGold;

    /// <summary>
    /// Fixed four slots, matching MAX_CHEST_SLOTS. A null entry is an empty slot, and the slot
    /// index is the number sent to the server.
    /// </summary>
    public UserChest[] HasChestList = new UserChest[4];

    /// <summary>
    /// AddMedal clamps this at 0, but the CurrentMedal setter writes it unchecked. The accumulated
    /// score is never clamped.
    /// </summary>
    int _medalScore;
    int _accumulatedMedalScore;

    public const int MAX_CHEST_SLOTS = 4;
    /// <summary>
    /// Trophies needed to fill one quest slot. AddTrophy stops adding at this value, and
    /// GetQuestTrophyComplete looks for exact equality with it.
    /// </summary>
    public const int MAX_TROPHY_COLLECT = 6;
    /// <summary>
    /// Loops index hasTrophyQuests[0..1] directly, so the list must hold at least two slots.
    /// LoadFromFile always adds exactly two.
    /// </summary>
    public const int MAX_TROPHY_QUEST_SLOTS = 2;
    /// <summary>
    /// Minutes passed to AddMinutes, so 1440 gives a 24-hour cooldown per trophy quest slot.
    /// </summary>
    public const int COOLDOWN_QUEST_WIN = 1440;

    /// <summary>
    /// Order matters: OpenTrophyQuest removes index 0 and appends the reset slot at the end.
    /// </summary>
    public List<TrophyQuestSlot> hasTrophyQuests = new List<TrophyQuestSlot>();
    /// <summary>
    /// Pool drawn without replacement: GetRandomOpenGachaCreature removes each pick.
    /// </summary>
    public List<GachaCreature> openGachaCreatures = new List<GachaCreature>();
    public bool hasChangedPvP;
    public bool hasChangedPvEChapter;

    private string _pvp_bracket = string.Empty;
    /// <summary>
    /// Results queued by AddUnCommitedPvP, saved as JSON under SPROUTS_PVP_RESULTS and restored by
    /// LoadFromFile.
    /// </summary>
    public PvPResults UnCommitedPvPResults = new PvPResults();

    public string AccountNumber
    {
        get 
        {
            // For example, AccountID 42 with AccountSN "xy" gives "a42nxy".
            return string.Format("a{0}n{1}", AccountID, AccountSN);
        }
    }
    public bool IsBTester
    {
        get 
        {
            return false;
        }
    }

    public string HeartSeqStr
    {
        get 
        {
            // Append(char[]) adds each char, so a log of '-', '-', '+' becomes "--+". ChargeHeart
            // sends this string to the server.
            StringBuilder sb = new StringBuilder();
            sb.Append(HeartUseSeq.ToArray());
            return sb.ToString();
        }
    }

    /// <summary>
    /// Only the raw experience total changes here. CurrentLv is left as is, and both are saved
    /// together by SaveExp.
    /// </summary>
    public void AddExp(int getExp) {
        CurrentExp += getExp;
        SaveExp();
    }
    /// <summary>
    /// AddGold and AddGem accept any sign and do no bounds check before saving.
    /// </summary>
    public void AddGold(int getGold) {
        CurrentGold += getGold;
        SaveCurrency();
	}
	public void AddGem(int getGem)
	{
		CurrentGem += getGem;
		SaveCurrency();
	}

	/// <summary>
	/// Each AddChest overload builds a UserChest and hands it to AddChest(UserChest). The result is
	/// the slot used, or MAX_CHEST_SLOTS (4) when every slot is full.
	/// </summary>
	public int AddChest() {
        ChestData randomChest = ChestData.GetRandom();
        UserChest userChest = new UserChest(randomChest.name);
        return AddChest(userChest);
    }
    public int AddChest(string name) {
        UserChest userChest = new UserChest(name);
        return AddChest(userChest);
    }
    public int AddChest(string name, int tierBonus) {
        UserChest userChest = new UserChest(name,tierBonus);
        return AddChest(userChest);
    }

	/// <summary>
	/// SavePvE also runs ReloadPVE, so moving to a new chapter can set hasChangedPvEChapter.
	/// </summary>
	public void IncrementPvEStage() {
		PvEStageNo++;
		SavePvE();
	}

	/// <summary>
	/// Adds one trophy to the first slot whose cooldown has passed and that holds fewer than 6. For
	/// example, if slot 0 holds 6 and slot 1 is available with 2, slot 1 goes to 3. When no slot
	/// qualifies, nothing changes, but the slots are still saved and ReloadGacha still fires.
	/// </summary>
	public void AddTrophy() {
        for (int i = 0; i < MAX_TROPHY_QUEST_SLOTS; i++)
        {
            Debug.LogFormat("TrophySlot[{0}].trophies = {1}", i , hasTrophyQuests[i].trophies);
            if ((hasTrophyQuests[i].availableTime < DateTime.UtcNow) && (hasTrophyQuests[i].trophies < 6))
            {
                hasTrophyQuests[i].trophies++;
                break;
            }
        }
		SaveTrophyQuests();
		UnityEventManager.TriggerEvent("ReloadGacha");
    }

    /// <summary>
    /// PvPResult is filled field by field without new, which the language allows only for a struct.
    /// Unlike the heart times, logTime uses local time rather than UTC.
    /// </summary>
    public void AddUnCommitedPvP(bool bWin, int getExp, int getDiamond, int getStars, int getMedal) 
    {
        PvPResult result;
        result.win = bWin;
        result.getExp = getExp;
        result.getDiamond = getDiamond;
        result.getStar = getStars;
        result.getMedal = getMedal;
        result.logTime = DateTime.Now;

        UnCommitedPvPResults.List.Add (result);
        SavePvPResults ();
    }

    /// <summary>
    /// Undoes one log entry. With an empty log it does nothing. Otherwise it adds a heart capped at
    /// 5 and pops the last entry; for example, Heart 5 with log "-" stays at 5 and the log becomes
    /// empty.
    /// </summary>
    public void RestoreHeart() 
	{
        if (HeartUseSeq.Count == 0)
            return;
        
        Heart ++ ;
        Heart = Math.Min (Heart, 5);

        HeartUseSeq.RemoveAt (HeartUseSeq.Count-1);

        SaveHeart ();

    }

    /// <summary>
    /// Returns false and changes nothing at 0 hearts. Otherwise it spends one heart, logs '-' and
    /// saves.
    /// </summary>
    public bool ConsumeHeart()
    {
        if (Heart <= 0)
            return false;

        Heart--;
        HeartUseSeq.Add ('-');

        SaveHeart ();

        return true;
    }

    /// <summary>
    /// Stops UpdateHeart from starting another charge while a server request is outstanding. Only
    /// the ChargeHeart callback clears it.
    /// </summary>
    private bool _chargingHeart = false;

    /// <summary>
    /// Grants one heart for each whole 1500 seconds elapsed, capped at 5. For example, Heart 2
    /// after 3200 seconds gives 3200/1500 = 2 extra, so Heart becomes 4 and two '+' are logged.
    /// Because the timer then resets to now, the leftover 200 seconds are dropped.
    /// </summary>
    private void ChargeHeart()
    {
        _chargingHeart = true;
        double timeForChargeSec;

        DateTime now = DateTime.UtcNow;
        TimeSpan getSecTime = now.Subtract (LastHeartChargeTime);
        timeForChargeSec = getSecTime.TotalSeconds;

        // Keeping the old value means one '+' is logged per heart actually gained after the cap.
        // For example, Heart 4 after 4000 seconds logs a single '+', not two.
        int cnta = Heart;
        Heart = System.Math.Min (Heart + (int)(timeForChargeSec / 1500d), 5);
        for( int i = 0; i < ( Heart-cnta ); i++ )
            HeartUseSeq.Add ('+');
        
        LastHeartChargeTime = System.DateTime.UtcNow;
        SaveHeart();

        // The server receives the new count and the full log. The flag is cleared in the callback
        // whatever errno it returns.
        Singleton<ApiSender>.Instance.P_USER_CHARGE_HEART( Heart, HeartSeqStr, delegate(JSONObject recv) {
            _chargingHeart = false;
        });


    }

    /// <summary>
    /// Each call starts a charge only when Heart is below 5, more than 1500 seconds have passed
    /// (exactly 1500 does not count) and no charge request is pending.
    /// </summary>
    public void UpdateHeart()
    {
        if ((Heart < 5) && (DateTime.UtcNow.Subtract(LastHeartChargeTime).TotalSeconds > 1500d) && !_chargingHeart)
        {
            _chargingHeart = true;

            ChargeHeart();
        }
    }

    public void ReloadChestSlots()
    {
        for (int i = 0; i < HasChestList.Length; i++)
        {
            if (HasChestList[i] != null)
            {
                HasChestList[i].ReloadData();
            }
        }

    }

    /// <summary>
    /// Unlocks the slot locally without a server request and without saving. An empty slot is
    /// ignored.
    /// </summary>
    public void UnlockChestFTUE(int nSlotIndex)
    {
        if (HasChestList[nSlotIndex] != null)
        {
            HasChestList[nSlotIndex].UnLock();
        }
    }
    
    /// <summary>
    /// The local unlock waits for the server. On errno 0 the slot is unlocked and persisted, and
    /// ReloadGacha fires even when the slot is empty. On -1 a warning is shown. Any other errno
    /// does nothing.
    /// </summary>
    public void UnlockChest(int nSlotIndex)
    {
        Singleton<ApiSender>.Instance.P_USER_UNLOCK_CHEST(nSlotIndex, delegate(JSONObject recv) {
            if((int)recv["errno"].n == 0){
                if (HasChestList[nSlotIndex] != null)
                {
                    HasChestList[nSlotIndex].UnLock();
                    SaveChest(nSlotIndex, HasChestList[nSlotIndex]);
                }
            UnityEventManager.TriggerEvent("ReloadGacha");
            }
            else if((int)recv["errno"].n == -1){
                WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_CHEST");
            }
        });
    }

	/// <summary>
	/// Local only: the end state of the unlock is not saved here.
	/// </summary>
	public void UnlockEndChest(int nSlotIndex)
	{
		if (HasChestList[nSlotIndex] != null)
		{
			HasChestList[nSlotIndex].UnlockEnd();
		}
	}

    /// <summary>
    /// No balance check: the total can go negative, so callers must check funds before spending.
    /// </summary>
    public void UseGold(int useGold) {
        CurrentGold -= useGold;
        SaveCurrency();
    }
    public void UseGem(int useGem) {
        CurrentGem -= useGem;
        SaveCurrency();
    }

    public void ResetGold() {
        CurrentGold = 0;
        SaveCurrency();
    }

    /// <summary>
    /// Clears the lists in memory only. Stored creature entries and the saved team string stay
    /// until something saves again.
    /// </summary>
    public void RemoveCreatures() 
    {
        teamCreatures.Clear();
        hasCreatures.Clear();
        useCreatures.Clear();
    }

    /// <summary>
    /// Maps the id to a CreatureData, then finds the owned creature by that name. An unknown id
    /// returns silently. hasCreatures must already be filled, which is why LoadFromFile loads
    /// creatures before the team.
    /// </summary>
    public void AddTeam(int creatureId) {
        CreatureData cData = CreatureData.Get(creatureId);
        if (cData == null)
            return;
        UserCreature teamCreatureInfo = hasCreatures.Find(item => (item.name.Equals(cData.name)));
        teamCreatures.Add(teamCreatureInfo);
        useCreatures.Add(creatureId);
    }

        /// <summary>
        /// Uses the same name lookup as AddTeam. List.Remove drops only the first matching
        /// occurrence from each list.
        /// </summary>
        public void RemoveTeam(int creatureId) {
            CreatureData cData = CreatureData.Get(creatureId);
        if (cData == null)
            return;

        UserCreature teamCreatureInfo = hasCreatures.Find(item => (item.name.Equals(cData.name)));
        teamCreatures.Remove(teamCreatureInfo);
        useCreatures.Remove(creatureId);
    }

    public UserCreature GetTeam(string creatureName) {
        return teamCreatures.Find(item => (item.name.Equals(creatureName)));
    }

    /// <summary>
    /// Returns the live list, not a copy, so any edit by the caller changes the team directly.
    /// </summary>
    public List<UserCreature> GetTeams() {
        return teamCreatures;
    }

    public List<string> GetPVECreatures()
    {
        return CreatureUnlockData.GetAvailableCreatures(PvEStageNo);
    }

    /// <summary>
    /// Merges into an existing entry by adding to its count. Otherwise it creates a level-1 entry
    /// at the end of the list. Either way the creature is saved.
    /// </summary>
    public void AddCreature(string creatureName, int nCount) {
        UserCreature newUserCreature = hasCreatures.Find(item => (item.name.Equals(creatureName)));
        if (newUserCreature == null) {
            newUserCreature = new UserCreature(creatureName, nCount,1);
            hasCreatures.Add(newUserCreature);
        }
        else {
            newUserCreature.count += nCount;
        }
        SaveCreature(newUserCreature);
    }

    /// <summary>
    /// Always creates a new entry without checking for an existing one. A creature already in
    /// hasCreatures therefore gets a second entry, and Find by name returns whichever comes first.
    /// Owned entries (count above 0) go to the front, others to the end.
    /// </summary>
    public void AddCreature(string creatureName, int nCount, int nLevel) {
        UserCreature newUserCreature = new UserCreature(creatureName, nCount,nLevel);
        if (nCount > 0) {
            hasCreatures.Insert(0,newUserCreature);
        }
        else {
            hasCreatures.Add(newUserCreature);
        }
        SaveCreature(newUserCreature);
    }

    /// <summary>
    /// No floor check, so count can drop below zero when nCount is larger than the current count.
    /// </summary>
    public void UseCreature(UserCreature uCreature, int nCount) {
        uCreature.count -= nCount;
        SaveCreature(uCreature);
    }

    public UserCreature GetCreature(string creatureName) {
        return hasCreatures.Find(item => (item.name.Equals(creatureName)));
    }

    /// <summary>
    /// Walks forward from the named creature, wrapping around, to the next unlocked one. For
    /// example, with [A count 1, B count 0 level 1, C count 2], asking for A skips B and returns C.
    /// If A is the only unlocked creature, the walk wraps back to A and returns A.
    /// </summary>
    public UserCreature GetNextCreature(string creatureName) {

        for (int i = 0; i < hasCreatures.Count; i++) {
            if (hasCreatures[i].cData.name.Equals(creatureName)) {
                int index = (i + 1);
                int sumIndex = 0;
                // sumIndex bounds the walk to one full lap. When every creature is locked the loop
                // breaks, the check below fails and the search moves on.
                while ((hasCreatures[index%hasCreatures.Count].count == 0) && (hasCreatures[index%hasCreatures.Count].level == 1)) {
                    index++;
                    sumIndex++;
                    if (sumIndex == hasCreatures.Count) {
                        break;
                    }
                }
                if ((hasCreatures[index % hasCreatures.Count].count > 0) || (hasCreatures[index % hasCreatures.Count].level > 1))
                {
                    return hasCreatures[index % hasCreatures.Count];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the same unlocked rule as GetNextCreature, keeping list order.
    /// </summary>
    public List<UserCreature> GetUnlockedCreatures() {
        List<UserCreature> results = new List<UserCreature>();
        for (int i = 0; i < hasCreatures.Count; i++ )
        {
            if ((hasCreatures[i].count > 0) || (hasCreatures[i].level > 1))
            {
                results.Add(hasCreatures[i]);
            }
        }
        return results;
    }

    public int GetUnlockedCreatureCnt()
    {
        int results = 0;

        for (int i = 0; i < hasCreatures.Count; i++ )
        {
            if ((hasCreatures[i].count > 0) || (hasCreatures[i].level > 1))
            {
                results++;
            }

        }

        return results;
    }

    /// <summary>
    /// Matches on cData.id rather than on the name used by the other lookups.
    /// </summary>
    public UserCreature GetCreature(int creatureLevelId) 
    {
        return hasCreatures.Find(item => (item.cData.id.Equals(creatureLevelId)));
    }

        public UserCreature GetTeamCreature(int creatureLevelId) {
        return teamCreatures.Find(item => (item.cData.id.Equals(creatureLevelId)));
    }

    /// <summary>
    /// Returns false if the target is not owned or is already on the team; the target's new flag is
    /// cleared even in the second case. The team slot is replaced before the server answers.
    /// SaveTeam runs only on errno 0, and the local swap is not undone on failure. The return value
    /// reports that the request was sent, not that the server accepted it.
    /// </summary>
    public bool SwapCreature(string fromCreatureName, string toCreatureName) {
        
        UserCreature toCreature = hasCreatures.Find(item => (item.name.Equals(toCreatureName)));
        UserCreature fromCreature = new UserCreature();

        if (toCreature == null)
        {
            return false;
        }
        toCreature.SetNew (false);

        if (teamCreatures.Find(item => (item.name.Equals(toCreatureName))) != null)
        {
            return false;
        }

        for (int i = 0; i < teamCreatures.Count; i++) {
            if (teamCreatures[i].name.Equals(fromCreatureName)) {
                fromCreature = teamCreatures[i];
                teamCreatures[i] = toCreature;
                break;
            }
        }

        Singleton<ApiSender>.Instance.P_USER_SWAP_CREATURE(fromCreature.cData.id, toCreature.cData.id, delegate(JSONObject recv) {
            if((int)recv["errno"].n == 0){
                SaveTeam ();
            }
        });

        return true;
    }

    /// <summary>
    /// Swaps the two team positions. For example, [A, B, C] swapping A and C gives [C, B, A]. A
    /// name not on the team leaves its index at 0, so slot 0 takes part in the swap. Saving waits
    /// for errno 0.
    /// </summary>
    public void SwapCreatureInTeams(string fromCreatureName, string toCreatureName) {
        int fromCreatureIndex = 0;
        int toCreatureIndex = 0;
        for (int i = 0; i < teamCreatures.Count; i++) {
            if (teamCreatures[i].name.Equals(fromCreatureName)) {
                fromCreatureIndex = i;
            }
            else if (teamCreatures[i].name.Equals(toCreatureName)) {
                toCreatureIndex = i;
            }
        }

        UserCreature toCreature = teamCreatures[toCreatureIndex];
        UserCreature fromCreature = teamCreatures[fromCreatureIndex];

        teamCreatures[toCreatureIndex] = teamCreatures[fromCreatureIndex];
        teamCreatures[fromCreatureIndex] = toCreature;


        Singleton<ApiSender>.Instance.P_USER_SWAP_CREATURE(fromCreature.cData.id, toCreature.cData.id, delegate(JSONObject recv) {
            if((int)recv["errno"].n == 0){
                SaveTeam ();
            }
        });
    }

    /// <summary>
    /// creatureName must be in hasCreatures, because the result is dereferenced without a null
    /// check. The creature is appended with no check on team size or duplicates.
    /// </summary>
    public void EquipCreature(string creatureName) {
        UserCreature uCreature = hasCreatures.Find(item => (item.name.Equals(creatureName)));

        uCreature.SetNew (false);
        teamCreatures.Add(uCreature);

        Singleton<ApiSender>.Instance.P_USER_EQUIP_CREATURE(uCreature.cData.id, delegate(JSONObject recv) {
            if((int)recv["errno"].n == 0){
                SaveTeam ();
            }
        });
    }
   
    /// <summary>
    /// Team members are the same objects as in hasCreatures, so they are set twice and saved twice
    /// with the same values.
    /// </summary>
    public void ResetCreatures() 
    {
        foreach (UserCreature uCreature in hasCreatures) {
            uCreature.level = 1;
            uCreature.count = 1;
            SaveCreature(uCreature);
        }
        foreach (UserCreature uCreature in teamCreatures)
        {
            uCreature.level = 1;
            uCreature.count = 1;
            SaveCreature(uCreature);
        }
    }

    /// <summary>
    /// For example, PvEStageNo 27 with PvEStageRewardNo 20 gives 7 stars.
    /// </summary>
    public int CurrentStar {
        get {
            return PvEStageNo - PvEStageRewardNo;
        }
    }

	/// <summary>
	/// True from stage 20 onward.
	/// </summary>
	public bool IsUnlockedDuel
	{
		get 
		{
			if (this.PvEStageNo >= 20)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Reads the stage from AccountManager.CurrentUser, not from this instance. Past stage 20 it
	/// returns true without reading the stored flag.
	/// </summary>
	public bool CompletedFTUEUnlockDuel
	{
		get 
		{
			if (AccountManager.CurrentUser.PvEStageNo > 20)
				return true;
			return SecurityPlayerPrefs.GetInt(
				string.Format("SPROUTS_FTUE_LOBBY_STAGE_{0}", 20),
				0) != 0;
		}
	}

	/// <summary>
	/// These FTUE flags read SecurityPlayerPrefs and count as done when the stored value is
	/// nonzero. A missing key counts as not done.
	/// </summary>
	public bool CompletedFTUEGacha
	{
		get {
			return SecurityPlayerPrefs.GetInt(
				"SPROUTS_FTUE_LOBBY_GACHA",
				0) != 0;
		}
	}

	public bool CompletedFTUEUpgade
	{
		get {
			return SecurityPlayerPrefs.GetInt(
				"SPROUTS_FTUE_LOBBY_UPGRADE",
				0) != 0;
		}
	}

	public bool CompletedFTUEArena
	{
		get {
			return SecurityPlayerPrefs.GetInt(
				"SPROUTS_FTUE_LOBBY_ARENA",
			0) != 0;
		}
	}

	/// <summary>
	/// Stored as 1 or 0 under a fixed key, so the value survives reloads and is not part of
	/// LoadFromFile.
	/// </summary>
	public bool QualifyRoundPlayed
	{
		get {
			return SecurityPlayerPrefs.GetInt(
				"SPROUTS_QUALIFIER_START",
				0) != 0;
		}
		set {
			SecurityPlayerPrefs.SetInt(
				"SPROUTS_QUALIFIER_START",
				value ? 1 : 0);
		}
	}

	public bool QualifyRoundCompleted
	{
		get {
			return SecurityPlayerPrefs.GetInt(
					"SPROUTS_QR_COMPLETE_POPUP",
					0) != 0;
		}
		set {
			SecurityPlayerPrefs.SetInt(
					"SPROUTS_QR_COMPLETE_POPUP",
					value ? 1 : 0);
		}
	}

    /// <summary>
    /// Returns the first slot that is off cooldown and not yet full, or null when none is.
    /// </summary>
    public TrophyQuestSlot GetQuestTrophyAvaiable()
    {
        for (int i = 0; i < MAX_TROPHY_QUEST_SLOTS; i++)
        {
            if ((hasTrophyQuests[i].availableTime < DateTime.UtcNow) && (hasTrophyQuests[i].trophies < MAX_TROPHY_COLLECT))
            {
                return hasTrophyQuests[i];
            }
        }
        return null;
    }

    public TrophyQuestSlot GetQuestTrophyComplete()
    {
        // 리스트가 비어 있다면 (dev에서 값을 못받으면)
        if (hasTrophyQuests.Count == 0)
            return null;

        // Returns the first slot with exactly MAX_TROPHY_COLLECT trophies. Slot 0 wins when both
        // are full.
        for (int i = 0; i < MAX_TROPHY_QUEST_SLOTS; i++)
        {
            if (hasTrophyQuests[i].trophies == MAX_TROPHY_COLLECT)
            {
                return hasTrophyQuests[i];
            }
        }
        return null;
    }

    /// <summary>
    /// When both slots are still cooling down, returns the earlier time; for example, slot 0 ready
    /// in 3 h and slot 1 in 10 h gives slot 0's time. When either slot is already available,
    /// returns now.
    /// </summary>
    public DateTime NextQuestTrophyDate
    {
        get
        {
              if (hasTrophyQuests[0].availableTime > DateTime.UtcNow && hasTrophyQuests[1].availableTime > DateTime.UtcNow)
            {
                if (hasTrophyQuests[0].availableTime > hasTrophyQuests[1].availableTime)
                {
                    return hasTrophyQuests[1].availableTime;
                }
                else
                {
                    return hasTrophyQuests[0].availableTime;
                }
            }
            else
            {
                return DateTime.UtcNow;
            }
        }
    }

    /// <summary>
    /// True while some slot has started unlocking but has not yet become available.
    /// </summary>
    public bool HasCurrentUnlocking
    {
        get 
        {
            for (int i = 0; i < HasChestList.Length; i++ ) 
            {
                if ( HasChestList[i] != null  && HasChestList[i].unlocking && !HasChestList[i].available ) 
                { 
                    return true; 
                }
            }
            return false;
        }
    }

    public int hasChestCount()
    {
        int nChestCnt = 0;
        for (int i = 0; i < HasChestList.Length; i++) 
        {
            if( HasChestList[i] != null )
            {
                nChestCnt ++;
            }
        }
        return nChestCnt;
    }

    /// <summary>
    /// Fills the first empty slot, persists it and returns its index; for example, slots [X, null,
    /// Y, null] put the chest in slot 1 and return 1. When every slot is full it returns 4, which
    /// is not a valid index, so callers must compare the result against MAX_CHEST_SLOTS.
    /// </summary>
    public int AddChest(UserChest chest)
    {
        if (hasChestCount() >= MAX_CHEST_SLOTS)
            return MAX_CHEST_SLOTS;

        for (int i = 0; i < MAX_CHEST_SLOTS; i++) { // 입력시 슬롯이 비어있는지 확인하고 채워 넣음 
            if (HasChestList[i] == null)
            {
                HasChestList[i] = chest;

                // Local store
                SaveChest(i, chest);

                return i;
            }
        }
        return MAX_CHEST_SLOTS;

    }

    public bool IsChestSlotAvailable()
    {
		if (hasChestCount() >= MAX_CHEST_SLOTS)
			return false;

		return true;
    }

    public int ChestCount()
    {
        return hasChestCount();
    }

    /// <summary>
    /// Returns a Copy, so edits by the caller do not touch the stored slot. An index of 4 or more
    /// throws IndexOutOfRangeException.
    /// </summary>
    public UserChest GetChest(int nSlotIndex) 
    {
        if (nSlotIndex < 0)
            return null;

        if (HasChestList [nSlotIndex] == null)
            return null;

        return HasChestList [nSlotIndex].Copy ();
    }

    /// <summary>
    /// Empties the slot, then rewrites all four slots rather than just this one.
    /// </summary>
    public void UseChest(int nSlotIndex)
    {
        if (nSlotIndex < 0)
            return;

        if (HasChestList [nSlotIndex] == null)
            return;

        HasChestList[nSlotIndex] = null;
        SaveChests();
    }

    /// <summary>
    /// Unlike ResetChests, this also persists the empty slots.
    /// </summary>
    public void ClearChests()
    {
        for (int i = 0; i < MAX_CHEST_SLOTS; i++ )
        {
            HasChestList[i] = null;
        }
        SaveChests();
    }

    /// <summary>
    /// Both sides add the same 1440 minutes, so the test is simply whether slot 1 is already
    /// available. If it is, the completed slot cools down until now plus 24 h; otherwise it waits
    /// until slot 1's time plus 24 h, keeping the slots a day apart. For example, if slot 1 opens
    /// in 5 h, the completed slot opens in 29 h.
    /// </summary>
    public void OpenTrophyQuest(ChestData cData) {
        TrophyQuestSlot qSlot = GetQuestTrophyComplete();
        if (qSlot != null) {

			if (hasTrophyQuests[1].availableTime.AddMinutes(COOLDOWN_QUEST_WIN) < DateTime.UtcNow.AddMinutes(COOLDOWN_QUEST_WIN))
			{
				qSlot.availableTime = DateTime.UtcNow.AddMinutes(COOLDOWN_QUEST_WIN);
			}
			else
			{
				qSlot.availableTime = hasTrophyQuests[1].availableTime.AddMinutes(COOLDOWN_QUEST_WIN);
			}
			qSlot.trophies = 0;
            // When the completed slot is at index 0, these two calls rotate it to the end of the
            // list.
            hasTrophyQuests.RemoveAt(0);
            hasTrophyQuests.Add(qSlot);
        }
        SaveTrophyQuests();

    }

    public GachaCreature GetRandomOpenGachaCreature() {
        int totalCnt = openGachaCreatures.Count;
        if (totalCnt == 0)
            return null;
        // The random value is reduced modulo the pool size; for example, 57 with 5 creatures picks
        // index 2.
        int selectIndex = UnityRandom.Range(0, 100) % totalCnt;
        GachaCreature results = openGachaCreatures[selectIndex];
        openGachaCreatures.RemoveAt(selectIndex);

        Debug.LogFormat("GACHA CREATURE [{0}] of [{1}]", selectIndex, totalCnt - 1);

        return results;
    }

    // 특정 슬롯에 대한 개봉요청 
    public void OpenSlotChest(string chestName, int slotNumber, int costDiamond, OnChestOpend callback)
    {
        // Waits for the server. On success it empties the slot (UseChest saves), shows the gacha
        // stage, completes the chest quest, reloads the quest UI if present and calls
        // callback(true). On -1 it warns and calls callback(false). Any other errno calls no
        // callback.
        Singleton<ApiSender>.Instance.P_USER_GACHA_OPEN_IN_SLOT(slotNumber, costDiamond, delegate(JSONObject recv) {
            if((int)recv["errno"].n == 0){

                UseChest(slotNumber);
                GachaStage.Show(chestName);
                Singleton<QuestManager>.Instance.Complete((int)StatusCode.QUEST_TYPE_RETRIEVE_CHEST);
                if (SceneSingleton<UIQuests>.Instance != null) 
                {
			        SceneSingleton<UIQuests>.Instance.Reload();
                }

                // Call Back
                callback(true);


            }
            else if((int)recv["errno"].n == -1){
                WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_CHEST");

                // Call Back
                callback(false);
            }

        });
    }
        // 트로피 개봉요청 
    public void OpenTrophyChest(string chestName , OnChestOpend callback)
    {
        // Same flow as OpenSlotChest, but no chest slot is cleared; the trophy slot rotation is
        // left to OpenTrophyQuest.
        Singleton<ApiSender>.Instance.P_USER_GACHA_OPEN_TROPHY( delegate(JSONObject recv) {
            if((int)recv["errno"].n == 0){
                GachaStage.Show(chestName);
                Singleton<QuestManager>.Instance.Complete((int)StatusCode.QUEST_TYPE_RETRIEVE_CHEST);
                if (SceneSingleton<UIQuests>.Instance != null) 
                {
                    SceneSingleton<UIQuests>.Instance.Reload();
                }

                // Call Back
                callback(true);
            }
            else if((int)recv["errno"].n == -1){
                WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_CHEST");

                // Call Back
                callback(false);
            }
        });
    }
        // 별 종류 개봉요청 
    public void OpenPvEStarChest(string chestName, OnChestOpend callback)
    {
        // Requests the next 10-stage reward and advances the local counter only on success. For
        // example, with stage 34 and reward 20, it asks for 30, and CurrentStar drops from 14 to
        // 4.
        Singleton<ApiSender>.Instance.P_USER_GACHA_OPEN_PVE(PvEStageRewardNo + 10 , delegate(JSONObject recv) {
            if((int)recv["errno"].n == 0){
                PvEStageRewardNo += 10;
                SavePvE();

                SceneSingleton<UICollectStar>.Instance.Reload();
                GachaStage.Show(chestName);
                Singleton<QuestManager>.Instance.Complete((int)StatusCode.QUEST_TYPE_RETRIEVE_CHEST);
                if (SceneSingleton<UIQuests>.Instance != null) 
                {
                    SceneSingleton<UIQuests>.Instance.Reload();
                }
                // Call Back
                callback(true);

            }
            else if((int)recv["errno"].n == -1){
                WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_CHEST");

                // Call Back
                callback(false);
            }
        });
    }

    /// <summary>
    /// The setter writes the raw value with no clamp and no save.
    /// </summary>
    public int CurrentMedal
    {
        get
        {
            return _medalScore;
        }
        set
        {
             _medalScore = value;
        }
    }

    public int AccumulatedMedal
    {
        get
        {
            return _accumulatedMedalScore;
        }
        set
        {
            _accumulatedMedalScore = value;
        }
    }

    /// <summary>
    /// The current score clamps at 0 while the accumulated one does not. For example, 30 current
    /// and 100 accumulated, plus -50, gives 0 and 50. Both are saved.
    /// </summary>
    public void AddMedal(int addMedal)
    {
        _medalScore += addMedal;
        if( _medalScore < 0 )
        {
            _medalScore = 0;
        }

        _accumulatedMedalScore += addMedal;
        SaveMedal();
    }

    

	/// <summary>
	/// During the qualify round it uses practice data and resets the stored previous tier to 0.
	/// Otherwise it sets hasChangedPvP when the stored previous id differs from the current tier's
	/// id. This branch never writes the new id back and never resets the flag to false.
	/// </summary>
	public void ReloadPvP()
	{
		if (QualifyRound.IsAvailable)
		{
			PvPData.Current = PvPData.Get ("pvp_practice");
			UnityEngine.PlayerPrefs.SetInt (string.Format ("SPROUTS_PREVIOUS_PVP_TIER_ID"), 0);
			this.hasChangedPvP = false;
        } 
        else 
        {
			PvPData data = PvPData.Get (PvpTierName);
			int nPrevTier = UnityEngine.PlayerPrefs.GetInt (string.Format ("SPROUTS_PREVIOUS_PVP_TIER_ID"), 0);

            if (nPrevTier != data.id)
            {
				this.hasChangedPvP = true;
			}
			PvPData.Current = data;
		}
	}

	public void ReloadPVE()
	{
		// The current map is the next stage to play; for example, PvEStageNo 0 selects the map for
		// stage 1.
		PvEMapData.SetCurrent (this.PvEStageNo + 1);
		this.hasChangedPvEChapter = false;
		UnityEngine.Debug.Log ("PvE MAP DATA "+PvEMapData.Current);
		// The first time a map id above 1 is reached, this sets the chapter-changed flag and
		// stores a marker so later calls do not raise it again.
		if (PvEMapData.Current != null && PvEMapData.Current.id > 1)
		{
			int nIsEntered = SecurityPlayerPrefs.GetInt (
				string.Format ("SPROUTS_PVE_PROGRESS_{0}", PvEMapData.Current.id),
				0);
			if (nIsEntered == 0)
			{
				this.hasChangedPvEChapter = true;
				SecurityPlayerPrefs.SetInt (
					string.Format ("SPROUTS_PVE_PROGRESS_{0}", PvEMapData.Current.id),
					1);
			}
		}
	}

    /// <summary>
    /// Appends to the creature, team and trophy lists without clearing them, so it expects a fresh
    /// instance. Creatures must be loaded before the team, and the PvE stage and tier name before
    /// the two Reload calls at the end.
    /// </summary>
    public void LoadFromFile() {
        		long.TryParse(SecurityPlayerPrefs.GetString("SPROUTS_USER_ID", "0"), out this.UserId);
               
        this.UserName = SecurityPlayerPrefs.GetString("SPROUTS_USER_NAME", "YOU");
        
        List<string> creatureNames = CreatureData.GetAllNames();
        
        foreach( string creatureName in creatureNames )
        {
            // Each creature is keyed by its name in plain PlayerPrefs. A missing entry becomes a
            // level-1, count-1 creature, which is stored immediately.
            string creatureJson = UnityEngine.PlayerPrefs.GetString(creatureName, string.Empty);
            if (string.IsNullOrEmpty(creatureJson))
            {
				UserCreature newUser = new UserCreature(creatureName, 1 ,1);

                UnityEngine.PlayerPrefs.SetString(creatureName, newUser.ToJson());
                hasCreatures.Add(newUser);
            }
            else
            {
                UserCreature newUser = new UserCreature();
                newUser.From(new JSONObject(creatureJson));
                
                hasCreatures.Add(newUser);

            }
        }

        {
            // The team is stored as comma-separated creature ids, for example "3,7,12". int.Parse
            // throws on a malformed id. With nothing stored, the first three configured default
            // creatures are used.
            String teamInfo = SecurityPlayerPrefs.GetString("SPROUTS_TEAM_CREATURES", string.Empty);
            
            if(!string.IsNullOrEmpty(teamInfo)){
                string[] cList = teamInfo.Split(new []{','});
                foreach (string c in cList){
                    AddTeam(int.Parse(c));
                }
            } else {
                AddTeam( Singleton<Configure>.Instance.defaultCreatures[0] );
                AddTeam( Singleton<Configure>.Instance.defaultCreatures[1] );
                AddTeam( Singleton<Configure>.Instance.defaultCreatures[2] );
                
            }
            
        }

        CurrentLv = SecurityPlayerPrefs.GetInt("SPROUTS_USER_LEVEL", 1);
        CurrentExp = SecurityPlayerPrefs.GetInt("SPROUTS_USER_EXP", 0);
        CurrentGold = SecurityPlayerPrefs.GetInt("SPROUTS_USER_GOLD", 0);
        CurrentGem = SecurityPlayerPrefs.GetInt("SPROUTS_USER_GEM", 0);
        BuyPackageNo = SecurityPlayerPrefs.GetInt("SPROUTS_USER_BUY_PACKAGE_NO", 0);

        FtueCompleted = UnityEngine.PlayerPrefs.GetInt("FTUE_Completed", 0);

        // Chests are read only from the SPROUTS_STAR_CHEST keys. The ChestSlots keys that
        // SaveChest also writes are not read here.
        for (int i = 0; i < MAX_CHEST_SLOTS; i++ )
        {
            string rawdata = SecurityPlayerPrefs.GetString (string.Format ("SPROUTS_STAR_CHEST_{0}", i), string.Empty);
            if (!string.IsNullOrEmpty (rawdata)) {
                UserChest data = new UserChest ();
                data.From (new JSONObject (rawdata));
                HasChestList [i] = data;
            }
        }

        for (int i = 0; i < MAX_TROPHY_QUEST_SLOTS; i++)
        {
            string questData = UnityEngine.PlayerPrefs.GetString(string.Format("TrophyQuestChestSlots_{0}", i), string.Empty);
            if (!string.IsNullOrEmpty(questData))
            {
                TrophyQuestSlot slot = new TrophyQuestSlot();
                slot.From(new JSONObject(questData));
                hasTrophyQuests.Add(slot);
            }
            else
            {
                // A missing slot i becomes available after i times 1440 minutes: slot 0 at once,
                // slot 1 after 24 h.
                TrophyQuestSlot slot = new TrophyQuestSlot(DateTime.UtcNow.AddMinutes(COOLDOWN_QUEST_WIN * i));
                hasTrophyQuests.Add(slot);
            }
        }
       
		_medalScore =  SecurityPlayerPrefs.GetInt("SPROUTS_USER_MEDAL", 0) ;
		_accumulatedMedalScore = SecurityPlayerPrefs.GetInt ("SPROUTS_USER_MEDAL_ACCUM", 0);
		PvpTier = SecurityPlayerPrefs.GetInt ("SPROUTS_PVP_TIER", 0);
        PvpTierName = SecurityPlayerPrefs.GetString ("SPROUTS_PVP_TIER_NAME", "pvp_practice" );
        PvpWinCnt = SecurityPlayerPrefs.GetInt ("SPROUTS_PVP_WIN", 0);

        string resultData = SecurityPlayerPrefs.GetString ("SPROUTS_PVP_RESULTS", string.Empty);
        UnCommitedPvPResults.From (new JSONObject(resultData));

        // Defaults are 5 hearts and an ad view count of 2.
        Heart = SecurityPlayerPrefs.GetInt("SPROUTS_HEART", 5);
        string lastChargeHeart = SecurityPlayerPrefs.GetString("SPROUTS_HEART_UPDATE", string.Empty);
        string nHeartSeq = SecurityPlayerPrefs.GetString("SPROUTS_HEART_SEQ", string.Empty);
		AdViewCount = SecurityPlayerPrefs.GetInt("SPROUTS_USER_AD_VIEW_COUNT", 2);
		string nAdViewDate = SecurityPlayerPrefs.GetString("SPROUTS_USER_AD_VIEW_DATE", string.Empty);

        // Without a stored time, the charge timer starts now, so no hearts accrue for time before
        // the first run.
        if (!string.IsNullOrEmpty(lastChargeHeart))
        {
            LastHeartChargeTime = System.DateTime.Parse(lastChargeHeart);
        }
        else 
        {
            LastHeartChargeTime = System.DateTime.UtcNow; 
        }

		if (!string.IsNullOrEmpty(nAdViewDate))
		{
			AdViewAvailableTime = System.DateTime.Parse(nAdViewDate);
		}
		else
		{
			AdViewAvailableTime = System.DateTime.UtcNow;
		}

		for( int i = 0 ; i < nHeartSeq.Length ; i ++ )
            HeartUseSeq.Add (nHeartSeq[i]);

        PvEStageNo = SecurityPlayerPrefs.GetInt("SPROUTS_PVE_CURRENT_STAGE", 0);
		PvEStageRewardNo = SecurityPlayerPrefs.GetInt("SPROUTS_PVE_REWARD_STAGE", 0);

		ReloadPVE ();
		ReloadPvP ();
    }

    /// <summary>
    /// Hearts, creatures, PvE progress, ad views, package number, win count and FTUE are not saved
    /// here; only their own Save methods write them.
    /// </summary>
    public void SaveToFile() {
        SaveTeam();
        SaveExp();
        SaveCurrency();
        SaveChests();
        SaveTrophyQuests();
        SaveMedal();
        SavePvPTier();
    }

    /// <summary>
    /// Writes ids in team order joined by commas, for example "3,7,12", which is the format
    /// LoadFromFile splits.
    /// </summary>
    public void SaveTeam() {
        StringBuilder sb = new StringBuilder();
        JSONObject jData = new JSONObject(JSONObject.Type.ARRAY);
        for (int i = 0; i < teamCreatures.Count; i++ ) {
            jData.Add (teamCreatures[i].cData.id);
            sb.Append(teamCreatures[i].cData.id);;
            if (i < teamCreatures.Count - 1)
                sb.Append(",");
        }
        SecurityPlayerPrefs.SetString("SPROUTS_TEAM_CREATURES", sb.ToString());
    }

    /// <summary>
    /// Keys each creature by its name in plain PlayerPrefs, matching what LoadFromFile reads.
    /// </summary>
    public void SaveCreatures() {
        foreach (UserCreature uCreature in hasCreatures) {
            UnityEngine.PlayerPrefs.SetString(uCreature.name, uCreature.ToJson());

        }
    }

    //AddCreature에 들어간 NEWbadge사용을 위한 세이브 픽스.
    public void SaveCreature(UserCreature saveCreature)
    {
        UnityEngine.PlayerPrefs.SetString(saveCreature.name, saveCreature.ToJson());

    }

    public void SaveExp() {
        SecurityPlayerPrefs.SetInt("SPROUTS_USER_LEVEL", CurrentLv);
        SecurityPlayerPrefs.SetInt("SPROUTS_USER_EXP", CurrentExp);
    }
    public void SaveCurrency() {
        SecurityPlayerPrefs.SetInt("SPROUTS_USER_GOLD", CurrentGold);
        SecurityPlayerPrefs.SetInt("SPROUTS_USER_GEM", CurrentGem);  
    }

    public void SavePackagNo() {
        SecurityPlayerPrefs.SetInt("SPROUTS_USER_BUY_PACKAGE_NO", BuyPackageNo);
    }

	public void SaveAdView() 
	{
    	SecurityPlayerPrefs.SetInt("SPROUTS_USER_AD_VIEW_COUNT", AdViewCount);
    	SecurityPlayerPrefs.SetString("SPROUTS_USER_AD_VIEW_DATE", this.AdViewAvailableTime.ToString ());
	}

    /// <summary>
    /// Writes both keys. A null chest stores empty strings, which LoadFromFile treats as an empty
    /// slot.
    /// </summary>
    public void SaveChest(int index, UserChest chest) {
        if (chest == null) {
            UnityEngine.PlayerPrefs.SetString(string.Format("ChestSlots_{0}",index), string.Empty);
            SecurityPlayerPrefs.SetString(string.Format("SPROUTS_STAR_CHEST_{0}",index),string.Empty);
        
        } else {
            UnityEngine.PlayerPrefs.SetString(string.Format("ChestSlots_{0}",index), chest.ToJson());
            SecurityPlayerPrefs.SetString(string.Format("SPROUTS_STAR_CHEST_{0}",index),chest.ToJson());
        }

    }

    /// <summary>
    /// Clears slots in memory only. Use ClearChests to persist the empty state.
    /// </summary>
    public void ResetChests()
    {
        for (int i = 0; i < MAX_CHEST_SLOTS; i++) {
            HasChestList[i] = null;
        }
    }

    public void SaveChests()
    {
        for (int i = 0; i < MAX_CHEST_SLOTS; i++)
        {
            if (HasChestList[i] != null)
            {
                SaveChest(i, HasChestList[i]);
            }
            else
            {
                SaveChest(i, null);
            }
        }
    }

	public void SaveTrophyQuests()
    {
        for (int i = 0; i < MAX_TROPHY_QUEST_SLOTS; i++)
        {
            // Needs both slots present, because it indexes 0 and 1 without a count check.
            Debug.LogFormat("TrophyQuest {0} = {1}", i, hasTrophyQuests[i].ToJson());
            UnityEngine.PlayerPrefs.SetString(string.Format("TrophyQuestChestSlots_{0}", i), hasTrophyQuests[i].ToJson());
        }
    }

	public void SaveMedal()
	{
	    SecurityPlayerPrefs.SetInt ("SPROUTS_USER_MEDAL", this._medalScore);
		SecurityPlayerPrefs.SetInt ("SPROUTS_USER_MEDAL_ACCUM", this._accumulatedMedalScore);
	}

	public void SavePvPTier()
	{
		SecurityPlayerPrefs.SetInt ("SPROUTS_PVP_TIER", this.PvpTier);
		SecurityPlayerPrefs.SetString ("SPROUTS_PVP_TIER_NAME", this.PvpTierName);
	}

    public void SaveFtueComplete()
    {
        UnityEngine.PlayerPrefs.SetInt("FTUE_Completed", FtueCompleted);
    }

    public void SavePvPWinCount()
    {
        SecurityPlayerPrefs.SetInt("SPROUTS_PVP_WIN", PvpWinCnt);
    }

    public void SavePvPResults()
    {
        SecurityPlayerPrefs.SetString("SPROUTS_PVP_RESULTS", UnCommitedPvPResults.ToJson());
    }

    /// <summary>
    /// The time is stored with ToString and parsed back with DateTime.Parse on load. The log is
    /// stored in the same string form as HeartSeqStr.
    /// </summary>
    public void SaveHeart() {
        SecurityPlayerPrefs.SetInt("SPROUTS_HEART", Heart);
        SecurityPlayerPrefs.SetString("SPROUTS_HEART_UPDATE", LastHeartChargeTime.ToString());
        StringBuilder sb = new StringBuilder();
        sb.Append (HeartUseSeq.ToArray ());
        SecurityPlayerPrefs.SetString ("SPROUTS_HEART_SEQ", sb.ToString());
    }

    public void SavePvE() {
        SecurityPlayerPrefs.SetInt("SPROUTS_PVE_CURRENT_STAGE", PvEStageNo);
        // PvEMapData.Current still refers to the map chosen by the previous ReloadPVE. For
        // example, after a step from stage 5 to 6, this saves the stage-6 map, and the ReloadPVE
        // below then moves Current to stage 7.
        SecurityPlayerPrefs.SetString("SPROUTS_PVE_MAP_NAME", PvEMapData.Current.map);
        SecurityPlayerPrefs.SetInt("SPROUTS_PVE_REWARD_STAGE", PvEStageRewardNo);
		ReloadPVE ();
    }
}
