using System;
using System.Linq;
using System.Reflection;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Util.Internal
{
    /// <summary>
    /// Finds types that live in other, optionally loaded assemblies.
    /// </summary>
    static class ReflectionUtil
    {
        private const string USB_CARD_REESTABLISHER = "UsbCardConnectionReestablisher";

        /// <summary>
        /// Creates the card printers' USB reestablisher, a ConnectionReestablisher named
        /// "...UsbCardConnectionReestablisher" with a (Connection, long) or (Connection, int) constructor,
        /// from whichever loaded assembly holds it.
        /// </summary>
        /// <exception cref="ConnectionException">if no loaded assembly holds such a type</exception>
        public static ConnectionReestablisher LoadUsbCardConnectionReestablisher(Connection c, int thresholdTime)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // The types that did load are still usable.
                    types = e.Types.Where(t => t != null).ToArray();
                }

                foreach (Type type in types)
                {
                    if (type.IsAbstract || !type.Name.EndsWith(USB_CARD_REESTABLISHER) || !typeof(ConnectionReestablisher).IsAssignableFrom(type))
                    {
                        continue;
                    }

                    foreach (Type thresholdType in new[] { typeof(long), typeof(int) })
                    {
                        ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                            null, new[] { typeof(Connection), thresholdType }, null);
                        if (constructor != null)
                        {
                            return (ConnectionReestablisher)constructor.Invoke(new object[] { c, Convert.ChangeType(thresholdTime, thresholdType) });
                        }
                    }
                }
            }

            throw new ConnectionException(string.Format("No {0} is loaded, so the card printer cannot be reconnected", USB_CARD_REESTABLISHER));
        }
    }
}
