/*
 * Logs the process id, the OS version and every assembly loaded into the current AppDomain, with
 * its full name, location and UTC last-write time. The static constructor runs once, the first
 * time the class is touched, so calling the empty Load method is enough to start logging. It logs
 * this assembly first, then subscribes to AssemblyLoad for later loads. The location and
 * write-time lookups catch their own failures and return null, so each assembly still gets a log
 * line.
 */
using System.Reflection;
using NLog;
using System;
using System.Diagnostics;
using System.IO;

namespace  Sig.DeviceAPI;

static internal class LoadedAssemblyLogger
{
    static readonly Logger logger = LogManager.GetCurrentClassLogger();

    static LoadedAssemblyLogger()
    {
        FirstLog();

        // Assemblies loaded before the subscription raise no event, so this assembly is logged by
        // hand.
        TryLogAssemblyLoaded(Assembly.GetExecutingAssembly()); // In case SigDeviceAPI be the first assembly that uses NLog.
        // Removing the handler before adding it keeps a single subscription, so each load is
        // logged only once.
        AppDomain.CurrentDomain.AssemblyLoad -= LoadedAssemblyLogger.OnAssemblyLoaded;
        AppDomain.CurrentDomain.AssemblyLoad += LoadedAssemblyLogger.OnAssemblyLoaded;
    }

    /// <summary>
    /// Calling this has no effect of its own beyond forcing the static constructor to run.
    /// </summary>
    internal static void Load() {}

    static string? TryGetAssemblyLocation(Assembly loadedAssembly)
    {
        try
        {
            // For assemblies loaded from memory, Location is an empty string, not null, so the
            // write-time lookup below is still attempted and logs an error if it fails.
            return loadedAssembly.Location;
        }
        catch (System.Exception e)
        {
            logger.Warn(e, "Could not get location of assembly.");
            return null;
        }
    }

    static DateTime? TryGetAssemblyLastWriteTime(string? location)
    {
        // A null location means the lookup above already failed, so only a warning is logged.
        if (null == location)
        {
            logger.Warn("Cannot read last write time without location.");
            return null;
        }

        try
        {
            return File.GetLastWriteTimeUtc(location);
        }
        catch (System.Exception e)
        {
            logger.Error(e, "Could not read last write time of {location}.", location);
            return null;
        }
    }

    static string GetAssemblyFullName(Assembly loadedAssembly)
    {
        var assemblyFullName = loadedAssembly.FullName;
        // A null full name is logged at debug level and passed on as null, which the caller
        // accepts.
        if (null == assemblyFullName)
        {
            logger.Debug("An assembly without full name was loaded: {name}", loadedAssembly.GetName());
        }
        return assemblyFullName;
    }

    static void TryLogAssemblyLoaded(Assembly loadedAssembly, String? assemblyFullName)
    {
        var location = TryGetAssemblyLocation(loadedAssembly);
        var lastWriteTimeUtc = TryGetAssemblyLastWriteTime(location);

        try
        {
            logger.Debug("Loaded assembly {Name}, last written {time}, location = {location}", assemblyFullName, lastWriteTimeUtc, location);
        }
        catch
        {
            // If the logger itself throws, the message falls back to the console instead of
            // breaking the assembly load.
            Console.WriteLine("Could not log the assembly loading.");
        }
    }


    internal static void TryLogAssemblyLoaded(Assembly loadedAssembly)
    {
        var assemblyFullName = GetAssemblyFullName(loadedAssembly);
        TryLogAssemblyLoaded(loadedAssembly, assemblyFullName);
    }

    internal static void OnAssemblyLoaded(System.Object? sender, AssemblyLoadEventArgs args)
    {
        TryLogAssemblyLoaded(args.LoadedAssembly);
    }

    internal static void FirstLog()
    {
        try
        {
            // The process id and the OS version share one try, so a failure skips both and logs
            // the single warning.
            System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            int processId = currentProcess.Id;
            logger.Info($"Process {processId}.");
            logger.Info("Operating system: {OS}.", Environment.OSVersion.ToString());
        }
        catch
        {
            logger.Warn("Could not log OS version.");
        }
    }
}
