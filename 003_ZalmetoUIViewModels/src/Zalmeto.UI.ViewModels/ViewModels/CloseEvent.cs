/*
 * Handler signature for close notifications that carry plain EventArgs.
 */
using System;

namespace Zalmeto.UI.ViewModels.ViewModels
{
  public  delegate void CloseEventHandler(object sender, EventArgs e);     
}
