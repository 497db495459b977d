/*
 * Round-trips save data through SaveDataSerializer's Serialize and Deserialize on a memory stream
 * and compares the results by value with xUnit. Filled builds one graph with nearly every member
 * set, and EveryType feeds one value of each serialized type to a theory as its own root. The
 * remaining facts cover unknown fields, empty input, loading into an existing object, DeepClone
 * and a refused type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SaveData;
using UnityEngine;
using Xunit;

public class SaveDataSerializerTests {
    private readonly SaveDataSerializer model = new SaveDataSerializer();

    /// <summary>
    /// Values are mostly non-default, such as negative cell coordinates and non-zero enums, so a
    /// field lost in transit shows up; the local dungeon function returns a fresh, equal Dungeon on
    /// each call, including an empty second floor.
    /// </summary>
    private static SaveFile Filled() {
        Dungeon dungeon() => new Dungeon { floors = {
            new DungeonFloor { rooms = {
                new DungeonRoom { events = { new DungeonEvent { id = "trap" }, new DungeonEvent { id = "chest" } }, cell = new Cell { x = 3, y = -4 } },
                new DungeonRoom { events = { new DungeonEvent { id = "boss" } }, cell = new Cell { x = 5, y = 6 } } } },
            new DungeonFloor() } };
        return new SaveFile {
            campaign = new Campaign {
                position = new Vector3 { x = 1.5f, y = -2f, z = 3.25f },
                items = { new Item { id = "sword" }, new Item { id = "shield" } },
                characters = { new Character { name = "Ada" }, new Character { name = "Bo" } },
                quests = { new Quest { id = "q1", state = QuestState.Completed }, new Quest { id = "q2", state = QuestState.Active } },
                dungeons = { dungeon(), dungeon() },
                secretEncounters = {
                    new SecretEncounter { id = "s1", state = SecretEncounterState.Finished, subEncounters = { SubEncounterState.Lost, SubEncounterState.Won } },
                    new SecretEncounter { id = "s2", state = SecretEncounterState.Found } },
                variables = { ["gold"] = 120, ["day"] = 7 },
            },
            general = new General {
                bestiary = { new MonsterEntry { id = "slime" }, new MonsterEntry { id = "bat" } },
                achievements = new Achievements { progress = { [AchievementID.FirstVictory] = 1, [AchievementID.DungeonCleared] = 4 } },
                campaignSlots = { [0] = "first", [2] = "third" },
                dailyChallenge = new DailyChallenge { type = DailyChallenge.ChallengeType.FinishQuests, reward = DailyChallenge.RewardType.Experience },
                settings = { ["lang"] = "en", ["volume"] = "80" },
                goodies = new Goodies { slots = { [GoodieSlot.Carpet] = "red", [GoodieSlot.Snack] = "cake" } },
                paradoxAccount = new ParadoxAccount { email = "a@example.org" },
            },
        };
    }

    /// <summary>
    /// The stream is rewound before reading; into is passed to Deserialize as the target, and the
    /// type comes from the boxed value, so structs and enums go through the same path.
    /// </summary>
    private object RoundTrip(object value, object into = null) {
        var stream = new MemoryStream();
        model.Serialize(stream, value);
        stream.Position = 0;
        return model.Deserialize(stream, into, value.GetType());
    }

    [Fact]
    public void SaveFileRoundTripsWithEveryValue() {
        SaveFile saved = Filled();
        var loaded = Assert.IsType<SaveFile>(RoundTrip(saved));
        Assert.Equivalent(saved, loaded, strict: true);
        // The order of the sub-encounter states, stored as repeated field 3, is checked element by
        // element.
        Assert.Equal(new[] { SubEncounterState.Lost, SubEncounterState.Won }, loaded.campaign.secretEncounters[0].subEncounters);
    }

    /// <summary>
    /// Dictionary entries come from First or Last, and each value is wrapped in a one-element
    /// array, the row shape MemberData expects.
    /// </summary>
    public static IEnumerable<object[]> EveryType() {
        SaveFile s = Filled();
        Campaign c = s.campaign;
        General g = s.general;
        DungeonRoom room = c.dungeons[0].floors[0].rooms[0];
        return new object[] {
            c, g, s, c.position, c.items[0], c.characters[0], c.quests[0], c.dungeons[0], c.secretEncounters[0],
            c.variables.First(), g.bestiary[0], g.achievements, g.campaignSlots.Last(), g.dailyChallenge, g.settings.Last(),
            g.goodies, g.paradoxAccount, QuestState.Completed, c.dungeons[0].floors[0], SecretEncounterState.Found,
            SubEncounterState.Lost, g.achievements.progress.Last(), DailyChallenge.ChallengeType.FinishQuests,
            DailyChallenge.RewardType.Experience, g.goodies.slots.First(), room, AchievementID.DungeonCleared,
            GoodieSlot.Snack, room.events[1], room.cell,
        }.Select(value => new[] { value });
    }

    [Theory]
    [MemberData(nameof(EveryType))]
    public void EachTypeOfTheTableRoundTripsOnItsOwn(object value) {
        // Each type must be reported as known before it is serialized as the root.
        Assert.True(model.IsDefined(value.GetType()));
        object loaded = RoundTrip(value);
        Assert.IsType(value.GetType(), loaded);
        Assert.Equivalent(value, loaded, strict: true);
    }

    [Fact]
    public void UnknownFieldsAreSkippedAndAnEmptyMessageGivesAFreshObject() {
        // Quest: [5] varint, [1] "q", [9] fixed32, [2] Completed, [6] a sub-message.
        byte[] quest = { 0x28, 0x96, 0x01, 0x0A, 0x01, (byte)'q', 0x4D, 1, 2, 3, 4, 0x10, 0x02, 0x32, 0x02, 0x08, 0x01 };
        // The three unknown fields are skipped by the default case of Read(Quest), leaving only id
        // and state set.
        var loaded = Assert.IsType<Quest>(model.Deserialize(new MemoryStream(quest), null, typeof(Quest)));
        Assert.Equal("q", loaded.id);
        Assert.Equal(QuestState.Completed, loaded.state);

        var stream = new MemoryStream();
        model.Serialize(stream, new SaveFile());
        // Both members are null and WriteSub skips null, so nothing is written; reading those zero
        // bytes must still give a SaveFile with both members null.
        Assert.Equal(0, stream.Length);
        stream.Position = 0;
        var empty = Assert.IsType<SaveFile>(model.Deserialize(stream, null, typeof(SaveFile)));
        Assert.Null(empty.campaign);
        Assert.Null(empty.general);
    }

    [Fact]
    public void LoadingIntoAGivenInstanceFillsItInPlace() {
        var campaign = new Campaign { items = { new Item { id = "old" } }, variables = { ["gold"] = 1, ["kept"] = 9 } };
        var target = new SaveFile { campaign = campaign };
        var saved = new SaveFile { campaign = new Campaign { items = { new Item { id = "new" } }, variables = { ["gold"] = 5 } } };
        Assert.Same(target, RoundTrip(saved, target));
        Assert.Same(campaign, target.campaign);
        // Old items stay ahead of loaded ones, gold is overwritten with 5 and kept survives,
        // because lists append and ReadEntry assigns through the indexer.
        Assert.Equal(new[] { "old", "new" }, campaign.items.Select(item => item.id));
        Assert.Equal(new Dictionary<string, int> { ["gold"] = 5, ["kept"] = 9 }, campaign.variables);
    }

    [Fact]
    public void DeepCloneGivesANewGraphWithEqualValues() {
        SaveFile saved = Filled();
        var clone = Assert.IsType<SaveFile>(model.DeepClone(saved));
        // NotSame at several depths shows that the clone shares none of those instances with the
        // source.
        Assert.NotSame(saved, clone);
        Assert.NotSame(saved.campaign, clone.campaign);
        Assert.NotSame(saved.general.goodies, clone.general.goodies);
        Assert.Equivalent(saved, clone, strict: true);
    }

    private class NotSaveData { }

    [Fact]
    public void ATypeOutsideTheTableIsRefused() {
        Assert.False(model.IsDefined(typeof(NotSaveData)));
        // Serializing a type outside the table must throw InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => model.Serialize(new MemoryStream(), new NotSaveData()));
    }
}
