using CommonLibrary.Models;
using CommonLibrary.Processor;
using UIApplicationLayer.DataAccess;
using UIApplicationLayer.HttpClientServices;

namespace UIApplicationLayer.Processors;

/// <summary>
/// The names under which the pieces of this class reach the services that its constructor takes.
/// </summary>
public partial class SynchroniseClientWithServer
{
    private IHttpClientService serverQuery => _httpClient;
    private IHttpClientService service => _httpClient;
    private IHttpClientService _httpClinetBase => _httpClient;
    private IHttpClientService _coreService => _httpClient;
    private IHttpClientService httpClientQuery => _httpClient;
    private IHttpClientService httpClientService => _httpClient;
    private IHttpClientService httpClientProcessor => _httpClient;
    private IHttpClientService kq => _httpClient;
    private IHttpClientService ClientHttpRequest => _httpClient;

    private UserLocalData localData => _sessionVariables;
    private UserLocalData userLocalData => _sessionVariables;
    private UserLocalData userData => _sessionVariables;
    private UserLocalData roleService => _sessionVariables;
    private UserLocalData _UIAccessData => _sessionVariables;
    private UserLocalData kp => _sessionVariables;
    private UserLocalData UserLocalData => _sessionVariables;

    private ILocalDataAccess<TeachersSubjectModel> teachersSubjectLocalDataAccess => _teacherDb;
    private ILocalDataAccess<TermModel> termLocalDataAccess => _termDb;
    private ILocalDataAccess<RegistrationNumberModel> registrationNumberDataAccess => _regDb;
    private ILocalDataAccess<TheoryQuestionModel> theoryLocalDataAccess => _theoryQuestionDb;
    private ILocalDataAccess<TheoryQuestionModel> theoryQnLocal => _theoryQuestionDb;
    private ILocalDataAccess<QuestionModel> qnLocal => _questionDb;
    private ILocalDataAccess<SchoolSessionModel> SchoolSessionClientDataOperation => _sessionDb;
    private ILocalDataAccess<PrincipalTeachersCommentModel> autoCommentData => _autoCommentDb;
    private ILocalDataAccess<PaymentReceiptDto> paymentReceiptData => _tempSchoolFeeReceiptDb;
    private ILocalDataAccess<ExaminationModel> _examinationRepository => _examDb;
    private ILocalDataAccess<EncryptExaminationModel> _encryptedExaminationRepository => _encryptExamDb;
    private ILocalDataAccess<ModerateExamModel> _moderationExaminationRepository => _moderatorExamDb;
    private ILocalDataAccess<ModerateExamModel> _localModerateExam => _moderatorExamDb;
    private ILocalDataAccess<ModerationTeamModel> _localModeration => _moderatorDb;
    private ILocalDataAccess<ModerationTeamModel> kc => _moderatorDb;
    private ILocalDataAccess<ObjectiveQuestionModerationModel> _localObjectiveExamModeration => _moderatorQnsDb;
    private ILocalDataAccess<ObjectiveQuestionModerationModel> Ldm => _moderatorQnsDb;
    private ILocalDataAccess<AddStudentDto> captureData => _tempStudentDb;
}
