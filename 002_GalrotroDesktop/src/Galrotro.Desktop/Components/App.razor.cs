using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Galrotro.Desktop.Components;

[Authorize]
public partial class App : ComponentBase
{
}
