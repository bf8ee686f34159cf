// Stand-in for a label printer, for runs and tests: weblink connections made after each restart.
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace PrinterStandIn
{
    public partial class PrinterStandIn
    {
        /// <summary>The weblink connections held since the last restart.</summary>
        private readonly List<TcpClient> weblinkConnections = new List<TcpClient>();

        /// <summary>
        /// Run after each restart (the constructor subscribes it to Restarted): drops the weblink connections
        /// held and sets every count to 0, then opens a TCP connection to the host and port of each configured
        /// location (weblink.ip.connN.location) and puts the count it holds into weblink.ip.connN.num_connections.
        /// </summary>
        private void ConnectWeblink()
        {
            lock (weblinkConnections)
            {
                weblinkConnections.ForEach(c => c.Close());
                weblinkConnections.Clear();
                for (int n = 1; Settings.ContainsKey($"weblink.ip.conn{n}.location"); n++)
                {
                    Settings[$"weblink.ip.conn{n}.num_connections"] = "0";
                }
                for (int n = 1; Settings.ContainsKey($"weblink.ip.conn{n}.location"); n++)
                {
                    string location = Settings[$"weblink.ip.conn{n}.location"];
                    if (location == "")
                    {
                        continue;
                    }
                    TcpClient tcp = new TcpClient();
                    try
                    {
                        Uri uri = new Uri(location);
                        if (tcp.ConnectAsync(uri.Host, uri.Port).Wait(2000))
                        {
                            weblinkConnections.Add(tcp);
                            Settings[$"weblink.ip.conn{n}.num_connections"] = "1";
                        }
                    }
                    catch (Exception e) when (e is UriFormatException || e is AggregateException)
                    {
                    }
                    bool connected = weblinkConnections.Contains(tcp);
                    if (!connected)
                    {
                        tcp.Close();
                    }
                    WriteLog($"weblink location {n}: {location}: {(connected ? "connected" : "no connection")}");
                }
            }
        }
    }
}
