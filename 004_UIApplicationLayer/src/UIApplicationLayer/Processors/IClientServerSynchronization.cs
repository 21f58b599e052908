using CommonLibrary.Models;
using CommonLibrary.Processor;

namespace UIApplicationLayer.Processors
{
    /// <summary>
    /// Contract for bringing server data (roles, school settings, terms, sessions, students,
    /// questions, exams, moderation data) into the device's local database, and for uploading some
    /// local records such as fee receipts.
    /// </summary>
    public interface IClientServerSynchronization
    {
        /// <summary>
        /// Automatically signs in to the Application on reloading of Application and Syncing to Local Storage
        /// </summary>
        Task StartUpSync(bool showProgress = false);


        /// <summary>
        /// Synchronises the Roles (RolesDto) from Server Database to the Local Database on the device.
        /// </summary>
        Task SynchroniseRole();

        /// <summary>
        /// Synchronises the Schools (SchoolDetailDto) from Server Database to the Local Database.
        /// </summary>
        Task SynchroniseSchoolSettings();

        /// <summary>
        /// Downloads and Synchronises the Terms (TermDto) from Server Database to the Local Database on the device.
        /// </summary>
        Task SynchroniseTerm();


        /// <summary>
        /// Synchronises the Sessions (SessionDto) from Server Database to the Local Database on the device.
        /// </summary>
        Task SynchroniseSession();


        /// <summary>
        /// Synchronises student's profile information from Server Database to the Local Database on the device.
        /// </summary>
        Task SynchroniseStudents();


        /// <summary>
        /// Synchronises a Teacher's Assigned Subjects
        /// </summary>
        /// <param name="userId"></param>
        Task SynchroniseTeacherSubject(UserId userId);

        /// <summary>
        /// Synchronise Objective Question
        /// </summary>
        Task<bool> SynchroniseQuestion();

        /// <summary>
        /// Synchronise Theory Question
        /// </summary>
        Task<bool> SynchroniseTheoryQuestion();

        Task SynchroniseQuestion(List<QuestionId> questionIds, bool isObjective, CancellationToken ctl);

        /// <summary>
        /// Synchronises exams from Server Database to the Local Database on the device.
        /// </summary>
        Task SynchroniseExamination();

        /// <summary>
        /// Synchronises mock exam registration number
        /// </summary>
        Task SynchroniseRegistrationNumber();

        /// <summary>
        /// Only for users with the SUBJECTTEACHER role. Downloads the moderation exams for the
        /// current session and term whose server copy is newer than the local one.
        /// </summary>
        Task SynchroniseLocalModerationExam();

        /// <summary>
        /// Synchronises Moderator used as an Attribute to select or deselect users for Moderation
        /// </summary>
        Task SynchroniseModerator();

        /// <summary>
        /// Synchronises Sends data and Downloads Moderated Exam which are then saved to the Local Database.
        /// </summary>
        Task SynchroniseModerationExamination();

        /// <summary>
        /// Does nothing unless the current user's moderator record grants access to the exam's
        /// class and subject. It then refreshes objective questions before theory questions. ctl
        /// defaults here, so callers through this interface may omit it.
        /// </summary>
        Task ProcessIndividualModerateExam(ModerateExamModel exam, CancellationToken ctl = default);

        /// <summary>
        /// Synchronises
        /// 1. School Fee Receipt info from server
        /// 2. Student Fee Receipt info from server
        /// 3. Upload Student Fee Receipt
        /// </summary>
        Task SyncSchoolFeeReceipt();
    }
}
