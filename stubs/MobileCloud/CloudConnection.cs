// Stand-in for the maker's mobile cloud service, which relays a phone's commands to the program.
// The service is not rebuilt: this connection opens and closes and relays nothing.
namespace ZenriVel.MobileCloud;

public class CloudConnection
{
    public bool IsConnected { get; private set; }

    public async Task ConnectAsync()
    {
        await Task.Yield();
        IsConnected = true;
    }

    public async Task DisconnectAsync()
    {
        await Task.Yield();
        IsConnected = false;
    }
}
