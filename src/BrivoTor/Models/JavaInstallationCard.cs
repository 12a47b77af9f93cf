/*
 * Adapts either an installed runtime or an in-progress download into one bindable card. An
 * installed card may also carry an update operation, while a download card has only its operation.
 * Installation-backed properties read the immutable record, and operation-backed ones pass the
 * operation's values through and are refreshed by forwarding its PropertyChanged events. Dispose
 * detaches that handler from the operation and should be called when the card is dropped.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ComponentModel = System.ComponentModel;

namespace BrivoTor.Models;

public sealed class JavaInstallationCard : ObservableObject, IDisposable
{
    private readonly JavaInstallation? _installation;
    private readonly JavaOperation? _operation;
    private bool _isHighlighted;

    /// <summary>
    /// Installed mode: IsInstalled is true, and when an operation is passed IsUpdating stays true
    /// for the card's whole life because both fields are readonly.
    /// </summary>
    public JavaInstallationCard(JavaInstallation installation, JavaOperation? updateOperation = null)
    {
        _installation = installation;
        _operation = updateOperation;
        Id = installation.Id;
        if (updateOperation is not null)
        {
            updateOperation.PropertyChanged += Operation_PropertyChanged;
        }
    }

    /// <summary>
    /// Download mode rejects any operation kind other than Download, so IsDownloading is only true
    /// for a card built from a download operation.
    /// </summary>
    public JavaInstallationCard(JavaOperation downloadOperation)
    {
        if (downloadOperation.Kind != JavaOperationKind.Download)
        {
            throw new ArgumentException("A downloading card must be backed by a download operation.", nameof(downloadOperation));
        }

        _operation = downloadOperation;
        // A download card has no installation id, so its Id is the operation id written with the N
        // format specifier behind a "download:" prefix.
        Id = $"download:{downloadOperation.Id:N}";
        downloadOperation.PropertyChanged += Operation_PropertyChanged;
    }

    public string Id { get; }
    public JavaInstallation? Installation => _installation;
    public JavaOperation? Operation => _operation;
    public bool IsDownloading => _installation is null && _operation is not null;
    public bool IsUpdating => _installation is not null && _operation is not null;
    public bool IsInstalled => _installation is not null;
    /// <summary>
    /// Both progress flags turn false once the operation reports failure, and they are re-raised
    /// whenever IsFailed changes.
    /// </summary>
    public bool ShowOperationProgress => _operation is not null && !IsFailed;
    public bool ShowUpdateProgress => IsUpdating && !IsFailed;
    /// <summary>
    /// True only when a newer release is known and no update operation is attached to this card.
    /// </summary>
    public bool CanUpdate => _installation?.IsUpdateAvailable == true && !IsUpdating;
    public bool CanUseInstallationActions => IsInstalled && !IsUpdating;
    /// <summary>
    /// Falls back to the operation when there is no installation; each constructor sets at least
    /// one of the two fields, which the null-forgiving operator relies on.
    /// </summary>
    public string DisplayName => _installation?.DisplayName ?? _operation!.DisplayName;
    public string InlineVersionText => _installation?.InlineVersionText ?? "• " + _operation!.VersionText;
    public string Vendor => _installation?.Vendor ?? _operation!.Vendor;
    public string HomePath => _installation?.HomePath ?? _operation.TargetPath;
    public string RootPath => _installation?.RootPath ?? _operation.RootPath;
    public bool IsUpdateAvailable => _installation?.IsUpdateAvailable == true && !IsUpdating;
    public string LatestVersionText => _installation?.LatestVersionText ?? string.Empty;
    public string UpdateButtonText => "Update to " + LatestVersionText;
    public string UpdateAutomationName => _installation?.UpdateAutomationName ?? string.Empty;
    public bool HasUnsupportedUpdates => _installation?.HasUnsupportedUpdates == true;
    public string UpdateSupportDescription => _installation?.UpdateSupportDescription ?? string.Empty;
    public bool HasLicenseWarning => _installation?.HasLicenseWarning == true;
    public string LicenseNotice => _installation?.LicenseNotice ?? string.Empty;
    public string TargetVersionText => _operation?.VersionText ?? string.Empty;
    public string StatusText => _operation?.StatusText ?? string.Empty;
    public string TransferReceivedText => _operation?.TransferReceivedText ?? string.Empty;
    public string TransferTotalText => _operation?.TransferTotalText ?? string.Empty;
    public string TransferRateText => _operation?.TransferRateText ?? string.Empty;
    /// <summary>
    /// These three flags test the pass-through texts for blankness, so null, empty and whitespace
    /// all count as absent.
    /// </summary>
    public bool HasTransferSize => !string.IsNullOrWhiteSpace(TransferReceivedText);
    public bool HasTransferTotal => !string.IsNullOrWhiteSpace(TransferTotalText);
    public bool HasTransferRate => !string.IsNullOrWhiteSpace(TransferRateText);
    public string ErrorMessage => _operation?.ErrorMessage ?? string.Empty;
    public double ProgressValue => _operation?.ProgressValue ?? 0;
    public bool IsIndeterminate => _operation?.IsIndeterminate ?? false;
    public bool CanCancel => _operation?.CanCancel ?? false;
    public bool IsFailed => _operation?.IsFailed ?? false;
    public bool IsHighlighted { get => _isHighlighted; private set => SetProperty(ref _isHighlighted, value); }

    public void Dispose()
    {
        if (_operation is not null)
        {
            _operation.PropertyChanged -= Operation_PropertyChanged;
        }
    }

    public void SetHighlighted(bool value) => IsHighlighted = value;

    /// <summary>
    /// Re-raises the operation's property name unchanged, which covers card properties with the
    /// same name such as StatusText or ProgressValue. It then raises the card names that differ
    /// from the operation's or are derived from them.
    /// </summary>
    private void Operation_PropertyChanged(object? sender, ComponentModel.PropertyChangedEventArgs e)
    {
        OnPropertyChanged(e.PropertyName);
        if (e.PropertyName == nameof(JavaOperation.VersionText))
        {
            OnPropertyChanged(nameof(TargetVersionText));
        }
        if (e.PropertyName == nameof(JavaOperation.ErrorMessage))
        {
            OnPropertyChanged(nameof(ErrorMessage));
        }
        if (e.PropertyName == nameof(JavaOperation.DisplayName))
        {
            OnPropertyChanged(nameof(DisplayName));
        }
        if (e.PropertyName == nameof(JavaOperation.IsFailed))
        {
            OnPropertyChanged(nameof(ShowOperationProgress));
            OnPropertyChanged(nameof(ShowUpdateProgress));
        }
        // Size, total and rate are re-raised only alongside the received text, so their bindings
        // refresh whenever it changes.
        if (e.PropertyName == nameof(JavaOperation.TransferReceivedText))
        {
            OnPropertyChanged(nameof(TransferReceivedText));
            OnPropertyChanged(nameof(HasTransferSize));
            OnPropertyChanged(nameof(TransferTotalText));
            OnPropertyChanged(nameof(HasTransferTotal));
            OnPropertyChanged(nameof(TransferRateText));
            OnPropertyChanged(nameof(HasTransferRate));
        }
    }
}
