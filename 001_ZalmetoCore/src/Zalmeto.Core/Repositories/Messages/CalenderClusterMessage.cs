/*
 * Carries a collection of Cluster objects together with a DateTime through the MvvmCross
 * messenger, both fixed at construction. Yearmonth is stored as passed, so any day or time part
 * the sender sets stays on it.
 */
using System;
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class CalenderClusterMessage : MvxMessage
    {

        public ICollection<Cluster> Clusters { get; private set; }
        public DateTime Yearmonth { get; private set; }
        public CalenderClusterMessage(object sender,ICollection<Cluster> clusters , DateTime yearMonth)
            : base(sender)
        {
            Clusters = clusters;
            Yearmonth = yearMonth;
        }
    }
}
