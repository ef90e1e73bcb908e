// Stand-in for the Cryptos e-signature service (not served): the members SendReport calls. It signs
// nothing; Login and Logout only mark the session as open or closed.
using System;

namespace Cryptos
{
    public class AvCryptMail
    {
        public bool IsLoggedIn { get; private set; }

        public void Login()
        {
            IsLoggedIn = true;
        }

        public void Logout()
        {
            IsLoggedIn = false;
        }
    }

    public class AvCmException : Exception
    {
        public AvCmException(uint cmErrCode, string cmErrMessage) : base(cmErrMessage)
        {
            CmErrCode = cmErrCode;
            CmErrMessage = cmErrMessage;
        }

        public uint CmErrCode { get; }

        public string CmErrMessage { get; }
    }
}
