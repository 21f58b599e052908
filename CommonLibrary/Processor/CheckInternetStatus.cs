namespace CommonLibrary.Processor;

/// <summary>
/// Pings the Galrotro server to tell whether it can be reached.
/// </summary>
public class CheckInternetStatus(HttpClient client)
{
    public async Task<bool> CheckForInternetConnection()
    {
        try
        {
            using var response = await client.GetAsync("Websocket/Ping");
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
