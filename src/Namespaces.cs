// Namespaces that files import but use nothing from: declared empty so that their "using" lines compile.
namespace Stores { }
namespace Stores.Requests { }
namespace Stores.Error { }
namespace Assets.Scripts { }
namespace SmartFoxClientAPI.Requests { }
namespace Mopsicus.Plugins { }
namespace MovementEffects { }
namespace UnityEngine.Networking { }
