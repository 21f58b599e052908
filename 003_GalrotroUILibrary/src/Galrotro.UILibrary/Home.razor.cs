/*
 * Renders the authorized root page: a browser title of "Home - " plus the session's school name,
 * an h1 greeting the signed-in staff member, then the school name as plain text. Initialization
 * loads the staff record whose Id equals the session's user id into _staff, which the greeting
 * reads.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary;

[Authorize]
[Route("/")]
public class Home : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(2, "Home - ");
            titleBuilder.AddContent(3, SessionVariable.SchoolName);
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(4, "\r\n\r\n");

        builder.OpenElement(5, "h1");
        builder.AddContent(6, "Hello ");
        // _staff stays null until the lookup in OnInitializedAsync completes, so the first render
        // shows just "Hello "; Blazor renders again after initialization, and that pass fills in
        // the name.
        builder.AddContent(7, _staff?.Fullname());
        builder.CloseElement();

        builder.AddMarkupContent(8, "\r\n\r\n");
        builder.AddContent(9, SessionVariable.SchoolName);
    }

    protected override async Task OnInitializedAsync()
        => this._staff = await StaffDb.SelectOne(p => p.Id == SessionVariable.UserId)!;

    [Inject] private ILocalDataAccess<StaffModel> StaffDb { get; set; } = default!;
    [Inject] private UserLocalData SessionVariable { get; set; } = default!;

    private StaffModel? _staff;
}
