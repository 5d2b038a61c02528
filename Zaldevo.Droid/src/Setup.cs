/*
 * MvvmCross Android setup for the app. It registers the Android implementations of the core's
 * service interfaces in the IoC container, then adds the value converters and custom binding
 * targets that the layouts use. The registrations in InitializeFirstChance are mostly lazy: each
 * type is built on its first Resolve, and its constructor dependencies are taken from the
 * container at that moment.
 */
using Android.Widget;
using Cheesebaron.MvxPlugins.Settings;
using MvvmCross;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Core;
using RestSharp.Authenticators;
using Zaldevo.Core;
using Zaldevo.Core.Configuration;
using Zaldevo.Core.Proxy;
using Zaldevo.Core.Service;
using Zaldevo.Droid.Common;
using Zaldevo.Droid.Control;
using Zaldevo.Droid.Platform;
using Zaldevo.Droid.Resources.Strings;
using Zaldevo.Droid.Views.Helpers;

namespace Zaldevo.Droid
{
    /// <summary>
    /// Registers what the core's interfaces need on Android. The core's App registers its own
    /// services and proxies.
    /// </summary>
    public class Setup : MvxAndroidSetup<App>
    {
        protected override void InitializeFirstChance()
        {
            base.InitializeFirstChance();

            var ioc = Mvx.IoCProvider;
            // Instances registered this way exist from now on, unlike the lazy registrations
            // below.
            ioc.RegisterSingleton<IMvxLog>(new MvxConsoleLog());
            // Settings live in the app's private data folder.
            var folder = ApplicationContext.FilesDir.AbsolutePath;
            // The factory runs only on the first resolve and uses the folder path captured above;
            // every later resolve returns that same FileSettings.
            ioc.RegisterSingleton<ISettings>(() => new FileSettings(folder));
            ioc.RegisterSingleton<IMvxTextProvider>(new ResxTextProvider());

            // Built on first Resolve with its constructor parameters resolved then, so the order
            // of these lazy lines does not matter as long as every dependency is registered before
            // first use.
            ioc.LazyConstructAndRegisterSingleton<IPropertyReader, BundlePropertyReader>();
            ioc.LazyConstructAndRegisterSingleton<IDomainFilter, DomainFilter>();
            ioc.LazyConstructAndRegisterSingleton<IRequestInterceptor, RequestInterceptor>();
            ioc.LazyConstructAndRegisterSingleton<ICookieHelper, CookieHelper>();
            ioc.LazyConstructAndRegisterSingleton<ICallFilter, CopyCookieCallFilter>();
            ioc.LazyConstructAndRegisterSingleton<IPhoneApi, PhoneApi>();

            ioc.LazyConstructAndRegisterSingleton<IAuthenticator, SessionTokenAuthenticator>();
            ioc.LazyConstructAndRegisterSingleton<IHeaderProvider, DefaultHeaderProvider>();
            ioc.LazyConstructAndRegisterSingleton<IRestClientFactory, DefaultRestClientFactory>();
        }

        /// <summary>
        /// Amount and ValueFormat take a currency, so they are registered as instances; the others
        /// go under their names without the Converter suffix.
        /// </summary>
        protected override void FillValueConverters(IMvxValueConverterRegistry registry)
        {
            // Base registers the default converters first; AddOrOverwrite then replaces any entry
            // with the same name.
            base.FillValueConverters(registry);

            // One shared instance per name serves every binding that uses it.
            registry.AddOrOverwrite("Amount", new AmountConverter(null));
            registry.AddOrOverwrite("ValueFormat", new ValueFormatConverter(null));
            registry.AddOrOverwrite("ImagePath", new ImagePathConverter());
            registry.AddOrOverwrite("MenuAuth", new MenuAuthConverter());
            registry.AddOrOverwrite("Upper", new UpperConverter());
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            base.FillTargetFactories(registry);

            // Bindings that name this property on a LinearLayout are handled by
            // DrawerItemBackgroundBinding.
            registry.RegisterCustomBindingFactory<LinearLayout>(DrawerItemBackgroundBinding.BindingPropertyName,
                view => new DrawerItemBackgroundBinding(view));
            // Text.IsVisible is bound through TextVisibilityBinding, which is given the property's
            // reflection info.
            registry.RegisterCustomBindingFactory<Text>(nameof(Text.IsVisible),
                view => new TextVisibilityBinding(view, typeof(Text).GetProperty(nameof(Text.IsVisible))));
        }
    }
}
