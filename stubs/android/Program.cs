/*
 * The launcher of the Android host stand-in: loads an app assembly (its dependencies from beside it)
 * and starts its MainLauncher activity. Usage: AndroidHost path/to/App.dll
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Android
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 1 || !File.Exists(args[0]))
			{
				Console.Error.WriteLine("usage: AndroidHost path/to/App.dll");
				return 2;
			}
			var path = Path.GetFullPath(args[0]);
			var resolver = new AssemblyDependencyResolver(path);
			AssemblyLoadContext.Default.Resolving += (context, name) =>
			{
				var file = resolver.ResolveAssemblyToPath(name) ?? Path.Combine(Path.GetDirectoryName(path), name.Name + ".dll");
				return File.Exists(file) ? context.LoadFromAssemblyPath(file) : null;
			};
			AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) =>
			{
				var file = resolver.ResolveUnmanagedDllToPath(name);
				return file != null ? System.Runtime.InteropServices.NativeLibrary.Load(file) : IntPtr.Zero;
			};
			Host.Run(AssemblyLoadContext.Default.LoadFromAssemblyPath(path));
			return 0;
		}
	}
}
