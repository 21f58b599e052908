/*
 * A stored comment for a class arm, tied to a grade string and a comment type. CommentType
 * defaults to Principal, the zero value.
 */
namespace CommonLibrary.Models;

public class PrincipalTeachersCommentModel
{
    public ClassArmId ClassArmId { get; set; }
    public string Comment { get; set; } = string.Empty;
    public PrincipalTeachersCommentModel.CommentTypeEnum CommentType { get; set; }
    public string Grade { get; set; } = string.Empty;
    public AutoCommentId Id { get; set; }
    public DateTimeOffset LastModified { get; set; }

    public enum CommentTypeEnum
    {
        Principal,
        PrincipalSenior,
        ClassTeacher,
        Addendum,
    }
}
