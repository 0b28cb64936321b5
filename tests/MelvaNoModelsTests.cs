/*
 * Serialises an NFeModel built in code with XmlSerializer and reads the result back with
 * XDocument. The test checks that elements come out in declaration order and that arrays become
 * repeated elements with no wrapper element. It also checks that nItem is an attribute and that
 * fields left unset produce no elements. A second test checks GTINView.fGetGTIN, which keeps a
 * barcode only when its check digit is right.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using MelvaNo.Models;
using Xunit;

namespace Tests
{
    public class MelvaNoModelsTests
    {
        [Fact]
        public void NFeModelSerialisesInSchemaOrderWithoutWrappers()
        {
            // Only a few fields are set; the element lists asserted below hold exactly these, so
            // unset members must not be written at all.
            var nfe = new NFeModel
            {
                infNFe = new Infnfe
                {
                    ide = new Ide { cUF = "35", nNF = "1", NFref = new[] { new Nfref { refNFe = "1" }, new Nfref { refNFe = "2" } } },
                    emit = new Emit { CNPJ = "12345678000195", xNome = "EMPRESA", enderEmit = new Enderemit { UF = "SP" }, CRT = "3" },
                    dest = new Dest { CPF = "12345678909", enderDest = new Enderdest { xMun = "X" }, indIEDest = "9" },
                    det = new[] { new Det { nItem = "1", prod = new Prod { cProd = "A", CFOP = "5102", rastro = new[] { new Rastro { nLote = "L1" } } },
                        imposto = new Imposto { ICMS = new ICMS { ICMS00 = new ICMS00 { orig = "0", CST = "00", vICMS = "1.80" } } } } },
                    total = new Total { ICMSTot = new Icmstot { vBC = "10.00", vNF = "10.00" } },
                }
            };
            var sw = new StringWriter();
            new XmlSerializer(typeof(NFeModel)).Serialize(sw, nfe);
            var inf = XDocument.Parse(sw.ToString()).Root.Element("infNFe");

            // Children follow the declared order; det appears directly under infNFe even though it
            // is an array.
            Assert.Equal(new[] { "ide", "emit", "dest", "det", "total" }, inf.Elements().Select(e => e.Name.LocalName));
            // The two NFref items become two sibling NFref elements with no surrounding array
            // element.
            Assert.Equal(new[] { "cUF", "nNF", "NFref", "NFref" }, inf.Element("ide").Elements().Select(e => e.Name.LocalName));
            Assert.Equal(new[] { "CNPJ", "xNome", "enderEmit", "CRT" }, inf.Element("emit").Elements().Select(e => e.Name.LocalName));
            var det = inf.Element("det");
            // nItem is written as an attribute of det, not as a child element.
            Assert.Equal("1", det.Attribute("nItem").Value);
            Assert.Equal(new[] { "cProd", "CFOP", "rastro" }, det.Element("prod").Elements().Select(e => e.Name.LocalName));
            Assert.Equal("1.80", det.Element("imposto").Element("ICMS").Element("ICMS00").Element("vICMS").Value);
            Assert.Equal(new[] { "vBC", "vNF" }, inf.Element("total").Element("ICMSTot").Elements().Select(e => e.Name.LocalName));
        }

        [Fact]
        public void GtinIsKeptOnlyWhenValid()
        {
            // Check digit: the first twelve digits weighted 3,1 from the right sum to 73, and 80 −
            // 73 = 7 matches the final digit.
            Assert.Equal("7891000315507", GTINView.fGetGTIN("7891000315507"));
            // A wrong check digit, a code of only 11 digits and null all give the fixed text "SEM
            // GTIN".
            Assert.Equal("SEM GTIN", GTINView.fGetGTIN("7891000315508"));
            Assert.Equal("SEM GTIN", GTINView.fGetGTIN("78910003155"));
            Assert.Equal("SEM GTIN", GTINView.fGetGTIN(null));
        }
    }
}
