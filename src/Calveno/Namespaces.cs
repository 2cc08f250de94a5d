// Namespaces that files import and take nothing from: the scene behaviour's three, and MEC, the
// coroutine store asset's, which LuaText imports.
namespace Calveno.Extensions
{
}

namespace Calveno.Loader
{
}

namespace Calveno.Util
{
}

namespace MEC
{
}
