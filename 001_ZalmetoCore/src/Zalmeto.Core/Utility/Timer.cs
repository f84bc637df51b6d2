namespace Zalmeto.Core.Utility
{
    internal delegate void TimerCallback( object state );
}
