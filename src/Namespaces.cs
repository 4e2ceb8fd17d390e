namespace Stores { }
namespace Stores.Requests { }
namespace Stores.Error { }
namespace Assets.Scripts { }
