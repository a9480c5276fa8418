// Namespaces that files import but that hold nothing yet; each is declared so that its using compiles.
// A namespace without a type does not reach another assembly, so those the game imports hold a placeholder.
namespace MelbeFen.Half {}
namespace MelbeFen.Physics {}
namespace MelbeFen.Animation { internal static class Placeholder {} }
namespace MelbeFen.Effect { internal static class Placeholder {} }
namespace MelbeFen.Setting {}
namespace MelbeFen.Resource {}
namespace MelbeFen.Import {}
namespace MelbeFen.Motion { internal static class Placeholder {} }
