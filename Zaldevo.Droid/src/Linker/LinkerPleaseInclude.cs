/*
 * Keeps framework members that data binding and MvvmCross reach only by reflection from being
 * stripped by the linker. Preserve(AllMembers) keeps this class. Each Include method takes a type
 * as its parameter and touches the events, properties and constructors that bindings use, so those
 * members count as referenced. What matters is that the code names these members, not what the
 * statements would do if they ran.
 */
using Android.Widget;
using Android.Views;
using Android.App;
using Android.Text;
using Android.Webkit;
using Android.Content;
using Android.Util;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Zaldevo.Core.ViewModels;
using MvvmCross.ViewModels;
using MvvmCross.IoC;
using Android.Runtime;

namespace Zaldevo.Droid.Linker
{
    [Preserve(AllMembers = true)]
    public class LinkerPleaseInclude
    {
        public void Include(Button button)
        {
            // Subscribing to Click and both reading and writing Text keep those members for button
            // bindings.
            button.Click += (s, e) => {
                button.Text = button.Text + "";
            };
        }

        public void Include(View view)
        {
            view.Click += (s, e) => {
                view.ContentDescription = view.ContentDescription + "";
            };
        }

        public void Include(WebView view)
        {
            // Setting and then reading WebChromeClient keeps both of its accessors.
            view.SetWebChromeClient(new WebChromeClient());
            var wcc = view.WebChromeClient;
        }


        public void Include(TextView text)
        {
            // AfterTextChanged, Text and Hint are the members that text bindings subscribe to,
            // read and write.
            text.AfterTextChanged += (sender, args) =>
            {
                text.Text = text.Text + "";
            };
            text.Hint = text.Hint + "";
        }

        public void Include(CompoundButton cb)
        {
            // The handler uses both the getter and the setter of Checked. If it ran, writing
            // Checked inside CheckedChange would raise the event again.
            cb.CheckedChange += (sender, args) => {
                cb.Checked = !cb.Checked;
            };
        }

        public void Include(SeekBar sb)
        {
            // Progress is read and written through +=, which keeps both accessors alongside
            // ProgressChanged.
            sb.ProgressChanged += (sender, args) => {
                sb.Progress += 1;
            };
        }

        public void Include(RadioGroup radioGroup)
        {
            radioGroup.CheckedChange += (sender, args) => {
                radioGroup.Check(args.CheckedId);
            };
        }

        public void Include(RatingBar ratingBar)
        {
            ratingBar.RatingBarChange += (sender, args) => {
                ratingBar.Rating = 0.0f + ratingBar.Rating;
            };
        }

        public void Include(Activity act)
        {
            act.Title = act.Title + "";
        }

        /// <summary>
        /// CanExecuteChanged, CanExecute and Execute are the members that command bindings call.
        /// </summary>
        public void Include(ICommand command)
        {
            command.CanExecuteChanged += (s, e) => {
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            };
        }

        public void Include(INotifyCollectionChanged changed)
        {
            changed.CollectionChanged += (s, e) => {
                // Each NotifyCollectionChangedEventArgs property read here is kept for collection
                // bindings.
                var test = "" + e.Action + e.NewItems + e.NewStartingIndex + e.OldItems + e.OldStartingIndex;
            };
        }

        public void Include(INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) => {
                var test = "" + e.PropertyName;
            };
        }

#region Mvx
        public void Include(MvxPropertyInjector injector)
        {
            // The constructor is the member that must be kept; the parameter only ties the method
            // to the type.
            var i = new MvxPropertyInjector();
        }

        public void Include(MvxTaskBasedBindingContext context)
        {
            context.Dispose();

            var i = new MvxTaskBasedBindingContext();
            i.Dispose();
        }

        public void Include(MvxViewModelViewTypeFinder viewModelViewTypeFinder)
        {
            var v = new MvxViewModelViewTypeFinder(null, null);
        }

        public void Include(MvxNavigationService service, IMvxViewModelLoader loader)
        {
            var nav = new MvxNavigationService(null, loader);
            // MvxAppStart is referenced through its closed generic type with MvxNullViewModel.
            var a = new MvxAppStart<MvxNullViewModel>(null, null);
        }
#endregion
        /// <summary>
        /// Keeps Console.Write, Console.WriteLine, and the getter and setter of ForegroundColor.
        /// The ConsoleColor parameter only gives the overload its own signature.
        /// </summary>
        public void Include(System.ConsoleColor color)
        {
            System.Console.Write("");
            System.Console.WriteLine("");
            var cc = System.Console.ForegroundColor;
            System.Console.ForegroundColor = System.ConsoleColor.Red;
            System.Console.ForegroundColor = System.ConsoleColor.Yellow;
            System.Console.ForegroundColor = System.ConsoleColor.Magenta;
            System.Console.ForegroundColor = System.ConsoleColor.White;
            System.Console.ForegroundColor = System.ConsoleColor.Gray;
            System.Console.ForegroundColor = System.ConsoleColor.DarkGray;
        }

        public void Include(MvxSettings settings)
        {
            var i = new MvxSettings();
        }

        public void Include(MvxStringToTypeParser parser)
        {
            var i = new MvxStringToTypeParser();
        }

        public void Include(MvxViewModelLoader loader)
        {
            var i = new MvxViewModelLoader(null);
        }

        public void Include(MvxViewModelViewLookupBuilder builder)
        {
            var i = new MvxViewModelViewLookupBuilder();
        }

        public void Include(MvxCommandCollectionBuilder builder)
        {
            var i = new MvxCommandCollectionBuilder();
        }

        public void Include(MvxStringDictionaryNavigationSerializer serializer)
        {
            var i = new MvxStringDictionaryNavigationSerializer();
        }

        public void Include(MvxChildViewModelCache cache)
        {
            var i = new MvxChildViewModelCache();
        }

        public void Include(MvvmCross.DroidX.RecyclerView.ItemTemplates.MvxDefaultTemplateSelector injector)
        {
            // Assigning to the parameter references the constructor without needing a local
            // variable.
            injector = new MvvmCross.DroidX.RecyclerView.ItemTemplates.MvxDefaultTemplateSelector();
        }

        public void Include(MvvmCross.DroidX.RecyclerView.MvxRecyclerView injector)
        {
            // The two-argument constructor is the one referenced, matching the shape that layout
            // inflation uses.
            var i = new MvvmCross.DroidX.RecyclerView.MvxRecyclerView(null, null);
        }
    }
}
