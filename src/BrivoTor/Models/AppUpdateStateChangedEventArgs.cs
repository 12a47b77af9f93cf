namespace BrivoTor.Models;

public sealed class AppUpdateStateChangedEventArgs(AppUpdateState state) : EventArgs
{
    public AppUpdateState State { get; } = state;
}
