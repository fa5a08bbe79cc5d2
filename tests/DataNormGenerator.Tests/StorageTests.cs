using System;
using System.Collections.Generic;
using System.Linq;
using DalroTo.Address;
using DalroTo.Common;
using DalroTo.Sales;
using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;
using Dorvolia.DataAccess.Base;
using Xunit;

namespace DataNormGenerator.Tests
{
    /// <summary>
    /// The loading rules of the framework stand-in (issue 3), seen through the library's own
    /// managers on the shipped DATENRSA.XML.
    /// </summary>
    public class StorageTests
    {
        [Fact]
        public void FieldsComeFromTheirColumnsAndReferencesFromTheirOids()
        {
            SB_Stand fb = Data.Stand("FB"), rl = Data.Stand("RL");
            DV_Aufruf call = DV_Aufruf.GetByAufruf("FB");
            PriceRule rule = fb.Preise(Data.List)[0];
            PriceScaleManager scales = rl.Preise(Data.List)[0].MengenStaffel;
            DatanormStand dn = call.DatanormStaende[0];
            Text text = new TextManager(fb).Cast<Text>().Single(t => t.Bezeichnung == "Fensterbank Kurztext");

            Assert.Equal("Fensterbänke", call.Bezeichnung);
            Assert.Equal(12, call.SBnummer);
            Assert.Equal(StandStatus.Freigegeben, fb.Status);
            Assert.Same(call, fb.Aufruf);
            Assert.Equal(2, Data.List.Decimals);
            Assert.Equal(PriceListStates.Freigegeben, Data.List.PriceListState);
            Assert.Equal(PriceType.BasePrice, rule.Preistyp);
            Assert.Equal(1.0, rule.Factor);
            Assert.Equal("(L.WERT+499)/500", rule.AmountFactor);
            Assert.Equal(new DateTime(2099, 1, 1), scales[2].ValidFrom);
            Assert.Equal(DateTime.MinValue, scales[0].ValidFrom);
            Assert.Same(new ValueCatalog(PriceScale.PRICESCALE_FILTER_CATALOG)[1], scales[3].Filter);
            Assert.True(dn.Selected);
            Assert.Same(new ValueCatalog("Datanormgruppen")[0], dn.ItemGroup);
            Assert.Same(fb, text.SB_Stand);
            Assert.Same(TextTyp.GetTextTyp("Kurztext"), text.TextTyp);
            Assert.Equal("de", text.Language.CultureName);
        }

        [Fact]
        public void SourceManagerPathsStartAtTheParent()
        {
            SB_Stand fb = Data.Stand("FB");
            PriceRule rule = fb.Preise(Data.List)[0];
            Gueltigkeitsgruppe group = (Gueltigkeitsgruppe)fb.Gueltigkeiten[0];

            // "Parent.Varianten": from the rule (or group) to its stand's variants
            Assert.Same(fb.Varianten["M"], ((PriceVariant)new BusinessObjectManager(typeof(PriceVariant), rule)[0]).Variante);
            Assert.Same(fb.Varianten["F"], ((Gueltigkeitsvariante)new BusinessObjectManager(typeof(Gueltigkeitsvariante), group)[1]).Variante);
            // "Conditions": the stand's conditions
            Assert.Same(fb.Conditions[0], rule.Condition);
            Assert.Same(fb.Conditions[1], fb.Preise(Data.List)[2].Condition);
        }

        [Fact]
        public void OneObjectPerRowWithItsParent()
        {
            SB_Stand fb = Data.Stand("FB");
            Variante material = fb.Varianten["M"];

            Assert.Same(fb, ((BusinessObject)material).Parent);
            Assert.Same(material, ((BusinessObject)material.VariantenWerte[0]).Parent);
            Assert.Same(material, new BusinessObjectManager(typeof(Variante), new SimpleFilter("Symbol", "M"))[0]);
            Assert.Same(material, new VariantenManager(fb)[0]);
            Assert.Equal(new TextManager(fb).Cast<Text>().OrderBy(t => t.OID),
                Text.GetStaticManager().Cast<Text>().Where(t => t.SB_Stand == fb).OrderBy(t => t.OID));
        }

        private static readonly Dictionary<string, Func<Filter>> Filters = new Dictionary<string, Func<Filter>>
        {
            ["property name"] = () => new SimpleFilter("Symbol", "F"),
            ["column name, int"] = () => new SimpleFilter("m_Laenge", 4),
            ["IN"] = () => new SimpleFilter("Symbol", "IN ('M','P')"),
            ["comparison"] = () => new SimpleFilter("Position", ">= 11"),
            ["LIKE"] = () => new SimpleFilter("Bezeichnung", "LIKE 'Br%'"),
            ["&"] = () => new SimpleFilter("Symbol", "F") & new ParentFilter(Data.Stand("FB")),
            ["!"] = () => !new SimpleFilter("Numerisch", true),
            ["child"] = () => new ChildFilter(typeof(VariantenRaster), new SimpleFilter("Max", 3000)),
            ["any child"] = () => new ChildFilter(typeof(VariantPartition), null),
            ["no child"] = () => new ChildFilter(typeof(VariantenRaster), new SimpleFilter("Max", 1)),
        };

        [Theory]
        [InlineData("property name", "VAR-FB-F,VAR-RL-F")]
        [InlineData("column name, int", "VAR-FB-F,VAR-FB-L,VAR-RL-B,VAR-RL-H")]
        [InlineData("IN", "VAR-FB-M,VAR-RL-P")]
        [InlineData("comparison", "VAR-FB-E,VAR-RL-A,VAR-RL-F")]
        [InlineData("LIKE", "VAR-RL-B")]
        [InlineData("&", "VAR-FB-F")]
        [InlineData("!", "VAR-FB-E,VAR-FB-M,VAR-RL-A,VAR-RL-F,VAR-RL-P")]
        [InlineData("child", "VAR-FB-L")]
        [InlineData("any child", "VAR-RL-B")]
        [InlineData("no child", "")]
        public void FiltersSelectTheRows(string filter, string oids)
        {
            Data.Open();
            var manager = new BusinessObjectManager(typeof(Variante), Filters[filter]());

            Assert.Equal(oids, string.Join(",", manager.Cast<BusinessObject>().Select(bo => bo.OID).OrderBy(oid => oid, StringComparer.Ordinal)));
        }

        [Fact]
        public void WhereTextsAndFiltersReloadOnlyWhatIsMissing()
        {
            Data.Open();
            var calls = new BusinessObjectManager(DV_Aufruf.GetStaticManager, null, new[] { "AUF-FB" });

            Assert.Equal(1, calls.Count);
            Assert.Equal(1, calls.ReloadObject("WHERE m_Aufruf = 'RL'"));
            Assert.Same(DV_Aufruf.GetByAufruf("RL"), calls[1]);
            Assert.Equal(0, calls.ReloadObject("WHERE m_Aufruf = 'RL'"));
            Assert.Equal(0, calls.ReloadObject(new SimpleFilter("m_SbNummer", "> 0")));
            Assert.Null(DV_Aufruf.GetByAufruf("XX"));
        }

        [Fact]
        public void StringListsAndAllChildren()
        {
            SB_Stand rl = Data.Stand("RL");
            var texts = new TextManager(rl);

            Assert.Equal(new[] { "FB" }, DataStorage.Connection.GetStringList(typeof(DV_Aufruf), "m_Aufruf",
                new ChildFilter(typeof(DatanormStand), new SimpleFilter("m_SortNr", 2) & new SimpleFilter("m_ShortTextStart", "='FBKST'"))));
            Assert.Equal(new[] { "Bestellkürzel", "Dimtext", "Kurztext", "Langtext" },
                DataStorage.Connection.GetStringList(typeof(TextTyp), "m_Bezeichnung", null).OrderBy(s => s));
            Assert.Equal(24 + 6 + 24 + 26, texts.LoadAllChildren());
            Assert.Equal(new[] { 24, 6, 24, 26 }, texts.Cast<Text>().OrderBy(t => t.TextTyp.OID).Select(t => t.TextDetails.Count));
        }

        [Fact]
        public void SortedManagersKeepSortNrOrder()
        {
            Variante colour = Data.Stand("FB").Varianten["F"];

            Assert.Equal(new[] { "M", "T", "L", "F", "E" }, Data.Stand("FB").Varianten.Cast<Variante>().Select(v => v.Symbol));
            Assert.Equal(new[] { "9010", "9016", "7016", "9006", "SRAL" }, colour.VariantenWerte.Cast<VariantenWert>().Select(v => v.Variante));
            // the catalog entries stand in another order in the data (DNG01..DNG03, PSF00..PSF02)
            Assert.Equal(new[] { "PSF00", "DNG01", "PSF01", "DNG02", "PSF02", "DNG03" },
                new SortedBOManager(typeof(ValueCatalogEntry)).Cast<ValueCatalogEntry>().Select(e => e.OID));
        }

        [Fact]
        public void ReadOnlyRightsRefuseSaving()
        {
            DV_Aufruf call = Data.Stand("FB").Aufruf;
            List<TableMapping> mappings = DataStorage.Connection.TableMappings.ToList();
            List<TableRights> rights = mappings.Select(m => m.Rights).ToList();
            try
            {
                // as the form does it
                foreach (TableMapping mapping in mappings) mapping.Rights &= TableRights.READ;

                Assert.Throws<InvalidOperationException>(() => call.Save());
                Assert.Throws<InvalidOperationException>(() => new Gueltigkeitsgruppe().Formeln.Add("1=1"));

                foreach (TableMapping mapping in mappings) mapping.Rights = TableRights.ALL;
                call.Save();
                Assert.Same(call, DV_Aufruf.GetByAufruf("FB"));
                Assert.Equal("Fensterbänke", call.Bezeichnung);
            }
            finally
            {
                for (int i = 0; i < mappings.Count; i++) mappings[i].Rights = rights[i];
            }
        }
    }
}
