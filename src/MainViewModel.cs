/*
 * Presents the application catalog as a filtered list with navigation sections, search, periodic
 * reloads and a self-update banner for the center application. The catalog load in RefreshAsync
 * feeds ApplyCatalogAsync, which reconciles per-app view models by Id, recomputes the update
 * banner, and refreshes installed state and icons. Every change that can alter visibility goes
 * through ItemsStateChanged, which re-runs the Filter predicate over the default collection view
 * and raises the derived empty/error flags. Command availability depends on IsRefreshing and
 * CenterUpdating, whose setters ask WPF to requery CanExecute. Start must be called once to begin
 * the timer and the first load.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Threading;
using AgoraCenter.Core;
using AgoraCenter.Core.Models;

namespace AgoraCenter.ViewModels;

/// <summary>Section sélectionnée dans la navigation de gauche.</summary>
public enum Section { All, Installed, Updates, Soon }

/// <summary>ViewModel principal : catalogue, navigation, recherche, rafraîchissement.</summary>
public sealed class MainViewModel : ObservableObject
{
    /// <summary>
    /// Used for the offline date format and for culture-aware, accent-insensitive search
    /// comparison.
    /// </summary>
    private static readonly CultureInfo French = CultureInfo.GetCultureInfo("fr-FR");
    private static readonly TimeSpan AutoRefresh = TimeSpan.FromMinutes(30);

    private const string DefaultCenterSilentArgs =
        "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /CLOSEAPPLICATIONS /RESTARTAPPLICATIONS";

    private readonly Services _services;
    private readonly ObservableCollection<AppItemViewModel> _items = new ObservableCollection<AppItemViewModel>();
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// Non-null only while UpdateCenterAsync runs; the cancel command and CancelAllOperations use
    /// ?. so they do nothing otherwise.
    /// </summary>
    private CancellationTokenSource? _centerCts;

    private NavItem _selectedNav;
    private string _searchText = "";
    private bool _isRefreshing;
    private bool _hasLoadedOnce;
    private string? _errorMessage;
    private string? _offlineText;

    // Bandeau de mise à jour d'SymeVik Center
    private bool _showCenterUpdate;
    private string _centerUpdateText = "";
    private bool _centerUpdating;
    private bool _centerIndeterminate = true;
    private double _centerProgress;
    private string _centerProgressText = "";
    private string? _centerError;
    private PlatformEntry? _centerEntry;

    // Démarrage de Windows
    private bool _runAtStartup;

    public MainViewModel(Services services)
    {
        _services = services;

        NavItems = new ObservableCollection<NavItem>
        {
            new NavItem(Section.All, "Toutes les applications", "\uE80F"),
            new NavItem(Section.Installed, "Installées", "\uE73E"),
            new NavItem(Section.Updates, "Mises à jour", "\uE895"),
            new NavItem(Section.Soon, "Bientôt", "\uE787"),
        };
        // The first entry (All) is selected initially, so _selectedNav is never null.
        _selectedNav = NavItems[0];

        // The default view wraps _items, so adding or removing items and calling View.Refresh both
        // re-evaluate Filter.
        View = CollectionViewSource.GetDefaultView(_items)!;
        View.Filter = Filter;

        RefreshCommand = new RelayCommand(() => RefreshAsync(), () => !IsRefreshing);
        UpdateCenterCommand = new RelayCommand(() => UpdateCenterAsync(), () => !CenterUpdating);
        CancelCenterUpdateCommand = new RelayCommand(() => _centerCts?.Cancel());
        ClearSearchCommand = new RelayCommand(() => SearchText = "");

        // If reading the startup setting throws, the toggle simply starts unchecked.
        try { _runAtStartup = StartupRegistration.IsEnabled; } catch { }

        _timer = new DispatcherTimer { Interval = AutoRefresh };
        // Periodic reloads are skipped while any app has an operation running; RefreshAsync also
        // returns early if a reload is already in progress.
        _timer.Tick += (_, _) => { if (!HasBusyItem) _ = RefreshAsync(); };
    }

    public ObservableCollection<NavItem> NavItems { get; }
    public ICollectionView View { get; }

    public RelayCommand RefreshCommand { get; }
    public RelayCommand UpdateCenterCommand { get; }
    public RelayCommand CancelCenterUpdateCommand { get; }
    public RelayCommand ClearSearchCommand { get; }

    public string CurrentVersion => Services.CurrentVersion;
    public bool HasBusyItem => _items.Any(i => i.IsBusy);

    public NavItem SelectedNav
    {
        get => _selectedNav;
        set
        {
            // Null is ignored so a binding clearing the selection cannot leave the section
            // undefined.
            if (value is null || !Set(ref _selectedNav, value)) return;
            OnPropertyChanged(nameof(SectionTitle));
            ItemsStateChanged();
        }
    }

    public string SectionTitle => _selectedNav.Section switch
    {
        Section.Installed => "Applications installées",
        Section.Updates => "Mises à jour",
        Section.Soon => "Bientôt disponible",
        _ => "Toutes les applications",
    };

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (!Set(ref _searchText, value)) return;
            OnPropertyChanged(nameof(HasSearch));
            ItemsStateChanged();
        }
    }

    public bool HasSearch => !string.IsNullOrEmpty(_searchText);

    public bool IsRefreshing
    {
        get => _isRefreshing;
        private set
        {
            if (!Set(ref _isRefreshing, value)) return;
            OnPropertyChanged(nameof(ShowLoading));
            OnPropertyChanged(nameof(ShowEmpty));
            // Re-evaluates RefreshCommand's CanExecute, which depends on this flag.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// The spinner is only for the very first load; later reloads keep the current list on screen.
    /// </summary>
    public bool ShowLoading => !_hasLoadedOnce && _isRefreshing;
    /// <summary>
    /// A load error counts as fatal only when there is nothing to show; with items, ShowErrorBanner
    /// shows it over the stale list instead.
    /// </summary>
    public bool ShowFatalError => _items.Count == 0 && !string.IsNullOrEmpty(_errorMessage) && !_isRefreshing;

    public string? ErrorMessage
    {
        get => _errorMessage;
        private set
        {
            if (!Set(ref _errorMessage, value)) return;
            OnPropertyChanged(nameof(HasError));
            OnPropertyChanged(nameof(ShowFatalError));
            OnPropertyChanged(nameof(ShowEmpty));
        }
    }

    public bool HasError => !string.IsNullOrEmpty(_errorMessage);
    public bool ShowErrorBanner => HasError && _items.Count > 0;

    public string? OfflineText
    {
        get => _offlineText;
        private set { if (Set(ref _offlineText, value)) OnPropertyChanged(nameof(IsOffline)); }
    }

    public bool IsOffline => !string.IsNullOrEmpty(_offlineText);

    public bool ShowCenterUpdate
    {
        get => _showCenterUpdate;
        private set => Set(ref _showCenterUpdate, value);
    }

    public string CenterUpdateText
    {
        get => _centerUpdateText;
        private set => Set(ref _centerUpdateText, value);
    }

    public bool CenterUpdating
    {
        get => _centerUpdating;
        private set { if (Set(ref _centerUpdating, value)) System.Windows.Input.CommandManager.InvalidateRequerySuggested(); }
    }

    public bool CenterIndeterminate
    {
        get => _centerIndeterminate;
        private set => Set(ref _centerIndeterminate, value);
    }

    public double CenterProgress
    {
        get => _centerProgress;
        private set => Set(ref _centerProgress, value);
    }

    public string CenterProgressText
    {
        get => _centerProgressText;
        private set => Set(ref _centerProgressText, value);
    }

    public string? CenterError
    {
        get => _centerError;
        private set { if (Set(ref _centerError, value)) OnPropertyChanged(nameof(HasCenterError)); }
    }

    public bool HasCenterError => !string.IsNullOrEmpty(_centerError);

    /// <summary>Démarrage automatique d'SymeVik Center avec Windows.</summary>
    public bool RunAtStartup
    {
        get => _runAtStartup;
        set
        {
            // Raised even when SetEnabled fails, so a bound toggle rereads the unchanged value and
            // snaps back.
            if (_runAtStartup == value) return;
            try
            {
                StartupRegistration.SetEnabled(value);
                _runAtStartup = value;
            }
            catch (Exception ex)
            {
                Dialogs.Error("Démarrage de Windows", "Impossible de modifier ce réglage : " + ex.Message);
            }
            OnPropertyChanged(nameof(RunAtStartup));
        }
    }

    /// <summary>
    /// Counts what the filtered view actually shows, so a section or search with no match reports
    /// empty even when _items is not.
    /// </summary>
    public bool ShowEmpty => _hasLoadedOnce && !View.Cast<object>().Any() && !ShowFatalError;

    public string EmptyTitle => HasSearch ? "Aucun résultat" :
        _selectedNav.Section switch
        {
            Section.Installed => "Aucune application installée",
            Section.Updates => "Tout est à jour",
            Section.Soon => "Rien d'annoncé pour le moment",
            _ => "Aucune application disponible",
        };

    public string EmptyText => HasSearch
        ? "Aucune application ne correspond à « " + _searchText + " »."
        : _selectedNav.Section switch
        {
            Section.Installed => "Installez une application depuis « Toutes les applications » : elle apparaîtra ici.",
            Section.Updates => "Vos applications Agora sont à jour.",
            Section.Soon => "Les prochains logiciels Agora seront annoncés ici.",
            _ => "Le catalogue est vide. Cliquez sur Actualiser pour réessayer.",
        };

    /// <summary>Premier chargement + actualisation automatique tant que l'application est ouverte.</summary>
    public void Start()
    {
        _timer.Start();
        // Passes a one-hour age to the downloader's stale-file cleanup before the first load.
        _services.Downloader.CleanupStale(TimeSpan.FromHours(1));
        _ = RefreshAsync();
    }

    /// <summary>Recharge le catalogue et l'état de chaque application.</summary>
    public async Task RefreshAsync()
    {
        // Guards against overlapping loads from the timer, the button and Start.
        if (IsRefreshing) return;
        IsRefreshing = true;
        try
        {
            var result = await _services.Catalog.LoadAsync();
            // Cleared only after a successful load; on failure the previous items stay and only
            // the message changes.
            ErrorMessage = null;
            await ApplyCatalogAsync(result);
        }
        catch (CatalogUnavailableException ex)
        {
            ErrorMessage = ex.Message;
        }
        catch (Exception ex)
        {
            ErrorMessage = "Impossible de charger le catalogue : " + ex.Message;
        }
        finally
        {
            // Set in finally so a failed first load still leaves the spinner state and lets the
            // empty/fatal views appear.
            _hasLoadedOnce = true;
            IsRefreshing = false;
            OnPropertyChanged(nameof(ShowLoading));
            ItemsStateChanged();
        }
    }

    /// <summary>Recontrôle l'état installé de chaque application (sans télécharger le catalogue).</summary>
    public async Task RefreshLocalStateAsync()
    {
        // Busy items are skipped so a check does not race their own install or update.
        await Task.WhenAll(_items.Where(i => !i.IsBusy).Select(i => i.RefreshInstalledAsync()));
    }

    private async Task ApplyCatalogAsync(CatalogResult result)
    {
        OfflineText = result.IsOffline ? BuildOfflineText(result) : null;

        UpdateCenterBanner(result.Catalog);

        // Stable reorder: available apps first, then announced ones, each group keeping catalog
        // order; catalog [A(soon), B, C(soon), D] becomes [B, D, A, C].
        var apps = result.Catalog.Apps.Where(a => !a.IsSoon)
            .Concat(result.Catalog.Apps.Where(a => a.IsSoon))
            .ToList();

        // Existing view models are reused by Id so running operations and per-item state survive a
        // reload.
        var byId = _items.ToDictionary(i => i.Id);
        var refreshed = new List<AppItemViewModel>();
        foreach (var app in apps)
        {
            if (byId.TryGetValue(app.Id, out var vm)) vm.UpdateCatalog(app);
            else vm = new AppItemViewModel(app, _services, ItemsStateChanged);
            refreshed.Add(vm);
        }

        // The collection is rebuilt only if membership or order changed, avoiding a reset of the
        // bound list on every reload.
        if (!_items.SequenceEqual(refreshed))
        {
            _items.Clear();
            foreach (var vm in refreshed) _items.Add(vm);
        }

        // Installed-state checks and icon loads run concurrently for all items; busy items still
        // get their icon.
        await Task.WhenAll(refreshed.Select(async vm =>
        {
            if (!vm.IsBusy) await vm.RefreshInstalledAsync();
            await vm.LoadIconAsync();
        }));
        ItemsStateChanged();
    }

    private static string BuildOfflineText(CatalogResult r)
    {
        var when = r.CatalogDate?.ToLocalTime().ToString("d MMMM yyyy à HH:mm", French) ?? "date inconnue";
        // A warning mentioning "signature" (any case) yields the invalid-signature wording; any
        // other offline result says the app is offline.
        return r.Warning != null && r.Warning.Contains("signature", StringComparison.OrdinalIgnoreCase)
            ? "Catalogue distant ignoré (signature invalide) : catalogue du " + when
            : "Hors ligne : catalogue du " + when;
    }

    private void UpdateCenterBanner(Catalog catalog)
    {
        var win = catalog.Center?.Windows;
        // An update is offered only when the Windows entry has both a URL and a hash and its
        // version is newer than the running one.
        bool newer = win != null && !string.IsNullOrWhiteSpace(win.Url) &&
                     !string.IsNullOrWhiteSpace(win.Sha256) &&
                     VersionUtil.IsNewer(win.Version, Services.CurrentVersion);

        // While an update runs, the banner, text and stored entry are left as they are.
        if (CenterUpdating) return; // on ne contredit pas une mise à jour en cours

        _centerEntry = newer ? win : null;
        CenterUpdateText = newer ? "Une nouvelle version d'SymeVik Center est disponible (" + VersionUtil.Normalize(win!.Version) + ")" : "";
        ShowCenterUpdate = newer;
        // A previous update error is kept while a newer version is still offered, and cleared once
        // none is.
        if (!newer) CenterError = null;
    }

    private async Task UpdateCenterAsync()
    {
        var entry = _centerEntry;
        // Entry is copied locally so the rest of the method works on the version the user clicked.
        if (entry is null || CenterUpdating) return;

        CenterError = null;
        CenterUpdating = true;
        CenterIndeterminate = true;
        CenterProgress = 0;
        CenterProgressText = "Téléchargement…";
        _centerCts = new CancellationTokenSource();
        var ct = _centerCts.Token;

        try
        {
            // Created on the UI thread, so Progress posts these callbacks back to it even though
            // the download runs in Task.Run.
            var progress = new Progress<DownloadProgress>(p =>
            {
                CenterIndeterminate = p.Fraction is null;
                CenterProgress = p.Fraction ?? 0;
                // Fraction 0.426 rounds to 43 and shows "Téléchargement 43 %"; an unknown size
                // keeps the bar indeterminate.
                CenterProgressText = p.Fraction is double f ? $"Téléchargement {Math.Round(f * 100):0} %" : "Téléchargement…";
            });

            var exe = await Task.Run(() => _services.Downloader.DownloadVerifiedAsync(
                entry.Url, entry.Sha256, progress, ct), ct);

            CenterIndeterminate = true;
            CenterProgressText = "Installation…";

            // An entry without silent arguments uses the default set; then " /RELAUNCH=1" is
            // appended unless some /RELAUNCH is already present, e.g. an empty value gives the
            // default string plus " /RELAUNCH=1".
            string args = string.IsNullOrWhiteSpace(entry.SilentArgs) ? DefaultCenterSilentArgs : entry.SilentArgs;
            if (!args.Contains("/RELAUNCH", StringComparison.OrdinalIgnoreCase))
                args += " /RELAUNCH=1";

            _services.Runner.Start(exe, args);
            // The running application exits right after launching the installer, so the finally
            // block's reset does not reach the user.
            System.Windows.Application.Current.Shutdown();
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // annulé par l'utilisateur
        }
        catch (CenterException ex)
        {
            CenterError = ex.Message;
        }
        catch (Exception ex)
        {
            CenterError = "La mise à jour de Center a échoué : " + ex.Message;
        }
        finally
        {
            // Dispose and reset to null so later cancel requests become no-ops instead of touching
            // a disposed source.
            _centerCts.Dispose();
            _centerCts = null;
            CenterUpdating = false;
        }
    }

    /// <summary>Annule toutes les opérations en cours (fermeture de la fenêtre).</summary>
    public void CancelAllOperations()
    {
        _centerCts?.Cancel();
        // Each item cancels its own operation; items without one are expected to ignore the call.
        foreach (var item in _items) item.CancelOperation();
    }

    private bool Filter(object o)
    {
        var i = (AppItemViewModel)o;
        bool sectionOk = _selectedNav.Section switch
        {
            Section.Installed => i.IsInstalled,
            Section.Updates => i.HasUpdate,
            Section.Soon => i.IsSoon,
            _ => true,
        };
        if (!sectionOk) return false;
        // A blank or whitespace-only search matches every item of the section.
        if (string.IsNullOrWhiteSpace(_searchText)) return true;
        // Recherche insensible à la casse et aux accents (« edge » ↔ « Edge »).
        return French.CompareInfo.IndexOf(i.SearchText, _searchText.Trim(),
            CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;
    }

    /// <summary>
    /// Passed to each AppItemViewModel as a callback, so item state changes also update the badge
    /// and the view.
    /// </summary>
    private void ItemsStateChanged()
    {
        foreach (var nav in NavItems)
            if (nav.Section == Section.Updates) nav.Badge = _items.Count(i => i.HasUpdate);
        View.Refresh();
        OnPropertyChanged(nameof(ShowEmpty));
        OnPropertyChanged(nameof(ShowFatalError));
        OnPropertyChanged(nameof(ShowErrorBanner));
        OnPropertyChanged(nameof(EmptyTitle));
        OnPropertyChanged(nameof(EmptyText));
    }
}
