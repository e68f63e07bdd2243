/*
 * Gives each issue type the display text used as IssueBase.IssueDescription.
 */
using System;

namespace EasyTrackerDomainModel
{
    public static class IssueTypeExtensions
    {
        public static String ToFriendlyString(this IssueType me)
        {
            switch (me)
            {
                case IssueType.MissingTask:
                    return "未将门店加入到员工的任务列表";
                case IssueType.NewStore:
                    return "报告新门店";
                case IssueType.WrongGPSLocation:
                    return "检查GPS位置";
                // Values without a case get a generic fallback text instead of an exception.
                default:
                    return "未知错误";
            }
        }
    }
}
