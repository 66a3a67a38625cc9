/*
 * Checks that the service's (svc) and the settings program's (cfg) DESEncrypt interoperate. Text
 * encrypted by either must decrypt back through the other, for plain, punctuated and non-ASCII
 * input.
 */
extern alias svc;
extern alias cfg;
using Xunit;

namespace BackBill.Tests
{
    public class DesEncryptTests
    {
        [Fact]
        public void ValuesWrittenBySettingsProgramDecryptInServiceAndBack()
        {
            foreach (string text in new string[] { "127.0.0.1,1433", "sa", "密码Pass;01" })
            {
                Assert.Equal(text, svc::DBUtility.DESEncrypt.Decrypt(cfg::DBUtility.DESEncrypt.Encrypt(text)));
                Assert.Equal(text, cfg::DBUtility.DESEncrypt.Decrypt(svc::DBUtility.DESEncrypt.Encrypt(text)));
            }
        }
    }
}
