/*
 * Declares the _Imports class in the library namespace and marks it with [Authorize]; its Execute
 * method has an empty body, and the class holds no state.
 */
using BootstrapBlazor.Components;
using CommonLibrary;
using CommonLibrary.Enums;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary;

[Authorize]
public class _Imports
{
    protected void Execute()
    {
    }
}
