/*
 * Shows a student's full name, looked up by Id in the injected local store during initialization;
 * the first render comes before the lookup finishes, so the name appears on a later render.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary.Components.PartialRenderer
{
    [Authorize]
    public partial class StudentPartial : ComponentBase
    {
        [Parameter]
        public StudentId Id { get; set; }

        [Inject]
        ILocalDataAccess<StudentDetailsModel> StudentDb { get; set; }

        StudentDetailsModel _student;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Null-safe, so that early render shows nothing instead of throwing.
            builder.AddContent(0, _student?.Fullname());
        }

        protected override async Task OnInitializedAsync()
        {
            // Runs only at initialization, so a later Id change doesn't reload the student.
            _student = await StudentDb.SelectOne(p => p.Id == Id);
        }

    }
}
