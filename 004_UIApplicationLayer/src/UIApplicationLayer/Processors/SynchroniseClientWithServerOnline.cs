/*
 * Brings local copies of principal comments, student details, teacher subjects, questions,
 * moderation data, school sessions with their terms, and registration numbers into line with what
 * the server returns. Each sync method follows one pattern: it sets SynchroniseLockStatus to its
 * section, reports a progress percentage, and fetches the server list with a token from
 * TokenGenerator or Token. It then upserts server items that are new locally or fail the timestamp
 * check, and removes local items the server no longer returns. Some sections also send a bulk
 * delete to the server before the local removal. Server calls go through extension methods on the
 * URL string and local storage through LocalDataProcessor, and all methods share
 * SynchroniseLockStatus, Logger, SchoolProcessorUrl and kp.
 */
using AsyncAwaitBestPractices;

using System.Net.WebSockets;

using CommonLibrary.Models;
using CommonLibrary.Processor;

using UIApplicationLayer.Processors.Extensions;

using static CommonLibrary.Models.ApplicationRoles;
using static CommonLibrary.Models.ScheduledAction;

using Exception = System.Exception;
namespace UIApplicationLayer.Processors;

public partial class SynchroniseClientWithServer : IClientServerSynchronization
{
    #region Comment
    /// <summary>
    /// Reconciles principal comments against classRoomTeacherProcessorUrl instead of
    /// SchoolProcessorUrl. localData is the caller's snapshot of local rows and is not reloaded, so
    /// it is the baseline for both diffs below.
    /// </summary>
    async Task SyncPrincipalComments (List <PrincipalTeachersCommentModel> localData, string classRoomTeacherProcessorUrl)
    {
        // The section is recorded before the first await, so it names this stage for the whole
        // time the network calls below are running.
        SynchroniseLockStatus = SynchroniseLockStatus.PrincipalComment;
        await OnSynchronizeProgressChanged (25);

        // The model name is the token route, and the bulk delete below uses the same name with a
        // /Bulk suffix.
        var @get = await classRoomTeacherProcessorUrl.GetListAsync <PrincipalTeachersCommentModel>(TokenGenerator (nameof(PrincipalTeachersCommentModel), classRoomTeacherProcessorUrl), Logger);

        // The upsert set is every server item whose Id has no local match, or whose LastModified
        // makes CompareDateTimeOffset return false against the local copy. Example: local {A@t1,
        // B@t1}, server {A@t2, C@t3}. C is taken because it is new, A is taken only if
        // CompareDateTimeOffset(t2, t1) is false, and B is ignored here. Each item is matched with
        // FirstOrDefault, so cost grows with the product of both list sizes.
        List <PrincipalTeachersCommentModel>? updatedList = [.. from g in @get
                                                                let check = localData.FirstOrDefault (p => p.Id == g.Id)
                                                                where check == null || !g.LastModified.CompareDateTimeOffset (check.LastModified)
                                                                select g];

        // The list pattern skips the write when nothing changed, so no empty batch is sent.
        if (updatedList is not [])
        {
            await LocalDataProcessor.UpdateListAsync (updatedList);
        }

        // The removal set is local rows whose Id the server no longer returns. Rows whose
        // LastModified is still default are kept, so in the example above B is removed only if it
        // carries a real timestamp.
        List <PrincipalTeachersCommentModel> toRemove = [.. from item in localData
                                                         let check = @get.FirstOrDefault (p => p.Id == item.Id)
                                                         where check == null && item.LastModified != default
                                                         select item];

        if (toRemove is not [])
        {
            // Ids are collected into a list presized to the removal count for the bulk request
            // body.
            List <string?> removable = new (toRemove.Count);

            foreach (var removed in toRemove)
            {
                removable.Add (removed.Id);
            }

            // The server bulk delete is awaited first. If it throws, the local rows below are not
            // removed.
            string res = await classRoomTeacherProcessorUrl.DeleteBulkAsync (TokenGenerator ($"{nameof(PrincipalTeachersCommentModel)}/Bulk", classRoomTeacherProcessorUrl), removable, Logger);

          await LocalDataProcessor.RemoveRangeAsync (toRemove);
        }
    }
    #endregion

    #region Student Details
    /// <summary>
    /// Same reconcile pattern as the comments section, but against SchoolProcessorUrl, and removal
    /// is local only: no delete request goes to the server.
    /// </summary>
    async Task SyncStudentDetails (List <StudentDetailsModel> localData)
    {
        SynchroniseLockStatus = SynchroniseLockStatus.StudentDetail;
        await OnSynchronizeProgressChanged (50);

        // The single-argument TokenGenerator overload is used here, without an explicit URL.
        var get = await SchoolProcessorUrl.GetListAsync <StudentDetailsModel>(TokenGenerator (nameof(StudentDetailsModel)), Logger);

        // Upsert rule: the item is new locally, or CompareDateTimeOffset(server, local) returns
        // false.
        List <StudentDetailsModel> updatedList = [.. from g in get
                                                  let check = localData.FirstOrDefault (p => p.Id == g.Id)
                                                  where check == null || !g.LastModified.CompareDateTimeOffset (check.LastModified)
                                                  select g];
        if (updatedList is not [])
        {
            await LocalDataProcessor.UpdateListAsync (updatedList);
        }

        var students = await LocalDataProcessor.GetListAsync <StudentDetailsModel>(p => p.LicenseId == kp.LicenseId);

        // Local students that are missing from the server response and carry a non-default
        // LastModified are dropped. The extra let only renames the range variable.
        List <StudentDetailsModel>? toRemove = [.. from studentDetailsModel in localData
                                                let check = get.FirstOrDefault (p => p.Id == studentDetailsModel.Id)
                                                let item = studentDetailsModel
                                                where check == null && item.LastModified != default
                                                select item];

        if (toRemove is not [])
        {
            await LocalDataProcessor.RemoveRangeAsync (toRemove);
        }
    }

    #endregion

    #region TeachersSubject
    /// <summary>
    /// Reconciles teacher subjects. formerSubjects is the local baseline, and schoolProcessorUrl
    /// serves both the fetch and the bulk delete.
    /// </summary>
    async Task SyncTeachersSubjects (List <TeachersSubjectModel> formerSubjects, string schoolProcessorUrl)
    {
        string TeachersSubjectProcessorUrl = schoolProcessorUrl;
        SynchroniseLockStatus = SynchroniseLockStatus.TeachersSubject;
        await OnSynchronizeProgressChanged (75);
        var @get = await TeachersSubjectProcessorUrl.GetListAsync <TeachersSubjectModel>(TokenGenerator (nameof(TeachersSubjectModel), TeachersSubjectProcessorUrl), Logger);

        // The helper is called with the local timestamp first and the server one second. An item
        // is upserted when it is new, or when that call returns false.
        List <TeachersSubjectModel> updateList = [.. from teachersSubjectModel in @get
                                                  let g = formerSubjects.FirstOrDefault (p => p.Id == teachersSubjectModel.Id)
                                                  let sub = teachersSubjectModel
                                                  where g == null || !CompareDateTimeOffset (g.LastModified, sub.LastModified)
                                                  select sub];

        if (updateList is not [])
        {
            await LocalDataProcessor.UpdateListAsync (updateList);
        }

        // Exists is the removal test, so every local subject whose Id is absent from the fetched
        // list is chosen, whatever its LastModified. The comments and student sections exempt rows
        // with a default timestamp instead.
        List <TeachersSubjectModel> toDelete = [.. from p in formerSubjects where !@get.Exists (q => q.Id == p.Id) select p];
        if (toDelete is not [])
        {
            // The chosen ids go to the server's bulk route before the local rows are removed. If
            // that call throws, no local removal happens.
            await TeachersSubjectProcessorUrl.DeleteBulkAsync (TokenGenerator ($"{nameof(TeachersSubjectModel)}/Bulk", TeachersSubjectProcessorUrl), toDelete.Select (p => p.Id).ToList(), Logger);

            await LocalDataProcessor.RemoveRangeAsync (toDelete);
        }
    }
    #endregion

    #region Questions
    /// <summary>
    /// Unlike the list syncs above, this sends every local theory question id with the request to a
    /// route ending in /2.
    /// </summary>
    async Task SyncTheoryQuestions ()
    {
        SynchroniseLockStatus = SynchroniseLockStatus.Theory;
        await OnSynchronizeProgressChanged (25);

        // Only questions whose LicenseId equals kp.LicenseId are loaded, so locally stored
        // questions of other licenses take no part in either diff.
        var localQns = await LocalDataProcessor.GetListAsync <TheoryQuestionModel>(p => p.LicenseId == kp.LicenseId);

        var toSearchIds = new List <QuestionId>(localQns.Count);

        foreach (var item in localQns)
        {
            toSearchIds.Add (item.Id);
        }
        // The literal token name equals nameof(TheoryQuestionModel), the same name used for the
        // /Bulk route below.
        var g = await SchoolProcessorUrl.GetListAsync <TheoryQuestionModel>($"{nameof(TheoryQuestionModel)}/2", TokenGenerator ("TheoryQuestionModel"), Logger, toSearchIds);

        // Upsert rule: the item is new locally, or CompareDateTimeOffset(server, local) returns
        // false.
        List <TheoryQuestionModel> updatedItem2 = [.. from q in g
                                                   let qns = localQns.FirstOrDefault (p => p.Id == q.Id)
                                                   where qns == null || !CompareDateTimeOffset (q.LastModified, qns.LastModified)
                                                   select q];

        if (updatedItem2 is not [])
        {
            await LocalDataProcessor.UpdateListAsync (updatedItem2);
        }

        // Every local question missing from the response is removed, with no default-timestamp
        // exemption. An empty response therefore marks every local question of this license for
        // removal.
        List <TheoryQuestionModel> toRemove =
            [
            .. from q in localQns
                    let qns = g.FirstOrDefault (p => p.Id == q.Id)
                    where qns == null
                    select q
            ];

        if (toRemove is not [])
        {
            List <QuestionId> ids = [.. from q in toRemove select q.Id];
            // The ids go to the server bulk delete first, and the rows are removed locally only if
            // that call returns.
            await SchoolProcessorUrl.DeleteBulkAsync (TokenGenerator ($"{nameof(TheoryQuestionModel)}/Bulk"), ids, Logger);

            await LocalDataProcessor.RemoveRangeAsync (toRemove);
        }
    }

    /// <summary>
    /// Objective questions follow the same flow as theory questions, using QuestionModel and
    /// progress 50.
    /// </summary>
    async Task SynchronizeQuestions ()
    {
        SynchroniseLockStatus = SynchroniseLockStatus.Question;
        await OnSynchronizeProgressChanged (50);

        var localQns = await LocalDataProcessor.GetListAsync <QuestionModel>(p => p.LicenseId == kp.LicenseId);

        var toSearchIds = new List <QuestionId>(localQns.Count);
        foreach (var item in localQns)
        {
            toSearchIds.Add (item.Id);
        }

        var g = await SchoolProcessorUrl.GetListAsync <QuestionModel>($"{nameof(QuestionModel)}/2", TokenGenerator ("QuestionModel"), Logger, toSearchIds);

        List <QuestionModel> updatedItems = [.. from q in g
                                             let qns = localQns.FirstOrDefault (p => p.Id == q.Id)
                                             where qns == null || !CompareDateTimeOffset (q.LastModified, qns.LastModified)
                                             select q];
        if (updatedItems is not [])
        {
            await LocalDataProcessor.UpdateListAsync (updatedItems);
        }

        // As with theory questions, any local question absent from the response is removed.
        List <QuestionModel> toRemove = [.. from q in localQns
                                         let qns = g.FirstOrDefault (p => p.Id == q.Id)
                                         where qns == null
                                         select q];

        if (toRemove is not [])
        {
            List <QuestionId> ids = [.. from q in toRemove select q.Id];
            // The server bulk delete is awaited before local removal, so an exception here leaves
            // the local rows in place.
            var r = await SchoolProcessorUrl.DeleteBulkAsync (TokenGenerator ($"{nameof(QuestionModel)}/Bulk"), ids, Logger);
            await LocalDataProcessor.RemoveRangeAsync (toRemove);
        }
    }
    #endregion

    #region Moderation
    /// <summary>
    /// Runs only when local user roles include a moderation role for this license. If open exams
    /// are held locally, it refreshes them and downloads questions for the changed ones. Otherwise
    /// it takes the server's exam list and keeps the exam types the roles permit. Either way,
    /// questions are saved as ObjectiveQuestionModerationModel rows and a SendModerateQuestion
    /// request is started for each row.
    /// </summary>
    async Task SynchronizeModeration()
    {
        SynchroniseLockStatus = SynchroniseLockStatus.Moderation;
        await OnSynchronizeProgressChanged(50);

        // Roles are stored as ints, so each enum member is cast. The inner parentheses make the
        // LicenseId check apply to all four role alternatives.
        List<UserRoleModel> access = await LocalDataProcessor.GetListAsync<UserRoleModel>(
            p =>
                (
                (p.RoleId == (int)Roles.ModeResultSubjExam
                || p.RoleId == (int)Roles.ModeResultAdhocExam
                || p.RoleId == (int)Roles.COADHOC
                || p.RoleId == (int)Roles.COSUBJEXAM)) && p.LicenseId == kp.LicenseId);

        // With no matching role nothing is fetched, and control goes straight to the 100 percent
        // report.
        if (access is not [])
        {
            // A local exam counts only when it is open, active and not finalized. Whether any
            // exist decides which branch below runs.
            var localExams = await LocalDataProcessor.GetListAsync<ModerateExamModel>(
                p => p.IsClosed == false && p.IsActive == true && p.IsFinalized == false && p.LicenseId == kp.LicenseId);

            if (localExams is not [])
            {
                var exams = await SchoolProcessorUrl.GetListAsync<ModerateExamModel>(TokenGenerator(nameof(ModerateExamModel)), Logger);

                // This uses a strict less-than instead of CompareDateTimeOffset. An exam is taken
                // only if it is new locally or the server copy is later. Example: local t1 and
                // server t2 > t1 selects it, while equal timestamps do not. Only ids are kept, and
                // they also drive the question loop below.
                List<ExamId> upDates =
                [
                    .. from moderateExamModel in exams
                    let local = localExams.FirstOrDefault(p => p.Id == moderateExamModel.Id)
                    let e = moderateExamModel
                    where local == null || local.LastModified < e.LastModified
                    select e.Id
                ];
                if (upDates is not [])
                {
                    // The full server objects are picked back out by id for the upsert.
                    List<ModerateExamModel> updatedExams = [.. from exam in exams where upDates.Contains(exam.Id) select exam];
                    await LocalDataProcessor.UpdateListAsync(updatedExams);
                }

                // Open local exams that the server list lacks are removed locally only. No server
                // delete is sent.
                List<ModerateExamModel> toRemove = [.. from exam in localExams where !exams.Exists(p => p.Id == exam.Id) select exam];

                if (toRemove is not [])
                {
                    await LocalDataProcessor.RemoveRangeAsync(toRemove);
                }

                // Questions are fetched only for new or changed exams, with one round trip per
                // exam id. Unchanged exams get no question download in this pass.
                foreach (var examId in upDates)
                {
                    // Asks for the question ids of the single exam by wrapping examId in a new
                    // list. Token() is used here rather than TokenGenerator.
                    List<ModerationQuestionIdModel>? questionIds = await SchoolProcessorUrl.GetListAsync<ModerationQuestionIdModel>(
                        $"Question/{nameof(ModerationQuestionIdModel)}",
                        Token(),
                        Logger,
                        new([examId]));

                    if (questionIds is not [])
                    {
                        // Question bodies for those ids come back as CommonQuestionModel. Each is
                        // mapped through an immediately invoked Func so the select can branch on
                        // the runtime type. Objective questions carry options and answer, while
                        // theory questions carry only the shared fields.
                        List<ObjectiveQuestionModerationModel> moderation =
                        [
                            .. from d in await SchoolProcessorUrl.GetListAsync<CommonQuestionModel>($"Question/{nameof(QuestionModel)}", Token(), Logger, questionIds.Select(p => p.QuestionId).ToList())
                            select new Func<ObjectiveQuestionModerationModel>(
                                () =>
                                {
                                    if (d is QuestionModel s)
                                    {
                                        return new()
                                        {
                                            QuestionId = d.Id,
                                            DependentQuestionId = d.DependentQuestionId,
                                            Question = d.Question,
                                            HasDependent = d.HasDependent,
                                            Option1 = s.Option1,
                                            Option2 = s.Option2,
                                            Option3 = s.Option3,
                                            Option4 = s.Option4,
                                            Answer = s.Answer,
                                            LastModified = d.LastModified,
                                            ExamId = examId
                                        };
                                    }
                                    else if (d is TheoryQuestionModel)
                                    {
                                        return new()
                                        {
                                            QuestionId = d.Id,
                                            DependentQuestionId = d.DependentQuestionId,
                                            Question = d.Question,
                                            HasDependent = d.HasDependent,
                                            LastModified = d.LastModified,
                                            ExamId = examId
                                        };
                                    }
                                    // Any other CommonQuestionModel type yields a default row with
                                    // no QuestionId or ExamId set, and that row is still saved.
                                    return new ();
                                })()
                        ];

                        // Rows are saved locally before any SendModerateQuestion request starts.
                        await LocalDataProcessor.SaveRangeAsync(moderation);

                        // One request is sent per saved row, not per exam, so an exam with three
                        // questions triggers three identical SendModerateQuestion calls.
                        // SafeFireAndForget starts each without awaiting, so the loop neither
                        // waits for nor sees their results.
                        moderation.ForEach(o => SchoolProcessorUrl.GetJsonResponseAsync<bool>(TokenGenerator($"SendModerateQuestion/{o.ExamId}"), Logger).SafeFireAndForget());
                    }
                }
            }
            else if (access is { })
            {
                // Reached when a moderation role exists but no open exam is stored locally. The
                // server's exam list arrives as EncryptExaminationModel entries.
                var idslog = await SchoolProcessorUrl.GetListAsync<EncryptExaminationModel>(TokenGenerator($"{nameof(ModerateExamModel)}/Exams"), Logger);

                if (idslog is not [])
                {
                    // An exam is kept only if the user holds the role matching its type for this
                    // license. AdhocExam needs ModeResultAdhocExam, SubjectExam needs
                    // ModeResultSubjExam, COSUBJMODERATION needs COSUBJEXAM, and COADMODERATION
                    // needs COADHOC. && binds tighter than ||, so each type test pairs with its
                    // own role test. Other types are skipped.
                    foreach (var id in from id in idslog
                                       where
                                       id.ExaminationType == ExaminationType.AdhocExam && access.Exists(p => p.RoleId == (int)Roles.ModeResultAdhocExam && p.LicenseId == kp.LicenseId)
                                       || id.ExaminationType == ExaminationType.SubjectExam && access.Exists(p => p.RoleId == (int)Roles.ModeResultSubjExam && p.LicenseId == kp.LicenseId)
                                       || id.ExaminationType == ExaminationType.COSUBJMODERATION && access.Exists(p => p.RoleId == (int)Roles.COSUBJEXAM && p.LicenseId == kp.LicenseId)
                                       || id.ExaminationType == ExaminationType.COADMODERATION && access.Exists(p => p.RoleId == (int)Roles.COADHOC && p.LicenseId == kp.LicenseId)
                                       select id)
                    {
                        // Same per-exam id lookup as the branch above, keyed by ExaminationId.
                        var questionIds = await SchoolProcessorUrl.GetListAsync<ModerationQuestionIdModel>(
                            $"Question/{nameof(ModerationQuestionIdModel)}",
                            Token(),
                            Logger,
                            new([id.ExaminationId]));

                        if (questionIds is not [])
                        {
                            // Same type-based mapping as above, with each row stamped with this
                            // exam's ExaminationId.
                            List<ObjectiveQuestionModerationModel> moderation =
                            [
                               .. from d in await SchoolProcessorUrl.GetListAsync<CommonQuestionModel>($"Question/{nameof(QuestionModel)}", Token(), Logger, questionIds.Select(p => p.QuestionId).ToList())
                               select new Func<ObjectiveQuestionModerationModel>(
                                   () =>
                                   {
                                       if (d is QuestionModel s)
                                       {
                                           return new()
                                           {
                                               QuestionId = d.Id,
                                               DependentQuestionId = d.DependentQuestionId,
                                               Question = d.Question,
                                               HasDependent = d.HasDependent,
                                               Option1 = s.Option1,
                                               Option2 = s.Option2,
                                               Option3 = s.Option3,
                                               Option4 = s.Option4,
                                               Answer = s.Answer,
                                               LastModified = d.LastModified,
                                               ExamId = id.ExaminationId
                                           };
                                       }
                                       else if (d is TheoryQuestionModel)
                                       {
                                           return new()
                                           {
                                               QuestionId = d.Id,
                                               DependentQuestionId = d.DependentQuestionId,
                                               Question = d.Question,
                                               HasDependent = d.HasDependent,
                                               LastModified = d.LastModified,
                                               ExamId = id.ExaminationId
                                           };
                                       }
                                       return new ();
                                   })()
                            ];

                            await LocalDataProcessor.SaveRangeAsync(moderation);

                            // One fire-and-forget call per saved row, exactly as in the branch
                            // above.
                            moderation.ForEach(o => SchoolProcessorUrl.GetJsonResponseAsync<bool>(TokenGenerator($"SendModerateQuestion/{o.ExamId}"), Logger).SafeFireAndForget());
                        }
                    }
                }
            }
        }
        // Reported on every path, including when no moderation role was found.
        await OnSynchronizeProgressChanged(100);
    }
    #endregion


   #region Setup
    /// <summary>
    /// Reconciles school sessions, then the terms of every session the server returns. With an
    /// empty server list no local session or term is touched, but progress still reaches 100.
    /// </summary>
    async Task SynchronizeSetup ()
    {
        SynchroniseLockStatus = SynchroniseLockStatus.Setup;
        await OnSynchronizeProgressChanged (25);
        var sessions = await SchoolProcessorUrl.GetListAsync <SchoolSessionModel>(TokenGenerator (nameof(SchoolSessionModel)), Logger);
        var localSessions = await LocalDataProcessor.GetListAsync <SchoolSessionModel>(p => p.LicenseId == kp.LicenseId);

        if (sessions is not [])
        {
            // Here removal runs before the upsert. Local sessions of this license that are absent
            // from the server list are removed.
            List <SchoolSessionModel> toRemove = [.. from local in localSessions
                                                  where !sessions.Exists (p => p.Id == local.Id)
                                                  select local];

            if (toRemove is not [])
            {
                await LocalDataProcessor.RemoveRangeAsync (toRemove);
            }

            // Upsert rule: the session is new locally, or CompareDateTimeOffset(server, local)
            // returns false.
            List <SchoolSessionModel> updatedSessions = [.. from session in sessions
                                                         let local = localSessions.FirstOrDefault (p => p.Id == session.Id)
                                                         where local == null || !CompareDateTimeOffset (session.LastModified, local.LastModified)
                                                         select session];

            if (updatedSessions is not [])
            {
                await LocalDataProcessor.UpdateListAsync (updatedSessions);
            }
            foreach (var session in sessions)
            {
                // A 50 ms pause comes before each per-session term request, so 10 sessions add at
                // least half a second.
                await Task.Delay (50);

                // Terms are requested per session by passing session.Id to the fetch.
                List <TermModel> terms = await SchoolProcessorUrl.GetListAsync <TermModel>(TokenGenerator (nameof(TermModel)), Logger, session.Id);

                if (terms is not [])
                {
                    // Each term is paired with its local copy, looked up synchronously through
                    // Find with the id predicate and 1. ToList runs the lookups once, so both
                    // filters below reuse the same pairs.
                    var upDatable = (from term in terms
                                     let local = LocalDataProcessor.Find <TermModel>(p => p.Id == term.Id, 1).FirstOrDefault ()
                                     select new { term, local }).ToList ();

                    // Here the local timestamp is passed first and the server one second. Terms
                    // with no local copy are always taken.
                    List <TermModel> updateList = [.. from item in upDatable
                                                   where item.local is null || !CompareDateTimeOffset (item.local.LastModified, item.term.LastModified)
                                                   select item.term];

                    if (updateList is not [])
                    {
                        await LocalDataProcessor.UpdateListAsync (updateList);
                    }

                    // A stored term is removed when its server copy names another session or
                    // license, or is not active. These pairs are the same ones used above, so such
                    // a term may already have been written by the upsert. The removal runs after
                    // that write.
                    List <TermModel> toRemoves = [.. from item in upDatable
                                                  where item.local is not null && !(item.term.SchoolSessionId == session.Id && item.term.LicenseId== kp.LicenseId && item.term.IsActive ==true)
                                                  select item.local];

                    if (toRemoves is not [])
                    {
                        await LocalDataProcessor.RemoveRangeAsync (toRemoves);
                    }
                }
            }
        }
        await OnSynchronizeProgressChanged (100);
    }
    #endregion

    #region Regs
    /// <summary>
    /// Registration numbers use the plain reconcile pattern, with local-only removal.
    /// </summary>
    async Task SynchronizeRegistration ()
    {
        SynchroniseLockStatus = SynchroniseLockStatus.Registration;
        await OnSynchronizeProgressChanged (25);
        var locals = await LocalDataProcessor.GetListAsync <RegistrationNumberModel>(p => p.LicenseId == kp.LicenseId);

        var regs = await SchoolProcessorUrl.GetListAsync <RegistrationNumberModel>(TokenGenerator (nameof(RegistrationNumberModel)), Logger);

        // Local timestamp first, server second. Items unknown locally are always upserted.
        List <RegistrationNumberModel> clsUpdateList = [.. from cls in regs
                                                        let local = locals.FirstOrDefault (p => p.Id == cls.Id)
                                                        where local is null || !CompareDateTimeOffset (local.LastModified, cls.LastModified)
                                                        select cls];

        if (clsUpdateList is not [])
        {
            await LocalDataProcessor.UpdateListAsync (clsUpdateList);
        }

        // Every local registration number absent from the server list is removed, whatever its
        // timestamp.
        List <RegistrationNumberModel> clsToRemove = [.. from p in locals
                                                      where !regs.Exists (q => q.Id == p.Id)
                                                      select p];

        if (clsToRemove is not [])
        {
            await LocalDataProcessor.RemoveRangeAsync (clsToRemove);
        }
        await OnSynchronizeProgressChanged (100);
    }
    #endregion

}
