// Stand-in for the host's COM helper. There is no running-object table here: an "active object"
// is an instance of a loaded class whose [ProgId] is the one asked for (an application stand-in).
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        private const int MkEUnavailable = unchecked((int)0x800401E3);

        public static object GetActiveObject(string progId)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch { return Type.EmptyTypes; } })
                .FirstOrDefault(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false)
                                      .Cast<ProgIdAttribute>().Any(p => p.Value == progId));
            if (type == null)
                throw new COMException($"Operation unavailable: {progId} is not running.", MkEUnavailable);
            return Activator.CreateInstance(type, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance
                                                  | System.Reflection.BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
