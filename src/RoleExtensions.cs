/*
 * Maps each Role to a Chinese display label.
 */
namespace EasyTrackerDomainModel
{
    public static class RoleExtensions
    {
        public static string ToFriendlyString(this Role me)
        {
            switch (me)
            {
                case Role.Admin: return "管理员";
                case Role.StoreManager: return "经理";
                case Role.StoreStuff: return "业务员";
                // Any Role value not matched above gets this fallback label.
                default: return "未定义";
            }
        }
    }
}
