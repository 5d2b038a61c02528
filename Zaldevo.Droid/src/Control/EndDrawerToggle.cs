/*
 * Puts a drawer-arrow button at the end of a toolbar that opens and closes the end-side drawer of
 * a DrawerLayout. As an IDrawerListener, it also keeps the arrow's shape and accessibility text in
 * step with the drawer. Clicks go through Toggle. Drawer callbacks and SyncState go through
 * SetPosition, which drives the arrow's progress between 0 (closed) and 1 (open). The arrow
 * changes only when a listener method or SyncState is called.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Runtime;
using AndroidX.AppCompat.Graphics.Drawable;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using AndroidX.AppCompat.Widget;

namespace Zaldevo.Droid.Control
{
    public class EndDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
    {

        private DrawerLayout drawerLayout;
        private DrawerArrowDrawable arrowDrawable;
        private AppCompatImageButton toggleButton;

        private string openDrawerContentDesc;
        private string closeDrawerContentDesc;

        public EndDrawerToggle(Activity activity, DrawerLayout drawerLayout, Toolbar toolbar,
                                   int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            this.drawerLayout = drawerLayout;

            openDrawerContentDesc = activity.GetString(openDrawerContentDescRes);
            closeDrawerContentDesc = activity.GetString(closeDrawerContentDescRes);

            arrowDrawable = new DrawerArrowDrawable(toolbar.Context);
            arrowDrawable.Direction = DrawerArrowDrawable.ArrowDirectionEnd;

            // The toolbar navigation button style gives this button the look of the start-side
            // navigation button, and End gravity places it at the toolbar's end.
            toggleButton = new AppCompatImageButton(toolbar.Context, null, Resource.Attribute.toolbarNavigationButtonStyle);
            Toolbar.LayoutParams layoutParams = new Toolbar.LayoutParams(GravityCompat.End);
            toolbar.AddView(toggleButton, layoutParams);

            toggleButton.SetImageDrawable(arrowDrawable);
            toggleButton.Click += ToggleButton_Click;
        }

        private void ToggleButton_Click(object sender, EventArgs e)
        {
            Toggle();
        }

        /// <summary>
        /// Only fully open or not open is checked, so a drawer in mid-slide snaps the arrow to 0.
        /// </summary>
        public void SyncState()
        {
            if (drawerLayout.IsDrawerOpen(GravityCompat.End))
                SetPosition(1);
            else
                SetPosition(0);
        }

        public void Toggle()
        {
            if (drawerLayout.IsDrawerOpen(GravityCompat.End))
                drawerLayout.CloseDrawer(GravityCompat.End);
            else
                drawerLayout.OpenDrawer(GravityCompat.End);
        }

        /// <summary>
        /// Only the exact values 0 and 1 switch the mirror and the content description. Values in
        /// between only move Progress, so both keep what the last end state set.
        /// </summary>
        public void SetPosition(float position)
        {
            if (position == 1)
            {
                arrowDrawable.SetVerticalMirror(true);
                toggleButton.ContentDescription = closeDrawerContentDesc;
            }

            else if (position == 0)
            {
                arrowDrawable.SetVerticalMirror(false);
                toggleButton.ContentDescription = openDrawerContentDesc;
            }

            arrowDrawable.Progress = position;
        }

        #region IDrawerListener Members
        public void OnDrawerSlide(View drawerView, float slideOffset)
        {
            // Clamps the offset into 0..1: -0.2 becomes 0, and 0.4 stays 0.4. Fully open and fully
            // closed reach the exact 1 and 0 that SetPosition tests.
            SetPosition(Math.Min(1f, Math.Max(0, slideOffset)));
        }

        public void OnDrawerOpened(View drawerView)
        {
            SetPosition(1);
        }

        public void OnDrawerClosed(View drawerView)
        {
            SetPosition(0);
        }

        /// <summary>
        /// The arrow needs nothing from state changes, since slide, open and close already position
        /// it.
        /// </summary>
        public void OnDrawerStateChanged(int newState) { }
        #endregion
    }
}
