/*
 * Turns a trade line's State and Type into one status sentence. Cases are checked in a fixed order
 * and the first match wins: processing, then Handled type, then completed by state or type, then
 * Sended (with an invitation variant while uploading), then WaitingForTrade. Anything else yields
 * an empty string.
 */
using System;
using Zalmeto.Core.Models;

namespace Zalmeto.UI.ViewModels
{
    public static  class TradeLineExtensins
    {
        public static string GenerateMessage(this TradeLine line, Trade trade)
        {
            if (line.State == TradeLineState.Processing)
            {
                return @"Your selected photos are being uploaded.";
            }
            if (line.Type == TradeLineType.Handled)
            {
                return
                   line.Contact.Name + " has photos available for you right now. Click Trade to get them now.";
            }
            if (line.State == TradeLineState.Completed || line.Type == TradeLineType.Completed)
            {
                // E.g. 3 given and 5 received reads "You've given 3 photos to <name> and received
                // 5. View them now."
                var numberOfPhotosReceived = line.ReceivedItems.Count;
                var numberOfPhotosGiven = line.SendedItems.Count;
                return "You've given " + numberOfPhotosGiven + " photos to " + line.Contact.Name
                        + " and received " + numberOfPhotosReceived + ". View them now.";
            }

            if (line.Type == TradeLineType.Sended)
            {
                // An uploading Sended line gets the invitation reminder instead of the
                // photos-given text.
                if (line.State == TradeLineState.Uploading)
                {
                    return line.Contact.Name + "  has been invited to Zalmeto to trade photos. "
                        + "Remind them about Zalmeto.";
                }

                return line.Contact.Name + @" has been given photos in a trade. Remind them to give you their photos.";
            }

            if (line.Type == TradeLineType.WaitingForTrade)
            {
                var numberOfPhotos = line.ReadyforTradedPhotosCount;

                return line.Contact.Name + @" has " + numberOfPhotos
                            + " photos available for you right now. Click Trade to get them now.";
            }


            return "";

        }
    }
}
