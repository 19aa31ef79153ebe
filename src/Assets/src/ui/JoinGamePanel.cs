using UnityEngine.UIElements;

// The Join Game panel of the main menu: the address of a server ("joinAddress", the last one joined to begin with) and
// a "joinGame" button that joins it through the menu actions.
public class JoinGamePanel : MenuViewPanel {
    public JoinGamePanel(IMenuActions actions) {
        AddToClassList("menu-view-panel--join-game");

        Label title = new("Join Game");
        title.AddToClassList("load-game-title");
        Add(title);

        TextField address = new() { name = "joinAddress", value = PiperMain.p.settings.lastServerAddress };
        address.AddToClassList("join-game-address");
        Add(address);

        Button join = new(() => {
            string trimmed = address.value.Trim();
            if (trimmed != "") actions.JoinGame(trimmed);
        }) { name = "joinGame", text = "Join" };
        join.AddToClassList("join-game-button");
        Add(join);
    }
}
