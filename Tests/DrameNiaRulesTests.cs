using System;
using System.Linq;
using DrameNia;
using Xunit;

namespace Tests
{
    public class DrameNiaRulesTests
    {
        [Fact]
        public void GetStringReadsTheResourceOfTheLocalesLanguage()
        {
            Assert.Equal("No updates needed", StringManager.GetString("NOUPDATE", "en-US"));
            Assert.Equal("Не требуется обновления", StringManager.GetString("NOUPDATE", "ru-RU"));
            // A locale too short for its language gives "", one without resources null.
            Assert.Equal("", StringManager.GetString("NOUPDATE", "r"));
            Assert.Null(StringManager.GetString("NOUPDATE", "de-DE"));
        }

        [Fact]
        public void GetUpdateDescriptionNamesEachComponentOnce()
        {
            string[] en = StringManager.GetUpdateDescription(
                new[] { "Gram_Mod.dll", "orfogr32.dll", "spru.lex", "x.bin", "foo.dll", "thrunorm.lex" }, "en-US");
            Assert.Equal(new[] { "ASSIST components, wrong spellings", "Grammar-module", "Spelling dictionary", "Thesaurus" },
                         en.OrderBy(s => s).ToArray());

            string[] ru = StringManager.GetUpdateDescription(new[] { "grrunorm.lex", "orfosetup2.exe" }, "ru-RU");
            Assert.Equal(new[] { "Грамматический словарь", "Обновление установки" }, ru.OrderBy(s => s).ToArray());
        }

        [Fact]
        public void IsLexBinOnlyAcceptsOnlyDictionaries()
        {
            Assert.True(FileProcessor.IsLexBinOnly(new[] { "SpRu.lex", "hyph.bin", "GrRuNorm.lex" }));
            Assert.False(FileProcessor.IsLexBinOnly(new[] { "spru.lex", "thrunorm.lex" }));
            Assert.False(FileProcessor.IsLexBinOnly(new[] { "spru.lex", "orfogr32.dll" }));
        }
    }
}
