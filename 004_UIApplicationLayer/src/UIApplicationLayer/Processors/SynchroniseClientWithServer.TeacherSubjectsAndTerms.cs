/*
 * Mirrors server teacher-subject and term lists into local stores: each method fetches the server
 * list, writes records that are new or whose LastModified fails CompareDateTimeOffset against the
 * local copy, then deletes local records the server no longer returns. SynchroniseTerm also
 * switches the session to a newly active term and calls ClearAndReSync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonLibrary.Models;
using CommonLibrary.Processor;

namespace UIApplicationLayer.Processors;
public partial class SynchroniseClientWithServer : Processors.IClientServerSynchronization
{

    public async Task SynchroniseTeacherSubject(UserId id)
    {
        // The request is cancelled after 120 seconds.
        CancellationToken token = new CancellationTokenSource(TimeSpan.FromSeconds(120)).Token;
        List<TeachersSubjectModel>? get = await _httpClient.HttpClientQueryGet<List<TeachersSubjectModel>>($"{id}", "Teacher", "QuerySubject", token);
        // A null response leaves local data untouched.
        if (get is null)
        {
            return;
        }

        // Local rows are selected by session license, not by the teacher id, so any row under that
        // license missing from the server list is deleted below.
        List<TeachersSubjectModel> formerSubjects = await _teacherDb.Select(p => p.LicenseId == _sessionVariables.LicenseId, 0, 5000);
        foreach (TeachersSubjectModel sub in from d in get
                                             let oldData = formerSubjects.FirstOrDefault(p => p.Id == d.Id)
                                             let withOldData = d
                                             where oldData == null || !CompareDateTimeOffset(oldData.LastModified, withOldData.LastModified)
                                             select withOldData)
        {
            _ = await _teacherDb.Update(sub);
        }

        List<TeachersSubjectModel> obsoleteStudents = formerSubjects.Where(p => !get.Exists(c => c.Id == p.Id)).ToList();
        if (obsoleteStudents.Count <= 0)
        {
            return;
        }

        foreach (TeachersSubjectModel subject in obsoleteStudents)
        {
            _ = await _teacherDb.Delete(p => p.Id == subject.Id);
        }
    }


    public async Task SynchroniseTerm()
    {
        CancellationToken token = new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;
        List<TermModel>? terms = await _httpClient.HttpClientQueryGet<List<TermModel>>("", "Term", "All", token);
        if (terms is null)
        {
            return;
        }
        // With two or more active terms, the local term collection is flushed and nothing else is
        // synced.
        if (terms.Count(p => p.IsActive) > 1)
        {
            await _termDb.FlushCollection();
            return;
        }
        bool syncQuestion = false;
        List<TermModel> formerTerm = await _termDb.Select(p => p.Id != TermId.Empty, 0, 5000);
        foreach (TermModel term in terms)
        {
            TermModel? local = formerTerm.FirstOrDefault(p => p.Id == term.Id);
            if (local is null || !CompareDateTimeOffset(local.LastModified, term.LastModified))
            {
                _ = await _termDb.Update(term);
            }
            // One active term differing from the session term is enough to trigger the switch
            // after the loop.
            if (term.IsActive && _sessionVariables.TermId != term.Id)
            {
                syncQuestion = true;
            }
        }

        IEnumerable<TermModel> obsoleteTerms = formerTerm.Where(p => !terms.Exists(c => c.Id == p.Id));
        foreach (TermModel local in obsoleteTerms)
        {
            _ = await _termDb.Delete(p => p.Id == local.Id);
        }

        if (syncQuestion)
        {
            // At most one term is active here, because the two-or-more case already returned.
            TermModel? newTerm = terms.FirstOrDefault(p => p.IsActive);
            if (newTerm != null)
            {
                _sessionVariables.TermId = newTerm.Id;
                // Runs only after the session term is changed.
                await ClearAndReSync();
            }
        }

    }
}
