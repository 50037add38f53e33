namespace Castle.Core.Internal
{
    internal enum VertexColor
    {
        /// <summary>
        /// NotInThisSet is the zero member, so a default color is NotInThisSet.
        /// </summary>
        NotInThisSet,
        White,
        Gray,
        Black
    }
}
