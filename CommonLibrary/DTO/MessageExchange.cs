/*
 * An empty static class; it declares no members and holds no state.
 */
namespace CommonLibrary.DTO;

public static class MessageExchange
{
}
