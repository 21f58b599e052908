/*
 * Applies [Authorize] to an empty _Imports class.
 */
using Microsoft.AspNetCore.Authorization;
namespace Galrotro.AllPlatform.Components;

[Authorize]
public class _Imports
{
}
