/*
 * An empty class that carries only the authorize attribute.
 */
using Microsoft.AspNetCore.Authorization;

namespace Galrotro.Desktop.Components;

[Authorize]
public class _Imports;
