/*
 * Maps a role name to the Role enum, accepting either the Chinese name or the English name.
 */
using System;

namespace EasyTrackerDomainModel
{
    public class RoleHelper
    {
        /// <summary>
        /// 通过角色名查询Role类型
        /// </summary>
        /// <param name="roleName"></param>
        /// <returns></returns>
        public static Role FindRoleByRoleName(string roleName)
        {
            // The Chinese names must match exactly, while the English names ignore case, so
            // "admin" gives Admin; any other text, including null, gives Role.Undefined.
            if (String.Compare(roleName, "管理员") == 0
                || String.Compare(roleName, "Admin", true) == 0)
                return Role.Admin;
            else if (String.Compare(roleName, "经理") == 0
                || String.Compare(roleName, "StoreManager", true) == 0)
                return Role.StoreManager;
            else if (String.Compare(roleName, "业务员") == 0
                || String.Compare(roleName, "StoreStuff", true) == 0)
                return Role.StoreStuff;
            else
                return Role.Undefined;
        }
    }
}
