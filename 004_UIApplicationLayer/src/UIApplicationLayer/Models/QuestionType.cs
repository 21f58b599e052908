using System.ComponentModel.DataAnnotations;

namespace UIApplicationLayer.Models;

public enum QuestionType
{
	Default = 0,
	[Display(Name = "Objective")]
	Objective = 100,
	[Display(Name = "Theory")]
	Theory = 110
}

public enum QuestionDisplayType
{
	View,
	Dependent,
	Exam
}
