/*
 * Registers every creatable type whose name ends in "Service" or "Proxy" as a lazy singleton under
 * its interfaces, then makes AppStart the custom start object.
 */
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using Zaldevo.Core.Service;

namespace Zaldevo.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            CreatableTypes()
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            CreatableTypes()
                .EndingWith("Proxy")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            RegisterCustomAppStart<AppStart>();
        }
    }
}
