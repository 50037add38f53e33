using System.Collections.Generic;
using System.Text;
using App.Caches;

namespace App.Access {
    /// <summary>
    /// Holds only constants and static members. Every non-const value is set when the type first
    /// initializes, either by a field initializer or by the static constructor at the end of the
    /// class.
    /// </summary>
    public sealed class AccessKeys {
                    /// <summary>
                    /// This is a const, so its value is copied into every assembly that uses it at
                    /// compile time. A change here reaches other assemblies only after they are
                    /// rebuilt. The static readonly fields further down are read at run time
                    /// instead.
                    /// </summary>
                    public const int NotFoundId = -1;
                    public const int ZeroId = 0;
                    public const int TwoId = 2;
                    public const string TodayKey = "today";
                    public const string YesterdayKey = "yesterday";
                    public const string IdParamGroupKey = "idparamgroup";
                    public const string ManualPageEntryPoint = "sydano_manualpageasentrypoint";
                    public const string GetFileProcedure = "sydano_getfile";
                    public const string EmptyText = "";
                    /// <summary>
                    /// Eight placeholders, {0} to {7}. string.Format throws FormatException if
                    /// fewer than eight arguments follow the format. Every name=value pair,
                    /// including the last one, ends with ¬. A default string.Split on ¬ therefore
                    /// yields a trailing empty element.
                    /// </summary>
                    public const string SessionFormat = "IdSession={0}¬ClientId={1}¬UID={2}¬IdUser={3}¬Role={4}¬IdRole={5}¬LoginDate={6}¬SessAccCount={7}¬";
                    /// <summary>
                    /// Two placeholders. For example, string.Format(ClassFormat, 12, "Doc") gives
                    /// "IdCls=12¬Cls=Doc¬".
                    /// </summary>
                    public const string ClassFormat = "IdCls={0}¬Cls={1}¬";
                    public const string AttributeFormat = "IdAttr={0}¬Attr={1}¬";
                    /// <summary>
                    /// This has the same text as AttributeFormat but is a separate constant, so
                    /// editing one leaves the other unchanged.
                    /// </summary>
                    public const string AttributeFormatCopy = "IdAttr={0}¬Attr={1}¬";
                    /// <summary>
                    /// Two placeholders, in the same id-then-text order as ClassFormat and
                    /// AttributeFormat, and each pair ends with ¬.
                    /// </summary>
                    public const string OperationWriteFormat = "IdOpW={0}¬OpW={1}¬";
                    /// <summary>
                    /// Three placeholders, filled in order. For example,
                    /// string.Format(UserRoleFormat, 7, "u1", 2) gives "IdUser=7¬UID=u1¬IdRole=2¬".
                    /// </summary>
                    public const string UserRoleFormat = "IdUser={0}¬UID={1}¬IdRole={2}¬";
                    public const string EmptyTextAlt = "";
                    /// <summary>
                    /// Distinct from NotFoundId (-1) and ZeroId (0), so none of the three sentinel
                    /// values can be mistaken for another.
                    /// </summary>
                    public const int NoAccessId = -9999;
                    public const string TempAccessTable = "TMP_D_ACCESS";
                    public const string GridKind = "grid";
                    public const string FormKind = "form";
                    public const string TreeKind = "tree";
                    public const string ContainerKind = "container";
                    /// <summary>
                    /// idSysAttrUnknown and idSysAttrAll are both 0. A value equal to one always
                    /// equals the other, so code cannot tell them apart by value alone.
                    /// </summary>
                    public static readonly int idSysAttrUnknown = 0;
                    public static readonly int idSysAttrAll = 0;
                    /// <summary>
                    /// typeNotIncluded (1) and typeIncluded (2) differ from each other, and neither
                    /// is 0. A default-initialized int therefore matches neither of them.
                    /// </summary>
                    public static readonly int typeNotIncluded = 1;
                    public static readonly int typeIncluded = 2;
                    /// <summary>
                    /// The value comes from MenuCache.bad when the type initializes, not at compile
                    /// time, and the same holds for every similar field below. Because these fields
                    /// are static readonly rather than const, they cannot be used as switch case
                    /// labels or attribute arguments.
                    /// </summary>
                    public static readonly string resourcesEntryPointOptional = MenuCache.bad(160421841, 1151254388, 194278544);
                    public static readonly string resourcesEntryPointMandatory = MenuCache.bad(1491627458, 1151254340, 194278532);
                    public static readonly string colSysLibelle = MenuCache.bad(1993963692, 1151254326, 194278586);
                    public static readonly string colSysAbrev = MenuCache.bad(1266566661, 1151254316, 194278590);
                    public static readonly string colSysObservation = MenuCache.bad(764089811, 1151254306, 194278590);
                    public static readonly string colSysCreationDate = MenuCache.bad(2036445675, 1151254304, 194278582);
                    public static readonly string colSysCreationPage = MenuCache.bad(272099279, 1151254300, 194278576);
                    public static readonly string colSysCreationUser = MenuCache.bad(1084274530, 1151254298, 194278582);
                    public static readonly string colSysCreationHost = MenuCache.bad(1143133783, 1151254296, 194278582);
                    public static readonly string colSysCreationBrowser = MenuCache.bad(954916213, 1151254294, 194278582);
                    public static readonly string colSysModifDate = MenuCache.bad(1251045133, 1151254292, 194278582);
                    public static readonly string colSysModifPage = MenuCache.bad(1106164156, 1151254290, 194278582);
                    public static readonly string colSysModifUser = MenuCache.bad(1557425670, 1151254288, 194278582);
                    public static readonly string colSysModifHost = MenuCache.bad(1687836358, 1151254286, 194278582);
                    public static readonly string colSysModifBrowser = MenuCache.bad(1500179478, 1151254284, 194278582);
                    public static readonly string colSysActif = MenuCache.bad(2103924279, 1151254282, 194278582);
                    public static readonly string colSysUsed = MenuCache.bad(708457763, 1151254280, 194278582);
                    public static readonly string colSysIndex = MenuCache.bad(1487185700, 1151254514, 194278562);
                    public static readonly string colSysBasket = MenuCache.bad(1209658175, 1151254504, 194278590);
                    public static readonly string colSysPath = MenuCache.bad(338307025, 1151254486, 194278566);
                    public static readonly string colSysEmail = MenuCache.bad(1176247414, 1151254466, 194278560);
                    public static readonly string colSysURL = MenuCache.bad(921608155, 1151254438, 194278568);
                    public static readonly string colSysFileExt = MenuCache.bad(139592972, 1151254426, 194278584);
                    public static readonly string colSysStatus = MenuCache.bad(1473958941, 1151253614, 194278552);
                    public static readonly string colSysCreationUser_1 = MenuCache.bad(1469671696, 1151253576, 194278546);
                    public static readonly string colSysPath_1 = MenuCache.bad(1829846082, 1151253558, 194278566);
                    public static readonly string colSysCreationDate_1 = MenuCache.bad(1141406597, 1151253528, 194278570);
                    public static readonly string colSysModifDate_1 = MenuCache.bad(333995141, 1151253512, 194278564);
                    public static readonly string colSysDocument = MenuCache.bad(1120406605, 1151253748, 194278560);
                    public static readonly string colSysLongText = MenuCache.bad(1894922852, 1151253706, 194278558);
                    public static readonly string colSysLongURL = MenuCache.bad(1988848248, 1151253652, 194278530);
                    public static readonly string colSysDocument_1 = MenuCache.bad(470856948, 1151253876, 194278548);
                    public static readonly string colSysPlainNumber = MenuCache.bad(1771543942, 1151253864, 194278584);
                    public static readonly string colSysPlainNumber2 = MenuCache.bad(1123255022, 1151253852, 194278584);
                    public static readonly string colSysPlainNumber3 = MenuCache.bad(26715462, 1151253844, 194278588);
                    public static readonly string colSysPlainNumber4 = MenuCache.bad(145202515, 1151253838, 194278578);
                    public static readonly string colSysPlainNumber5 = MenuCache.bad(1491762989, 1151253832, 194278578);
                    public static readonly string colSysPlainText = MenuCache.bad(1438831392, 1151253988, 194278608);
                    public static readonly string colSysPlainText2 = MenuCache.bad(2042447427, 1151253112, 194278616);
                    public static readonly string colSysPlainText3 = MenuCache.bad(1677840122, 1151253096, 194278564);
                    public static readonly string colSysPlainText4 = MenuCache.bad(2088930225, 1151253002, 194278634);
                    public static readonly string colSysPlainText5 = MenuCache.bad(1827260592, 1151253164, 194278634);
                    public static readonly string colSysPlainDate = MenuCache.bad(1040022024, 1151253356, 194278644);
                    public static readonly string colSysPlainDate2 = MenuCache.bad(2003167213, 1151253306, 194278534);
                    public static readonly string colSysPlainDate3 = MenuCache.bad(1491554877, 1151253296, 194278590);
                    public static readonly string colSysPlainDate4 = MenuCache.bad(1864479273, 1151253442, 194278618);
                    public static readonly string colSysPlainDate5 = MenuCache.bad(1605725371, 1151252564, 194278618);
                    public static readonly string justNow = MenuCache.bad(1442039706, 1151252702, 194278594);
                    public static readonly string justNowIn = MenuCache.bad(1087543873, 1151252842, 194278592);
                    public static readonly string pastPrefix = MenuCache.bad(2060421060, 1151252978, 194278604);
                    public static readonly string pastSuffix = MenuCache.bad(613077686, 1151252924, 194278530);
                    public static readonly string pastMin = MenuCache.bad(954886361, 1151239778, 194278638);
                    public static readonly string minAbr = MenuCache.bad(969196521, 1151239872, 194278422);
                    public static readonly string minMin = MenuCache.bad(1925967201, 1151239844, 194278568);
                    public static readonly string hourAbr = MenuCache.bad(1734723613, 1151239838, 194278578);
                    /// <summary>
                    /// readonly covers only the array reference. Any caller can still overwrite the
                    /// three elements, and the change is then seen everywhere.
                    /// </summary>
                    public static readonly string[] LookupNames = { MenuCache.bad(734082650, 1151240046, 194278532), MenuCache.bad(1106396240, 1151240012, 194278550), MenuCache.bad(794899103, 1151239978, 194278550) };
                    public static readonly string hourMin = MenuCache.bad(10411115, 1151239964, 194278586);
                    public static readonly string dayHour = MenuCache.bad(132780368, 1151239944, 194278560);
                    public static readonly string dayDay = MenuCache.bad(2110113187, 1151240180, 194278560);
                    public static readonly string dayDay_1 = MenuCache.bad(1830040643, 1151240172, 194278588);
                    public static readonly string weekWeek = MenuCache.bad(1307327184, 1151240144, 194278568);
                    public static readonly string weekWeek_1 = MenuCache.bad(1652397986, 1151240136, 194278588);
                    public static readonly string monthMonth = MenuCache.bad(263355940, 1151240116, 194278560);
                    public static readonly string monthMonth_1 = MenuCache.bad(64619532, 1151240114, 194278582);
                    public static readonly string yearAbr = MenuCache.bad(1366472363, 1151240082, 194278548);
                    public static readonly string yearYear = MenuCache.bad(472846847, 1151240070, 194278584);
                    public static readonly string coupleOf = MenuCache.bad(1512821662, 1151239288, 194278586);
                    public static readonly string coupleOfYear = MenuCache.bad(966512021, 1151239280, 194278588);
                    public static readonly string coupleOfMonth = MenuCache.bad(1469092665, 1151239264, 194278564);
                    public static readonly string coupleOfWeek = MenuCache.bad(1868776084, 1151239244, 194278560);
                    public static readonly string coupleOfDay = MenuCache.bad(1911376576, 1151239236, 194278588);
                    public static readonly string coupleOfHour = MenuCache.bad(1635807723, 1151239224, 194278584);
                    public static readonly string coupleOfMin = MenuCache.bad(1733316213, 1151239182, 194278558);
                    public static readonly string coupleOfSec = MenuCache.bad(1294443345, 1151239174, 194278588);
                    public static readonly string futurPrefix = MenuCache.bad(1108478832, 1151239388, 194278558);
                    public static readonly string futurSuffix = MenuCache.bad(1776420003, 1151239362, 194278574);
                    public static readonly string futurMin = MenuCache.bad(1721650687, 1151239328, 194278550);
                    public static readonly string minAmbiguous2015 = MenuCache.bad(2027258046, 1151239546, 194278546);
                    public static readonly string hourAmbiguous2015 = MenuCache.bad(358189264, 1151239504, 194278558);
                    public static readonly string dayAmbiguous2015 = MenuCache.bad(565443178, 1151239486, 194278566);
                    public static readonly string weekAmbiguous2015 = MenuCache.bad(1621282315, 1151239476, 194278590);
                    public static readonly string monthAmbiguous2015 = MenuCache.bad(807046243, 1151239466, 194278590);
                    public static readonly string yearAmbiguous2015 = MenuCache.bad(1922176196, 1151239458, 194278588);
                    public static readonly string coupleOfAmbiguous2015 = MenuCache.bad(1721446243, 1151239440, 194278566);
                    public static readonly string prefixPastShort = MenuCache.bad(1065973703, 1151239656, 194278556);
                    public static readonly string prefixPastShortJustNow = MenuCache.bad(1520732527, 1151239604, 194278528);
                    public static readonly string prefixPreFutur = MenuCache.bad(2138921384, 1151239566, 194278546);
                    public static readonly string prefixPastLast2015 = MenuCache.bad(2082288163, 1151239562, 194278576);
                    public static readonly string prefixPastOfThe2015 = MenuCache.bad(580723755, 1151239556, 194278578);
                    public static readonly string prefixPastAt2015 = MenuCache.bad(282678568, 1151239552, 194278576);
                    public static readonly string prefixPastOn2015 = MenuCache.bad(612620538, 1151238760, 194278572);
                    public static readonly string prefixPastAbout2015 = MenuCache.bad(1271682625, 1151238720, 194278556);
                    public static readonly string prefixPastTheDateAlreadyPast = MenuCache.bad(1718060451, 1151238690, 194278570);
                    public static readonly string prefixPastSince2015 = MenuCache.bad(1135647976, 1151238664, 194278574);
                    public static readonly string prefixPastBefore = MenuCache.bad(1517500103, 1151238910, 194278590);
                    public static readonly string prefixPastAround2015 = MenuCache.bad(531482814, 1151238898, 194278584);
                    public static readonly string prefixPastComing = MenuCache.bad(1084596562, 1151238874, 194278572);
                    public static readonly string prefixPastRight = MenuCache.bad(1596152574, 1151238862, 194278584);
                    public static readonly string prefixPastBefore2_2015 = MenuCache.bad(1213856165, 1151238794, 194278640);
                    public static readonly string prefixPastInThe = MenuCache.bad(1420866126, 1151238994, 194278540);
                    public static readonly string prefixPastInThe_1 = MenuCache.bad(398525634, 1151238912, 194278630);
                    public static readonly string prefixFutSoon = MenuCache.bad(1104359310, 1151239136, 194278548);
                    /// <summary>
                    /// The three dictionaries are created here, during field initialization, so
                    /// they exist before the static constructor fills them. They use the default
                    /// comparer, so string keys are matched case-sensitively.
                    /// </summary>
                    private static readonly Dictionary<string, string> wsvPair = new Dictionary<string, string>();
                    public static readonly Dictionary<string, string> Labels = new Dictionary<string, string>();
                    public static readonly Dictionary<int, string> IndexNames = new Dictionary<int, string>();
                    public static readonly string wsvWs = MenuCache.bad(176474469, 1151238262, 194278622);
                    public static readonly string wsvContainer = MenuCache.bad(939175096, 1151238226, 194278544);
                    public static readonly string wsvService = MenuCache.bad(1059315070, 1151238376, 194278622);
                    public static readonly string wsvIPAdr = MenuCache.bad(1496579315, 1151238518, 194278598);
                    public static readonly string wsvSAP = MenuCache.bad(768749970, 1151238404, 194278598);
                    public static readonly string wsvOverridablProxyPort = MenuCache.bad(1174727819, 1151238548, 194278596);
                    public static readonly string colUsrIdUser = MenuCache.bad(125874107, 1151241730, 194278438);
                    public static readonly string colUsrLogin = MenuCache.bad(70068153, 1151242096, 194278438);
                    public static readonly string colUsrInitials = MenuCache.bad(1604108938, 1151242050, 194278554);
                    public static readonly string colUsrRegistration = MenuCache.bad(1174172192, 1151241998, 194278528);
                    public static readonly string colUsrFirstName = MenuCache.bad(1930699476, 1151242206, 194278532);
                    public static readonly string colUsrName = MenuCache.bad(1133446144, 1151242154, 194278528);
                    public static readonly string colUsrLastName = MenuCache.bad(1365970537, 1151241330, 194278540);
                    public static readonly string colUsrIdRole = MenuCache.bad(129873621, 1151241282, 194278532);
                    public static readonly string colUsrEmail = MenuCache.bad(1649222943, 1151241230, 194278528);
                    public static readonly string colUsrAddress1 = MenuCache.bad(1891261109, 1151241438, 194278532);
                    public static readonly string colUsrAddress2 = MenuCache.bad(1130046921, 1151241400, 194278546);
                    public static readonly string colUsrIdSite = MenuCache.bad(963573010, 1151241360, 194278556);
                    public static readonly string colUsrPostalCode = MenuCache.bad(1359087880, 1151241566, 194278534);
                    public static readonly string colUsrTown = MenuCache.bad(1380883871, 1151241508, 194278542);
                    public static readonly string colUsrCountry = MenuCache.bad(453555809, 1151241714, 194278534);
                    public static readonly string colUsrLanguage = MenuCache.bad(1123755873, 1151241656, 194278542);
                    public static readonly string colUsrRegistrationDate = MenuCache.bad(112964626, 1151240822, 194278646);
                    public static readonly string colUsrRegistrationHost = MenuCache.bad(292744572, 1151240746, 194278648);
                    public static readonly string colUsrBirthday = MenuCache.bad(1527884696, 1151240884, 194278594);
                    public static readonly string colUsrCurriculumVitae = MenuCache.bad(885013189, 1151241012, 194278452);
                    public static readonly string colUsrPhone1 = MenuCache.bad(864998686, 1151241184, 194278624);
                    public static readonly string colUsrPhone2 = MenuCache.bad(1785822702, 1151240226, 194278410);
                    public static readonly string colUsrFax = MenuCache.bad(242082078, 1151240386, 194278612);
                    public static readonly string colUsrDisabledDate = MenuCache.bad(651744583, 1151240330, 194278540);
                    public static readonly string colUsrDisabledTime = MenuCache.bad(1584904604, 1151240526, 194278536);
                    public static readonly string colUsrDisabledPage = MenuCache.bad(1745907947, 1151240468, 194278542);
                    public static readonly string colUsrDisabledReason = MenuCache.bad(94193064, 1151240648, 194278648);
                    public static readonly string colSyinIdSys = MenuCache.bad(1382781878, 1151243902, 194278654);
                    public static readonly string colSyinSysPrefix = MenuCache.bad(1484454011, 1151244016, 194278458);
                    public static readonly string colSyinSysGuid = MenuCache.bad(1958606625, 1151244134, 194278462);
                    public static readonly string colSyinSysAvailableCulture = MenuCache.bad(2012466394, 1151244062, 194278652);
                    public static readonly string objAdmReports = MenuCache.bad(1653003987, 1151244278, 194278556);
                    public static readonly string colSyinSysIcon = MenuCache.bad(1953577404, 1151244178, 194278608);
                    public static readonly string colSyinSysLibCourtLang = MenuCache.bad(819801590, 1151244160, 194278566);
                    public static readonly string colSyinSysLibLongLang = MenuCache.bad(772672252, 1151243384, 194278588);
                    public static readonly string colSyinSysLibCourtCountry = MenuCache.bad(1581781327, 1151243374, 194278590);
                    public static readonly string colSyinSysLibLongCountry = MenuCache.bad(1937127244, 1151243360, 194278586);
                    public static readonly string colSyinSysLibelleCurrency = MenuCache.bad(1268370379, 1151243482, 194278450);
                    public static readonly string colSyinIdSysClass = MenuCache.bad(2090663552, 1151243456, 194278574);
                    public static readonly string colSyinSysClass = MenuCache.bad(568060537, 1151243446, 194278590);
                    /// <summary>
                    /// Static field initializers run in the order they appear in the file, so
                    /// colSyinSysClass must stay declared above this line. If it were moved below,
                    /// it would still be null here. C# concatenation treats null as empty, so
                    /// objServer would silently lose its leading part instead of failing.
                    /// </summary>
                    public static readonly string objServer = colSyinSysClass + MenuCache.bad(416750835, 1151243406, 194278556);
                    public static readonly string colSyinIdSysAttributeType = MenuCache.bad(1851539744, 1151243402, 194278576);
                    public static readonly string colSyinSysAttribute = MenuCache.bad(1782612843, 1151243614, 194278552);
                    public static readonly string colSyinSysDBMSTable = MenuCache.bad(1869991343, 1151243590, 194278572);
                    public static readonly string colSyinSysDBMSTableType = MenuCache.bad(1717171456, 1151243542, 194278532);
                    public static readonly string colSyinIdSysOperatorWeb = MenuCache.bad(108264455, 1151243760, 194278546);
                    public static readonly string colSyinSysMethod = MenuCache.bad(1567058039, 1151243704, 194278540);
                    public static readonly string colSyinNmSpaceUrl = MenuCache.bad(1023412137, 1151243668, 194278544);
                    public static readonly string colSyinUrl = MenuCache.bad(865666050, 1151243648, 194278560);
                    public static readonly string colSyinSysDurationSince = MenuCache.bad(1130171555, 1151242866, 194278586);
                    public static readonly string colSyinSysFormat = MenuCache.bad(215670431, 1151242846, 194278560);
                    public static readonly string colSyinSysDefaultAccess = MenuCache.bad(393307926, 1151242830, 194278564);
                    public static readonly string colSyinSysDefaultVisibility = MenuCache.bad(1544816768, 1151242802, 194278568);
                    public static readonly string colSyinSysClassAccessToParticList = MenuCache.bad(31568908, 1151242780, 194278562);
                    public static readonly string colSyinIdSysClassGroup = MenuCache.bad(377771967, 1151243004, 194278548);
                    public static readonly string colSyinSysClassGroup = MenuCache.bad(1450016634, 1151242972, 194278548);
                    public static readonly string colSyinSysViewOwnerClass = MenuCache.bad(1121711051, 1151242942, 194278570);
                    public static readonly string colSyinIdSysAttributeDataType = MenuCache.bad(850444052, 1151242892, 194278534);
                    public static readonly string colSyinSysAttributeDataType = MenuCache.bad(825983785, 1151243108, 194278556);
                    public static readonly string colSyinSysTechnicalName = MenuCache.bad(1347905178, 1151243060, 194278532);
                    public static readonly string colSyinSysMin = MenuCache.bad(84194751, 1151243262, 194278530);
                    public static readonly string colSyinSysMax = MenuCache.bad(1235017759, 1151243206, 194278540);
                    public static readonly string colSyinSysMaxLength = MenuCache.bad(364887355, 1151243158, 194278532);
                    public static readonly string colSyinIdSysEditor = MenuCache.bad(1819304772, 1151242332, 194278542);
                    public static readonly string colSyinSysLatitude = MenuCache.bad(1078848806, 1151242278, 194278530);
                    public static readonly string colSyinSysLongitude = MenuCache.bad(1230459919, 1151242242, 194278544);
                    public static readonly string colSyinSysViewDefaultWith = MenuCache.bad(1597779028, 1151242458, 194278556);
                    public static readonly string colSyinSysViewPaging = MenuCache.bad(247938237, 1151242432, 194278574);
                    public static readonly string colSyinSysViewGrouping = MenuCache.bad(1865244171, 1151242400, 194278548);
                    public static readonly string colSyinSysViewGroupBy = MenuCache.bad(793014694, 1151242368, 194278548);
                    public static readonly string colSyinSysViewFilter = MenuCache.bad(637202118, 1151242598, 194278574);
                    public static readonly string colSyinSysClassTechReport = MenuCache.bad(858835436, 1151242556, 194278558);
                    public static readonly string colSyinSysClassIcon = MenuCache.bad(134319953, 1151242514, 194278558);
                    public static readonly string colSyinSysClassDytribDefaultView = MenuCache.bad(399014238, 1151242742, 194278568);
                    public static readonly string colSyinSysClassDefinition = MenuCache.bad(1443116052, 1151242714, 194278568);
                    public static readonly string colSyinSysClassDvpt = MenuCache.bad(720431000, 1151242696, 194278566);
                    public static readonly string colSyinSysClassDevelopmentDocument = MenuCache.bad(536884774, 1151242684, 194278584);
                    public static readonly string colSyinSysClassApi = MenuCache.bad(1894456868, 1151242668, 194278564);
                    public static readonly string colSyinSysClassAllAttr = MenuCache.bad(2033176478, 1151242642, 194278574);
                    public static readonly string colSyinSysClassCount = MenuCache.bad(1875740552, 1151242628, 194278586);
                    public static readonly string colSyinIdSysNavigation = MenuCache.bad(1476729923, 1151246044, 194278428);
                    public static readonly string colSyinSysNavigation = MenuCache.bad(726119466, 1151246030, 194278586);
                    public static readonly string colSyinSysLevel = MenuCache.bad(1001012883, 1151246016, 194278586);
                    /// <summary>
                    /// The same ordering rule applies here. colSyinSysLevel is read by this
                    /// initializer and must be set above it. The result is three parts joined in
                    /// this order, with colSyinSysLevel in the middle.
                    /// </summary>
                    public static readonly string colSyinSysLevelSummary = MenuCache.bad(1314189425, 1151246170, 194278610) + colSyinSysLevel + MenuCache.bad(1095998891, 1151246208, 194278510);
                    public static readonly string colSyinSysLevelStyle = MenuCache.bad(1474524990, 1151245478, 194278510);
                    public static readonly string colSyinSysNavigationTranslate = MenuCache.bad(1270603804, 1151245662, 194278652);
                    /// <summary>
                    /// This depends on colSyinSysNavigation being declared above, and so do the two
                    /// fields that follow. A reorder would make each of them drop its middle part
                    /// without any error.
                    /// </summary>
                    public static readonly string colSyinSysLibelleTranslate = MenuCache.bad(869507286, 1151245588, 194278654) + colSyinSysNavigation + MenuCache.bad(1598465910, 1151245804, 194278556);
                    public static readonly string colSyinSysNavigationStyle = MenuCache.bad(1033449413, 1151245730, 194278654) + colSyinSysNavigation + MenuCache.bad(1836239920, 1151244904, 194278542);
                    public static readonly string colSyinSysLibelleStyle = MenuCache.bad(948919120, 1151244830, 194278654) + colSyinSysNavigation + MenuCache.bad(527195893, 1151245046, 194278556);
                    public static readonly string colSyinSysClAccMaxAllowed = MenuCache.bad(1698743060, 1151244990, 194278540);
                    public static readonly string colSyinSysClAccOwner = MenuCache.bad(1497476762, 1151244940, 194278534);
                    public static readonly string colSyinSysClAccReport = MenuCache.bad(1320783818, 1151245078, 194278594);
                    public static readonly string colSyinSysClAccSummary = MenuCache.bad(955442174, 1151245290, 194278552);
                    public static readonly string colSyinSysClAccAllAtt = MenuCache.bad(707230799, 1151245238, 194278528);
                    public static readonly string colSyinSysClAccClass = MenuCache.bad(2139268753, 1151245202, 194278544);
                    public static readonly string colSyinSysClAccVisibility = MenuCache.bad(2133557212, 1151244394, 194278556);
                    public static readonly string colSyinSysClAccDevDocument = MenuCache.bad(367214285, 1151244356, 194278546);
                    public static readonly string colSyinSysClAccDuration = MenuCache.bad(365872116, 1151244306, 194278534);
                    public static readonly string schbaseSchema = MenuCache.bad(1210742422, 1151244514, 194278532);
                    public static readonly string objSchClass = MenuCache.bad(1340209616, 1151244472, 194278558);
                    public static readonly string objSchAttribute = MenuCache.bad(827833302, 1151244432, 194278556);
                    public static readonly string schAccessSchAccClass = MenuCache.bad(1841836293, 1151244618, 194278642);
                    public static readonly string joinSchbaseSchema = MenuCache.bad(1320554771, 1151244578, 194278556);
                    public static readonly string joinSchClass = MenuCache.bad(141408226, 1151244786, 194278532);
                    public static readonly string joinSchAttribute = MenuCache.bad(1427608097, 1151244728, 194278542);
                    public static readonly string joinSchAccessAttribute = MenuCache.bad(1437118960, 1151244720, 194278588);
                    public static readonly string joinSchAccessAttributeRole = MenuCache.bad(1940447234, 1151244712, 194278588);
                    public static readonly string joinSchOperandType = MenuCache.bad(1340605753, 1151244692, 194278560);
                    public static readonly string joinSchOperatorWeb = MenuCache.bad(1273126315, 1151244684, 194278588);
                    public static readonly string colSchIdSchBaseSchema = MenuCache.bad(818259169, 1151264362, 194278550);
                    public static readonly string colSchUseCheck = MenuCache.bad(1433791724, 1151264350, 194278584);
                    public static readonly string colSchSchIdClass = MenuCache.bad(2116589844, 1151264344, 194278578);
                    public static readonly string colSchTechTableName = MenuCache.bad(955790631, 1151264332, 194278584);
                    public static readonly string colSchTechTemplate = MenuCache.bad(785177588, 1151264300, 194278548);
                    public static readonly string colSchDataLayerName = MenuCache.bad(922032849, 1151264264, 194278544);
                    public static readonly string colSchCreationMode = MenuCache.bad(1605553909, 1151264492, 194278568);
                    public static readonly string colSchSchIdClassGroup = MenuCache.bad(685508905, 1151264470, 194278562);
                    public static readonly string colSchSchClGroup = MenuCache.bad(1434296420, 1151264450, 194278560);
                    public static readonly string colSchSchIdAttributeType = MenuCache.bad(74466676, 1151264422, 194278568);
                    public static readonly string colSchSchIdOperatorWeb = MenuCache.bad(1471482847, 1151264394, 194278568);
                    public static readonly string colSchSchUnique = MenuCache.bad(512472244, 1151264618, 194278548);
                    public static readonly string colSchSchTranslate = MenuCache.bad(1995239387, 1151264576, 194278558);
                    public static readonly string colSchSchResourcesRequired = MenuCache.bad(23020599, 1151264558, 194278566);
                    public static readonly string colSchSchSelectedByDefault = MenuCache.bad(1998216103, 1151264518, 194278556);
                    public static readonly string colSchSchIdClassAccessToParticList = MenuCache.bad(1066953343, 1151264512, 194278578);
                    public static readonly string colSchSchIncludeAttributGroup = MenuCache.bad(201198971, 1151264728, 194278556);
                    public static readonly string colSchSchFilterWeb = MenuCache.bad(1627378255, 1151264686, 194278558);
                    public static readonly string colSchSchIdEditor = MenuCache.bad(873422182, 1151264654, 194278548);
                    public static readonly string colSchSchAttributDataTypeRegExp = MenuCache.bad(540139043, 1151263870, 194278564);
                    public static readonly string colSchSchDefaultValue = MenuCache.bad(628090375, 1151263824, 194278554);
                    public static readonly string colSchSchFormatValue = MenuCache.bad(7725487, 1151263776, 194278532);
                    public static readonly string colSchSchModelValue = MenuCache.bad(232605293, 1151263996, 194278544);
                    public static readonly string colSchSchValueSource = MenuCache.bad(164792444, 1151263952, 194278552);
                    public static readonly string colSchSchLazyLoading = MenuCache.bad(1421913845, 1151263912, 194278556);
                    public static readonly string colSchSchIcon = MenuCache.bad(482808107, 1151263896, 194278564);
                    public static readonly string colSchSchShowLength = MenuCache.bad(401309118, 1151264098, 194278530);
                    public static readonly string colSchSchMask = MenuCache.bad(401864945, 1151264064, 194278550);
                    public static readonly string colSchSchDataType = MenuCache.bad(339063819, 1151264040, 194278572);
                    public static readonly string colSchSchAggregateBy = MenuCache.bad(1760792185, 1151264002, 194278546);
                    public static readonly string colSchSchOperandType1 = MenuCache.bad(1125427113, 1151264188, 194278642);
                    public static readonly string colSchSchOperandType2 = MenuCache.bad(1978727655, 1151264150, 194278546);
                    public static readonly string colSchSchOperatorRule = MenuCache.bad(1817722795, 1151263344, 194278546);
                    public static readonly string colSchSchXmlIdSchOpW = MenuCache.bad(265915497, 1151263324, 194278560);
                    public static readonly string colSchSchOperatorToString = MenuCache.bad(6904303, 1151263290, 194278550);
                    public static readonly string colSchSchOperatorToGraph = MenuCache.bad(2084102649, 1151263260, 194278570);
                    public static readonly string colSchSchOperatorAssertMsg = MenuCache.bad(2025611220, 1151263486, 194278570);
                    public static readonly string colSchSchOperatorAssert = MenuCache.bad(2061129216, 1151263434, 194278528);
                    /// <summary>
                    /// This field is not readonly. Both the array reference and its seven elements
                    /// can be replaced at run time.
                    /// </summary>
                    public static string[] ColumnNames = { MenuCache.bad(957119243, 1151263424, 194278590), MenuCache.bad(2123371760, 1151263414, 194278590), MenuCache.bad(1457142, 1151263404, 194278590), MenuCache.bad(83139361, 1151263394, 194278590), MenuCache.bad(901473727, 1151263380, 194278586), MenuCache.bad(55168804, 1151263614, 194278562), MenuCache.bad(1918584273, 1151263592, 194278562) };
                    public static readonly string colSchSchOperatorAssertValue = MenuCache.bad(67431819, 1151263580, 194278584);
                    public static readonly string operator_1 = MenuCache.bad(771298876, 1151263566, 194278586);
                    public static readonly string schOPLike = MenuCache.bad(1695672710, 1151263558, 194278588);
                    public static readonly string schOPLBetween = MenuCache.bad(1187271879, 1151263552, 194278578);
                    public static readonly string opLLikeBetween = MenuCache.bad(1019584808, 1151263546, 194278578);
                    public static readonly string notLLikeBetween = MenuCache.bad(1571153756, 1151263524, 194278562);
                    public static readonly string colSchRegister = MenuCache.bad(962826847, 1151263690, 194278638);
                    public static readonly string colSchResourcesFile = MenuCache.bad(1241455143, 1151262808, 194278598);
                    public static readonly string colSchFileName = MenuCache.bad(1541865382, 1151262918, 194278438);
                    public static readonly string colSchURLPng = MenuCache.bad(2065278167, 1151262882, 194278544);
                    public static readonly string colSchURLGif = MenuCache.bad(1351662483, 1151263020, 194278594);
                    public static readonly string colSchURLJpg = MenuCache.bad(835718059, 1151263168, 194278616);
                    public static readonly string colSchTechDescription = MenuCache.bad(1460318766, 1151266386, 194278618);
                    public static readonly string colSchFormatRows = MenuCache.bad(326157925, 1151266482, 194278420);
                    public static readonly string colSchFormatColumns = MenuCache.bad(1203673538, 1151266630, 194278616);
                    public static readonly string colSchUniqueIdentifier = MenuCache.bad(355202183, 1151266764, 194278606);
                    public static readonly string colSchIdSchTableType = MenuCache.bad(1080512430, 1151266700, 194278644);
                    public static readonly string colSchDBMSTableName = MenuCache.bad(1299672845, 1151265878, 194278530);
                    public static readonly string colSchSchGroup = MenuCache.bad(1801142502, 1151265806, 194278652);
                    public static readonly string colSchRights = MenuCache.bad(656396127, 1151266254, 194278900);
                    public static readonly string colSchColumn = MenuCache.bad(699534066, 1151265388, 194278614);
                    /// <summary>
                    /// This reads colSyinSysClassDevelopmentDocument, declared earlier in the
                    /// schema-info block. Keep that declaration above this line or this value loses
                    /// its prefix.
                    /// </summary>
                    public static readonly string colSchSchColumnAct = colSyinSysClassDevelopmentDocument + MenuCache.bad(57859842, 1151265336, 194278528);
                    public static readonly string colSchChkColumnEdit = MenuCache.bad(67877077, 1151265436, 194278440);
                    public static readonly string colSchChkColumnInsert = MenuCache.bad(101902587, 1151265608, 194278624);
                    public static readonly string colSchSchColumnSun = MenuCache.bad(1572631976, 1151265754, 194278618);
                    public static readonly string colSchSchColumnMon = MenuCache.bad(1543525994, 1151265684, 194278642);
                    public static readonly string colSchSchColumnTue = MenuCache.bad(1237430170, 1151264824, 194278632);
                    public static readonly string colSchSchColumnWed = MenuCache.bad(968698856, 1151264998, 194278630);
                    public static readonly string colSchSchColumnThu = MenuCache.bad(497562187, 1151265264, 194278466);
                    public static readonly string colSchSchColumnFri = MenuCache.bad(477761671, 1151268478, 194278598);
                    public static readonly string colSchSchColumnSat = MenuCache.bad(2867224, 1151268422, 194278540);
                    public static readonly string colSchSchColumnAccess = MenuCache.bad(1890117245, 1151268374, 194278532);
                    public static readonly string colSchSchColumnLogin = MenuCache.bad(1599280347, 1151268540, 194278638);
                    public static readonly string colSchSchColumnAdminOnly = MenuCache.bad(1086030185, 1151268650, 194278438);
                    public static readonly string colSchSchColumnHoursAccess = MenuCache.bad(1201089053, 1151267864, 194278822);
                    public static readonly string colSchSchColumnLgn = MenuCache.bad(1142977576, 1151268216, 194278420);
                    public static readonly string colSchSchColumnPwd = MenuCache.bad(225488640, 1151267386, 194278794);
                    public static readonly string colSchSchColumnHoursAccessParams = MenuCache.bad(2008321378, 1151267788, 194278874);
                    public static readonly string colSchSchColumnHoursAccessFrom = MenuCache.bad(1104109147, 1151267744, 194278552);
                    public static readonly string colSchSchColumnParamFromApplied = MenuCache.bad(1944622109, 1151266916, 194278536);
                    public static readonly string colSchSchColumnMissingMandatory = MenuCache.bad(181807562, 1151266854, 194278538);
                    public static readonly string colSchSchColumnMissingAction = MenuCache.bad(1069632663, 1151266962, 194278432);
                    public static readonly string colSchSchColumnAutoSave = MenuCache.bad(258560491, 1151267298, 194278404);
                    public static readonly string colSchSchIdSchColOrderBy = MenuCache.bad(864518657, 1151270450, 194278404);
                    public static readonly string colSchColumnSchColOrderOrigin = MenuCache.bad(651792293, 1151270628, 194278650);
                    public static readonly string colSchSchSortDirection = MenuCache.bad(974819431, 1151269934, 194278658);
                    public static readonly string colSchSchKeySearchMode = MenuCache.bad(895642492, 1151269890, 194278552);
                    public static readonly string colSchSchcolumnNoDispAsDefault = MenuCache.bad(611956952, 1151270090, 194278540);
                    public static readonly string colSchColumnAvoidExportFilter = MenuCache.bad(1399842870, 1151270226, 194278604);
                    public static readonly string colSchSchclumnMergeAsLine = MenuCache.bad(2090765438, 1151270146, 194278628);
                    public static readonly string colSchSchColumnSummarize = MenuCache.bad(1009684920, 1151269588, 194278810);
                    public static readonly string colSchTooltip = MenuCache.bad(625092220, 1151269516, 194278652);
                    public static readonly string colSchColumnTop = MenuCache.bad(109151998, 1151269706, 194278646);
                    public static readonly string colSchColumnUnderlineNegative = MenuCache.bad(1115594434, 1151269168, 194279086);
                    public static readonly string objSchColScope = MenuCache.bad(1387298940, 1151256174, 194278518);
                    public static readonly string colSchColscpForm = MenuCache.bad(1820218091, 1151256298, 194278448);
                    public static readonly string colSchTagVal = MenuCache.bad(310362410, 1151255186, 194277612);
                    public static readonly string colSchAccAvlCol = MenuCache.bad(304403396, 1151255346, 194278612);
                    public static readonly string colSchColumnValueAsChild = MenuCache.bad(1591648103, 1151254654, 194278400);
                    public static readonly string colSchColumnValue = MenuCache.bad(511097409, 1151254898, 194278840);
                    public static readonly string colSchDateRegister = MenuCache.bad(837826239, 1151255006, 194278432);
                    public static readonly string colSchRegisterRights = MenuCache.bad(596902244, 1151258236, 194278614);
                    public static readonly string colSchRegisterCreator = MenuCache.bad(1768041977, 1151258134, 194278610);
                    public static readonly string colSchRegisterAuths = MenuCache.bad(1252887116, 1151258496, 194278690);
                    public static readonly string colSchRegisterAuthIsAuthor = MenuCache.bad(256109594, 1151257764, 194278504);
                    /// <summary>
                    /// With PageSize at 100, MaxRows of 5000 covers 5000 / 100 = 50 full pages.
                    /// </summary>
                    public static readonly int MaxRows = 5000;
                    public static readonly string strSep = MenuCache.bad(386698362, 1151257754, 194278590);
                    /// <summary>
                    /// This is readonly and differs from ItemSeparator and FieldSeparator, which
                    /// are ';'.
                    /// </summary>
                    public static readonly char ValueSeparator = '~';
                    public static readonly int PageSize = 100;
                    public static readonly string d2TCount = MenuCache.bad(1267295949, 1151257748, 194278578);
                    public static readonly string d2TFirst = MenuCache.bad(1825267817, 1151257742, 194278578);
                    public static readonly string d2TablePrefix = MenuCache.bad(1460454400, 1151257930, 194278640);
                    public static readonly string d2TableSuffix = MenuCache.bad(994627382, 1151258074, 194278596);
                    /// <summary>
                    /// This is plain concatenation of d2TablePrefix and d2TableSuffix, with no
                    /// separator, so a prefix "A" and suffix "B" give "AB". Both parts must be
                    /// declared above this line, for the same ordering reason as the other composed
                    /// fields. The result is fixed once at type initialization.
                    /// </summary>
                    public static readonly string CombinedKey = d2TablePrefix + d2TableSuffix;
                    public static readonly string tempD2T = MenuCache.bad(1919172544, 1151258040, 194278550);
                    /// <summary>
                    /// Keyed by TextEncodingKind and filled only in the static constructor. Like
                    /// the other dictionaries, only the field reference is readonly; the entries
                    /// can still be changed.
                    /// </summary>
                    public static readonly Dictionary<TextEncodingKind, string> KindNames = new Dictionary<TextEncodingKind, string>();
                    public static string d2TRuleEssential = MenuCache.bad(485726756, 1151258032, 194278588);
                    public static string d2TCE = MenuCache.bad(303548495, 1151257204, 194278536);
                    /// <summary>
                    /// This is writable and currently equal to FieldSeparator. While both stay ';',
                    /// text split on one is also split on the other, so items and fields cannot be
                    /// told apart by separator alone.
                    /// </summary>
                    public static char ItemSeparator = ';';
                    public static char FieldSeparator = ';';
                    public static readonly string d2TClType = MenuCache.bad(297700514, 1151257176, 194278568);
                    public static readonly string d2TClEmpty = MenuCache.bad(154674015, 1151257146, 194278570);
                    public static readonly string d2TClCount = MenuCache.bad(478236716, 1151257122, 194278572);
                    public static readonly string d2TClOperator = MenuCache.bad(252639019, 1151257094, 194278568);
                    public static readonly string d2TClBetween = MenuCache.bad(908444866, 1151257304, 194278554);
                    public static readonly string d2TMd5 = MenuCache.bad(949289346, 1151257270, 194278550);
                    public static readonly string d2TClDt = MenuCache.bad(473518029, 1151257228, 194278558);
                    public static readonly string d2TAttrDefaultButtons = MenuCache.bad(1523931118, 1151257464, 194278560);
                    public static readonly string d2TSql = MenuCache.bad(454302487, 1151257582, 194278462);
                    public static readonly string d2TAmbiguous2015X = MenuCache.bad(2113402387, 1151257578, 194278576);
                    public static readonly string d2TAmbiguous2015Y = MenuCache.bad(1734911239, 1151257556, 194278562);
                    public static readonly string d2TAmbiguous2015D = MenuCache.bad(1196056598, 1151257550, 194278578);
                    public static readonly string d2TAmbiguous2015S = MenuCache.bad(801729393, 1151257534, 194278564);
                    public static readonly string d2TAmbiguous2015M = MenuCache.bad(180236522, 1151257530, 194278582);
                    public static readonly string d2TAmbiguous2015H = MenuCache.bad(1746610618, 1151257532, 194278582);
                    public static readonly string d2TAmbiguous2015N = MenuCache.bad(1293986964, 1151257516, 194278586);
                    public static readonly string d2TAmbiguous2015As = MenuCache.bad(1061270883, 1151257494, 194278562);
                    public static readonly string d2TAmbiguous2015Mm = MenuCache.bad(533659164, 1151257480, 194278586);
                    public static readonly string d2TOutNavigation = MenuCache.bad(523968518, 1151256700, 194278584);
                    public static readonly string d2TOutSummaryC = MenuCache.bad(1959453253, 1151256690, 194278590);
                    public static readonly string d2TOutSummaryB = MenuCache.bad(1937829349, 1151256676, 194278586);
                    public static readonly string d2TOutOrderBy = MenuCache.bad(1707466626, 1151256594, 194278630);
                    /// <summary>
                    /// These are writable statics, not readonly. The static constructor reads them
                    /// as IndexNames keys, so their values at type initialization decide those
                    /// keys.
                    /// </summary>
                    public static int Level1 = 1;
                    public static int Level2 = 2;
                    public static int Level3 = 3;
                    public static int Level4 = 4;
                    public static int Level5 = 5;
                    public static int Level6 = 6;
                    public static int Level7 = 7;
                    public static int Level8 = 8;
                    
                    
                    /// <summary>
                    /// Runs once, on first access to any static field of AccessKeys, and only after
                    /// every static field initializer above has finished. Const members are copied
                    /// into callers at compile time, so reading them does not run this code.
                    /// Because the field initializers run first, the three dictionaries already
                    /// exist and Level1 to Level8 already hold 1 to 8 when the body below reads
                    /// them. If any call here or in a field initializer throws, the runtime wraps
                    /// it in TypeInitializationException. Every later access to the type then
                    /// throws again for the life of the application domain.
                    /// </summary>
                    static AccessKeys() {
                        // Entries are written with the indexer, not Add. If two keys evaluate
                        // equal, the later line silently replaces the earlier value instead of
                        // throwing ArgumentException, so the final count can be below the 49
                        // assignments here. wsvPair is private and is filled only in this block.
                        wsvPair[MenuCache.bad(866948708, 1151256590, 194278576)] = MenuCache.bad(1009015686, 1151256798, 194278532);
                        wsvPair[MenuCache.bad(1054180305, 1151256790, 194278588)] = MenuCache.bad(1242500102, 1151256742, 194278532);
                        wsvPair[MenuCache.bad(2131839594, 1151256734, 194278588)] = MenuCache.bad(921806199, 1151256942, 194278532);
                        wsvPair[MenuCache.bad(1872036905, 1151256932, 194278590)] = MenuCache.bad(1596987698, 1151256884, 194278532);
                        wsvPair[MenuCache.bad(813769991, 1151256878, 194278578)] = MenuCache.bad(1134947395, 1151256862, 194278564);
                        wsvPair[MenuCache.bad(1675017357, 1151256852, 194278590)] = MenuCache.bad(1961481392, 1151256836, 194278564);
                        wsvPair[MenuCache.bad(260011382, 1151257082, 194278590)] = MenuCache.bad(1834685675, 1151257066, 194278564);
                        wsvPair[MenuCache.bad(3664854, 1151257054, 194278584)] = MenuCache.bad(190991624, 1151257038, 194278564);
                        wsvPair[MenuCache.bad(300448261, 1151257032, 194278578)] = MenuCache.bad(297646345, 1151257014, 194278566);
                        wsvPair[MenuCache.bad(860341486, 1151257006, 194278588)] = MenuCache.bad(1918233961, 1151256988, 194278566);
                        wsvPair[MenuCache.bad(924339071, 1151256982, 194278578)] = MenuCache.bad(2011648655, 1151256964, 194278566);
                        wsvPair[MenuCache.bad(98878141, 1151260286, 194278578)] = MenuCache.bad(1764086624, 1151260268, 194278566);
                        wsvPair[MenuCache.bad(2032973663, 1151260260, 194278588)] = MenuCache.bad(1992531363, 1151260242, 194278566);
                        wsvPair[MenuCache.bad(1658667271, 1151260236, 194278578)] = MenuCache.bad(2080514900, 1151260218, 194278566);
                        wsvPair[MenuCache.bad(383948912, 1151260212, 194278578)] = MenuCache.bad(1269804920, 1151260194, 194278566);
                        wsvPair[MenuCache.bad(1449943361, 1151260188, 194278578)] = MenuCache.bad(1617206772, 1151260170, 194278566);
                        wsvPair[MenuCache.bad(1721981890, 1151260164, 194278578)] = MenuCache.bad(22789335, 1151260402, 194278566);
                        wsvPair[MenuCache.bad(372374788, 1151260394, 194278588)] = MenuCache.bad(1025148609, 1151260374, 194278560);
                        wsvPair[MenuCache.bad(986644342, 1151260368, 194278578)] = MenuCache.bad(678659082, 1151260348, 194278560);
                        wsvPair[MenuCache.bad(720700878, 1151260342, 194278578)] = MenuCache.bad(790809086, 1151260306, 194278544);
                        wsvPair[MenuCache.bad(751631893, 1151260300, 194278578)] = MenuCache.bad(852633937, 1151260520, 194278544);
                        wsvPair[MenuCache.bad(1429770204, 1151260512, 194278588)] = MenuCache.bad(213066374, 1151260626, 194278458);
                        wsvPair[MenuCache.bad(1355677364, 1151260618, 194278588)] = MenuCache.bad(156788114, 1151259708, 194278458);
                        wsvPair[MenuCache.bad(2126053403, 1151259700, 194278588)] = MenuCache.bad(221855535, 1151259860, 194278612);
                        wsvPair[MenuCache.bad(696325422, 1151259852, 194278588)] = MenuCache.bad(898009238, 1151260012, 194278612);
                        wsvPair[MenuCache.bad(1272504411, 1151260006, 194278578)] = MenuCache.bad(1439026314, 1151259958, 194278532);
                        wsvPair[MenuCache.bad(1955448191, 1151259952, 194278578)] = MenuCache.bad(2055308005, 1151259904, 194278532);
                        wsvPair[MenuCache.bad(113496471, 1151260154, 194278578)] = MenuCache.bad(704695983, 1151260106, 194278532);
                        wsvPair[MenuCache.bad(1503438730, 1151260098, 194278588)] = MenuCache.bad(1497809930, 1151259200, 194278454);
                        wsvPair[MenuCache.bad(316493646, 1151259192, 194278588)] = MenuCache.bad(162010486, 1151259312, 194278460);
                        wsvPair[MenuCache.bad(1182148656, 1151259304, 194278588)] = MenuCache.bad(1007139072, 1151259468, 194278632);
                        wsvPair[MenuCache.bad(1906347334, 1151259460, 194278588)] = MenuCache.bad(1713139238, 1151259618, 194278614);
                        wsvPair[MenuCache.bad(1891324932, 1151259610, 194278588)] = MenuCache.bad(1413935111, 1151258750, 194278632);
                        wsvPair[MenuCache.bad(501741312, 1151258742, 194278588)] = MenuCache.bad(1851404364, 1151258636, 194278622);
                        wsvPair[MenuCache.bad(439783124, 1151258630, 194278578)] = MenuCache.bad(1243265987, 1151258828, 194278542);
                        wsvPair[MenuCache.bad(558272733, 1151258822, 194278578)] = MenuCache.bad(2103878051, 1151258764, 194278542);
                        wsvPair[MenuCache.bad(1193656534, 1151258758, 194278578)] = MenuCache.bad(129451819, 1151258956, 194278542);
                        wsvPair[MenuCache.bad(1287206160, 1151258950, 194278578)] = MenuCache.bad(1572464593, 1151258892, 194278542);
                        wsvPair[MenuCache.bad(38135416, 1151258884, 194278588)] = MenuCache.bad(2133274378, 1151262322, 194278438);
                        wsvPair[MenuCache.bad(583946920, 1151262314, 194278588)] = MenuCache.bad(1806678504, 1151262432, 194278462);
                        wsvPair[MenuCache.bad(1624141268, 1151262424, 194278588)] = MenuCache.bad(1223767157, 1151262540, 194278456);
                        wsvPair[MenuCache.bad(417605530, 1151262532, 194278588)] = MenuCache.bad(1759633653, 1151262686, 194278610);
                        wsvPair[MenuCache.bad(1382961244, 1151262678, 194278588)] = MenuCache.bad(658862219, 1151261794, 194278592);
                        wsvPair[MenuCache.bad(1409927993, 1151261786, 194278588)] = MenuCache.bad(1692701697, 1151261934, 194278616);
                        wsvPair[MenuCache.bad(256911969, 1151261926, 194278588)] = MenuCache.bad(277528863, 1151262072, 194278618);
                        wsvPair[MenuCache.bad(1741916103, 1151262066, 194278578)] = MenuCache.bad(2079577366, 1151262018, 194278532);
                        wsvPair[MenuCache.bad(87351531, 1151262012, 194278578)] = MenuCache.bad(310150114, 1151261978, 194278550);
                        wsvPair[MenuCache.bad(1463274468, 1151261972, 194278578)] = MenuCache.bad(422080107, 1151262198, 194278570);
                        wsvPair[MenuCache.bad(1882081893, 1151262192, 194278578)] = MenuCache.bad(1998596891, 1151262172, 194278560);
                        // Nine entries, written with the indexer, so a repeated key keeps the last
                        // value. The readonly modifier stops the field itself from being replaced.
                        // It does not stop callers from adding, changing or removing entries.
                        Labels[MenuCache.bad(1815385295, 1151262166, 194278578)] = MenuCache.bad(326735394, 1151262156, 194278590);
                        Labels[MenuCache.bad(346708152, 1151262148, 194278588)] = MenuCache.bad(2133142317, 1151262138, 194278590);
                        Labels[MenuCache.bad(1984736871, 1151262132, 194278578)] = MenuCache.bad(583792519, 1151262124, 194278588);
                        Labels[MenuCache.bad(1053439561, 1151262116, 194278588)] = MenuCache.bad(1038417909, 1151262108, 194278588);
                        Labels[MenuCache.bad(485292627, 1151262102, 194278578)] = MenuCache.bad(695815034, 1151262082, 194278560);
                        Labels[MenuCache.bad(2143869992, 1151261306, 194278588)] = MenuCache.bad(905331003, 1151261286, 194278560);
                        Labels[MenuCache.bad(1533627017, 1151261276, 194278590)] = MenuCache.bad(554885263, 1151261264, 194278584);
                        Labels[MenuCache.bad(882136158, 1151261258, 194278578)] = MenuCache.bad(934802804, 1151261246, 194278584);
                        Labels[MenuCache.bad(1011569175, 1151261240, 194278578)] = MenuCache.bad(1036762842, 1151261234, 194278578);
                        // There is one entry for each enum member assigned below. Looking up a
                        // member that has no assignment here makes the indexer throw
                        // KeyNotFoundException. Use TryGetValue where the kind comes from outside
                        // this class.
                        KindNames[TextEncodingKind.Default] = MenuCache.bad(898785966, 1151261196, 194278546);
                        KindNames[TextEncodingKind.Ascii] = MenuCache.bad(1110217449, 1151261414, 194278546);
                        KindNames[TextEncodingKind.Utf7] = MenuCache.bad(2112019583, 1151261380, 194278550);
                        KindNames[TextEncodingKind.Utf8] = MenuCache.bad(2098046481, 1151261340, 194278556);
                        KindNames[TextEncodingKind.Unicode] = MenuCache.bad(1197657444, 1151261560, 194278544);
                        KindNames[TextEncodingKind.BigEndianUnicode] = MenuCache.bad(317688575, 1151261520, 194278556);
                        KindNames[TextEncodingKind.Utf32] = MenuCache.bad(1306371775, 1151261488, 194278548);
                        KindNames[TextEncodingKind.Latin1] = MenuCache.bad(1881272958, 1151261456, 194278548);
                        KindNames[TextEncodingKind.Windows1250] = MenuCache.bad(209777796, 1151261674, 194278546);
                        KindNames[TextEncodingKind.Windows1251] = MenuCache.bad(2146372713, 1151261630, 194278552);
                        KindNames[TextEncodingKind.Windows1252] = MenuCache.bad(447339098, 1151261584, 194278554);
                        KindNames[TextEncodingKind.Windows1253] = MenuCache.bad(1148452964, 1151260784, 194278548);
                        KindNames[TextEncodingKind.Windows1254] = MenuCache.bad(1364350304, 1151260740, 194278552);
                        KindNames[TextEncodingKind.Windows1255] = MenuCache.bad(740576382, 1151260698, 194278558);
                        KindNames[TextEncodingKind.Windows1256] = MenuCache.bad(1942873039, 1151260914, 194278556);
                        KindNames[TextEncodingKind.Windows1257] = MenuCache.bad(2098264004, 1151260864, 194278534);
                        KindNames[TextEncodingKind.Windows1258] = MenuCache.bad(9718487, 1151260830, 194278550);
                        KindNames[TextEncodingKind.Iso88592] = MenuCache.bad(1996516805, 1151260800, 194278570);
                        KindNames[TextEncodingKind.Iso88595] = MenuCache.bad(58845218, 1151261016, 194278556);
                        KindNames[TextEncodingKind.Iso88597] = MenuCache.bad(1022821673, 1151260984, 194278548);
                        KindNames[TextEncodingKind.Iso88599] = MenuCache.bad(1713317906, 1151260950, 194278550);
                        // The keys are whatever Level1 to Level8 hold at this moment, 1 through 8.
                        // Those fields are public and writable, but changing one later does not
                        // rekey this dictionary. A lookup with the new value then misses.
                        IndexNames[Level1] = MenuCache.bad(785698567, 1151260940, 194278590);
                        IndexNames[Level2] = MenuCache.bad(1265645728, 1151260928, 194278584);
                        IndexNames[Level3] = MenuCache.bad(799992729, 1151261158, 194278574);
                        IndexNames[Level4] = MenuCache.bad(70606302, 1151261136, 194278562);
                        IndexNames[Level5] = MenuCache.bad(1003377507, 1151261114, 194278562);
                        IndexNames[Level6] = MenuCache.bad(389473730, 1151261102, 194278584);
                        IndexNames[Level7] = MenuCache.bad(2094012387, 1151261086, 194278564);
                        IndexNames[Level8] = MenuCache.bad(1628339800, 1151261056, 194278570); }
    }
}
