/*
 * Runs NorroLix.exe under Mono. A known ProgId and method print the method's result and exit 0,
 * while an unknown ProgId or method exits with code 2.
 */
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void CreatesTheClassByItsDefaultProgIdAndPrintsWhatTheMethodReturns()
        {
            var r = Start.Run(null, "CRUFLEvteNix.Code128.Code128Fonts", "Code128AutoHex", "ABC");
            Assert.Equal((0, "CC41424321CE"), (r.Codigo, r.Saida));
        }

        [Fact]
        public void RefusesAnUnknownProgIdOrMethod()
        {
            Assert.Equal(2, Start.Run(null, "Nada.Disso", "X").Codigo);
            Assert.Equal(2, Start.Run(null, "CRUFLEvteNix.Code128.Code128Fonts", "Nada", "ABC").Codigo);
        }
    }
}
