/*
 * Turns a store importance level into its display label, one label per class.
 */
namespace EasyTrackerDomainModel
{
    public static class StoreImportanceLevelExtensions
    {
        public static string ToFriendlyString(this StoreImportanceLevel me)
        {
            switch(me)
            {
                case StoreImportanceLevel.ClassA:
                    return "A类";
                case StoreImportanceLevel.ClassB:
                    return "B类";
                case StoreImportanceLevel.ClassC:
                    return "C类";
                case StoreImportanceLevel.ClassD:
                    return "D类";
                // Values outside the four classes get the class A label.
                default:
                    return "A类";
            }
        }
    }
}
