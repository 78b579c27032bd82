/*
 * Declares the enums shared by the query classes: verdict categories and subtypes stored as bytes,
 * a local classification scale, flag bits, and file, signature and server kinds. Inside this
 * namespace the local Classification hides KDelivery.Classification despite the using directive.
 * Code here must therefore name the KDelivery one in full, as FileQuery and SignatureQuery do.
 */
using KDelivery;

namespace PrwsClientDotNet
{
    /// <summary>
    /// Backed by a byte, so every value must fit in 0–255; the largest here is 200.
    /// </summary>
    public enum Category : byte
    {
        cUnknown = 0,
        cNotClassified = 10, 
        cSuspicious = 20,
        cGoodWare = 30,
        cDamaged = 40,
        cMalware = 100,
        cPUI = 200
    }

    /// <summary>
    /// CategoryType numbers sit in bands just above Category values: 21–26 above cSuspicious (20),
    /// 31–34 above cGoodWare (30), 101–125 above cMalware (100) and 201–240 above cPUI (200).
    /// </summary>
    public enum CategoryType : byte
    {
        ctUndefined = 0,
        ctVirus = 101,
        ctWorm = 102,
        ctTrojan = 103,
        ctTrojanPwdSteal = 104,
        ctDialer = 105,
        ctJoke = 106,
        ctSecurityRisk = 107,
        ctSpyware = 108,
        ctAdware = 109,
        ctWormFakefrom = 110,
        ctTrackingCookie = 111,
        ctPUP = 112,
        ctHackingTool = 113,
        ctVulnerability = 114,
        ctMaxSize = 115,
        ctZipOfDeath = 116,
        ctPackerOfDeath = 117,     
        ctHoax = 118,
        ctPhisFraud = 119,
        ctRootkit = 120,
        ctBackdoor = 121,
        ctSRVirusConstructor = 122,

        ctMaliciousUrl = 123,
        ctSpamSites = 124,
        ctBotnets = 125,

        ctNereusHeuristic = 21,
        ctBetatraceHeuristic = 22,
        ctSmartCleanHeuristic = 23,
        ctCloudHeuristic = 24,
        ct1N = 25,
        ctBehavioural = 26,

        ctConfirmedGW = 31,
        ctNotConfirmedGW = 32,
        ctUnwantedGW = 33,
        ctRanked = 34,

        ctAdvertising = 201,
        ctToolbar = 202,
        ctNetTool = 203,
        ctAdvertPopUp = 204,
        ctAlcoholAndTobacco = 205,
        ctAnonymizers = 206,
        ctBusiness = 207,
        ctCompromised = 208,
        ctCults = 209,
        ctChatIM = 210,
        ctDatingPersonal = 211,
        ctDownloadSites = 212,
        ctEntertainment = 213,
        ctFashionBeauty = 214,
        ctForumNews = 215,
        ctGambling = 216,
        ctHacking = 217,
        ctHealthMedicine = 218,
        ctIllegal = 219,
        ctIllegalDrug = 220,
        ctImageSharing = 221,
        ctInformationSecurity = 222,
        ctInternetTools = 223,
        ctJobSearch = 224,
        ctNetworkErrors = 225,
        ctNews = 226,
        ctOffensive = 227,
        ctParkedDomains = 228,
        ctPeerToPeer = 229,
        ctPersonal = 230,
        ctPornographyNudity = 231,
        ctPrivateIPAddr = 232,
        ctReligion = 233,
        ctSexEducation = 234,
        ctShopping = 235,
        ctSocietyEducation = 236,
        ctStreamingMediaDownloads = 237,
        ctTechnology = 238,
        ctTransportationTravel = 239,
        ctWeapons = 240,
   };

    /// <summary>
    /// Values 0–4 carry the same numbers as the KDelivery.Classification members; 5–8 have no
    /// counterpart there.
    /// </summary>
    public enum Classification : byte
    {
        Unknown = 0,
        Goodware = 1,
        Malware = 2,
        Suspect = 3,
        Compromised = 4,
        GoodwareNotConfirmed = 5,
        PUP = 6,
        GoodwareUnwanted = 7,
        GoodwareRanked = 8
    }

    /// <summary>
    /// Members are distinct bits, so they can be OR-ed. FLAG_HasCIVector | FLAG_Fresh gives 3,
    /// which has no named member and, without the Flags attribute, prints as 3.
    /// </summary>
    public enum Flags
    {
        FLAG_HasCIVector = 1,
        FLAG_Fresh = 2
    }

    public enum PandaFileType
    {
        Unspecified = 0,
        AS_NemesisResults = 1,
        AS_NemesisStatistics = 2,
        PRW3Stats = 3,
        MinervaFile = 4,
        MinervaStats = 5,
        NemesisResults = 6,
        NemesisStatistics = 7,
        NemesisQueries = 8,
        Tests = 9,
        Aladdin = 10,
        NemesisFile = 11,
        MinervaSafeBootReport = 12,
        MinervaCIVectors = 13,
        MinervaStatsGZIPped = 14,
        MinervaNotifGZIPped = 15,
        FullAuditGZIPped = 16
    };

    /// <summary>
    /// Members after SigTypeMD5 are numbered implicitly, so SigTypeJid is 1 and SigTypeCertificate
    /// is 14. Inserting or reordering a member shifts every later number.
    /// </summary>
    public enum SigType
    {
        SigTypeMD5 = 0,
        SigTypeJid,
        SigType1N10,
        SigType1N15,
        SigTypeRes,
        SigTypeEmuVar,
        SigTypeEmuExp,
        SigTypeUrlDom1,
        SigTypeUrlDom2,
        SigTypeUrlDom3,
        SigTypeUrlDom4,
        SigTypeUrlDomFull,
        SigTypeUrlNoParams,
        SigTypeUrlFull,
        SigTypeCertificate
    };

    /// <summary>
    /// SERVER_KnowledgeDelivery is implicitly 2. No member is 0, so default(ServerType) is an
    /// unnamed value.
    /// </summary>
    public enum ServerType
    {
        SERVER_Backend = 1,
        SERVER_KnowledgeDelivery
    }
}
