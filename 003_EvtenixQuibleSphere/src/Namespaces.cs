// Namespaces the files import for types that live elsewhere in the game; none that these files use.
namespace Evtenix.GoldPlayer { }
namespace Evtenix.HertzLib.IO { }
namespace Evtenix.QuibleSphere.Enemies { }
namespace Evtenix.QuibleSphere.ScriptableObjects { }
namespace Evtenix.QuibleSphere.Levels { }
namespace Evtenix.QuibleSphere.Levels.Export { }
namespace Evtenix.QuibleSphere.Mods { }
namespace Evtenix.QuibleSphere.Saving { }
namespace Evtenix.QuibleSphere.Utilities { }
