/*
 * Decides at startup whether the application may run under a license, then keeps that license
 * alive with periodic heartbeats. InitializeLicenseAsync first tries the locally cached license
 * and accepts it only if its stored fingerprint matches this machine. Otherwise it takes a key
 * from the registry, the environment or configuration and asks the licensing server through
 * ValidateAndActivateLicenseAsync, activating this machine when the server reports it is not yet
 * attached. The fields _licenseKey, _fingerprint, _currentLicense and _isLicenseValid are filled
 * by that path and later read by the ExecuteAsync heartbeat loop and GetLicenseStatus. Every fatal
 * outcome goes through ExitWithError, which logs it and asks the host to stop.
 */
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace MCP_SSB.Licensing;

/// <summary>
/// Main licensing service that coordinates license validation, caching, and heartbeat.
/// </summary>
public class LicenseService : BackgroundService
{
    private readonly KeygenClient _keygenClient;
    private readonly IFingerprintService _fingerprintService;
    private readonly LicenseCacheService _cacheService;
    private readonly IConfiguration _configuration;
    private readonly ILogger<LicenseService> _logger;
    private readonly IHostApplicationLifetime _lifetime;

    /// <summary>
    /// Key and fingerprint stay null when licensing is not required, because InitializeLicenseAsync
    /// returns before computing them.
    /// </summary>
    private string? _licenseKey;
    private string? _fingerprint;
    /// <summary>
    /// Shared between initialization and the heartbeat loop; the loop does nothing until this holds
    /// a license with a machine ID.
    /// </summary>
    private CachedLicense? _currentLicense;
    /// <summary>
    /// This class only ever sets this to true; no path here resets it to false, even when the
    /// heartbeat grace period runs out.
    /// </summary>
    private bool _isLicenseValid = false;

    // Configuration
    private readonly TimeSpan _heartbeatInterval;
    /// <summary>
    /// Measured against the license's LastHeartbeat, not against the time of the last failed
    /// attempt.
    /// </summary>
    private readonly TimeSpan _gracePeriod;  // Extended offline period (48 hours default)
    /// <summary>
    /// When false, initialization reports success at once and the heartbeat loop exits immediately.
    /// </summary>
    private readonly bool _requireLicense;

    /// <summary>
    /// Initializes the LicenseService with all required dependencies.
    /// </summary>
    /// <param name="keygenClient">Client for Keygen.sh API communication</param>
    /// <param name="fingerprintService">Service for generating machine fingerprints</param>
    /// <param name="cacheService">Service for caching license data locally</param>
    /// <param name="configuration">Application configuration for license settings</param>
    /// <param name="logger">Logger for license operations</param>
    /// <param name="lifetime">Host application lifetime for graceful shutdown</param>
    public LicenseService(
        KeygenClient keygenClient,
        IFingerprintService fingerprintService,
        LicenseCacheService cacheService,
        IConfiguration configuration,
        ILogger<LicenseService> logger,
        IHostApplicationLifetime lifetime)
    {
        _keygenClient = keygenClient;
        _fingerprintService = fingerprintService;
        _cacheService = cacheService;
        _configuration = configuration;
        _logger = logger;
        _lifetime = lifetime;

        // Load configuration
        _heartbeatInterval = TimeSpan.FromHours(
            Environment.GetEnvironmentVariable("LICENSING_HEARTBEAT_INTERVAL_HOURS") != null
                ? double.Parse(Environment.GetEnvironmentVariable("LICENSING_HEARTBEAT_INTERVAL_HOURS")!)
                : configuration.GetValue<int>("Licensing:HeartbeatIntervalHours", 24));

        // As with the heartbeat interval, an environment variable wins over configuration and is
        // parsed as a double, so "1.5" gives 90 minutes, while the configuration path reads whole
        // hours; a value that does not parse throws from the constructor.
        _gracePeriod = TimeSpan.FromHours(
            Environment.GetEnvironmentVariable("LICENSING_GRACE_PERIOD_HOURS") != null
                ? double.Parse(Environment.GetEnvironmentVariable("LICENSING_GRACE_PERIOD_HOURS")!)
                : configuration.GetValue<int>("Licensing:GracePeriodHours", 48));

        // bool.Parse accepts only "true" or "false" in any letter case; any other text throws here
        // rather than falling back to configuration.
        _requireLicense = Environment.GetEnvironmentVariable("LICENSING_REQUIRE_LICENSE") != null
            ? bool.Parse(Environment.GetEnvironmentVariable("LICENSING_REQUIRE_LICENSE")!)
            : configuration.GetValue<bool>("Licensing:RequireLicense", true);
    }

    /// <summary>
    /// Gets whether a valid license is currently active.
    /// </summary>
    public bool IsLicenseValid => _isLicenseValid;

    /// <summary>
    /// Gets the current license key.
    /// </summary>
    public string? LicenseKey => _licenseKey;

    /// <summary>
    /// Gets the current cached license information.
    /// </summary>
    public CachedLicense? CurrentLicense => _currentLicense;

    /// <summary>
    /// Initializes the license service by loading cached license or validating with Keygen.sh.
    /// </summary>
    /// <returns>True if license is valid, false otherwise</returns>
    public async Task<bool> InitializeLicenseAsync()
    {
        try
        {
            // Licensing turned off: the app is marked licensed without a fingerprint, cache or
            // server call.
            if (!_requireLicense)
            {
                _isLicenseValid = true;
                return true;
            }

            // Generate current machine fingerprint
            _fingerprint = _fingerprintService.GetFingerprint();

            // Try to load cached license
            _currentLicense = await _cacheService.LoadLicenseAsync();

            // A cached license accepted here skips the server entirely, so the key used is the one
            // stored in the cache, not the one from the registry or environment.
            if (_currentLicense != null && await _cacheService.IsCachedLicenseValidAsync())
            {
                // CRITICAL: Verify cached fingerprint matches current machine
                // This prevents loading licenses cached from a different machine
                if (_currentLicense.Fingerprint != _fingerprint)
                {
                    // Only the first eight characters of each fingerprint are logged; Math.Min
                    // keeps a shorter fingerprint, say five characters, from throwing.
                    _logger.LogError(
                        "Cached license fingerprint does not match this machine. License is locked to another device. " +
                        "Cached: {CachedFP}... Current: {CurrentFP}...",
                        _currentLicense.Fingerprint.Substring(0, Math.Min(8, _currentLicense.Fingerprint.Length)),
                        _fingerprint.Substring(0, Math.Min(8, _fingerprint.Length)));

                    // Clear the invalid cache
                    await _cacheService.ClearCacheAsync();
                    // The cache has been wiped, so the next start goes through a fresh server
                    // validation instead of hitting this mismatch again.
                    _currentLicense = null;

                    // ExitWithError only asks the host to stop, so the method still returns false
                    // to its caller.
                    ExitWithError("Cached license is for a different machine (hardware fingerprint mismatch). If you recently changed hardware components, please contact support@vendor.example to transfer your license.");
                    return false;
                }

                // The cached license carries its own key, which becomes the current key for
                // heartbeats and status.
                _licenseKey = _currentLicense.LicenseKey;
                _isLicenseValid = true;
                return true;
            }

            // Get license key from configuration/environment
            _licenseKey = GetLicenseKey();
            // A missing key returns false without calling ExitWithError, so stopping the app is
            // left to the caller.
            if (string.IsNullOrEmpty(_licenseKey))
            {
                _logger.LogError("❌ No license key provided");
                return false;
            }

            // Validate license with Keygen.sh
            return await ValidateAndActivateLicenseAsync();
        }
        catch (Exception ex)
        {
            // Any exception, including one from fingerprinting or the cache, ends as a plain false
            // with no shutdown request.
            _logger.LogError(ex, "❌ License initialization failed");
            return false;
        }
    }

    /// <summary>
    /// Validates license with Keygen.sh and activates the device if needed.
    /// </summary>
    private async Task<bool> ValidateAndActivateLicenseAsync()
    {
        try
        {
            // Step 1: Validate license
            var validationResult = await _keygenClient.ValidateLicenseAsync(_licenseKey!, _fingerprint!);

            // A response without Meta cannot be classified, so it is raised as a LicenseException
            // and ends in the fatal catch below.
            if (validationResult?.Meta == null)
            {
                throw new LicenseException("Invalid license validation response");
            }

            // Handle different validation outcomes
            if (!validationResult.Meta.Valid)
            {
                // IMPORTANT: Check NOT_FOUND first - if license doesn't exist, we must exit
                // The machine was never activated for this license, so trying to activate will fail
                if (validationResult.Meta.Code == "NOT_FOUND")
                {
                    // NOT_FOUND is tested before activation because activating a key the server
                    // does not know cannot succeed.
                    _logger?.LogError("❌ License not found: {Detail}", validationResult.Meta.Detail);
                    ExitWithError("License key not recognized. Please verify the key is correct.");
                    return false;
                }

                // Check if license is genuinely bound to another machine (different fingerprint)
                // This is DIFFERENT from NO_MACHINE - we need to explicitly detect this case
                if (_keygenClient.IsLockedToAnotherMachine(validationResult.Meta.Code))
                {
                    // Only the first six characters of the key and the first eight of the
                    // fingerprint go to the log; a key of six characters or fewer is logged in
                    // full.
                    var keyPreview = _licenseKey?.Length > 6 ? _licenseKey[..6] + "..." : _licenseKey;
                    var fpPreview = _fingerprint?.Length > 8 ? _fingerprint[..8] : _fingerprint;
                    _logger?.LogError(
                        "LICENSE LOCKED TO ANOTHER MACHINE. License {KeyPreview} is already activated on a different computer. " +
                        "This machine's fingerprint ({FpPrefix}...) does not match. " +
                        "RESOLUTION: Contact support to deactivate the old machine, or use a different license key for this computer.",
                        keyPreview, fpPreview);
                    ExitWithError("License is locked to another machine. Contact support@vendor.example to transfer.");
                    return false;
                }

                // Only attempt activation if license genuinely doesn't have this machine
                if (_keygenClient.NeedsActivation(validationResult.Meta.Code))
                {
                    // Activation needs the license ID; the validation response supplies it when
                    // present, and otherwise a separate lookup by key is made.
                    _logger?.LogInformation("License needs machine activation (code: {Code})",
                        validationResult.Meta.Code);

                    // Check if we have license ID for activation
                    var licenseId = validationResult.Data?.Id;

                    // If NO_MACHINE but no license ID, do an explicit lookup
                    if (licenseId == null)
                    {
                        // A lookup that yields no ID raises a LicenseException, which reaches the
                        // LicenseException catch and stops the app.
                        var lookupResult = await _keygenClient.LookupLicenseAsync(_licenseKey!);
                        if (lookupResult.Data?.Id != null)
                        {
                            licenseId = lookupResult.Data.Id;
                        }
                        else
                        {
                            throw new LicenseException($"License lookup failed: {lookupResult.Error}");
                        }
                    }

                    // The activation result decides the path: a returned machine ID means a new
                    // activation, and no ID falls through to searching for an existing machine
                    // with this fingerprint.
                    var activationResult = await _keygenClient.ActivateDeviceAsync(
                        licenseId,
                        _licenseKey!,
                        _fingerprint!);

                    // Case 1: Machine was newly created
                    if (activationResult.Data?.Id != null)
                    {
                        // The new machine ID is kept from the activation result because the
                        // re-validation below returns license data, not machine data.
                        var machineId = activationResult.Data.Id;

                        // Re-validate and save
                        validationResult = await _keygenClient.ValidateLicenseAsync(_licenseKey!, _fingerprint!);

                        // The first validation said the machine was missing, so only a second
                        // validation after activation shows whether the license now accepts this
                        // fingerprint.
                        if (validationResult.Meta.Valid && validationResult.Data?.Id != null)
                        {
                            // With no expiry attribute the cache is given 30 days from now;
                            // validated at 10:00 on the 1st, it would record 10:00 on the 31st.
                            _currentLicense = new CachedLicense
                            {
                                LicenseKey = _licenseKey!,
                                LicenseId = validationResult.Data.Id,
                                MachineId = machineId,
                                ValidUntil = validationResult.Data.Attributes?.Expiry ?? DateTime.UtcNow.AddDays(30),
                                Fingerprint = _fingerprint!,
                                LastValidated = DateTime.UtcNow,
                                LastHeartbeat = DateTime.UtcNow,
                                CachedAt = DateTime.UtcNow,
                                MachineName = Environment.MachineName,
                                Platform = GetCurrentPlatform(),
                                LastValidationResponse = validationResult
                            };

                            await _cacheService.SaveLicenseAsync(_currentLicense);
                            _isLicenseValid = true;
                            _logger?.LogInformation("License activated and validated successfully");
                            return true;
                        }

                        // Activation created the machine, but the license still does not validate,
                        // which is treated as fatal.
                        ExitWithError("License re-validation failed after device activation");
                        return false;
                    }

                    // Case 2: Machine already exists
                    var existingMachineId = await _keygenClient.GetMachineIdAsync(_licenseKey!, _fingerprint!);
                    // An empty result means no machine for this fingerprint exists either, and
                    // control drops to the fatal "Device activation failed" below.
                    if (!string.IsNullOrEmpty(existingMachineId))
                    {
                        _logger?.LogInformation("Found existing machine activation, using machine ID: {MachineId}",
                            existingMachineId[..8] + "...");

                        // Re-validate with existing machine
                        validationResult = await _keygenClient.ValidateLicenseAsync(_licenseKey!, _fingerprint!);

                        // This path saves the license exactly as the new-activation path does,
                        // using the machine ID found on the server.
                        if (validationResult.Meta.Valid && validationResult.Data?.Id != null)
                        {
                            _currentLicense = new CachedLicense
                            {
                                LicenseKey = _licenseKey!,
                                LicenseId = validationResult.Data.Id,
                                MachineId = existingMachineId,
                                ValidUntil = validationResult.Data.Attributes?.Expiry ?? DateTime.UtcNow.AddDays(30),
                                Fingerprint = _fingerprint!,
                                LastValidated = DateTime.UtcNow,
                                LastHeartbeat = DateTime.UtcNow,
                                CachedAt = DateTime.UtcNow,
                                MachineName = Environment.MachineName,
                                Platform = GetCurrentPlatform(),
                                LastValidationResponse = validationResult
                            };

                            await _cacheService.SaveLicenseAsync(_currentLicense);
                            _isLicenseValid = true;
                            return true;
                        }
                    }

                    // Reached when activation returned no ID and either no existing machine was
                    // found or its re-validation failed.
                    ExitWithError("Device activation failed");
                    return false;
                }

                // Other validation failures
                var errorMessage = validationResult.Meta.Code switch
                {
                    "EXPIRED" => "License has expired. Please renew your subscription at vendor.example.",
                    "SUSPENDED" => "License has been suspended. Please contact support@vendor.example.",
                    "BANNED" => "License has been banned. Please contact support@vendor.example.",
                    "OVERDUE" => "License payment is overdue. Please update your billing.",
                    "HEARTBEAT_DEAD" => "Machine heartbeat lost. The server will attempt recovery.",
                    "MACHINE_LIMIT_EXCEEDED" => "Maximum machines reached. Deactivate another machine first.",
                    _ => $"License validation failed with code: {validationResult.Meta.Code} - {validationResult.Meta.Detail}"
                };

                // The default arm keeps the raw code and detail, so an unlisted code such as X
                // with detail Y gives "License validation failed with code: X - Y".
                ExitWithError(errorMessage);
                return false;
            }

            // License is valid
            if (validationResult.Data?.Id == null)
            {
                // The cache is keyed by license ID, so a valid answer without one cannot be saved
                // and is fatal.
                ExitWithError("License validation response is missing required license data");
                return false;
            }

            // Valid on the first try: MachineId starts blank and is filled by the lookup below,
            // since the validation response carries no machine ID.
            _currentLicense = new CachedLicense
            {
                LicenseKey = _licenseKey!,
                LicenseId = validationResult.Data.Id,
                MachineId = "",
                ValidUntil = validationResult.Data.Attributes?.Expiry ?? DateTime.UtcNow.AddDays(30),
                Fingerprint = _fingerprint!,
                LastValidated = DateTime.UtcNow,
                LastHeartbeat = DateTime.UtcNow,
                CachedAt = DateTime.UtcNow,
                MachineName = Environment.MachineName,
                Platform = GetCurrentPlatform(),
                LastValidationResponse = validationResult
            };

            // Only fetch machine ID if we don't already have one
            if (string.IsNullOrEmpty(_currentLicense.MachineId))
            {
                // If the lookup finds no machine, the license is still saved and accepted, but the
                // heartbeat loop will skip it because it needs a machine ID.
                var machineId = await _keygenClient.GetMachineIdAsync(_licenseKey!, _fingerprint!);
                if (!string.IsNullOrEmpty(machineId))
                {
                    _currentLicense.MachineId = machineId;
                }
            }

            // The cache is saved before the flag is set, so a failed save throws into the generic
            // catch and the license is not marked valid.
            await _cacheService.SaveLicenseAsync(_currentLicense);
            _isLicenseValid = true;

            return true;
        }
        catch (LicenseException licEx)
        {
            // LicenseException comes from the malformed-response and failed-lookup checks above;
            // both are fatal.
            _logger.LogError(licEx, "❌ License validation error");
            ExitWithError($"License error: {licEx.Message}");
            return false;
        }
        catch (Exception ex)
        {
            // Network or parsing failures from the client are also fatal here, unlike in the
            // heartbeat loop, which only logs them.
            _logger.LogError(ex, "❌ Unexpected error during license validation");
            ExitWithError($"License validation failed: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Background service that sends periodic heartbeats to maintain license validity.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // With licensing off there is nothing to keep alive, so the background task completes at
        // once.
        if (!_requireLicense)
        {
            return;
        }

        // The loop waits first, so the first heartbeat is sent one full interval after startup, 24
        // hours with the defaults.
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Wait for heartbeat interval
                await Task.Delay(_heartbeatInterval, stoppingToken);

                // A license without a machine ID, such as one whose machine lookup found nothing,
                // is never sent heartbeats and so never reaches the grace check.
                if (_currentLicense != null && !string.IsNullOrEmpty(_currentLicense.MachineId))
                {
                    var heartbeatSuccess = await _keygenClient.SendHeartbeatAsync(
                        _currentLicense.MachineId,
                        _currentLicense.LicenseKey);

                    // Success updates the cache's heartbeat time through the cache service; the
                    // failure branch reads LastHeartbeat from the in-memory license.
                    if (heartbeatSuccess)
                    {
                        await _cacheService.UpdateLastHeartbeatAsync();
                    }
                    else
                    {
                        // Check grace period
                        var timeSinceLastHeartbeat = DateTime.UtcNow - _currentLicense.LastHeartbeat;

                        // With the 48-hour default, a last heartbeat 50 hours ago stops the app,
                        // while one 30 hours ago only waits for the next attempt.
                        if (timeSinceLastHeartbeat > _gracePeriod)
                        {
                            _logger.LogError("❌ License heartbeat grace period exceeded");
                            ExitWithError("License heartbeat failed for too long");
                            return;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Normal shutdown
                break;
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged and the loop continues, so the next attempt happens
                // after another full interval.
                _logger.LogError(ex, "Error in license heartbeat service");
            }
        }
    }

    /// <summary>
    /// Gets license key from environment variable or configuration.
    /// Priority: Windows Registry (MSI) > SSB_LICENSE_KEY env var > Configuration file
    /// </summary>
    private string? GetLicenseKey()
    {
        // For Windows: Check registry first (set by MSI installer)
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // Registry failures such as denied access are caught below, and the search falls
            // through to the environment variable.
            try
            {
                _logger.LogDebug("Checking Windows registry for license key...");

                // Check 64-bit registry view
                using (var baseKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key64 = baseKey64.OpenSubKey(@"SOFTWARE\Contoso Data\Nordic Statistics MCP Server"))
                {
                    // The main key may be missing; the License subkey is still checked afterwards,
                    // because that check sits outside this if.
                    if (key64 != null)
                    {
                        var registryLicenseKey = key64.GetValue("LicenseKey")?.ToString();
                        // The actual key is never logged; the log shows "(null)", the literal
                        // placeholder, or "(present)".
                        _logger.LogDebug("Registry LicenseKey value: '{Value}'",
                            registryLicenseKey == null ? "(null)" : registryLicenseKey == "[KEYGEN_LICENSE_KEY]" ? registryLicenseKey : "(present)");

                        // The bracketed placeholder means the installer stored its property name
                        // instead of a real key, so it is rejected like an empty value.
                        if (!string.IsNullOrEmpty(registryLicenseKey) &&
                            registryLicenseKey != "[KEYGEN_LICENSE_KEY]")
                        {
                            _logger.LogInformation("Using license key from Windows registry");
                            return registryLicenseKey;
                        }
                        else if (registryLicenseKey == "[KEYGEN_LICENSE_KEY]")
                        {
                            _logger.LogWarning("Registry contains unexpanded property [KEYGEN_LICENSE_KEY] - license key was not entered during installation");
                        }
                    }

                    // Also check License subkey
                    using var licenseKey = baseKey64.OpenSubKey(@"SOFTWARE\Contoso Data\Nordic Statistics MCP Server\License");
                    // Second registry location, tried only when the main key gave no usable value.
                    if (licenseKey != null)
                    {
                        var registryLicenseKey = licenseKey.GetValue("LicenseKey")?.ToString();

                        if (!string.IsNullOrEmpty(registryLicenseKey) &&
                            registryLicenseKey != "[KEYGEN_LICENSE_KEY]")
                        {
                            _logger.LogInformation("Using license key from Windows registry (License subkey)");
                            return registryLicenseKey;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged as a warning rather than an error, since the environment and
                // configuration sources still follow.
                _logger.LogWarning(ex, "Failed to read license key from registry");
            }
        }

        // Check environment variable
        var envLicenseKey = Environment.GetEnvironmentVariable("SSB_LICENSE_KEY");
        // Reached on non-Windows systems at once, and on Windows when neither registry location
        // held a usable key.
        if (!string.IsNullOrEmpty(envLicenseKey))
        {
            _logger.LogInformation("Using license key from environment variable SSB_LICENSE_KEY");
            return envLicenseKey;
        }

        // Check configuration file
        var configLicenseKey = _configuration["Licensing:LicenseKey"];
        // Configuration is the last source; an empty string here counts as no key.
        if (!string.IsNullOrEmpty(configLicenseKey))
        {
            _logger.LogInformation("Using license key from configuration");
            return configLicenseKey;
        }

        // Null here makes InitializeLicenseAsync log again and return false.
        _logger.LogError("No license key provided. Set SSB_LICENSE_KEY environment variable or add Licensing:LicenseKey to config.");
        return null;
    }

    /// <summary>
    /// Logs a critical error and stops the application gracefully.
    /// </summary>
    /// <param name="message">Error message to log</param>
    private void ExitWithError(string message)
    {
        // StopApplication requests a graceful shutdown and returns, so callers must still return
        // their own failure value.
        _logger.LogCritical("🛑 Fatal license error: {ErrorMessage}", message);
        _lifetime.StopApplication();
    }

    /// <summary>
    /// Gets the current license status as a dictionary for display/monitoring.
    /// </summary>
    public Dictionary<string, object> GetLicenseStatus()
    {
        // Key and fingerprint are reduced to eight characters plus "..."; HeartbeatInterval is
        // reported in hours, so the default shows 24.
        var status = new Dictionary<string, object>
        {
            ["IsValid"] = _isLicenseValid,
            ["IsRequired"] = _requireLicense,
            ["LicenseKey"] = _licenseKey != null ? _licenseKey[..8] + "..." : "",
            ["Fingerprint"] = _fingerprint != null ? _fingerprint[..8] + "..." : "",
            ["HasCachedLicense"] = _currentLicense != null,
            ["HeartbeatInterval"] = _heartbeatInterval.TotalHours
        };

        // Dates and machine name are added only when a license is loaded, so consumers must not
        // expect these keys when licensing is off or has failed.
        if (_currentLicense != null)
        {
            status["ValidUntil"] = _currentLicense.ValidUntil;
            status["LastValidated"] = _currentLicense.LastValidated;
            status["LastHeartbeat"] = _currentLicense.LastHeartbeat;
            status["MachineName"] = _currentLicense.MachineName;
        }

        return status;
    }

    /// <summary>
    /// Gets the current platform identifier for license tracking.
    /// </summary>
    private static string GetCurrentPlatform()
    {
        // Stored with each cached license; any OS other than these three is recorded as "Unknown".
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return "Windows";
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return "macOS";
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            return "Linux";
        return "Unknown";
    }
}
