/*
 * Unpacks embedded DLL resources into the temp folder and loads them as native libraries, loads
 * managed assemblies straight from embedded resources when the runtime can't find them, and keeps
 * the language choice in registry settings. The constructor hooks assembly resolution and the
 * crash dialog before anything else runs, and sets tooltip timing for every control. OnStartup
 * creates Settings and the native handles; OnExit depends on both, so it must run after OnStartup
 * has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Selvinex.Common;
using Selvinex.IO;

namespace Melbevex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string file);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr handle);

        public static RegistrySettings Settings { get; private set; }

        /// <summary>
        /// Native module handles from OnStartup, kept so that OnExit can release each one with
        /// FreeLibrary.
        /// </summary>
        readonly List<IntPtr> handles = new List<IntPtr>();


        public App()
        {
            // This is registered in the constructor so that embedded assemblies can be resolved
            // before any code that needs them is loaded.
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            //Tooltips showing time: ohne Namespace fügt Visual Studio automatisch falschen Namespace ein
            System.Windows.Controls.ToolTipService.InitialShowDelayProperty.OverrideMetadata(typeof(System.Windows.Controls.Control), new FrameworkPropertyMetadata(1000));
            // Tooltips for all Control types appear after 1000 ms, stay for 10000 ms, and also
            // show on disabled controls.
            System.Windows.Controls.ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(System.Windows.Controls.Control), new FrameworkPropertyMetadata(10000));
            System.Windows.Controls.ToolTipService.ShowOnDisabledProperty.OverrideMetadata(typeof(System.Windows.Controls.Control), new FrameworkPropertyMetadata(true));
        }

        void OnStartup(object sender, StartupEventArgs e)
        {
            // Any resource that failed to extract is missing from the returned list, so a failed
            // extraction leads to no load attempt and no error.
            foreach (var resource in GetDllResources())
            {
                var handle = LoadLibrary(resource);
                if (handle != IntPtr.Zero)
                    handles.Add(handle);
            }

            var settings = new RegistrySettings();
            Settings = settings;

            // The stored language decides the UI culture before any localized text is requested.
            Localizer.Culture = settings.GermanLanguage ? Localizer.GERMAN_CULTURE : Localizer.ENGLISH_CULTURE;

        }

        void OnExit(object sender, ExitEventArgs e)
        {
            foreach (var handle in handles)
                FreeLibrary(handle);

            // The current Localizer language is written back, so a language switch made during the
            // session is saved.
            Settings.GermanLanguage = Localizer.IsGerman;
            Settings.Save();
        }

        Assembly OnResolveAssembly(object sender, ResolveEventArgs e)
        {
            // The requested name is reduced to its simple name plus ".dll" and must match a
            // resource name exactly, including case.
            var dll = new AssemblyName(e.Name).Name + ".dll";

            if (Array.Exists(Assembly.GetExecutingAssembly().GetManifestResourceNames(), i => i == dll))
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(dll))
                {
                    byte[] bytes = new byte[stream.Length];
                    // The stream is read with a single Read call, and if it returns fewer bytes,
                    // null is returned.
                    if (stream.Read(bytes, 0, bytes.Length) == bytes.Length)
                        return Assembly.Load(bytes);
                }
            }

            // Returning null lets the runtime go on with its normal failure for that assembly.
            return null;
        }

        void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is cast with "as", so an object that is not an Exception arrives as
            // null.
            MessageBox.Show(
                Selvinex.Common.Utils.GetExceptionMessages(e.ExceptionObject as Exception),
                Selvinex.Common.Utils.GetAppCaption(),
                MessageBoxButton.OK, MessageBoxImage.Error);
        }

        static string[] GetDllResources()
        {
            List<string> result = new List<string>();

            foreach (string resName in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                if (resName.ToLower().EndsWith(".dll"))
                {
                    using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(resName))
                    {
                        try
                        {
                            string[] names = resName.Split('.');

                            // The folder is named after the first dot-separated segment, and the
                            // file name starts at the second-to-last segment. For example,
                            // "App.Lib.native.dll" becomes <temp>\App\native.dll.
                            string path = Path.Combine(Path.GetTempPath(), names[0], resName.Substring(resName.LastIndexOf(names[names.Length - 2])));

                            if (File.Exists(path))
                            {
                                FileInfo fi = new FileInfo(path);
                                // An existing file is replaced only when its size differs from the
                                // resource, and a read-only flag is cleared first so File.Create
                                // can overwrite it.
                                if (s.Length != fi.Length)
                                {
                                    if (fi.Attributes.HasFlag(FileAttributes.ReadOnly))
                                        File.SetAttributes(path, fi.Attributes & ~FileAttributes.ReadOnly);

                                    using (var fwStream = File.Create(path))
                                    {
                                        s.CopyTo(fwStream);
                                    }
                                }
                            }
                            else
                            {
                                if (!Directory.Exists(Path.GetDirectoryName(path)))
                                    Directory.CreateDirectory(Path.GetDirectoryName(path));

                                using (var fwStream = File.Create(path))
                                {
                                    s.CopyTo(fwStream);
                                }
                            }

                            result.Add(path);
                        }
                        catch { }
                    }
                }
            }

            return result.ToArray();
        }
    }
}
