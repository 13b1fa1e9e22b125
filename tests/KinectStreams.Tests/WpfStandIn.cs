// Test helper, a stand-in for WPF under Mono, which has no PresentationFramework: when that
// assembly can't be found, it is made in memory with the two types that TouchDetection and Twitter
// need to load (SystemParameters' screen size, 1920 x 1080, and ScrollViewer, the base of the
// UserDesktop field). Where WPF is installed, the real assembly is used and this does nothing.
using System;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

// The tests share the static state of Events, Twitter and the TouchDetection singleton.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KinectStreams.Tests
{
    static class WpfStandIn
    {
        private static Assembly standIn = null;

        public static void register()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= resolve;
            AppDomain.CurrentDomain.AssemblyResolve += resolve;
        }

        private static Assembly resolve(object sender, ResolveEventArgs e)
        {
            if (!e.Name.StartsWith("PresentationFramework,"))
            {
                return null;
            }
            if (standIn == null)
            {
                AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
                ModuleBuilder module = assembly.DefineDynamicModule("PresentationFramework");
                module.DefineType("System.Windows.Controls.ScrollViewer", TypeAttributes.Public).CreateType();

                TypeBuilder parameters = module.DefineType("System.Windows.SystemParameters", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                defineGetter(parameters, "get_PrimaryScreenWidth", 1920);
                defineGetter(parameters, "get_PrimaryScreenHeight", 1080);
                parameters.CreateType();
                standIn = assembly;
            }
            return standIn;
        }

        private static void defineGetter(TypeBuilder type, string name, double value)
        {
            ILGenerator il = type.DefineMethod(name, MethodAttributes.Public | MethodAttributes.Static, typeof(double), Type.EmptyTypes).GetILGenerator();
            il.Emit(OpCodes.Ldc_R8, value);
            il.Emit(OpCodes.Ret);
        }
    }
}
