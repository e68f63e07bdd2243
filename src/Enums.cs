/*
 * Enumerations with explicit numeric values for update kinds, user roles, user and store status,
 * and store importance classes.
 */
namespace EasyTrackerDomainModel
{
    public enum UpdateType { TaskCheckIn = 1, Photo = 2 };
    public enum Role { Undefined = 0, Admin = 1, StoreManager = 2, StoreStuff = 3 }
    public enum UserStatusLevel { Active = 1, Inactive = 2 }
    public enum StoreStatusLevel { Active = 1, Suspend = 2, Cancel = 3 }
    public enum StoreImportanceLevel { ClassA = 1, ClassB = 2, ClassC = 3, ClassD = 4 }
}
