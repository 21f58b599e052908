namespace CommonLibrary.Models;

public class AffectivePsychModel
{
    public AffectivePsychId AffectivePsychId { get; set; }
    public AffectivePsychModel.RatingsKeyEnum Rating { get; set; }

    public enum RatingsKeyEnum
    {
    }
}
