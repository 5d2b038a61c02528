// Stand-in for Xamarin.Essentials.MainThread on the stand-in device's main looper.
using System;
using Android.OS;
using Android.Runtime;

namespace Xamarin.Essentials;

public static class MainThread
{
    public static bool IsMainThread => Looper.MainLooper?.IsCurrentThread ?? true;

    // Runs at once on the main thread, else posts it there.
    public static void BeginInvokeOnMainThread(Action action)
    {
        if (IsMainThread)
            action();
        else
            AndroidDevice.Post(action);
    }
}
