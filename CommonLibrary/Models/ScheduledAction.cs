/*
 * An empty static class; it declares no members and holds no state.
 */
namespace CommonLibrary.Models;

public static class ScheduledAction
{
}
