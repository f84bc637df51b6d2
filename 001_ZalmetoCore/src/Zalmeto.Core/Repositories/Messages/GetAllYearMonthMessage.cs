/*
 * Carries a list of DateTime values through the messenger, exposed as AllYearMonths and set only
 * in the constructor. The list itself stays mutable.
 */
using System;
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Zalmeto.Core.Repositories.Messages
{
    public class GetAllYearMonthMessage : MvxMessage
    {
        public GetAllYearMonthMessage(object sender, List<DateTime> allDateTimes)
            : base(sender)
        {
            AllYearMonths = allDateTimes;
        }

        public List<DateTime> AllYearMonths { get; private set; }
    }
}
