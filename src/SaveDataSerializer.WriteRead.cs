/*
 * Encodes and decodes the save data graph as protobuf messages with protobuf-net's ProtoWriter and
 * ProtoReader, using one Write and one Read overload per type. Each Write emits members in
 * field-number order. The matching Read loops over field headers, switches on the number and skips
 * any number it does not know, so the two must agree on every number. Class members travel as
 * length-prefixed sub-messages through WriteSub and ReadSub, lists and dictionaries as one
 * repeated field per element, and dictionary entries as small pair messages. Each Read takes an
 * instance or null, so loading can either fill existing objects or create new ones through
 * ReadMessage and Create.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace SaveData
{
    // The other part of SaveDataSerializer: the table's field and a Write and a Read for each type of the table.
    public sealed partial class SaveDataSerializer {

        /// <summary>
        /// It is static and readonly, so one instance of this map serves every SaveDataSerializer.
        /// </summary>
        private static readonly Dictionary<Type, int> knownTypes;

        /// <summary>
        /// A null campaign or general writes nothing, so a SaveFile with both members null
        /// serializes to no bytes at all.
        /// </summary>
        private static void Write(SaveFile obj, ProtoWriter dest) {
            WriteSub(1, obj.campaign, Write, dest);
            WriteSub(2, obj.general, Write, dest);
        }

        private static SaveFile Read(SaveFile obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                switch (num) {
                    // ReadSub passes the current campaign on, so when one already exists the
                    // loaded fields are merged into it rather than replacing it; a repeated field
                    // 1 merges the same way.
                    case 1: o.campaign = ReadSub(o.campaign, Read, source); break;
                    case 2: o.general = ReadSub(o.general, Read, source); break;
                    default: source.SkipField(); break;
                }
            });
        }

        private static void Write(Campaign obj, ProtoWriter dest) {
            // Vector3 is a struct, so the null check in WriteSub never fires and the position is
            // always written, even at 0,0,0.
            WriteSub(1, obj.position, Write, dest);
            WriteAll(2, obj.items, Write, dest);
            WriteAll(3, obj.characters, Write, dest);
            WriteAll(4, obj.quests, Write, dest);
            WriteAll(5, obj.dungeons, Write, dest);
            WriteAll(6, obj.secretEncounters, Write, dest);
            WriteAll(7, obj.variables, Write, dest);
        }

        private static Campaign Read(Campaign obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                switch (num) {
                    // The current position is passed in and the updated copy is assigned back, so
                    // a coordinate missing from the stream keeps its old value.
                    case 1: o.position = ReadSub(o.position, Read, source); break;
                    // Each field 2 becomes a new Item appended to the list, so loading into an
                    // existing Campaign keeps its old items ahead of the loaded ones.
                    case 2: o.items.Add(ReadSub<Item>(null, Read, source)); break;
                    case 3: o.characters.Add(ReadSub<Character>(null, Read, source)); break;
                    case 4: o.quests.Add(ReadSub<Quest>(null, Read, source)); break;
                    case 5: o.dungeons.Add(ReadSub<Dungeon>(null, Read, source)); break;
                    case 6: o.secretEncounters.Add(ReadSub<SecretEncounter>(null, Read, source)); break;
                    // ReadEntry assigns through the dictionary indexer, so a loaded key replaces
                    // an existing value and keys absent from the stream stay.
                    case 7: ReadEntry(o.variables, Read, source); break;
                    default: source.SkipField(); break;
                }
            });
        }

        private static void Write(General obj, ProtoWriter dest) {
            WriteAll(1, obj.bestiary, Write, dest);
            WriteSub(2, obj.achievements, Write, dest);
            WriteAll(3, obj.campaignSlots, Write, dest);
            WriteSub(4, obj.dailyChallenge, Write, dest);
            WriteAll(5, obj.settings, Write, dest);
            WriteSub(6, obj.goodies, Write, dest);
            WriteSub(7, obj.paradoxAccount, Write, dest);
        }

        private static General Read(General obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                switch (num) {
                    case 1: o.bestiary.Add(ReadSub<MonsterEntry>(null, Read, source)); break;
                    case 2: o.achievements = ReadSub(o.achievements, Read, source); break;
                    case 3: ReadEntry(o.campaignSlots, Read, source); break;
                    case 4: o.dailyChallenge = ReadSub(o.dailyChallenge, Read, source); break;
                    case 5: ReadEntry(o.settings, Read, source); break;
                    case 6: o.goodies = ReadSub(o.goodies, Read, source); break;
                    case 7: o.paradoxAccount = ReadSub(o.paradoxAccount, Read, source); break;
                    default: source.SkipField(); break;
                }
            });
        }

        /// <summary>
        /// Each coordinate is a Fixed32 field; zero is written like any other value, since
        /// WriteSingle has no default check.
        /// </summary>
        private static void Write(Vector3 obj, ProtoWriter dest) {
            WriteSingle(1, obj.x, dest);
            WriteSingle(2, obj.y, dest);
            WriteSingle(3, obj.z, dest);
        }

        /// <summary>
        /// ReadMessage needs a class with a parameterless constructor, so this struct runs the
        /// header loop itself and returns the modified copy.
        /// </summary>
        private static Vector3 Read(Vector3 obj, ProtoReader source) {
            int num;
            while ((num = source.ReadFieldHeader()) > 0) {
                switch (num) {
                    case 1: obj.x = source.ReadSingle(); break;
                    case 2: obj.y = source.ReadSingle(); break;
                    case 3: obj.z = source.ReadSingle(); break;
                    default: source.SkipField(); break;
                }
            }
            return obj;
        }

        private static void Write(Item obj, ProtoWriter dest) {
            WriteString(1, obj.id, dest);
        }

        private static Item Read(Item obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                // Fields other than 1 are skipped by their wire type, so an Item message carrying
                // extra fields still loads.
                if (num == 1) o.id = source.ReadString(); else source.SkipField();
            });
        }

        private static void Write(Character obj, ProtoWriter dest) {
            WriteString(1, obj.name, dest);
        }

        private static Character Read(Character obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                if (num == 1) o.name = source.ReadString(); else source.SkipField();
            });
        }

        private static void Write(Quest obj, ProtoWriter dest) {
            WriteString(1, obj.id, dest);
            // The state is written inline as a varint under field 2, not through
            // Write(QuestState), which always uses field 1.
            WriteInt32(2, (int)obj.state, dest);
        }

        private static Quest Read(Quest obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                switch (num) {
                    case 1: o.id = source.ReadString(); break;
                    case 2: o.state = Read(o.state, source); break;
                    default: source.SkipField(); break;
                }
            });
        }

        private static void Write(Dungeon obj, ProtoWriter dest) {
            WriteAll(1, obj.floors, Write, dest);
        }

        private static Dungeon Read(Dungeon obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                if (num == 1) o.floors.Add(ReadSub<DungeonFloor>(null, Read, source)); else source.SkipField();
            });
        }

        private static void Write(SecretEncounter obj, ProtoWriter dest) {
            WriteString(1, obj.id, dest);
            WriteInt32(2, (int)obj.state, dest);
            // The states are repeated plain varints under field 3, one per element in list order;
            // an empty list writes no field 3.
            foreach (SubEncounterState state in obj.subEncounters) {
                WriteInt32(3, (int)state, dest);
            }
        }

        private static SecretEncounter Read(SecretEncounter obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                switch (num) {
                    case 1: o.id = source.ReadString(); break;
                    case 2: o.state = Read(o.state, source); break;
                    // new SubEncounterState() only selects the overload; the value comes from the
                    // stream and is appended, so the list keeps the written order.
                    case 3: o.subEncounters.Add(Read(new SubEncounterState(), source)); break;
                    default: source.SkipField(); break;
                }
            });
        }

        private static void Write(MonsterEntry obj, ProtoWriter dest) {
            WriteString(1, obj.id, dest);
        }

        private static MonsterEntry Read(MonsterEntry obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                if (num == 1) o.id = source.ReadString(); else source.SkipField();
            });
        }

        private static void Write(Achievements obj, ProtoWriter dest) {
            // Each progress entry goes through WriteAll as a KeyValuePair sub-message; because the
            // pair is a struct, no entry is skipped as null.
            WriteAll(1, obj.progress, Write, dest);
        }

        private static Achievements Read(Achievements obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                if (num == 1) ReadEntry(o.progress, Read, source); else source.SkipField();
            });
        }

        private static void Write(DailyChallenge obj, ProtoWriter dest) {
            // Both enums are always written, even at 0, because WriteInt32 writes every value.
            WriteInt32(1, (int)obj.type, dest);
            WriteInt32(2, (int)obj.reward, dest);
        }

        private static DailyChallenge Read(DailyChallenge obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                switch (num) {
                    case 1: o.type = Read(o.type, source); break;
                    case 2: o.reward = Read(o.reward, source); break;
                    default: source.SkipField(); break;
                }
            });
        }

        private static void Write(Goodies obj, ProtoWriter dest) {
            WriteAll(1, obj.slots, Write, dest);
        }

        private static Goodies Read(Goodies obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                if (num == 1) ReadEntry(o.slots, Read, source); else source.SkipField();
            });
        }

        private static void Write(ParadoxAccount obj, ProtoWriter dest) {
            WriteString(1, obj.email, dest);
        }

        private static ParadoxAccount Read(ParadoxAccount obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                if (num == 1) o.email = source.ReadString(); else source.SkipField();
            });
        }

        private static void Write(DungeonFloor obj, ProtoWriter dest) {
            WriteAll(1, obj.rooms, Write, dest);
        }

        private static DungeonFloor Read(DungeonFloor obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                if (num == 1) o.rooms.Add(ReadSub<DungeonRoom>(null, Read, source)); else source.SkipField();
            });
        }

        private static void Write(DungeonRoom obj, ProtoWriter dest) {
            WriteAll(1, obj.events, Write, dest);
            // A room without a cell omits field 2, and on reading its cell is left as the target
            // held it, null for a new room.
            WriteSub(2, obj.cell, Write, dest);
        }

        private static DungeonRoom Read(DungeonRoom obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                switch (num) {
                    case 1: o.events.Add(ReadSub<DungeonEvent>(null, Read, source)); break;
                    case 2: o.cell = ReadSub(o.cell, Read, source); break;
                    default: source.SkipField(); break;
                }
            });
        }

        private static void Write(DungeonEvent obj, ProtoWriter dest) {
            WriteString(1, obj.id, dest);
        }

        private static DungeonEvent Read(DungeonEvent obj, ProtoReader source) {
            return ReadMessage(obj, source, (o, num) => {
                if (num == 1) o.id = source.ReadString(); else source.SkipField();
            });
        }

        private static void Write(Cell obj, ProtoWriter dest) {
            // Both coordinates are always written, negative ones included, since WriteInt32 has no
            // default check.
            WriteInt32(1, obj.x, dest);
            WriteInt32(2, obj.y, dest);
        }

        // Pairs: [1] Key, [2] Value.
        private static void Write(KeyValuePair<string, int> obj, ProtoWriter dest) {
            WriteString(1, obj.Key, dest);
            WriteInt32(2, obj.Value, dest);
        }

        private static KeyValuePair<string, int> Read(KeyValuePair<string, int> obj, ProtoReader source) {
            // ReadString and ReadInt32 here read only values; ReadPair has already consumed each
            // field's header.
            return ReadPair(obj, source, r => r.ReadString(), r => r.ReadInt32());
        }

        private static void Write(KeyValuePair<int, string> obj, ProtoWriter dest) {
            WriteInt32(1, obj.Key, dest);
            WriteString(2, obj.Value, dest);
        }

        private static KeyValuePair<int, string> Read(KeyValuePair<int, string> obj, ProtoReader source) {
            return ReadPair(obj, source, r => r.ReadInt32(), r => r.ReadString());
        }

        private static void Write(KeyValuePair<string, string> obj, ProtoWriter dest) {
            WriteString(1, obj.Key, dest);
            WriteString(2, obj.Value, dest);
        }

        private static KeyValuePair<string, string> Read(KeyValuePair<string, string> obj, ProtoReader source) {
            return ReadPair(obj, source, r => r.ReadString(), r => r.ReadString());
        }

        private static void Write(KeyValuePair<AchievementID, int> obj, ProtoWriter dest) {
            WriteInt32(1, (int)obj.Key, dest);
            WriteInt32(2, obj.Value, dest);
        }

        private static KeyValuePair<AchievementID, int> Read(KeyValuePair<AchievementID, int> obj, ProtoReader source) {
            // Read(AchievementID) reads the key's int value; new AchievementID() only selects the
            // overload.
            return ReadPair(obj, source, r => Read(new AchievementID(), r), r => r.ReadInt32());
        }

        private static void Write(KeyValuePair<GoodieSlot, string> obj, ProtoWriter dest) {
            WriteInt32(1, (int)obj.Key, dest);
            WriteString(2, obj.Value, dest);
        }

        private static KeyValuePair<GoodieSlot, string> Read(KeyValuePair<GoodieSlot, string> obj, ProtoReader source) {
            return ReadPair(obj, source, r => Read(new GoodieSlot(), r), r => r.ReadString());
        }

        // Enums: as a root, Write writes field 1 itself, while Read gets the value with its header already read.
        private static void Write(QuestState obj, ProtoWriter dest) {
            WriteInt32(1, (int)obj, dest);
        }

        private static QuestState Read(QuestState obj, ProtoReader source) {
            // The incoming value is ignored, and any int, named or not, is cast straight to the
            // enum.
            return (QuestState)source.ReadInt32();
        }

        private static void Write(SecretEncounterState obj, ProtoWriter dest) {
            WriteInt32(1, (int)obj, dest);
        }

        private static SecretEncounterState Read(SecretEncounterState obj, ProtoReader source) {
            return (SecretEncounterState)source.ReadInt32();
        }

        private static void Write(SubEncounterState obj, ProtoWriter dest) {
            WriteInt32(1, (int)obj, dest);
        }

        private static SubEncounterState Read(SubEncounterState obj, ProtoReader source) {
            return (SubEncounterState)source.ReadInt32();
        }

        private static void Write(DailyChallenge.ChallengeType obj, ProtoWriter dest) {
            WriteInt32(1, (int)obj, dest);
        }

        private static DailyChallenge.ChallengeType Read(DailyChallenge.ChallengeType obj, ProtoReader source) {
            return (DailyChallenge.ChallengeType)source.ReadInt32();
        }

        private static void Write(DailyChallenge.RewardType obj, ProtoWriter dest) {
            WriteInt32(1, (int)obj, dest);
        }

        private static DailyChallenge.RewardType Read(DailyChallenge.RewardType obj, ProtoReader source) {
            return (DailyChallenge.RewardType)source.ReadInt32();
        }

        private static void Write(AchievementID obj, ProtoWriter dest) {
            WriteInt32(1, (int)obj, dest);
        }

        private static AchievementID Read(AchievementID obj, ProtoReader source) {
            return (AchievementID)source.ReadInt32();
        }

        private static void Write(GoodieSlot obj, ProtoWriter dest) {
            WriteInt32(1, (int)obj, dest);
        }

        private static GoodieSlot Read(GoodieSlot obj, ProtoReader source) {
            return (GoodieSlot)source.ReadInt32();
        }

        /// <summary>
        /// A null string writes nothing, so after a round trip the field holds whatever the target
        /// had, null for a newly created object.
        /// </summary>
        private static void WriteString(int field, string value, ProtoWriter dest) {
            if ((value == null)) {
                return;
            }
            ProtoWriter.WriteFieldHeader(field, WireType.String, dest);
            ProtoWriter.WriteString(value, dest);
        }

        /// <summary>
        /// Unlike strings and sub-messages, there is no skip here: a zero is written as a field
        /// too.
        /// </summary>
        private static void WriteInt32(int field, int value, ProtoWriter dest) {
            ProtoWriter.WriteFieldHeader(field, WireType.Variant, dest);
            ProtoWriter.WriteInt32(value, dest);
        }

        private static void WriteSingle(int field, float value, ProtoWriter dest) {
            ProtoWriter.WriteFieldHeader(field, WireType.Fixed32, dest);
            ProtoWriter.WriteSingle(value, dest);
        }

        // A member of a class or struct type is a sub-message; a null one is not written.
        private static void WriteSub<T>(int field, T obj, Action<T, ProtoWriter> write, ProtoWriter dest) {
            if ((obj == null)) {
                return;
            }
            // The String wire-type header must come first; StartSubItem and EndSubItem then frame
            // the body written by write as a length-prefixed block, and each StartSubItem needs
            // its EndSubItem with the same token.
            ProtoWriter.WriteFieldHeader(field, WireType.String, dest);
            SubItemToken token = ProtoWriter.StartSubItem(obj, dest);
            write(obj, dest);
            ProtoWriter.EndSubItem(token, dest);
        }

        // A list writes its field once for each element, a dictionary once for each entry.
        private static void WriteAll<T>(int field, IEnumerable<T> values, Action<T, ProtoWriter> write, ProtoWriter dest) {
            // A null or empty collection writes no field, so it reads back as whatever the target
            // list or dictionary already held.
            if ((values == null)) {
                return;
            }
            foreach (T obj in values) {
                WriteSub(field, obj, write, dest);
            }
        }

        /// <summary>
        /// Called right after a header of wire type String: StartSubItem confines the reader to
        /// that length-prefixed block, so the header loop inside read ends at the block's close,
        /// and EndSubItem resumes the outer message. A null obj lets read create the object, while
        /// a given one is filled in place.
        /// </summary>
        private static T ReadSub<T>(T obj, Func<T, ProtoReader, T> read, ProtoReader source) {
            SubItemToken token = ProtoReader.StartSubItem(source);
            obj = read(obj, source);
            ProtoReader.EndSubItem(token, source);
            return obj;
        }

        /// <summary>
        /// Each entry is one pair sub-message, and the indexer assignment means a key seen twice
        /// keeps the later value. Example: a target holding gold 1 and kept 9 that loads gold 5
        /// ends with gold 5 and kept 9.
        /// </summary>
        private static void ReadEntry<K, V>(Dictionary<K, V> dict, Func<KeyValuePair<K, V>, ProtoReader, KeyValuePair<K, V>> read, ProtoReader source) {
            KeyValuePair<K, V> pair = ReadSub(new KeyValuePair<K, V>(), read, source);
            dict[pair.Key] = pair.Value;
        }

        /// <summary>
        /// Key and value fields may arrive in either order. A field missing from the stream leaves
        /// the incoming pair's key or value, which for the new pair from ReadEntry is null or zero.
        /// KeyValuePair cannot be changed in place, so a new pair is returned.
        /// </summary>
        private static KeyValuePair<K, V> ReadPair<K, V>(KeyValuePair<K, V> obj, ProtoReader source, Func<ProtoReader, K> readKey, Func<ProtoReader, V> readValue) {
            K key = obj.Key;
            V value = obj.Value;
            int num;
            while ((num = source.ReadFieldHeader()) > 0) {
                switch (num) {
                    case 1: key = readKey(source); break;
                    case 2: value = readValue(source); break;
                    default: source.SkipField(); break;
                }
            }
            return new KeyValuePair<K, V>(key, value);
        }

        // Like Read(Cell): the instance is created and noted on the first field header when none was given, a
        // given one is filled in place, and an empty message gives a fresh instance.
        private static T ReadMessage<T>(T obj, ProtoReader source, Action<T, int> readField) where T : class, new() {
            int num;
            while ((num = source.ReadFieldHeader()) > 0) {
                // Create runs before readField so the object exists when a field is stored; after
                // the first header, obj is non-null and Create just returns it.
                obj = Create(obj, source);
                readField(obj, num);
            }
            return Create(obj, source);
        }

        /// <summary>
        /// A newly constructed instance is passed to ProtoReader.NoteObject before any of its
        /// fields are filled; a given instance is returned as is and is not noted.
        /// </summary>
        private static T Create<T>(T obj, ProtoReader source) where T : class, new() {
            if ((obj == null)) {
                obj = new T();
                ProtoReader.NoteObject(obj, source);
            }
            return obj;
        }
    }
}
