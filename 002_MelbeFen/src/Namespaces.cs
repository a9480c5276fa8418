// Namespaces that files import but that hold nothing yet; each is declared so that its using compiles.
namespace MelbeFen.Half {}
namespace MelbeFen.Physics {}
namespace MelbeFen.Setting {}
namespace MelbeFen.Resource {}
namespace MelbeFen.Import {}
