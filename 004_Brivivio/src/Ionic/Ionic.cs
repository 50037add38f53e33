using System.ComponentModel;

namespace Ionic
{
    internal enum ComparisonOperator
    {
        /// <summary>
        /// Each Description holds the operator as written, e.g. GreaterThanOrEqualTo carries
        /// "&gt;=".
        /// </summary>
        [Description(">")]
        GreaterThan,
        [Description(">=")]
        GreaterThanOrEqualTo,
        [Description("<")]
        LesserThan,
        [Description("<=")]
        LesserThanOrEqualTo,
        [Description("=")]
        EqualTo,
        [Description("!=")]
        NotEqualTo
    }

    internal enum LogicalConjunction
    {
        /// <summary>
        /// NONE is the zero member and therefore the default.
        /// </summary>
        NONE,
        AND,
        OR,
        XOR
    }

    internal enum WhichTime
    {
        atime,
        mtime,
        ctime
    }
}

namespace Ionic.Zip
{
    internal enum AddOrUpdateAction
    {
        AddOnly,
        AddOrUpdate
    }
}
