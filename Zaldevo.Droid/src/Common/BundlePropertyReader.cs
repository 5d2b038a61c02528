/*
 * Reads app identity and configuration from the installed Android package: manifest meta-data,
 * package name, version code and assembly version. Package info is fetched in the constructor; the
 * meta-data bundle and the Android globals are resolved on first use and cached.
 */
using System;
using System.Reflection;
using Android.OS;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Zaldevo.Core.Configuration;

namespace Zaldevo.Droid.Common
{
    public class BundlePropertyReader : IPropertyReader
    {
        private IMvxAndroidGlobals _androidGlobals;
        private Bundle _meta;
        private Android.Content.PM.PackageInfo _pckgInfo;

        /// <summary>
        /// Construction already goes through AndroidGlobals, so IMvxAndroidGlobals must be
        /// registered with MvvmCross IoC before this reader is created.
        /// </summary>
        public BundlePropertyReader()
        {
            _pckgInfo = AndroidGlobals.ApplicationContext.PackageManager.GetPackageInfo(AndroidGlobals.ApplicationContext.PackageName, 0);
        }

        public Bundle Meta
        {
            get
            {
                if (_meta == null)
                {
                    _meta = AndroidGlobals.ApplicationContext.PackageManager.GetApplicationInfo(AndroidGlobals
                        .ApplicationContext
                        .PackageName, Android.Content.PM.PackageInfoFlags.MetaData).MetaData;
                }

                return _meta;
            }
        }

        public IMvxAndroidGlobals AndroidGlobals => _androidGlobals = _androidGlobals ?? Mvx.IoCProvider.Resolve<IMvxAndroidGlobals>();

        /// <summary>
        /// A missing key gives null; any other value is returned through ToString.
        /// </summary>
        public string GetProperty(string key)
        {
            if (Meta.ContainsKey(key))
                return Meta.Get(key).ToString();

            return null;
        }

        public string GetAppId()
        {
            // Underscores become hyphens, so "a_b.c" becomes "a-b.c".
            return AndroidGlobals.ApplicationContext.PackageName.Replace("_", "-");
        }

        public string GetAppVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return $"{version.Major}.{version.Minor}.{version.Build}";
        }

        public string GetBundleVersion()
        {
            return _pckgInfo.VersionCode.ToString();
        }
    }
}
