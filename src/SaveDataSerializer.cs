/*
 * Reads and writes save data in protobuf format through a fixed type model. A static table gives
 * each save type, including Unity's Vector3 and several KeyValuePair types, a key from 0 to 29.
 * GetKeyImpl looks a type up in that table, and Serialize and Deserialize switch on the key to
 * reach that type's own Write or Read. Deserialize receives either an existing instance or null,
 * so reading can merge into an object that is already populated. Value types go through small
 * boxing helpers that start from a default value when none is given. Cell's reader decodes its two
 * integer fields by field number.
 */
using SaveData;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using ProtoBuf;
using ProtoBuf.Meta;
using UnityEngine;

#pragma warning disable CS1591, CS0612, CS3021, IDE1006
namespace SaveData
{
    public sealed partial class SaveDataSerializer : ProtoBuf.Meta.TypeModel {
        
        /// <summary>
        /// Decodes one Cell message and merges it into obj when obj is not null. Only fields
        /// present in the input overwrite x or y, so a field missing from the stream keeps the
        /// value obj already had, or the constructor's value on a fresh Cell.
        /// </summary>
        private static Cell Read(Cell obj, ProtoBuf.ProtoReader source) {
            int num;
            // ReadFieldHeader returns the next field number, and a result of 0 or below ends this
            // message. For example, input holding field 1 = 4 and then field 2 = -1 sets x to 4
            // and y to -1, and the loop then stops.
            while ((num = source.ReadFieldHeader()) > 0) {
                switch (num) {
                    case 1:
                        // The Cell is created only when the first field arrives and none was
                        // passed in, so a caller-supplied instance is reused. NoteObject registers
                        // a newly created Cell with the reader as soon as it exists.
                        if ((obj == null)) {
                            obj = new Cell();
                            ProtoBuf.ProtoReader.NoteObject(obj, source);
                        }
                        obj.x = source.ReadInt32();
                        break;
                    case 2:
                        if ((obj == null)) {
                            obj = new Cell();
                            ProtoBuf.ProtoReader.NoteObject(obj, source);
                        }
                        obj.y = source.ReadInt32();
                        break;
                    // Unknown field numbers are skipped, not rejected. A stream that also carries
                    // field 3 still yields a Cell built from fields 1 and 2, and SkipField
                    // consumes field 3's payload so the next header read starts in the right
                    // place.
                    default:
                        if ((obj == null)) {
                            obj = new Cell();
                            ProtoBuf.ProtoReader.NoteObject(obj, source);
                        }
                        source.SkipField();
                        break;
                }
            }
            // An empty message never enters the loop body, so without this step a null obj would
            // come back as null. Here it becomes a freshly constructed Cell instead.
            if ((obj == null)) {
                obj = new Cell();
                ProtoBuf.ProtoReader.NoteObject(obj, source);
            }
            return obj;
        }
        
        /// <summary>
        /// Fills the type-to-key table once, before any member of the class is used. Each number
        /// here must match the case with the same number in both Serialize and Deserialize.
        /// Renumbering an entry without also changing both switches would send values to the wrong
        /// Write or Read.
        /// </summary>
        static SaveDataSerializer() {
            // The capacity of 30 equals the number of entries, keys 0 through 29. The dictionary
            // matches a Type exactly, so a subclass of a listed class, or a KeyValuePair with
            // other type arguments, gets no key.
            knownTypes = new Dictionary<Type, int>(30)
            {
                { typeof(Campaign), 0 },
                { typeof(General), 1 },
                { typeof(SaveFile), 2 },
                { typeof(Vector3), 3 },
                { typeof(Item), 4 },
                { typeof(Character), 5 },
                { typeof(Quest), 6 },
                { typeof(Dungeon), 7 },
                { typeof(SecretEncounter), 8 },
                { typeof(KeyValuePair<string, int>), 9 },
                { typeof(MonsterEntry), 10 },
                { typeof(Achievements), 11 },
                { typeof(KeyValuePair<int, string>), 12 },
                { typeof(DailyChallenge), 13 },
                { typeof(KeyValuePair<string, string>), 14 },
                { typeof(Goodies), 15 },
                { typeof(ParadoxAccount), 16 },
                { typeof(QuestState), 17 },
                { typeof(DungeonFloor), 18 },
                { typeof(SecretEncounterState), 19 },
                { typeof(SubEncounterState), 20 },
                { typeof(KeyValuePair<AchievementID, int>), 21 },
                { typeof(DailyChallenge.ChallengeType), 22 },
                { typeof(DailyChallenge.RewardType), 23 },
                { typeof(KeyValuePair<GoodieSlot, string>), 24 },
                { typeof(DungeonRoom), 25 },
                { typeof(AchievementID), 26 },
                { typeof(GoodieSlot), 27 },
                { typeof(DungeonEvent), 28 },
                { typeof(Cell), 29}
            };
        }
        
        /// <summary>
        /// Returns the key registered for the exact type given. Serialize and Deserialize expect
        /// keys that come from this lookup.
        /// </summary>
        protected override int GetKeyImpl(Type type) {
            int key;
            if (knownTypes.TryGetValue(type, out key))
            {
                return key;
            }
            // -1 marks a type the table does not list. For example, typeof(int) or typeof(Cell[])
            // both return -1.
            return -1;
        }
        
        /// <summary>
        /// Casts the boxed value to the type registered under key, so the cast's static type picks
        /// the matching Write overload. If the value's runtime type differs from the key's type,
        /// the cast throws InvalidCastException before anything is written.
        /// </summary>
        protected override void Serialize(int key, object value, ProtoBuf.ProtoWriter dest)
        {
            switch (key) {
                case 0:
                    Write(((Campaign)value), dest);
                    break;
                case 1:
                    Write(((General)value), dest);
                    break;
                case 2:
                    Write(((SaveFile)value), dest);
                    break;
                case 3:
                    Write(((Vector3)value), dest);
                    break;
                case 4:
                    Write(((Item)value), dest);
                    break;
                case 5:
                    Write(((Character)value), dest);
                    break;
                case 6:
                    Write(((Quest)value), dest);
                    break;
                case 7:
                    Write(((Dungeon)value), dest);
                    break;
                case 8:
                    Write(((SecretEncounter)value), dest);
                    break;
                case 9:
                    Write(((KeyValuePair<string, int>)value), dest);
                    break;
                case 10:
                    Write(((MonsterEntry)value), dest);
                    break;
                case 11:
                    Write(((Achievements)value), dest);
                    break;
                case 12:
                    Write(((KeyValuePair<int, string>)value), dest);
                    break;
                case 13:
                    Write(((DailyChallenge)value), dest);
                    break;
                case 14:
                    Write(((KeyValuePair<string, string>)value), dest);
                    break;
                case 15:
                    Write(((Goodies)value), dest);
                    break;
                case 16:
                    Write(((ParadoxAccount)value), dest);
                    break;
                case 17:
                    Write(((QuestState)value), dest);
                    break;
                case 18:
                    Write(((DungeonFloor)value), dest);
                    break;
                case 19:
                    Write(((SecretEncounterState)value), dest);
                    break;
                case 20:
                    Write(((SubEncounterState)value), dest);
                    break;
                case 21:
                    Write(((KeyValuePair<AchievementID, int>)value), dest);
                    break;
                case 22:
                    Write(((DailyChallenge.ChallengeType)value), dest);
                    break;
                case 23:
                    Write(((DailyChallenge.RewardType)value), dest);
                    break;
                case 24:
                    Write(((KeyValuePair<GoodieSlot, string>)value), dest);
                    break;
                case 25:
                    Write(((DungeonRoom)value), dest);
                    break;
                case 26:
                    Write(((AchievementID)value), dest);
                    break;
                case 27:
                    Write(((GoodieSlot)value), dest);
                    break;
                case 28:
                    Write(((DungeonEvent)value), dest);
                    break;
                case 29:
                    Write(((Cell)value), dest);
                    break;
                // A key outside 0 to 29 writes nothing and raises no error.
                default:
                    break;
            }
        }
        
        /// <summary>
        /// The value is either an existing instance to merge into or null. Reference types go
        /// straight to Read, which creates the instance when given null. Struct and enum keys go
        /// through the helpers below, because unboxing null into a value type would throw. Any
        /// key without a case returns null.
        /// </summary>
        protected override object Deserialize(int key, object value, ProtoBuf.ProtoReader source)
        {
            // The caller should keep the returned object rather than the one it passed in. For a
            // value-type key, the result is a new box.
            switch (key) {
                case 0:
                    return Read(((Campaign)value), source);
                case 1:
                    return Read(((General)value), source);
                case 2:
                    return Read(((SaveFile)value), source);
                case 3:
                    return ReadVector3(value, source);
                case 4:
                    return Read(((Item)value), source);
                case 5:
                    return Read(((Character)value), source);
                case 6:
                    return Read(((Quest)value), source);
                case 7:
                    return Read(((Dungeon)value), source);
                case 8:
                    return Read(((SecretEncounter)value), source);
                case 9:
                    return ReadStringIntPair(value, source);
                case 10:
                    return Read(((MonsterEntry)value), source);
                case 11:
                    return Read(((Achievements)value), source);
                case 12:
                    return ReadIntStringPair(value, source);
                case 13:
                    return Read(((DailyChallenge)value), source);
                case 14:
                    return ReadStringStringPair(value, source);
                case 15:
                    return Read(((Goodies)value), source);
                case 16:
                    return Read(((ParadoxAccount)value), source);
                case 17:
                    return ReadQuestState(value, source);
                case 18:
                    return Read(((DungeonFloor)value), source);
                case 19:
                    return ReadSecretEncounterState(value, source);
                case 20:
                    return ReadSubEncounterState(value, source);
                case 21:
                    return ReadAchievementPair(value, source);
                case 22:
                    return ReadChallengeType(value, source);
                case 23:
                    return ReadRewardType(value, source);
                case 24:
                    return ReadGoodiePair(value, source);
                case 25:
                    return Read(((DungeonRoom)value), source);
                case 26:
                    return ReadAchievementID(value, source);
                case 27:
                    return ReadGoodieSlot(value, source);
                case 28:
                    return Read(((DungeonEvent)value), source);
                case 29:
                    return Read(((Cell)value), source);
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Unboxes an incoming Vector3 so its current components are the starting point, or else
        /// starts from new Vector3(), which is (0, 0, 0). Either way, Read's struct result is boxed
        /// again on return, so the caller gets a new object and the box passed in stays as it was.
        /// </summary>
        internal static object ReadVector3(object obj, ProtoBuf.ProtoReader reader) {
            if ((obj != null)) {
                return Read(((Vector3)obj), reader);
            }
            return Read(new Vector3(), reader);
        }
        
        /// <summary>
        /// A string-to-int pair with no incoming value starts from the default pair, whose Key is
        /// null and Value is 0. Because a KeyValuePair's members are read-only, the pair the caller
        /// receives is whatever Read builds and returns.
        /// </summary>
        internal static object ReadStringIntPair(object obj, ProtoBuf.ProtoReader reader) {
            if ((obj != null)) {
                return Read(((KeyValuePair<string, int>)obj), reader);
            }
            return Read(new KeyValuePair<string, int>(), reader);
        }
        
        /// <summary>
        /// With no incoming value, the int-to-string pair starts with Key 0 and Value null.
        /// </summary>
        internal static object ReadIntStringPair(object obj, ProtoBuf.ProtoReader reader) {
            if ((obj != null)) {
                return Read(((KeyValuePair<int, string>)obj), reader);
            }
            return Read(new KeyValuePair<int, string>(), reader);
        }
        
        /// <summary>
        /// With no incoming value, the string-to-string pair starts with both Key and Value null.
        /// </summary>
        internal static object ReadStringStringPair(object obj, ProtoBuf.ProtoReader reader) {
            if ((obj != null)) {
                return Read(((KeyValuePair<string, string>)obj), reader);
            }
            return Read(new KeyValuePair<string, string>(), reader);
        }
        
        /// <summary>
        /// new QuestState() gives the type's default value, which Read starts from when there is
        /// nothing to merge into.
        /// </summary>
        internal static object ReadQuestState(object obj, ProtoBuf.ProtoReader reader) {
            if ((obj != null)) {
                return Read(((QuestState)obj), reader);
            }
            return Read(new QuestState(), reader);
        }
        
        /// <summary>
        /// A boxed SecretEncounterState passed in is unboxed into a copy, so merging never changes
        /// the caller's box.
        /// </summary>
        internal static object ReadSecretEncounterState(object obj, ProtoBuf.ProtoReader reader) {
            if ((obj != null)) {
                return Read(((SecretEncounterState)obj), reader);
            }
            return Read(new SecretEncounterState(), reader);
        }
        
        /// <summary>
        /// A null value stands for no existing state, so Read starts from the type's default
        /// SubEncounterState.
        /// </summary>
        internal static object ReadSubEncounterState(object obj, ProtoBuf.ProtoReader reader) {
            if ((obj != null)) {
                return Read(((SubEncounterState)obj), reader);
            }
            return Read(new SubEncounterState(), reader);
        }
        
        /// <summary>
        /// The achievement pair is keyed by AchievementID. When no pair is given, it starts from
        /// the default pair: the default AchievementID and a count of 0.
        /// </summary>
        internal static object ReadAchievementPair(object obj, ProtoBuf.ProtoReader reader) {
            if ((obj != null)) {
                return Read(((KeyValuePair<AchievementID, int>)obj), reader);
            }
            return Read(new KeyValuePair<AchievementID, int>(), reader);
        }
        
        /// <summary>
        /// ChallengeType is nested in DailyChallenge. When nothing is passed in, it starts from its
        /// default value before Read runs.
        /// </summary>
        internal static object ReadChallengeType(object obj, ProtoBuf.ProtoReader reader) {
            if ((obj != null)) {
                return Read(((DailyChallenge.ChallengeType)obj), reader);
            }
            return Read(new DailyChallenge.ChallengeType(), reader);
        }
        
        /// <summary>
        /// RewardType is nested in DailyChallenge and follows the same pattern. An incoming value
        /// is unboxed first; otherwise Read starts from the default value.
        /// </summary>
        internal static object ReadRewardType(object obj, ProtoBuf.ProtoReader reader) {
            if ((obj != null)) {
                return Read(((DailyChallenge.RewardType)obj), reader);
            }
            return Read(new DailyChallenge.RewardType(), reader);
        }
        
        /// <summary>
        /// When no pair is given, the goodie pair starts with the default GoodieSlot as its key and
        /// a null string as its value.
        /// </summary>
        internal static object ReadGoodiePair(object obj, ProtoBuf.ProtoReader reader) {
            if ((obj != null)) {
                return Read(((KeyValuePair<GoodieSlot, string>)obj), reader);
            }
            return Read(new KeyValuePair<GoodieSlot, string>(), reader);
        }
        
        /// <summary>
        /// With no incoming value, AchievementID starts from its default before Read runs.
        /// </summary>
        internal static object ReadAchievementID(object obj, ProtoBuf.ProtoReader reader) {
            if ((obj != null)) {
                return Read(((AchievementID)obj), reader);
            }
            return Read(new AchievementID(), reader);
        }
        
        /// <summary>
        /// GoodieSlot follows the same pattern as the other helpers, and its result comes back in a
        /// new box.
        /// </summary>
        internal static object ReadGoodieSlot(object obj, ProtoBuf.ProtoReader reader) {
            if ((obj != null)) {
                return Read(((GoodieSlot)obj), reader);
            }
            return Read(new GoodieSlot(), reader);
        }
    }
}
#pragma warning restore CS1591, CS0612, CS3021, IDE1006
