/*
 * Carries one flag telling whether a loading indicator is shown.
 */
namespace CommonLibrary.Models;

public class ShowLoaderModel
{
    public bool ShowLoader { get; set; }
}
