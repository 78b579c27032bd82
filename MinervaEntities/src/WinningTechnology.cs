/*
 * Nine named constants; Unknown is zero, so it is the enum's default value.
 */
namespace MinervaEntities
{
    public enum WinningTechnology
    {
        Unknown, Cache, Cloud, Context, Serializer, User, LegacyUser, NETNative, CertifUA
    }
}
