/*
 * Declares ExamRecordProcessModel, a class that has no members.
 */
namespace CommonLibrary.Models;

public class ExamRecordProcessModel
{
}
