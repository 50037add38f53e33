using System;
using Brivivio.Foundation;

namespace NETEncrypt
{
	class Class
	{
		[STAThread]
		static void Main(string[] args)
		{
            xpCrypt.SetKey(args[0]);
        
            // Only an exact "Dec" decrypts.
            if (System.IO.File.Exists(args[1]))
                if (args[2] == "Dec")
                    xpCrypt.DecryptFile(null, args[1], args[1] + ".dec");
                else
                {
                    xpCrypt.EncryptFile(null, args[1]);
                    // Runs after encryption, so ".enc" gets encrypted bytes; throws if it exists.
                    System.IO.File.Copy(args[1], args[1] + ".enc");
                }
        }
	}
}
