/*
 * Defines question categories with display names, an extension that returns their integer value,
 * and the modes for showing questions.
 */
using System.ComponentModel.DataAnnotations;

namespace UIApplicationLayer.Models;

public enum QuestionType
{
	/// <summary>
	/// Zero, so an unassigned QuestionType holds Default.
	/// </summary>
	Default = 0,
	[Display(Name = "Objective")]
	Objective = 100,
	[Display(Name = "Theory")]
	Theory = 110,
	[Display(Name = "Brain Buster")]
	BrainBuster = 120
}

public static class QuestionTypeExtensions
{
	/// <summary>The number a question type stands for.</summary>
	public static int GetValue(this QuestionType type) => (int)type;
}

public enum QuestionDisplayType
{
	View,
	Dependent,
	Exam
}
