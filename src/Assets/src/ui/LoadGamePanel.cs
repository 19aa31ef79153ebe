using System;
using System.IO;
using System.Linq;
using UnityEngine.UIElements;

// The Load Game panel of the main and escape menus: the saves (*.bin) in the save folder, newest first, each a button
// named after its file that loads it through the menu actions; a save this build can't read is listed greyed out.
public class LoadGamePanel : MenuViewPanel {
    readonly IMenuActions actions;
    readonly ScrollView list;

    public LoadGamePanel(IMenuActions actions) {
        this.actions = actions;
        AddToClassList("menu-view-panel--load-game");

        Label title = new("Load Game");
        title.AddToClassList("load-game-title");
        Add(title);

        list = new ScrollView(ScrollViewMode.Vertical);
        list.AddToClassList("load-game-list");
        Add(list);

        RefreshList();
    }

    public void RefreshList() {
        list.Clear();
        DirectoryInfo folder = new(Constants.saveGameFolder);
        // A missing folder counts as no saves. Newest is by last write time.
        FileInfo[] saves = folder.Exists
            ? folder.GetFiles("*.bin").OrderByDescending(f => f.LastWriteTime).ToArray()
            : Array.Empty<FileInfo>();
        if (saves.Length == 0) {
            Label empty = new("No saved games");
            empty.AddToClassList("load-game-empty");
            list.Add(empty);
            return;
        }
        foreach (FileInfo save in saves) {
            string fileName = save.Name;
            // Per-entry copy for the click handler. The button's name keeps the extension, its
            // text drops it.
            Button entry = new(() => actions.LoadGame(fileName)) { name = fileName, text = Path.GetFileNameWithoutExtension(fileName) };
            entry.AddToClassList("load-game-entry");
            Label details = new();
            details.AddToClassList("load-game-entry-details");
            entry.Add(details);
            // A short file gives a header under 20 bytes.
            if (!World.TryReadSaveVersion(ReadHeader(save), out int version, out ulong currentTick)) {
                details.text = "Not a save file";
                entry.SetEnabled(false);
            } else if (version != Constants.saveVersion) {
                details.text = $"Save version {version}, this build loads version {Constants.saveVersion}";
                entry.SetEnabled(false);
            } else {
                // Integer division drops the fraction of a second.
                details.text = save.LastWriteTime.ToString("yyyy-MM-dd HH:mm") + "  " + Utils.formatSecondsAsTime(currentTick / Constants.TICKS_PER_SECOND);
            }
            list.Add(entry);
        }
    }

    // The first bytes of the file, which hold its save version and tick.
    static byte[] ReadHeader(FileInfo file) {
        byte[] header = new byte[20];
        using FileStream stream = file.OpenRead();
        // A short file yields fewer bytes instead of throwing. The resize makes the array length
        // equal to what was read.
        int read = stream.ReadAtLeast(header, header.Length, throwOnEndOfStream: false);
        Array.Resize(ref header, read);
        return header;
    }
}
