using System;

namespace Nordalio
{
    /// <summary>
    /// The logger a caller hands to a library (005's VariableTransport.SetValue takes one) so that
    /// the library's errors reach the caller's log.
    /// </summary>
    public interface INordalioHelper
    {
        void LogErrMsg(Exception ex, string msg);
    }
}
