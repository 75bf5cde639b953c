/*
 * RpmType and RpmTag carry the numeric type and tag codes of RPM header entries, so an integer
 * read from a header casts straight to a member.
 */
namespace ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm.RpmPackage.Types
{
    public enum RpmType
    {
        Null = 0,
        Char = 1,
        Int8 = 2,
        Int16 = 3,
        Int32 = 4,
        Int64 = 5,
        String = 6,
        Bin = 7,
        StringArray = 8,
        I18NString = 9
    }

    public enum RpmTag
    {
        Name = 1000,
        Version = 1001,
        Release = 1002,
        Epoch = 1003,
        Size = 1009,
        Arch = 1022
    }
}
