// Stand-in for ZenriVel.CommonControls' shell command runner: starts the program.
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared;

namespace ZenriVel.CommonControls;

public static class WinShellCommand
{
    /// <summary>"" when the program started, else the error text</summary>
    public static string Execute(IShellCommandInfo command, ILogger logger)
    {
        try
        {
            logger.LogInformation("Running shell command {FileName} {Arguments}", command.FileName, command.Arguments);
            using var process = Process.Start(new ProcessStartInfo(command.FileName, command.Arguments));
            return "";
        }
        catch (Exception ex)
        {
            logger.LogWarning("Shell command {FileName} failed: {Message}", command.FileName, ex.Message);
            return $"Unable to run {command.FileName}: {ex.Message}";
        }
    }
}
