/*
 * Declares the plain classes, enums and nested types that SaveDataSerializer writes and reads,
 * rooted at SaveFile, which holds one Campaign and one General. List and dictionary members start
 * as empty instances because the reader appends to them without creating them. Single class
 * members start null and are left out of the output while null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SaveData
{
    public class SaveFile {
        public Campaign campaign;
        public General general;
    }

    public class Campaign {
        public Vector3 position;
        public List<Item> items = new List<Item>();
        public List<Character> characters = new List<Character>();
        public List<Quest> quests = new List<Quest>();
        public List<Dungeon> dungeons = new List<Dungeon>();
        public List<SecretEncounter> secretEncounters = new List<SecretEncounter>();
        public Dictionary<string, int> variables = new Dictionary<string, int>();
    }

    public class General {
        public List<MonsterEntry> bestiary = new List<MonsterEntry>();
        public Achievements achievements;
        public Dictionary<int, string> campaignSlots = new Dictionary<int, string>();
        public DailyChallenge dailyChallenge;
        public Dictionary<string, string> settings = new Dictionary<string, string>();
        public Goodies goodies;
        public ParadoxAccount paradoxAccount;
    }

    public class Item {
        public string id;
    }

    public class Character {
        public string name;
    }

    public class Quest {
        public string id;
        public QuestState state;
    }

    public class Dungeon {
        public List<DungeonFloor> floors = new List<DungeonFloor>();
    }

    public class SecretEncounter {
        public string id;
        public SecretEncounterState state;
        /// <summary>
        /// Holds plain enum values, which are stored as repeated varints rather than as
        /// sub-messages and keep their list order.
        /// </summary>
        public List<SubEncounterState> subEncounters = new List<SubEncounterState>();
    }

    public class MonsterEntry {
        public string id;
    }

    public class Achievements {
        public Dictionary<AchievementID, int> progress = new Dictionary<AchievementID, int>();
    }

    public class DailyChallenge {
        public ChallengeType type;
        public RewardType reward;

        /// <summary>
        /// Values are stored as their int, so any int in the file loads, even one with no named
        /// member.
        /// </summary>
        public enum ChallengeType { DefeatMonsters, FinishQuests }

        public enum RewardType { Gold, Experience }
    }

    public class Goodies {
        public Dictionary<GoodieSlot, string> slots = new Dictionary<GoodieSlot, string>();
    }

    public class ParadoxAccount {
        public string email;
    }

    public class DungeonFloor {
        public List<DungeonRoom> rooms = new List<DungeonRoom>();
    }

    public class DungeonRoom {
        public List<DungeonEvent> events = new List<DungeonEvent>();
        public Cell cell;
    }

    public class DungeonEvent {
        public string id;
    }

    public class Cell {
        public int x;
        public int y;
    }

    /// <summary>
    /// Member order fixes the stored numbers (NotStarted 0, Active 1, Completed 2), so reordering
    /// or inserting members changes how existing saves load.
    /// </summary>
    public enum QuestState { NotStarted, Active, Completed }

    public enum SecretEncounterState { Hidden, Found, Finished }

    public enum SubEncounterState { Pending, Won, Lost }

    public enum AchievementID { FirstVictory, DungeonCleared }

    /// <summary>
    /// Used as dictionary keys; if a slot is stored twice, only the later value is kept after
    /// loading.
    /// </summary>
    public enum GoodieSlot { Table, Snack, Carpet }
}
