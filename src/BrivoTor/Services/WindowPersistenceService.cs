using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Windows.Graphics;

namespace BrivoTor.Services;

/// <summary>
/// Restores the main window's last normal bounds and maximized state from the settings, then keeps
/// the normal bounds up to date while the window lives and saves them when it closes.
/// </summary>
public sealed class WindowPersistenceService(ISettingsService settings) : IWindowPersistenceService
{
    private Window? _window;
    private AppWindow? _appWindow;
    private RectInt32? _restoredBounds;

    public void RestoreAndTrack(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);
        Dispose();
        _window = window;
        _appWindow = window.AppWindow;

        var width = settings.Get(SettingsKeys.WindowWidth, 0);
        var height = settings.Get(SettingsKeys.WindowHeight, 0);
        if (width > 0 && height > 0)
        {
            var bounds = new RectInt32(
                settings.Get(SettingsKeys.WindowX, 0),
                settings.Get(SettingsKeys.WindowY, 0),
                width,
                height);
            // Bounds from a monitor that is no longer attached are skipped, so the window never
            // opens off screen.
            if (DisplayArea.GetFromRect(bounds, DisplayAreaFallback.None) is not null)
            {
                _appWindow.MoveAndResize(bounds);
            }
        }

        _restoredBounds = CurrentBounds(_appWindow);
        if (settings.Get(SettingsKeys.IsWindowMaximized, false)
            && _appWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.Maximize();
        }

        _appWindow.Changed += AppWindow_Changed;
        window.Closed += Window_Closed;
    }

    public void Save()
    {
        if (_appWindow is not { } appWindow)
        {
            return;
        }

        var state = (appWindow.Presenter as OverlappedPresenter)?.State ?? OverlappedPresenterState.Restored;
        if (state == OverlappedPresenterState.Restored)
        {
            _restoredBounds = CurrentBounds(appWindow);
        }

        // A maximized or minimized window keeps the last normal bounds, so un-maximizing after the
        // next start returns to them.
        if (_restoredBounds is { } bounds)
        {
            settings.Set(SettingsKeys.WindowX, bounds.X);
            settings.Set(SettingsKeys.WindowY, bounds.Y);
            settings.Set(SettingsKeys.WindowWidth, bounds.Width);
            settings.Set(SettingsKeys.WindowHeight, bounds.Height);
        }

        settings.Set(SettingsKeys.IsWindowMaximized, state == OverlappedPresenterState.Maximized);
    }

    public void Dispose()
    {
        if (_appWindow is not null)
        {
            _appWindow.Changed -= AppWindow_Changed;
        }

        if (_window is not null)
        {
            _window.Closed -= Window_Closed;
        }

        _appWindow = null;
        _window = null;
    }

    private void AppWindow_Changed(AppWindow sender, AppWindowChangedEventArgs args)
    {
        // Only normal (restored) bounds are kept; maximized and minimized positions are not.
        if ((args.DidPositionChange || args.DidSizeChange)
            && (sender.Presenter as OverlappedPresenter)?.State is null or OverlappedPresenterState.Restored)
        {
            _restoredBounds = CurrentBounds(sender);
        }
    }

    private void Window_Closed(object sender, WindowEventArgs args)
        => Save();

    private static RectInt32 CurrentBounds(AppWindow appWindow)
        => new(appWindow.Position.X, appWindow.Position.Y, appWindow.Size.Width, appWindow.Size.Height);
}
