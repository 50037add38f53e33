/// <summary>
/// Shared string constants: Main compares the optional fifth argument with cstrMultiAppMode, and
/// cCompat11CommentMark prefixes lines that the compatibility pass comments out.
/// </summary>
class theDefaults
{
    public const string cstrMultiAppMode = "multiapp";
    public const string cSydanoTpsvnTmpDirName = @"svntmp\";
    public const string cPathNameActualVers = "act";
    public const string cSufix4TargetTemp = "gen~";
    public const string cPrefixOldVersion = "v_";
    public const string cCompat11CommentMark = "//COMPAT11:";
    public const string cSydanoConstDef = "sydanoConst.{0}";
    public const string cPreserveFilesId = "preserve";
    public const string cPreserveFilesTag = ".preserve";
}
