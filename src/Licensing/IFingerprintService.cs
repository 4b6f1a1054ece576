/*
 * Builds a machine fingerprint on Windows from the registry machine GUID and, through WMI queries,
 * the first processor's ID and the base board serial. Whichever of these are non-empty are joined
 * with "|" and hashed with SHA-256 into an uppercase hex string. Each reader catches its own
 * failures and returns an empty string, so a source it cannot read drops out of the hash instead
 * of failing it. GetHardwareInfo reports the same raw values beside the fingerprint, with some
 * environment details.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using System.Management;
using Microsoft.Extensions.Logging;

namespace MCP_SSB.Licensing;

/// <summary>
/// Interface for hardware fingerprint generation
/// </summary>
public interface IFingerprintService
{
    /// <summary>
    /// Generates a unique hardware fingerprint for this machine
    /// </summary>
    /// <returns>SHA256 hash of hardware identifiers</returns>
    string GetFingerprint();

    /// <summary>
    /// Gets detailed hardware information for the fingerprint
    /// </summary>
    /// <returns>Dictionary of hardware identifiers used</returns>
    Dictionary<string, string> GetHardwareInfo();
}

/// <summary>
/// Windows-compatible fingerprint service using Microsoft Windows APIs
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsFingerprintService : IFingerprintService
{
    private readonly ILogger<WindowsFingerprintService> _logger;

    public WindowsFingerprintService(ILogger<WindowsFingerprintService> logger)
    {
        _logger = logger;
    }

    public string GetFingerprint()
    {
        try
        {
            var machineGuid = GetMachineGuid();
            var cpuId = GetCpuId();
            var motherboardSerial = GetMotherboardSerial();
            
            // Combine all available identifiers
            var combined = string.Join("|", new[] { machineGuid, cpuId, motherboardSerial }
                .Where(x => !string.IsNullOrEmpty(x)));
            
            // Empty values are removed before joining, so the separators follow only the values
            // present: a GUID "A" and serial "B" with no CPU ID give "A|B" to hash.
            using var sha256 = SHA256.Create();
            var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(combined));
            return Convert.ToHexString(hashBytes);
        }
        catch (Exception ex)
        {
            // Failures here are logged and then rethrown wrapped, so callers such as
            // GetHardwareInfo see an InvalidOperationException carrying the original as its inner
            // exception.
            _logger.LogError(ex, "Failed to generate hardware fingerprint");
            throw new InvalidOperationException("Cannot generate hardware fingerprint", ex);
        }
    }

    private string GetMachineGuid()
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            // A missing key and a missing value both yield "", the same result as the catch path.
            return key?.GetValue("MachineGuid")?.ToString() ?? "";
        }
        catch
        {
            return "";
        }
    }

    private string GetCpuId()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor");
            using var collection = searcher.Get();
            // Only the first processor returned is used, so any further processors do not affect
            // the fingerprint.
            return collection.Cast<ManagementObject>().FirstOrDefault()?["ProcessorId"]?.ToString() ?? "";
        }
        catch
        {
            return "";
        }
    }

    private string GetMotherboardSerial()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");
            using var collection = searcher.Get();
            var serial = collection.Cast<ManagementObject>().FirstOrDefault()?["SerialNumber"]?.ToString();
            // A blank serial, or one equal to the placeholder text "Base Board Serial Number"
            // after trimming, counts as absent and stays out of the hash.
            return string.IsNullOrEmpty(serial) || serial.Trim() == "Base Board Serial Number" ? "" : serial;
        }
        catch
        {
            return "";
        }
    }

    public Dictionary<string, string> GetHardwareInfo()
    {
        var info = new Dictionary<string, string>();
        
        try
        {
            info["Platform"] = "Windows";
            info["MachineGuid"] = GetMachineGuid();
            info["CpuId"] = GetCpuId();
            info["MotherboardSerial"] = GetMotherboardSerial();
            // GetFingerprint repeats all three reads instead of reusing the values above. If it
            // throws, the catch stores only the message, and MachineName, UserName and OSVersion
            // are never added.
            info["Fingerprint"] = GetFingerprint();
            info["MachineName"] = Environment.MachineName;
            info["UserName"] = Environment.UserName;
            info["OSVersion"] = Environment.OSVersion.ToString();
        }
        catch (Exception ex)
        {
            info["Error"] = ex.Message;
        }
        
        return info;
    }
}
