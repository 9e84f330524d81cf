/*
 * Chooses and caches an ITecSdk implementation, based on whether the TecSDK client assembly can be
 * located at run time. Initialize looks up the client, core and common assembly locations only
 * once. IsSdkInstalled reports whether the client location is non-empty. LoadSdk loads whichever
 * assemblies were found with Assembly.LoadFile and stores them by simple name in a shared
 * dictionary. It also registers an AssemblyResolve handler that answers from that dictionary. It
 * then builds a version-2 proxy, an older proxy or TecSdkDummy, depending on whether the client
 * loaded and which version it has. The TecSdk property reloads when the loaded state and the
 * installed state disagree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Tobii.Cx.HWConfigurationTool.Logging;
using Tobii.Cx.TecSDK.Common;
using TecSdk = Tobii.Cx.TecSDK2Proxy.TecSdk;

namespace Tobii.Cx.HWConfigurationTool.Utils.TecSDK
{
    public static class TecSdkHelper
    {
        private const string ClientAssemblyName = "Tobii.TecSDK.Client";
        private const string CoreAssemblyName = "Tobii.TecSDK.Core";
        private const string CommonAssemblyName = "Tobii.TecSDK.Common";

        private static ITecSdk _tecSdk;
        /// <summary>
        /// Keyed by simple assembly name. LoadSdk fills it and the resolve handler reads it, so the
        /// handler can return only assemblies that LoadSdk has already loaded.
        /// </summary>
        private static readonly Dictionary<string, Assembly> Assemblies = new Dictionary<string, Assembly>();
        private static Version _clientAssemblyVersion;
        private static string _clientAssemblyLocation;
        private static string _coreAssemblyLocation;
        private static string _commonAssemblyLocation;
        /// <summary>
        /// Holds the one registered resolve handler so that the next LoadSdk can unsubscribe it
        /// before adding a new one, leaving only one handler active.
        /// </summary>
        private static ResolveEventHandler _assemblyResolver;

        public static ITecSdk TecSdk
        {
            get
            {
                // True when exactly one of the two flags holds. If the client is installed but its
                // load keeps failing, IsSdkLoaded stays false, so every read of this property
                // tries the load again.
                if ((!IsSdkLoaded && IsSdkInstalled) || (IsSdkLoaded && !IsSdkInstalled))
                { //environment has changed need to load TecSDK or use TecSdkDummy
                    Log.InfoFormat("Tobii Eye Control was {0}, reloading assemblies.", !IsSdkLoaded && IsSdkInstalled ? "installed" : "removed");
                    Assemblies.Clear();
                    _tecSdk = LoadSdk();
                }
                return _tecSdk ?? (_tecSdk = LoadSdk());
            }
        }

        private static ITecSdk LoadSdk()
        {
            ITecSdk tecSdkInstance;
            try
            {
                Assembly clientAssembly = null, coreAssembly = null, commonAssembly = null;

                if (IsSdkInstalled)
                { // Load the client assembly into the context of the current application
                    // LoadFile does not find an assembly's dependencies by itself. The
                    // AssemblyResolve handler below fills that gap from the Assemblies dictionary.
                    clientAssembly = Assembly.LoadFile(_clientAssemblyLocation);
                    _clientAssemblyVersion = clientAssembly.GetName().Version;
                }

                if (!string.IsNullOrEmpty(_coreAssemblyLocation))
                { // Load the core assembly into the context of the current application
                    coreAssembly = Assembly.LoadFile(_coreAssemblyLocation);
                }

                if (!string.IsNullOrEmpty(_commonAssemblyLocation))
                { // Load the common assembly into the context of the current application
                    commonAssembly = Assembly.LoadFile(_commonAssemblyLocation);
                }

                // Dictionary.Add throws on a duplicate key. On the first load through the ??
                // branch the dictionary is not cleared, so this guard also keeps an entry that is
                // already present.
                if (!Assemblies.ContainsKey(ClientAssemblyName) && clientAssembly != null)
                {
                    Assemblies.Add(ClientAssemblyName, clientAssembly);
                }

                if (!Assemblies.ContainsKey(CoreAssemblyName) && coreAssembly != null)
                {
                    Assemblies.Add(CoreAssemblyName, coreAssembly);
                }

                if (!Assemblies.ContainsKey(CommonAssemblyName) && commonAssembly != null)
                {
                    Assemblies.Add(CommonAssemblyName, commonAssembly);
                }

                // Register an assembly resolver so that the framework can cross-ref the assemblies;
                // the one an earlier load registered is removed first.
                AppDomain.CurrentDomain.AssemblyResolve -= _assemblyResolver;
                AppDomain.CurrentDomain.AssemblyResolve += _assemblyResolver = (s, e) =>
                {
                    // AssemblyResolve passes the full display name, for example
                    // "Tobii.TecSDK.Core, Version=..., Culture=neutral, ...". Index 0 of the split
                    // is the simple name used as the dictionary key.
                    var nameParts = e.Name.Split(',');

                    if (!string.IsNullOrEmpty(nameParts[0]) && Assemblies.ContainsKey(nameParts[0]))
                    {
                        return Assemblies[nameParts[0]];
                    }

                    return null;
                };

                // Counts as loaded only when the client assembly was found: both proxies need it.
                IsSdkLoaded = Assemblies.ContainsKey(ClientAssemblyName);
            }
            catch (Exception e)
            {
                // On an exception IsSdkLoaded is not updated, so the proxy below is chosen from
                // the value set by the previous load, or false on the first one.
                Log.Warn("Error loading TecSDK assemblies.", e);
            }

            if (IsSdkLoaded)
            {
                // A client version such as 2.0 or 2.3 selects the TecSDK2Proxy implementation; 1.5
                // selects the older TecSDKProxy one.
                if (_clientAssemblyVersion >= new Version(2, 0))
                {
                    Log.Info("Loading Tobii Eye Control Suite 2 proxy");
                    tecSdkInstance = new TecSdk();
                }
                else
                {
                    Log.Info("Loading Tobii Eye Control Suite proxy");
                    tecSdkInstance = new TecSDKProxy.TecSdk();
                }
            }
            else
            {
                Log.Info("Loading Tobii Eye Control Suite dummy proxy");
                tecSdkInstance = new TecSdkDummy();
            }

            return tecSdkInstance;
        }

        public static bool IsSdkLoaded { get; private set; }

        /// <summary>
        /// Reads a location cached by Initialize, so installing or removing the SDK after the first
        /// query is not seen by this property.
        /// </summary>
        public static bool IsSdkInstalled
        {
            get
            {
                Initialize();
                return !string.IsNullOrEmpty(_clientAssemblyLocation);
            }
        }

        private static void Initialize()
        {
            if (!IsInitialized)
            {
                _clientAssemblyLocation = GetAssemblyLocation(ClientAssemblyName);
                _coreAssemblyLocation = GetAssemblyLocation(CoreAssemblyName);
                _commonAssemblyLocation = GetAssemblyLocation(CommonAssemblyName);
                IsInitialized = true;
            }
        }

        private static bool IsInitialized { get; set; }

        /// <summary>
        /// Each of the three caught exceptions leaves the empty string, which IsSdkInstalled and
        /// LoadSdk treat as "not found". Any other exception reaches the caller.
        /// </summary>
        private static string GetAssemblyLocation(string assemblyName)
        {
            var assemblyLocation = string.Empty;
            try
            {
                assemblyLocation = AssemblyCache.QueryAssemblyInfo(assemblyName);
            }
            catch (FileNotFoundException)
            {
            }
            catch (FileLoadException)
            {
            }
            catch (BadImageFormatException)
            {
            }

            return assemblyLocation;
        }
    }
}
