using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Castle.Core.Resource
{
    /// <summary>
    /// Extends IDisposable, so whoever obtains a resource should dispose it, for example with a
    /// using block.
    /// </summary>
    [ComVisible(true)]
    public interface IResource : IDisposable
    {
        string FileBasePath { get; }
        TextReader GetStreamReader();
        TextReader GetStreamReader(Encoding encoding);
        IResource CreateRelative(string relativePath);
    }

    [ComVisible(true)]
    public interface IResourceFactory
    {
        bool Accept(CustomUri uri);
        IResource Create(CustomUri uri);
        IResource Create(CustomUri uri, string basePath);
    }

    [ComVisible(true)]
    public delegate Stream StreamFactory();
}
