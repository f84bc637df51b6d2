/*
 * Holds one acceptMarketing int, which reads 0 until set.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class OptinStatus
    {
        public int acceptMarketing { get; set; }
    }
}
