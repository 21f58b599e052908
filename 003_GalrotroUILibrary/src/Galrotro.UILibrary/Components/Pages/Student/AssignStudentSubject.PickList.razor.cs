using CommonLibrary.Authentication;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using ManagementUI.Components.Layout;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Radzen;
using UIApplicationLayer.Authentication;
using UIApplicationLayer.Processors;
using UIApplicationLayer.Processors.SignalrSync;
using Action = CommonLibrary.Models.Action;

namespace Galrotro.UILibrary.Components.Pages.Student;

public partial class AssignStudentSubject
{
}
