/*
 * Contract that restores a window's placement, tracks changes to it and saves it; the service is
 * disposable.
 */
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Windows.Graphics;

namespace BrivoTor.Services;

public interface IWindowPersistenceService : IDisposable
{
    void RestoreAndTrack(Window window);

    void Save();
}
