namespace CommonLibrary.Models.ApplicationRoles;

/// <summary>
/// A band of <see cref="Roles"/> values (Start to End, inclusive) that the role editor offers under one description.
/// </summary>
public class RolesDisplayModel
{
    public string Name { get; set; } = string.Empty;
    public int Start { get; set; }
    public int End { get; set; }

    /// <summary>The bands the role editor offers: every role a staff member can be given.</summary>
    public static IList<RolesDisplayModel> RolesDesc { get; } = [new() { Name = "Staff roles", Start = 1, End = 1000 }];
}
