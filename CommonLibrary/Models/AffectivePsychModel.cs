using System.ComponentModel.DataAnnotations;

namespace CommonLibrary.Models;

public class AffectivePsychModel
{
    public AffectiveId AffectivePsychId { get; set; }
    public AffectivePsychModel.RatingsKeyEnum Rating { get; set; }

    /// <summary>The rating of a trait, best first; its short name is the mark on the report card.</summary>
    public enum RatingsKeyEnum
    {
        [Display(Name = "Excellent", ShortName = "5")] Excellent,
        [Display(Name = "Very Good", ShortName = "4")] VeryGood,
        [Display(Name = "Good", ShortName = "3")] Good,
        [Display(Name = "Fair", ShortName = "2")] Fair,
        [Display(Name = "Poor", ShortName = "1")] Poor,
    }
}
