// SqlDbHelper'ın veritabanı gerektirmeyen kuralları: SQLInjection ve TypeToDbType.
using System;
using System.Data;
using Xunit;

namespace CalteRex.Tests
{
    /// <summary>
    /// Covers the SqlDbHelper rules that run without a database.
    /// </summary>
    public class SqlDbHelperKuralTests
    {
        /// <summary>
        /// The cases show each replacement: quote and '=' vanish, ',' becomes '.', '--' and '%'
        /// vanish, so "---" leaves a single '-'.
        /// </summary>
        [Theory]
        [InlineData("O'Brien, A", "OBrien. A")]
        [InlineData("a=b--c%", "abc")]
        [InlineData("a---b", "a-b")]
        public void SQLInjectionKarakterleriSiraylaTemizler(string gelen, string beklenen)
        {
            Assert.Equal(beklenen, SqlDbHelper.SQLInjection(gelen));
        }

        [Fact]
        public void SQLInjectionNullIcinHataVerir()
        {
            // Null input is not guarded and surfaces as NullReferenceException.
            Assert.Throws<NullReferenceException>(() => SqlDbHelper.SQLInjection(null));
        }

        /// <summary>
        /// Only exact types map; int? and null both fall back to DbType.Object.
        /// </summary>
        [Theory]
        [InlineData(typeof(int), DbType.Int32)]
        [InlineData(typeof(int?), DbType.Object)]
        [InlineData(null, DbType.Object)]
        public void TypeToDbTypeAdaGoreEslerGerisiObject(Type tip, DbType beklenen)
        {
            Assert.Equal(beklenen, SqlDbHelper.TypeToDbType(tip));
        }
    }
}
