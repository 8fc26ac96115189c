using System.IO;
using System.Reflection;

namespace GalveTec.Revit.Addin.Framework;

/// <summary>
/// Eklentinin bağımlılıklarını eklenti derlemesinin bulunduğu klasörden çözer.
/// Klasörde istenen adla bir DLL varsa ve aynı dosya zaten yüklüyse o kopya
/// döner; değilse diskteki sürüm istenenden eski değilse yüklenir.
/// </summary>
internal static class Net48AssemblyResolver
{
    private static bool _installed;

    private static readonly string Folder = Path.GetDirectoryName(typeof(Net48AssemblyResolver).Assembly.Location);

    public static void Install()
    {
        // This guard keeps the handler from being added twice. It is not thread-safe, so Install
        // runs once from startup.
        if (_installed)
            return;

        _installed = true;
        AppDomain.CurrentDomain.AssemblyResolve += Resolve;
    }

    private static Assembly? Resolve(object? sender, ResolveEventArgs args)
    {
        try
        {
            var name = new AssemblyName(args.Name);
            // Only a file named after the simple assembly name in the add-in folder is tried;
            // culture and token are ignored.
            var path = Path.Combine(Folder, name.Name + ".dll");

            if (!File.Exists(path))
            {
                return null;
            }

            foreach (var loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                // If that file is already loaded, the same instance is returned, so a second
                // LoadFrom does not make duplicate types.
                if (!loaded.IsDynamic && string.Equals(loaded.Location, path,
                        StringComparison.OrdinalIgnoreCase))
                {
                    return loaded;
                }
            }

            // Diskteki sürüm istenenden eskiyse çözülmez.
            var onDisk = AssemblyName.GetAssemblyName(path);
            // If the request has no version, any copy on disk is accepted. Otherwise a newer copy
            // on disk also satisfies an older request.
            return name.Version is null || onDisk.Version >= name.Version
                ? Assembly.LoadFrom(path)
                : null;
        }
        catch (Exception)
        {
            // Returning null lets other resolvers or the normal load failure go ahead.
            return null;
        }
    }
}
