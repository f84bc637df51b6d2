/*
 * Event arguments that wrap one found Cluster, set in the constructor and read-only to
 * subscribers.
 */
using System;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Plugins.PhotoScanner
{
    public class FoundClusterEventArg : EventArgs
    {
        public Cluster Cluster { get; private set; }

        public FoundClusterEventArg(Cluster cluster)
        {
            Cluster = cluster;
        }
    }
}
