// Stand-in for ClaySharp: only the type that the ClaySharp fragment left in 004_Brivivio names.
// Nothing in the code base calls a member of it, so it is declared empty.
namespace ClaySharp
{
    public interface IClayBehavior { }
}
