using System;

// What the main and escape menus (and their panels) ask the game to do: GameMenuActions in the game, InertMenuActions
// in a standalone preview.
public interface IMenuActions {
    void NewGame();
    void LoadGame(string fileName, bool migrate = false);
    void JoinGame(string address);
    void Save(Action onSaved);
    void StartHosting();
    void StopHosting();
    void Unstuck();
    void QuitToMainMenu();
    void QuitToDesktop();
    void OpenUrl(string url);
}
