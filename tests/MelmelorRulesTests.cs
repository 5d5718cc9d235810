using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using melmelor;
using Xunit;

namespace Tests
{
    public class MelmelorRulesTests
    {
        [Fact]
        public void RUAParameterMapsNamesBothWays()
        {
            RUAParameter.initialize();
            Assert.Equal("ResponseCode", RUAParameter.getStringFromParameter(Parameter.ResponseCode));
            Assert.Equal(Parameter.ResponseCode, RUAParameter.getParameterFromString("ResponseCode"));
            Assert.Equal(Parameter.Unknown, RUAParameter.getParameterFromString("NoSuchKey"));
        }
    }
}
