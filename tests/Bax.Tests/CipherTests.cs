using Brivivio.foundation;
using Xunit;

namespace Bax.Tests
{
    public class CipherTests
    {
        [Fact]
        public void S5_CipherStr_RoundTrips()
        {
            string c = sydanoCipher.cipherStr("secret text");
            Assert.True(sydanoCipher.isStrChipered(c));
            Assert.NotEqual("secret text", c);
            Assert.Equal("secret text", sydanoCipher.decipherStr(c));
        }
    }
}
