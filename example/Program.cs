/*
 * Builds a small SaveFile, writes it with SaveDataSerializer to the path from the first argument
 * or to save.bin, reads the file back into a new object, and prints the file size and each loaded
 * item, character, quest and goodie.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SaveData;

// Saves a small SaveFile to the file named by the argument, loads it back and prints what was loaded.
string path = args.Length > 0 ? args[0] : "save.bin";
var saveFile = new SaveFile {
    campaign = new Campaign {
        items = { new Item { id = "sword" }, new Item { id = "potion" } },
        characters = { new Character { name = "Ada" } },
        quests = { new Quest { id = "rescue", state = QuestState.Active } },
    },
    general = new General { goodies = new Goodies { slots = { [GoodieSlot.Table] = "lamp" } } },
};
var serializer = new SaveDataSerializer();
using (FileStream file = File.Create(path)) {
    serializer.Serialize(file, saveFile);
}
SaveFile loaded;
using (FileStream file = File.OpenRead(path)) {
    // A null target makes Deserialize build a new object of the requested type, so the cast to
    // SaveFile holds.
    loaded = (SaveFile)serializer.Deserialize(file, null, typeof(SaveFile));
}
// This runs after both using blocks, once the file is closed.
Console.WriteLine($"{path}: {new FileInfo(path).Length} bytes");
foreach (Item item in loaded.campaign.items) {
    Console.WriteLine($"item: {item.id}");
}
foreach (Character character in loaded.campaign.characters) {
    Console.WriteLine($"character: {character.name}");
}
foreach (Quest quest in loaded.campaign.quests) {
    Console.WriteLine($"quest: {quest.id} ({quest.state})");
}
foreach (KeyValuePair<GoodieSlot, string> goodie in loaded.general.goodies.slots) {
    Console.WriteLine($"goodie: {goodie.Value} on the {goodie.Key}");
}
