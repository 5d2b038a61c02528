using System;
using Android.App;
using Android.Runtime;
using MvvmCross.Platforms.Android.Views;
using Zaldevo.Core;

namespace Zaldevo.Droid
{
    /// <summary>
    /// The process's Application: it ties the Android setup to the core's App.
    /// </summary>
    [Application]
    public class MainApplication : MvxAndroidApplication<Setup, App>
    {
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
