// The namespaces that the first commit's `using` lines name; none of the game's types here belongs in them.
namespace UI.Core { }
namespace UI.Screens.MainMenu { }
namespace Welremex { }
namespace Play.Items { }
namespace Recipes { }
namespace PipeAPI { }
