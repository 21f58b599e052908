/*
 * Subscribes the dashboard to success messages, then loads the signed-in user's moderator record,
 * the session roles and the license's classes, subjects, sessions and terms, and finally calls
 * SetUp.
 */
using CommonLibrary.Models;
using CommonLibrary.Processor;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using UIApplicationLayer.DataAccess;

namespace Galrotro.UILibrary.Components.AAAComponent;

public partial class ExamDashboardComponent : ComponentBase, IDisposable
{
    // A page left behind stops hearing the saves of other pages.
    public void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

    protected override async Task OnInitializedAsync()
    {
        // The check keeps a repeated initialization from registering this page twice, which the
        // messenger would refuse.
        if (!WeakReferenceMessenger.Default.IsRegistered<SuccessfulActionModel>(this))
            WeakReferenceMessenger.Default.Register<SuccessfulActionModel>(this, OnActionCompleted);

        var mod = await ModeratorTeamDb.SelectOne(p => p.UserId == SessionVariables.UserId);

        _moderatorSubject = mod;
        _roles = SessionVariables.Roles();
        // Online runs show one item per page; any other run type shows three.
        _dataListPageSize = Functions.RunType == AppRunType.Online ? 1 : 3;

        _allClasses = await ClassDb.Select(p => p.LicenseId == SessionVariables.LicenseId);

        _allSubjects = await SubjectDb.Select(p => p.LicenseId == SessionVariables.LicenseId);

        _sessionList = await SessionDb.Select(p => p.LicenseId == SessionVariables.LicenseId);

        _termList = await TermDb.Select(p => p.LicenseId == SessionVariables.LicenseId);

        // Runs only after every list above is assigned.
        await SetUp();
    }
}
