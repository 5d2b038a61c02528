/*
 * Checks that on start the app shows the main container screen with a "Sign in" entry, loads the
 * hub page, starts the API session, and lists "Casino" in the left drawer.
 */
using System;
using Android.Runtime;
using Xunit;
using Zaldevo.Core.Service;

namespace Zaldevo.Tests
{
    public class StartTests : Phone
    {
        [Fact]
        public void Start_opens_the_main_container_with_menus_and_the_hub_page()
        {
            // Screen is read once so the next two assertions check the same captured text.
            var screen = Screen;
            Assert.StartsWith("== MainContainerActivity", screen);
            Assert.Contains("\"Sign in\"", screen);
            Assert.EndsWith("/hub.html", Url);
            Assert.True(AppSession.ApiStarted);
            Assert.Contains("\"Casino\"", Do("drawer left"));
        }
    }
}
