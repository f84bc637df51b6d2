/*
 * Messenger message that carries trade lines and a thumbnail string. Both can be changed after
 * sending, and the thumbnail is a public field rather than a property.
 */
using System;
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class NewMatchPopupMessage : MvxMessage
    {
        public List<TradeLine> TradeLines { get; set; }
        public String thumbnail;

        public NewMatchPopupMessage(object sender, List<TradeLine> lines, String thumb)
            : base(sender)
        {
            TradeLines = lines;
            thumbnail = thumb;
        }

    }
}
