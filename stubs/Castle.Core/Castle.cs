// Stand-in for Castle.Core (Castle Project): only the six types that the Castle fragments left in
// 004_Brivivio name. Nothing in the code base calls a member of them, so they are declared empty.
namespace Castle.Core
{
    public class ComponentModel { }
}

namespace Castle.Core.Interceptor
{
    public interface IInvocation { }
}

namespace Castle.Core.Logging
{
    public interface ILogger { }
    public interface IContextStack { }
}

namespace Castle.Core.Resource
{
    public class CustomUri { }
}
