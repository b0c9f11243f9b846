// Stand-in for the auto update manager library, which can't be had here. It keeps the manager's
// registration list in a plain text file, one tab-separated line per registered entity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sage.Central.AutoUpdateManager
{
    /// <summary>
    /// Registering drops every stored line with the same product id and key file, then appends the
    /// new one. Unregistering drops them only. The store path comes from AUTOUPDATEMANAGER_STORE
    /// when set. A missing store reads as empty, while a directory at that path makes the read
    /// throw.
    /// </summary>
    public enum Command
    {
        RegisterSage50ServiceFamily,
        SetProductDetails,
        KeyAddUpdate
    }

    public interface IEntity
    {
        Command Command { get; set; }
        string ProductId { get; set; }
        string Version { get; set; }
        string KeyFile { get; set; }
        string Culture { get; set; }
        string SerialNumber { get; set; }
        TimeSpan AutoUpdatePeriod { get; set; }
    }

    public class Entity : IEntity
    {
        public Command Command { get; set; }
        public string ProductId { get; set; }
        public string Version { get; set; }
        public string KeyFile { get; set; }
        public string Culture { get; set; }
        public string SerialNumber { get; set; }
        public TimeSpan AutoUpdatePeriod { get; set; }
    }

    public class AutoUpdateManager
    {
        public static readonly AutoUpdateManager Instance = new AutoUpdateManager();

        public bool IsRegisteredForAutoUpdates(IEntity entity)
        {
            return ReadRegistrations().Any(fields => IsSame(fields, entity));
        }

        public void RegisterForAutoUpdates(IEntity entity)
        {
            List<string[]> registrations = ReadRegistrations().Where(fields => !IsSame(fields, entity)).ToList();
            registrations.Add(new[] { entity.Command.ToString(), entity.ProductId, entity.Version, entity.KeyFile,
                entity.Culture, entity.SerialNumber, entity.AutoUpdatePeriod.ToString() });
            WriteRegistrations(registrations);
        }

        public void UnregisterForAutoUpdates(IEntity entity)
        {
            WriteRegistrations(ReadRegistrations().Where(fields => !IsSame(fields, entity)));
        }

        // A registration is identified by its product and key file together.
        private static bool IsSame(string[] fields, IEntity entity)
        {
            return fields[1] == entity.ProductId && fields[3] == entity.KeyFile;
        }

        private static string StorePath()
        {
            string path = Environment.GetEnvironmentVariable("AUTOUPDATEMANAGER_STORE");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "AutoUpdateManager", "registrations.txt");
            }
            return Path.GetFullPath(path);
        }

        private static IEnumerable<string[]> ReadRegistrations()
        {
            string path = StorePath();
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                return new string[0][];
            }
            return File.ReadAllLines(path).Select(line => line.Split('\t')).ToList();
        }

        private static void WriteRegistrations(IEnumerable<string[]> registrations)
        {
            string path = StorePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, registrations.Select(fields => string.Join("\t", fields)));
        }
    }
}
