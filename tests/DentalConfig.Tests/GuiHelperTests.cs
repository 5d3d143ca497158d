using DentalGUIHelper;
using Xunit;

namespace DentalConfig.Tests
{
    public class GuiHelperTests
    {
        [Fact]
        public void OnlyRealBooleansConvertToTrue()
        {
            Assert.True(ConverterHelper.Object2Bool(true));
            Assert.False(ConverterHelper.Object2Bool(false));
            Assert.True(ConverterHelper.Object2Bool((bool?)true));
            Assert.False(ConverterHelper.Object2Bool(null));
            Assert.False(ConverterHelper.Object2Bool("true"));
            Assert.False(ConverterHelper.Object2Bool(1));
        }
    }
}
