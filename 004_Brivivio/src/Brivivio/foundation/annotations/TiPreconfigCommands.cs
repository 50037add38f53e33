namespace Brivivio.foundation.annotations
{
    public enum TiPreconfigCommands
    {
        /// <summary>
        /// Custom is the zero member, so an unassigned command is Custom.
        /// </summary>
        Custom,
        XLLoader
    }
}
