// Types that cBSL.cs uses by name and that the obfuscated fragment does not hold.
// No member of them is called anywhere: they are declared here, once, so the library builds.
namespace App.Core
{
    public enum Priority { Normal, Low, High }

    public enum FieldKind { Primary, Secondary }

    public enum Encoding2 { Default, UTF8, Unicode }

    public interface y { }

    public delegate void U(object state);
}

namespace App.Core2
{
    public interface bm { }

    public interface INamed { }

    public interface IDisposableScope { }

    public interface IScopeRegistry { }
}
