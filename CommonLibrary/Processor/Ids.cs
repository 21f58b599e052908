/*
 * Strongly typed ids: each struct wraps one Guid, so ids of different records cannot be swapped at
 * compile time though all share one shape. As readonly record structs they compare by Value; Empty
 * is the default instance, New draws a fresh random Guid, From wraps an existing one unchecked,
 * and ToString prints the bare Guid instead of the record's generated form. Each struct names
 * IdJsonConverter over itself as its System.Text.Json converter and implements IStronglyTypedId
 * over itself.
 */
using System.Text.Json.Serialization;

namespace CommonLibrary.Processor;

/// <summary>
/// The attribute makes System.Text.Json use IdJsonConverter for this type wherever it is
/// serialized, as a property or on its own.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<AffectiveId>))]
public readonly record struct AffectiveId(Guid Value) : IStronglyTypedId<AffectiveId>
{
    /// <summary>
    /// Empty is default(AffectiveId), the value any unset property of this type holds, and it
    /// compares equal to such a property by value.
    /// </summary>
    public static readonly AffectiveId Empty = default;
    /// <summary>
    /// Guid.NewGuid gives a random Guid, so ids are made where records are created, not numbered by
    /// a store.
    /// </summary>
    public static AffectiveId New() => new(Guid.NewGuid());
    /// <summary>
    /// Wraps the Guid as is with no check, so a stored or parsed Guid round-trips to an equal id.
    /// </summary>
    public static AffectiveId From(Guid value) => new(value);
    /// <summary>
    /// Replaces the record's generated text, which would read "AffectiveId { Value = ... }", with
    /// the Guid's hyphenated form alone.
    /// </summary>
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Same pattern as AffectiveId; being a distinct type keeps the two from being passed for each
/// other.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<AffectivePsychId>))]
public readonly record struct AffectivePsychId(Guid Value) : IStronglyTypedId<AffectivePsychId>
{
    public static readonly AffectivePsychId Empty = default;
    public static AffectivePsychId New() => new(Guid.NewGuid());
    public static AffectivePsychId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Equality compares Value only, so two AutoCommentIds made by From over the same Guid are equal.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<AutoCommentId>))]
public readonly record struct AutoCommentId(Guid Value) : IStronglyTypedId<AutoCommentId>
{
    public static readonly AutoCommentId Empty = default;
    public static AutoCommentId New() => new(Guid.NewGuid());
    public static AutoCommentId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Readonly, so Value is fixed once built; a new id means a new struct.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<AssessmentId>))]
public readonly record struct AssessmentId(Guid Value) : IStronglyTypedId<AssessmentId>
{
    public static readonly AssessmentId Empty = default;
    public static AssessmentId New() => new(Guid.NewGuid());
    public static AssessmentId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Used by SchoolFeeModel.Arms, StudentSubjectModel.ArmId, and both ArmId and ClassArmId in
/// StudentDetailsModel.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<ClassArmId>))]
public readonly record struct ClassArmId(Guid Value) : IStronglyTypedId<ClassArmId>
{
    public static readonly ClassArmId Empty = default;
    public static ClassArmId New() => new(Guid.NewGuid());
    public static ClassArmId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Keys class-scoped models such as StudentAssessmentModel, TeacherSubject and TheoryQuestionModel;
/// StudentDetailsModel holds two, ClassId and CurrentClassId.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<ClassId>))]
public readonly record struct ClassId(Guid Value) : IStronglyTypedId<ClassId>
{
    public static readonly ClassId Empty = default;
    public static ClassId New() => new(Guid.NewGuid());
    public static ClassId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Like ClassId it wraps a Guid, yet the types differ, so a ClassTeacherId cannot stand where a
/// ClassId is expected.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<ClassTeacherId>))]
public readonly record struct ClassTeacherId(Guid Value) : IStronglyTypedId<ClassTeacherId>
{
    public static readonly ClassTeacherId Empty = default;
    public static ClassTeacherId New() => new(Guid.NewGuid());
    public static ClassTeacherId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// SubjectModel.DepartmentId holds one.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<DepartmentId>))]
public readonly record struct DepartmentId(Guid Value) : IStronglyTypedId<DepartmentId>
{
    public static readonly DepartmentId Empty = default;
    public static DepartmentId New() => new(Guid.NewGuid());
    public static DepartmentId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// A struct, so an ExamId property is never null; an unset one equals ExamId.Empty.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<ExamId>))]
public readonly record struct ExamId(Guid Value) : IStronglyTypedId<ExamId>
{
    public static readonly ExamId Empty = default;
    public static ExamId New() => new(Guid.NewGuid());
    public static ExamId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// StockBookModel and StockListModel key their counts and quantities by this.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<ItemId>))]
public readonly record struct ItemId(Guid Value) : IStronglyTypedId<ItemId>
{
    public static readonly ItemId Empty = default;
    public static ItemId New() => new(Guid.NewGuid());
    public static ItemId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Carried by many models here, from school details to sign-in responses, tying each record to its
/// license.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<LicenseId>))]
public readonly record struct LicenseId(Guid Value) : IStronglyTypedId<LicenseId>
{
    public static readonly LicenseId Empty = default;
    public static LicenseId New() => new(Guid.NewGuid());
    public static LicenseId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Two ModerationTeamIds built from the same Guid are equal and hash alike, so they act as one key
/// in a dictionary or set.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<ModerationTeamId>))]
public readonly record struct ModerationTeamId(Guid Value) : IStronglyTypedId<ModerationTeamId>
{
    public static readonly ModerationTeamId Empty = default;
    public static ModerationTeamId New() => new(Guid.NewGuid());
    public static ModerationTeamId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// TheoryQuestionModel uses it for both Id and DependentQuestionId.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<QuestionId>))]
public readonly record struct QuestionId(Guid Value) : IStronglyTypedId<QuestionId>
{
    public static readonly QuestionId Empty = default;
    public static QuestionId New() => new(Guid.NewGuid());
    public static QuestionId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// ToString here gives only the Guid text, so it can be used directly where a string key is needed.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<RefreshTokenId>))]
public readonly record struct RefreshTokenId(Guid Value) : IStronglyTypedId<RefreshTokenId>
{
    public static readonly RefreshTokenId Empty = default;
    public static RefreshTokenId New() => new(Guid.NewGuid());
    public static RefreshTokenId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// From does not reject any Guid; any validity rule is left to callers.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<RegNumberId>))]
public readonly record struct RegNumberId(Guid Value) : IStronglyTypedId<RegNumberId>
{
    public static readonly RegNumberId Empty = default;
    public static RegNumberId New() => new(Guid.NewGuid());
    public static RegNumberId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Same shape as its siblings: Empty, New, From and a Guid-only ToString.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<ResultId>))]
public readonly record struct ResultId(Guid Value) : IStronglyTypedId<ResultId>
{
    public static readonly ResultId Empty = default;
    public static ResultId New() => new(Guid.NewGuid());
    public static ResultId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// StudentSalesModel.Id holds one.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<SalesId>))]
public readonly record struct SalesId(Guid Value) : IStronglyTypedId<SalesId>
{
    public static readonly SalesId Empty = default;
    public static SalesId New() => new(Guid.NewGuid());
    public static SalesId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Links StudentSchoolFeesModel to the SchoolFeeModel it pays against.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<SchoolFeeId>))]
public readonly record struct SchoolFeeId(Guid Value) : IStronglyTypedId<SchoolFeeId>
{
    public static readonly SchoolFeeId Empty = default;
    public static SchoolFeeId New() => new(Guid.NewGuid());
    public static SchoolFeeId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// SchoolSessionModel.Id, and the session key on fee, assessment and subject models.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<SessionId>))]
public readonly record struct SessionId(Guid Value) : IStronglyTypedId<SessionId>
{
    public static readonly SessionId Empty = default;
    public static SessionId New() => new(Guid.NewGuid());
    public static SessionId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Distinct from UserId although both may name people; neither converts to the other without going
/// through Value.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<StaffId>))]
public readonly record struct StaffId(Guid Value) : IStronglyTypedId<StaffId>
{
    public static readonly StaffId Empty = default;
    public static StaffId New() => new(Guid.NewGuid());
    public static StaffId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// New() gives each receipt a random Guid, so receipt ids carry no order.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<ReceiptId>))]
public readonly record struct ReceiptId(Guid Value) : IStronglyTypedId<ReceiptId>
{
    public static readonly ReceiptId Empty = default;
    public static ReceiptId New() => new(Guid.NewGuid());
    public static ReceiptId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// StockModel.Id holds one.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<StockId>))]
public readonly record struct StockId(Guid Value) : IStronglyTypedId<StockId>
{
    public static readonly StockId Empty = default;
    public static StockId New() => new(Guid.NewGuid());
    public static StockId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// StudentSchoolFeesModel.Id holds one.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<StudentFeesId>))]
public readonly record struct StudentFeesId(Guid Value) : IStronglyTypedId<StudentFeesId>
{
    public static readonly StudentFeesId Empty = default;
    public static StudentFeesId New() => new(Guid.NewGuid());
    public static StudentFeesId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Keys the per-student models: assessments, sales, fees and subjects, and StudentDetailsModel.Id.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<StudentId>))]
public readonly record struct StudentId(Guid Value) : IStronglyTypedId<StudentId>
{
    public static readonly StudentId Empty = default;
    public static StudentId New() => new(Guid.NewGuid());
    public static StudentId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// StudentAssessmentModel.Id holds one.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<StudentAssessmentId>))]
public readonly record struct StudentAssessmentId(Guid Value) : IStronglyTypedId<StudentAssessmentId>
{
    public static readonly StudentAssessmentId Empty = default;
    public static StudentAssessmentId New() => new(Guid.NewGuid());
    public static StudentAssessmentId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// StudentSubjectModel.Id holds one.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<StudentSubjectId>))]
public readonly record struct StudentSubjectId(Guid Value) : IStronglyTypedId<StudentSubjectId>
{
    public static readonly StudentSubjectId Empty = default;
    public static StudentSubjectId New() => new(Guid.NewGuid());
    public static StudentSubjectId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Used for subject keys, including each entry of StudentSubjectModel.SubjectList and both Id and
/// SubjectId in SubjectModel.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<SubjectId>))]
public readonly record struct SubjectId(Guid Value) : IStronglyTypedId<SubjectId>
{
    public static readonly SubjectId Empty = default;
    public static SubjectId New() => new(Guid.NewGuid());
    public static SubjectId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Keys fees, assessments, subjects and questions to a term, and is TermModel.Id.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<TermId>))]
public readonly record struct TermId(Guid Value) : IStronglyTypedId<TermId>
{
    public static readonly TermId Empty = default;
    public static TermId New() => new(Guid.NewGuid());
    public static TermId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// UnitConversionModel.Id holds one.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<UnitConversionId>))]
public readonly record struct UnitConversionId(Guid Value) : IStronglyTypedId<UnitConversionId>
{
    public static readonly UnitConversionId Empty = default;
    public static UnitConversionId New() => new(Guid.NewGuid());
    public static UnitConversionId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// MainUnitId and TargetUnitId in UnitConversionModel are both UnitId, so swapping the two still
/// compiles.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<UnitId>))]
public readonly record struct UnitId(Guid Value) : IStronglyTypedId<UnitId>
{
    public static readonly UnitId Empty = default;
    public static UnitId New() => new(Guid.NewGuid());
    public static UnitId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}

/// <summary>
/// Names authors such as AddedBy and PostedBy, and the user in UserRolesModel and
/// SecureStorageModel.
/// </summary>
[JsonConverter(typeof(IdJsonConverter<UserId>))]
public readonly record struct UserId(Guid Value) : IStronglyTypedId<UserId>
{
    /// <summary>
    /// A UserId and a StaffId over the same Guid cannot be compared with ==; only their Value
    /// fields can.
    /// </summary>
    public static readonly UserId Empty = default;
    public static UserId New() => new(Guid.NewGuid());
    public static UserId From(Guid value) => new(value);
    public override string ToString() => Value.ToString();
}
