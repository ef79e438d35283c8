// Test helper: starts ZendeTia the way the stand-in host does, one Application at a time, with HOME pointed at a
// temporary folder (set before anything reads it: .NET keeps the isolated storage root of the first use).
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using StandIn;
using Xunit;
using ZendeTia;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZendeTia.Tests
{
    /// <summary>
    /// All tests share this static state and the one Host. That is why the assembly turns parallel
    /// test runs off.
    /// </summary>
    public static class AppSession
    {
        public static string Home { get; private set; }
        public static string Documents => Path.Combine(Home, "Documents");

        /// <summary>
        /// This runs once when the test assembly loads, before any test. A new GUID folder per run
        /// means files from an earlier run are never seen.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryHome()
        {
            Home = Path.Combine(Path.GetTempPath(), "zendetia-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
        }

        /// <summary>A machine where ZendeTia never ran: empty isolated storage and documents, then the program started.</summary>
        public static App StartFresh(HostOptions options = null)
        {
            // The store is emptied in place. Changing HOME at this point would not move it, since
            // its root is fixed at first use.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (var file in store.GetFileNames("*")) store.DeleteFile(file);
                foreach (var dir in store.GetDirectoryNames("*")) DeleteDirectory(store, dir);
            }
            if (Directory.Exists(Documents)) Directory.Delete(Documents, true);
            Directory.CreateDirectory(Documents);
            return Restart(options);
        }

        /// <summary>
        /// Files and subfolders go first, because IsolatedStorageFile.DeleteDirectory throws on a
        /// folder that is not empty. GetFileNames and GetDirectoryNames return bare names, so each
        /// is joined with dir again.
        /// </summary>
        static void DeleteDirectory(IsolatedStorageFile store, string dir)
        {
            foreach (var file in store.GetFileNames(Path.Combine(dir, "*"))) store.DeleteFile(Path.Combine(dir, file));
            foreach (var sub in store.GetDirectoryNames(Path.Combine(dir, "*"))) DeleteDirectory(store, Path.Combine(dir, sub));
            store.DeleteDirectory(dir);
        }

        /// <summary>The program started again on the same machine; what a new process would not keep is reset.</summary>
        public static App Restart(HostOptions options = null)
        {
            // This clears the private static field named instance, which a new process would start
            // with as null. If that field is renamed, GetField returns null and this line throws
            // NullReferenceException.
            typeof(Settings).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ModifiedItemsContainer.Items.Clear();
            // Restart never saves. Only what was saved before it is read back.
            Storage.IsDirty = false;
            return Host.Start(() => new App(), options);
        }

        public static T Find<T>(string name) where T : FrameworkElement =>
            Host.Find<T>(name) ?? throw new InvalidOperationException(name + " is not on screen");

        /// <summary>
        /// This gives null when no window of type T is open, and throws when two are open.
        /// </summary>
        public static ChildWindow Window<T>() where T : ChildWindow => Host.OpenWindows.OfType<T>().SingleOrDefault();
    }

    /// <summary>Base of the tests: a test fails when the program let an exception reach the plug-in.</summary>
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// xUnit disposes the test object after each test, so any exception recorded during it
        /// fails that test.
        /// </summary>
        public void Dispose() => Assert.Empty(Host.UnhandledExceptions);
    }
}
