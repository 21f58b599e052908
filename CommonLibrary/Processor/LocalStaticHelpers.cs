namespace CommonLibrary.Processor;

/// <summary>The grade of a mark out of 100: the senior classes' A1–F9 scale, the junior classes' A–F.</summary>
public static class LocalStaticHelpers
{
    public static string GradeMarkSenior(int mark) => mark switch
    {
        >= 75 => "A1", >= 70 => "B2", >= 65 => "B3", >= 60 => "C4", >= 55 => "C5", >= 50 => "C6", >= 45 => "D7", >= 40 => "E8", _ => "F9"
    };

    public static string GradeMarkJunior(int mark) => mark switch
    {
        >= 70 => "A", >= 60 => "B", >= 50 => "C", >= 40 => "P", _ => "F"
    };
}
