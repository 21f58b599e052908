/*
 * Exposes the generated Android resource constants under this namespace.
 */
namespace Galrotro.AllPlatform;

public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant
{
}
