/*
 * Each public method runs one Synchronise<T> pass for a model type. Synchronise uses the caller's
 * name to find the same-named non-public static method of SynchroniseGenerator and reads its
 * SyncServerAttribute<T> for the controller, action and upload roles. If the user holds any upload
 * role, local records whose LastModified is still default go up in batches, and the server's
 * copies are written back. Then everything the server changed since the newest local LastModified
 * comes down and is written locally.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using CommonLibrary.Models;
using CommonLibrary.Processor;
using Microsoft.Extensions.DependencyInjection;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;

namespace UIApplicationLayer.Processors;

/// <summary>
/// The synchronisation that each [SyncServer] declaration of <see cref="SynchroniseGenerator"/> describes:
/// local records not yet sent (LastModified = default) go up when the user holds an upload role,
/// and what changed on the server since the newest local record comes down.
/// </summary>
public class ClientServerSynchronise(IServiceProvider serviceProvider, IHttpClientService httpClient, UserLocalData sessionVariables) : IClientServerSynchronise
{
    /// <summary>
    /// For example, 23 pending records are sent as batches of 10, 10 and 3.
    /// </summary>
    private const int BatchSize = 10;
    /// <summary>
    /// A batch that gets no answer five times in a row is skipped. Its records keep the default
    /// LastModified and are picked up again on the next pass.
    /// </summary>
    private const int Attempts = 5;

    public Task SynchroniseSchoolDetails() => Synchronise<SchoolDetailsModel>();
    public Task SynchroniseStaff() => Synchronise<StaffModel>();
    public Task SynchroniseClass() => Synchronise<SchoolClassesModel>();
    public Task SynchroniseClassArm() => Synchronise<ClassArmsModel>();
    public Task SynchroniseDepartment() => Synchronise<DepartmentModel>();
    public Task SynchroniseSubject() => Synchronise<SubjectModel>();
    public Task SynchroniseStudentSubject() => Synchronise<StudentSubjectModel>();
    public Task SynchroniseClassTeacher() => Synchronise<ClassTeacherModel>();
    public Task SynchroniseAffective() => Synchronise<AffectiveTypesModel>();
    public Task SynchronisePsychomotor() => Synchronise<AffectivePsychMotorModel>();
    public Task SynchroniseAssessment() => Synchronise<ContinuousAssessmentModel>();
    public Task SynchroniseStudentAssessment() => Synchronise<StudentAssessmentModel>();
    public Task SynchroniseSchoolFees() => Synchronise<SchoolFeeModel>();
    public Task SynchroniseStudentFees() => Synchronise<StudentSchoolFeesModel>();
    public Task SynchroniseUnits() => Synchronise<UnitModel>();
    public Task SynchroniseUnitConverter() => Synchronise<UnitConversionModel>();
    public Task SynchroniseItems() => Synchronise<ItemsModel>();
    public Task SynchroniseStock() => Synchronise<StockModel>();
    public Task SynchroniseStockBooks() => Synchronise<StockBookModel>();
    public Task SynchroniseStudentSales() => Synchronise<StudentSalesModel>();

    /// <summary>
    /// CallerMemberName fills in the public method's name. If SynchroniseGenerator lacks a
    /// non-public static method of that name with SyncServerAttribute&lt;T&gt;, the ! operators
    /// make the lookup throw.
    /// </summary>
    private async Task Synchronise<T>([CallerMemberName] string declaration = "") where T : new()
    {
        var sync = typeof(SynchroniseGenerator).GetMethod(declaration, BindingFlags.NonPublic | BindingFlags.Static)!
            .GetCustomAttribute<SyncServerAttribute<T>>()!;
        var db = serviceProvider.GetRequiredService<ILocalDataAccess<T>>();
        // nameof only supplies the string LastModified. T must have such a property holding a
        // DateTimeOffset, or the lookup or the cast below fails.
        var lastModified = typeof(T).GetProperty(nameof(DepartmentModel.LastModified))!;
        var roles = sessionVariables.Roles();
        var newest = await db.LastSync(Newest<T>(lastModified));
        // With no local record, since stays default and the download asks for everything (GetAll).
        // It is read before the upload step, so the download starts from the local stamp as it was
        // at the start.
        var since = newest is null ? default : (DateTimeOffset)lastModified.GetValue(newest)!;

        // An attribute with no upload roles never uploads.
        if (sync.UploadRoles.Any(roles.Contains))
        {
            // At most 5000 pending records are sent in one pass.
            var pending = await db.Select(Pending<T>(lastModified), 0, 5000);
            foreach (var batch in pending.Chunk(BatchSize))
            {
                for (var attempt = 0; attempt < Attempts; attempt++)
                {
                    // [.. batch] copies the batch array into the List<T> the query model expects.
                    // Each try gets its own 120-second timeout.
                    var stored = await httpClient.HttpClientQuery<List<T>>(new DataQueryModel<List<T>> { TypeEnum = QueryTypeEnum.InsertUpdateOrDelete, Data = [.. batch] },
                        sync.Controller, sync.Action, new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token);
                    // A null reply is treated as a failure and retried at once, with no delay.
                    if (stored is null)
                        continue;

                    // The server's copies replace the local ones, so any LastModified the server
                    // set is kept.
                    foreach (var item in stored)
                        await db.Update(item);
                    break;
                }
            }
        }

        // GetAllSinceLastUpdated is used only when a local stamp exists, with that stamp as
        // LastModified.
        var changes = await httpClient.HttpClientQuery<List<T>>(new DataQueryModel<List<T>> { TypeEnum = since == default ? QueryTypeEnum.GetAll : QueryTypeEnum.GetAllSinceLastUpdated, LastModified = since },
            sync.Controller, sync.Action, new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token);

        // A null reply writes nothing.
        foreach (var item in changes ?? [])
            await db.Update(item);
    }

    /// <summary>
    /// Builds p =&gt; p.LastModified == default(DateTimeOffset) as an expression tree, so the local
    /// store's Select can take it for any T.
    /// </summary>
    private static Expression<Func<T, bool>> Pending<T>(PropertyInfo lastModified)
    {
        var p = Expression.Parameter(typeof(T), "p");
        return Expression.Lambda<Func<T, bool>>(Expression.Equal(Expression.Property(p, lastModified), Expression.Constant(default(DateTimeOffset))), p);
    }

    private static Expression<Func<T, object>> Newest<T>(PropertyInfo lastModified)
    {
        var p = Expression.Parameter(typeof(T), "p");
        // The value is boxed to object to fit the Func<T, object> that LastSync expects.
        return Expression.Lambda<Func<T, object>>(Expression.Convert(Expression.Property(p, lastModified), typeof(object)), p);
    }
}
