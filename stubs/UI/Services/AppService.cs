// Stand-in for ZenriVel.UI's application and clipboard services: help, version, licence display,
// theme and the system information read through WMI.
using System.Diagnostics;
using System.Management;
using Microsoft.Extensions.Logging;
using ZenriVel.UI.Services.Windows;
using ZenriVel.UI.Theme;

namespace ZenriVel.UI.Services.App
{
    public interface IAppService
    {
        string VersionString { get; }

        /// <summary>false hides the licence information</summary>
        bool ShowLicenseInfo { get; set; }

        void ShowHelp();
    }

    public class WpfAppService : IAppService, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IWindowService _windowService;
        private Process? _helpProcess;

        public WpfAppService(ILogger logger, IWindowService windowService)
        {
            _logger = logger;
            _windowService = windowService;
            ThemeService = new ThemeService(logger);
            SystemInfo = SystemInfo.Read(logger);
        }

        public SystemInfo SystemInfo { get; }

        public ThemeService ThemeService { get; }

        public string VersionString => AssemblyConstants.Version;

        public bool ShowLicenseInfo { get; set; } = true;

        /// <summary>opens the help page shipped beside the program</summary>
        public void ShowHelp()
        {
            var page = Path.Combine(AppContext.BaseDirectory, "Help.html");
            try
            {
                _helpProcess?.Dispose();
                _helpProcess = Process.Start(new ProcessStartInfo(page) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Unable to open the help page {Page}", page);
                _windowService.ShowMessageBox(new MessageBoxOptions
                {
                    Message = $"Unable to open the help page {page}: {ex.Message}",
                    Image = MessageBoxImage.Error
                });
            }
        }

        public void Dispose() => _helpProcess?.Dispose();
    }

    public class SystemInfo
    {
        public string? OsName { get; private set; }

        public string? OsVersion { get; private set; }

        public string? OsArchitecture { get; private set; }

        public string? CpuName { get; private set; }

        public IReadOnlyList<string> GraphicsDesc { get; private set; } = [];

        internal static SystemInfo Read(ILogger logger)
        {
            var info = new SystemInfo();
            try
            {
                var os = Query("Caption, Version, OSArchitecture", "Win32_OperatingSystem").FirstOrDefault();
                info.OsName = os?["Caption"]?.ToString();
                info.OsVersion = os?["Version"]?.ToString();
                info.OsArchitecture = os?["OSArchitecture"]?.ToString();
                info.CpuName = Query("Name", "Win32_Processor").Select(o => o["Name"]?.ToString()).FirstOrDefault();
                info.GraphicsDesc = Query("Description", "Win32_VideoController").Select(o => $"{o["Description"]}").ToList();
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Unable to read the system information");
            }
            return info;
        }

        private static IEnumerable<ManagementBaseObject> Query(string properties, string wmiClass)
        {
            using var searcher = new ManagementObjectSearcher($"SELECT {properties} FROM {wmiClass}");
            return searcher.Get().Cast<ManagementBaseObject>().ToList();
        }
    }
}

namespace ZenriVel.UI.Services.Clipboard
{
    public interface IClipboardService;

    public class WpfClipboardService : IClipboardService;
}
