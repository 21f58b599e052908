/*
 * Works out an image source for one student each time the parameters change, and shows it as a
 * small square picture. When there is no source, it shows a generic account icon instead.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary.Components.MiniComponent;

/// <summary>
/// The student's passport in a list row: from the local student record when UseLocalPassport, else from DirectUrl.
/// </summary>
[Authorize]
public class StudentPassport : ComponentBase
{
    [Inject] private ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; } = default!;

    [Parameter] public bool UseLocalPassport { get; set; }
    [Parameter] public StudentId StudentId { get; set; }
    [Parameter] public string DirectUrl { get; set; } = string.Empty;

    private string _source = string.Empty;

    protected override async Task OnParametersSetAsync()
    {
        // DirectUrl is the fallback. It stays when UseLocalPassport is off, when no student has
        // the id, or when the student has neither stored image bytes nor a URL of its own.
        _source = DirectUrl;
        if (!UseLocalPassport)
            return;

        var student = await StudentDb.SelectOne(p => p.Id == StudentId);
        if (student is { Passport.Length: > 0 })
            _source = $"data:image/{(string.IsNullOrWhiteSpace(student.Extension) ? "png" : student.Extension.TrimStart('.'))};base64,{Convert.ToBase64String(student.Passport)}";
        else if (!string.IsNullOrWhiteSpace(student?.DirectUrl))
            _source = student.DirectUrl;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (string.IsNullOrWhiteSpace(_source))
        {
            builder.OpenComponent<Radzen.Blazor.RadzenIcon>(0);
            builder.AddComponentParameter(1, "Icon", "account_circle");
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<Radzen.Blazor.RadzenImage>(2);
        builder.AddComponentParameter(3, "Path", _source);
        builder.AddComponentParameter(4, "AlternateText", "Passport");
        builder.AddComponentParameter(5, "Style", "width: 50px; height: 50px; object-fit: cover; border-radius: 4px");
        builder.CloseComponent();
    }
}
