/*
 * Plain data holder for one recent-connection entry: the recent secret record with its name,
 * connection time, type and connection source and type, none of which raise change notifications.
 */
using System;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.ViewModels.Navigation
{
   public class RecentSecretViewModel : MvxViewModel
    {
        public RecentSecret Secret { get; set; }
       public string Name { get; set; }
       public DateTime ConnectedOn { get; set; }
       public SecretType Type { get; set; }
       public string ConnectionSource { get; set; }
       public string ConnectionType { get; set; }
    }
}
