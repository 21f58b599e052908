/*
 * Holds only ExaminationTypeEnum; an unset examination type reads as CA, the zero value.
 */
namespace CommonLibrary.Models;

public class MainExamModel
{

    public enum ExaminationTypeEnum
    {
        CA,
        CaExamination,
        Examination,
        NotSelected,
    }
}
