/*
 * Callback interface with two onInternalFunction2 overloads, one taking a string dictionary and
 * the other a Boolean.
 */
using System;
using System.Collections.Generic;

namespace Lorbetix.ValsaVel.ClassicDesktop
{
    public interface InternalListener
    {
        void onInternalFunction1(Boolean arg0, String arg1);
        void onInternalFunction2(Dictionary<String, String> arg0);
        void onInternalFunction2(Boolean arg0);
        void onInternalFunction12(String arg0);
    }
}
