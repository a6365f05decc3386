// STAND-IN for Tools.Impersonator, an outside helper that logs on to Windows as another account for a
// block of code. This machine has no Windows logon: it logs on nobody, and the process keeps the rights it has.
using System;

namespace Tools
{
    public class Impersonator : IDisposable
    {
        public Impersonator(string userName, string domainName, string password)
        {
        }

        public void Dispose()
        {
        }
    }
}
