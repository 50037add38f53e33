using System;
using Xunit;

namespace AppCore.Tests
{
    public class AppCoreTests
    {
        [Fact]
        public void A1_LibraryInitialisesItsStaticValues()
        {
            // These values are static fields, so reading them also checks that the type
            // initialiser ran without throwing.
            Assert.Equal(Environment.NewLine, App.Core.EnvironmentInfo.NewLine);
            Assert.Equal(Environment.Version.ToString(), App.Core.EnvironmentInfo.RuntimeVersion);
            Assert.False(string.IsNullOrEmpty(App.Core.EnvironmentInfo.OsVersion));
            Assert.Equal("attr", App.Core.FieldNames.AttributeKey);
        }
    }
}
