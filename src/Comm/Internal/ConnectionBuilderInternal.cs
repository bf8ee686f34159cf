using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Holds the registered connection types and builds a connection from a description string.
    /// </summary>
    public static class ConnectionBuilderInternal
    {
        private static readonly List<Type> connectionTypes = new List<Type>();

        public static void AddConnectionType(object c)
        {
            lock (connectionTypes)
            {
                connectionTypes.Add((Type)c);
            }
        }

        /// <summary>
        /// Tries the registered types in their order; the first whose ConnectionInfo constructor
        /// takes the string builds the connection.
        /// </summary>
        public static Connection Build(string descriptionString)
        {
            List<Type> types;
            lock (connectionTypes)
            {
                types = new List<Type>(connectionTypes);
            }
            foreach (Type type in types)
            {
                try
                {
                    return (Connection)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                        null, new object[] { new ConnectionInfo(descriptionString) }, null);
                }
                catch (TargetInvocationException e) when (e.InnerException is NotMyConnectionDataException)
                {
                }
                catch (TargetInvocationException e) when (e.InnerException is ConnectionException)
                {
                    throw e.InnerException;
                }
            }
            throw new ConnectionException($"Could not build a connection from '{descriptionString}'");
        }
    }
}
