/*
 * Holds an account's identity strings plus its quota, used space and photo count as long values.
 * Nothing checks used_space against quota.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class ZalmetoAccount
    {
        public string email { get; set; }
        public string userid { get; set; }
        public string name { get; set; }
        public string fullname { get; set; }
        public string plan_id { get; set; }
        public long quota { get; set; }
        public long used_space { get; set; }
        public long photos { get; set; }
    }
}
